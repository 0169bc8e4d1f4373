namespace Calmenia.BookEngine.LittleMermaid {
	//when a new scene will change or has changed, any object can detect it
	public interface AUSceneListener {
		/// <summary>
		/// Both calls receive the affected scene.
		/// </summary>
		void OnSceneWillChange(AUScene scene);
		void OnSceneTransitionEnded(AUScene scene);
	}
}
