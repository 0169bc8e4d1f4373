/*
 * Static flags shared across scenes, plus a UI scale factor that starts at 0.4; Start raises it to
 * 1 on screens wider than 1024 pixels.
 */
using UnityEngine;

public class GlobalVariables : MonoBehaviour {

	public static float resize=0.4f;
	public static bool storeSceneEnabled=true;
	public static bool settingsSceneEnabled;
	public static bool librarySceneEnabled;

	void Start () 
	{
		if(Screen.width>1024)
		{
			resize=1f;
		}
	}
}
