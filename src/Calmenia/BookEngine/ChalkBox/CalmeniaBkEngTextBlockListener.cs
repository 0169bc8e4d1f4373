namespace Calmenia.BookEngine.ChalkBox
{
	//this interface is implemented mainly by other components to receive information about actions happening with a specific TB
	public interface CalmeniaBkEngTextBlockListener
	{
		/// <summary>
		/// Start and stop pass the text block, so one listener can serve several blocks.
		/// </summary>
		void TextBlockStarted (CalmeniaBkEngChalkboxTextBlock tb);
		void TextBlockStopped (CalmeniaBkEngChalkboxTextBlock tb);
		/// <summary>
		/// Touch end here gets only a layer name, not the layer itself.
		/// </summary>
		void OnLayerTouchedEnded (string name);
	}
}
