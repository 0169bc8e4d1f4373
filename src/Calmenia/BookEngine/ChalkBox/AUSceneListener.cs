/*
 * Two callbacks, each given the AUScene, for a coming scene change and an ended transition.
 */
namespace Calmenia.BookEngine.ChalkBox{
	public interface AUSceneListener{
		void OnSceneWillChange(AUScene scene);
		void OnSceneTransitionEnded(AUScene scene);
	}
}
