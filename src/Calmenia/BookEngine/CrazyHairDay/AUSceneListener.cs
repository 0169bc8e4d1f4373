namespace Calmenia.BookEngine.CrazyHairDay {
	//when a new scene will change or has changed, any object can detect it
	public interface AUSceneListener {
		/// <summary>
		/// Adds a ready-for-change step alongside the will-change and ended notifications.
		/// </summary>
		void OnSceneWillChange(AUScene scene);
		void OnSceneTransitionEnded(AUScene scene);
		void OnSceneReadyForChange(AUScene scene);
	}
}
