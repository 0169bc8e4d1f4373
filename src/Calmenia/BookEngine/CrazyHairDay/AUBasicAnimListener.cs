namespace Calmenia.BookEngine.CrazyHairDay {
	//a basicanim has ended
	public interface AUBasicAnimListener {
		/// <summary>
		/// Passes the finished basic animation to identify which one ended.
		/// </summary>
		void OnBasicAnimEnded(AUBasicAnim anim);
	}
}
