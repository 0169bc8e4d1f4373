namespace Calmenia.BookEngine.ChalkBox{
	//this listener notifies the book about any changes/actions related to DalviZa TextBlocks
    public interface AUTextBlockListener{
    	/// <summary>
    	/// Voiceover start and stop carry no argument, so listeners cannot tell which text block
    	/// spoke.
    	/// </summary>
    	void voiceoverStarted();
    	void voiceoverStopped();
		/// <summary>
		/// Passes the touched layer so the book can tell which text block ended a touch.
		/// </summary>
		void notifyListenerTouchEnded(AULayer layer);
		//to initialize the TB with the number of the book from which its being used and therefore decide whether to use chalkbox or littlemermaid looks and feel for TBs
		void OnConfigDone();
    }
}
