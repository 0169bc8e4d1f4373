/*
 * Callback for an AUBasicAnim ending; receives the finished animation instance.
 */
namespace Calmenia.BookEngine.ChalkBox
{
	public interface AUBasicAnimListener
	{
		void OnBasicAnimEnded (AUBasicAnim anim);
	}
}
