/*
 * Three states, PLAYING 0, STOPPED 1 and WAITING 2, so a fresh field reads PLAYING.
 */
namespace Calmenia.BookEngine.CrazyHairDay {
    public enum LETTER_ANIMATION_STATE {
        PLAYING,
	STOPPED,
	WAITING
    }
}
