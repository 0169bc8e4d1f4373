namespace Calmenia.BookEngine.CrazyHairDay {
	//an animation has ended
	public interface AUAnimationsListener {
		/// <summary>
		/// Passes the finished animation so one listener can serve several.
		/// </summary>
		void OnAnimationEnded(AUAnimations anim);
	}
}
