/*
 * One callback that passes the AUCameraSprite which has completed.
 */
namespace Calmenia.BookEngine.CrazyHairDay{
	public interface AUCameraSpriteListener{
		void OnCameraSpriteCompleted(AUCameraSprite cameraSprite);
	}
}
