/*
 * Wraps an Android Java camera object through Unity's Java bridge, so it needs the Android player
 * with that Java class present. Each public method forwards to a private helper that calls the
 * matching Java method on a single instance, which is created lazily. Listener names are passed to
 * the Java side as plain strings.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
	public class AUCameraSpriteHelper {

		private string mFilename;
		
		public enum CameraType{
			FRONT, BACK
		}
		
		public AUCameraSpriteHelper() {

		}
		
		public bool Init(CameraType type, int width, int height, int textureID) {
			// The camera type goes to Java as its enum ordinal: FRONT is 0 and BACK is 1.
			return cameraSpriteInit(type, width, height, textureID);
		}
		
		public void Deinit() {
			cameraSpriteDeinit();
		}
		
		public int GetWidth() {
			return cameraSpriteGetWidth();
		}
		
		public int GetHeight() {
			return cameraSpriteGetHeight();
		}
		
		public void Start() {
			cameraSpriteStart();
		}
		
		public void Stop() {
			cameraSpriteStop();
		}
		
		public void GetCurrentFrame() {
			cameraSpriteGetCurrentFrame();
		}
		
		public bool IsOpen() {
			return cameraSpriteIsOpen();
		}
		
		public void SetCameraFrameListener(string listener) {
			camerSpriteSetCameraFrameListener(listener);
		}
		
		public void TakePicture() {
			camerSpriteTakePicture();
		}
		
		public void SetTakePictureListener(string listener) {
			camerSpriteSetTakePictureListener(listener);
		}
		
		
		private AndroidJavaObject javaObj;
		
		private AndroidJavaObject GetJavaObject() {
			// The Java object is created on first use and then reused by every later call, so all
			// calls share one camera state.
			if(javaObj == null) {
				javaObj = new AndroidJavaObject("com.calmenia.bookengine.littlemermaid.DalviZaLittleMermaidCameraSprite");
			}
			return javaObj;
		}
		
		private void cameraSpriteSetActivity() {
			AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			// currentActivity is the static field on Unity's player class that holds the running
			// Android activity.
			AndroidJavaObject activity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
			GetJavaObject().Call("setActivity",activity);
		}
		
		private bool cameraSpriteInit(CameraType type, int width, int height, int textureID) {
			return GetJavaObject().Call<bool>("init", (int)type, width, height, textureID);
		}
		
		private void cameraSpriteDeinit() {
			GetJavaObject().Call("deinit");
		}
		
		private int cameraSpriteGetWidth() {
			return GetJavaObject().Call<int>("getWidth");
		}
		
		private int cameraSpriteGetHeight() {
			return GetJavaObject().Call<int>("getHeight");
		}
		
		private void cameraSpriteStart() {
			GetJavaObject().Call("start");
		}
		
		private void cameraSpriteStop() {
			GetJavaObject().Call("stop");
		}
		
		private void cameraSpriteGetCurrentFrame() {
			GetJavaObject().Call("getCurrentFrame");
		}
		
		private bool cameraSpriteIsOpen() {
			return GetJavaObject().Call<bool>("isOpen");
		}
		
		private void camerSpriteSetCameraFrameListener(string listener) {
			GetJavaObject().Call ("setCameraFrameListener", listener);
		}
		
		private void camerSpriteTakePicture() {
			GetJavaObject().Call("takePicture");
		}
		
		private void camerSpriteSetTakePictureListener(string listener) {
			GetJavaObject().Call ("setTakePictureListener", listener);
		}
	}
		
}
