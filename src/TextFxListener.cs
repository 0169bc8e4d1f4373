/// <summary>
/// Listener to be implemented for intercepting specific events in TextFx component
/// </summary>
public interface TextFxListener
{
	/// <summary>
	/// Call on loading audio
	/// </summary>
	/// <param name="effect">Effect.</param>
	/// <param name="is_loaded_from_file">If set to <c>true</c> is loaded from data folder.</param>
	/// <param name="is_customized">If set to <c>true</c> is customized audio.</param>
	void TextFxLoadAudio (EffectManager effect, bool is_loaded_from_file, bool is_customized);
	
	/// <summary>
	/// Call on text effect started play
	/// </summary>
	/// <param name="effect">Effect.</param>
	void TextFxStarted (EffectManager effect);

	/// <summary>
	/// Call on text effect stopped.
	/// </summary>
	/// <param name="effect">Effect.</param>
	void TextFxStopped (EffectManager effect);
	
	/// <summary>
	/// Voice start and stop are reported apart from the effect's own start and stop.
	/// </summary>
	void TextFxStartVoice (EffectManager effect);

	/// <summary>
	/// Pairs with TextFxStartVoice and receives the same EffectManager.
	/// </summary>
	void TextFxStopVoice (EffectManager effect);
}
