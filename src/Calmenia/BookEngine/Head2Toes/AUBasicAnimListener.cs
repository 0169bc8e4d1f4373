namespace Calmenia.BookEngine.Head2Toes {
	//a basicanim has ended
	public interface AUBasicAnimListener {
		/// <summary>
		/// Passes the basic animation that ended.
		/// </summary>
		void OnBasicAnimEnded(AUBasicAnim anim);
	}
}
