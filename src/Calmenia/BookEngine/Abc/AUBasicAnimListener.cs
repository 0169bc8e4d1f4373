/*
 * Callback for an AUBasicAnim ending; receives the finished animation instance.
 */
namespace Calmenia.BookEngine.Abc
{
	public interface AUBasicAnimListener
	{
		void OnBasicAnimEnded(AUBasicAnim anim);
	}
}
