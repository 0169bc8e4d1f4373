namespace Calmenia.BookEngine.Head2Toes {
	//an animation has ended
	public interface AUAnimationsListener {
		/// <summary>
		/// Passes the animation that ended.
		/// </summary>
		void OnAnimationEnded(AUAnimations anim);
	}
}
