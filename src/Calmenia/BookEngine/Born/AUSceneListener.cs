namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Listener that is notify when scene event occurs. 
	/// This event method should be implemented for listening for scene event.
	/// </summary>
	public interface AUSceneListener
	{
		/// <summary>
		/// When book scene is about to change.
		/// </summary>
		/// <param name="scene">Scene.</param>
		void OnSceneWillChange(AUScene scene);

		/// <summary>
		/// When book scene transition is ended.
		/// </summary>
		/// <param name="scene">Scene.</param>
		void OnSceneTransitionEnded(AUScene scene);
	}
}
