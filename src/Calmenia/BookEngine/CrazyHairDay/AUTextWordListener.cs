/*
 * Two parameterless callbacks that mark the start and the stop of a voiceover.
 */
namespace Calmenia.BookEngine.CrazyHairDay{
	public interface AUTextWordListener{
    	void voiceoverStarted();
    	void voiceoverStopped();
    }
}
