/*
 * One callback that passes the AUCameraSprite which has completed.
 */
namespace Calmenia.BookEngine.LittleMermaid{
	public interface AUCameraSpriteListener{
		void OnCameraSpriteCompleted(AUCameraSprite cameraSprite);
	}
}
