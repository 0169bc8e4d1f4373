/*
 * Callback for an AUBasicAnim ending; receives the finished animation instance.
 */
namespace Calmenia.BookEngine.Born
{
	public interface AUBasicAnimListener
	{
		void OnBasicAnimEnded(AUBasicAnim anim);
	}
}
