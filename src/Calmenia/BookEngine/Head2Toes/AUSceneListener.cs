namespace Calmenia.BookEngine.Head2Toes {
	//when a new scene will change or has changed, any object can detect it
	public interface AUSceneListener {
		/// <summary>
		/// Both calls receive the AUScene that is changing.
		/// </summary>
		void OnSceneWillChange(AUScene scene);
		void OnSceneTransitionEnded(AUScene scene);
	}
}
