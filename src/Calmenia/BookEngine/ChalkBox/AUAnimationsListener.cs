/*
 * Callback for an AUAnimations ending; receives the finished instance.
 */
namespace Calmenia.BookEngine.ChalkBox
{
	public interface AUAnimationsListener
	{
		void OnAnimationEnded (AUAnimations anim);
	}
}
