/*
 * Two choices, GAME_TIME at 0 as the default and REAL_TIME at 1.
 */
namespace Calmenia.BookEngine.CrazyHairDay {
    public enum AnimationTime {
        GAME_TIME,
	REAL_TIME
    }
}
