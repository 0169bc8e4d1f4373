/*
 * Callback for an AUAnimations ending; receives the finished instance.
 */
namespace Calmenia.BookEngine.Born
{
	public interface AUAnimationsListener
	{
		void OnAnimationEnded(AUAnimations anim);
	}
}
