/*
 * A completion callback that carries the AUVideoSprite and a video name string.
 */
namespace Calmenia.BookEngine.Head2Toes {
	public interface AUVideoSpriteListener {
		void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName);
	}
}
