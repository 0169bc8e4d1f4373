/*
 * Completion callback carrying both the video sprite and the finished video's name.
 */
namespace Calmenia.BookEngine.Born
{
	public interface AUVideoSpriteListener
	{
		void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName);
	}
}
