namespace Calmenia.BookEngine.TeddyDay {
	//an animation has ended
	public interface AUAnimationsListener {
		/// <summary>
		/// Passes the animation that ended.
		/// </summary>
		void OnAnimationEnded(AUAnimations anim);
	}
}
