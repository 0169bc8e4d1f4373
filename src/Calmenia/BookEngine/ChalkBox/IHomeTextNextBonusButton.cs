namespace Calmenia.BookEngine.ChalkBox{
    /// <summary>
    /// IHomeTextNextBonusButton interface.  Used to interface between an object pressing a button and doing stuff instead
    /// </summary>
    ///
    public interface IHomeTextNextBonusButton{
			
			/// <summary>
			/// Only the text button carries a state; the on flag gives its new state.
			/// </summary>
			void OnHomeButton();
			void OnTextButton(bool on);
			void OnNextButton();
			void OnBonusButton();
		
    }
}
