/*
 * A completion callback that carries the AUVideoSprite together with a video name string.
 */
namespace Calmenia.BookEngine.CrazyHairDay {
	public interface AUVideoSpriteListener {
		void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName);
	}
}
