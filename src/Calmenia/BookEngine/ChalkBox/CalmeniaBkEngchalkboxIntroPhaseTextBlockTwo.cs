/*
 * Sets up one fixed text block. At Start it gathers its position, its three-line text, the word
 * timings, the audio clip path, the prefab paths, the alignment and the consumed area, and hands
 * them all to the base class's Config in one call. Config, not this class, decides how the values
 * are used.
 */
using Calmenia.Runtime.BookEngine;
using UnityEngine;
using Calmenia.BookEngine.ChalkBox;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngchalkboxIntroPhaseTextBlockTwo : CalmeniaBkEngChalkboxTextBlock
	{
		
	    // Use this for initialization
	    void Start()
	    {
	        Vector3 textblockposition = new Vector3(520, 266, 0f);
	        string textblockstring = "And this is a piece of paper\ntacked on a board waiting\nto be drawn on.";
	        // 32 non-decreasing values, twice the 16 words of the text; how they pair with words
	        // is decided by Config.
	        float[] audio_words_timing = new float[32] { 0.159f, 0.347f, 0.395f, 0.968f, 1.329f, 1.487f, 1.500f, 1.629f , 1.65f, 1.859f, 1.859f, 1.978f, 2.037f, 2.566f , 3.206f, 3.678f, 3.775f, 3.947f, 3.956f, 4.034f , 4.055f, 4.673f, 4.876f, 5.439f, 5.442f, 5.533f , 5.557f, 5.689f, 5.72f, 6.244f, 6.274f, 6.818f };
	        string audioclip = "sounds/free03_phase01_tb02_po_1";
	        string word_highlighting_light = "";
	        string word_prefab_address = "Prefabs/au_TextBlockWord_Prefab";
	        string auRepeatButtonAddress = "Prefabs/au_TextBlockRepeatButton_Prefab";
	        string text_alignment = "center";
	        Vector2 textblockconsumed_transform = new Vector2(900, 329);

	        // The argument order differs from the declaration order: the consumed size comes
	        // before the alignment.
	        Config(textblockposition, textblockstring, audio_words_timing, audioclip, word_highlighting_light, word_prefab_address, auRepeatButtonAddress, textblockconsumed_transform, text_alignment);
	    }

	}
}
