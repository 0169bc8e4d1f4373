/*
 * Five callbacks, each passing the EffectManager concerned; the audio-load callback also receives
 * two flags, one for audio loaded from a file and one for customized audio.
 */
namespace Calmenia.BookEngine.CrazyHairDay{
	public interface AUTextFxListener{
		
		void TextFxLoadAudio(EffectManager effect, bool is_loaded_from_file, bool is_customized);
		void TextFxStarted(EffectManager effect);
		void TextFxStopped(EffectManager effect);
		void TextFxStartVoice(EffectManager effect);
		void TextFxStopVoice(EffectManager effect);
	}
}
