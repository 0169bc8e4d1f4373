/*
 * Returns the Android activity's distribution channel as a string by calling
 * getAppDistributionChannel over JNI and then name() on its result.
 */
using UnityEngine;

public static class DistributionChannelUtils
{
	public static string GetAppDistributionChannel ()
	{
		AndroidJNI.PushLocalFrame (1);
		try {
			Debug.Log ("Checking the android flavor...");
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
					using (AndroidJavaObject flavor = currentActivity.Call<AndroidJavaObject> ("getAppDistributionChannel")) {
						string name = flavor.Call<string> ("name");
						return name;
					}
				}
			}
		}
		finally {
			// Runs even when a Java call throws, releasing the local references created since the
			// push.
			AndroidJNI.PopLocalFrame (System.IntPtr.Zero);
		}
	}
}
