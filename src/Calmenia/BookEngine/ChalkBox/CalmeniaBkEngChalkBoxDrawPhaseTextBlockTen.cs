/*
 * Sets up Black's text block on Start. Its settings go through one Config call, and afterwards the
 * speaker's name is tinted black.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockTen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockTen() {}

		void Start () {
			var Position = new Vector3(191, 98, 0);	
			var Text = "The chalks watched,\nbut the boy did not smile.\n“Maybe he wants to go home,”\nsaid Black.\n“I will draw a boat to rescue him.”\nOff in the distance\nthis is what Black drew -";
			var Timings = new float[] { 0.097f, 0.285f, 0.295f, 0.840f, 0.865f, 1.477f, 1.850f, 1.978f, 1.995f, 2.142f, 2.162f, 2.719f, 2.747f, 2.855f, 2.877f, 3.283f, 3.301f, 4.121f, 4.673f, 5.193f, 5.228f, 5.442f, 5.470f, 5.970f, 6.001f, 6.141f, 6.163f, 6.479f, 6.510f, 7.449f, 7.873f, 8.139f, 8.155f, 8.567f, 9.206f, 9.772f, 9.819f, 10.092f, 10.110f, 10.368f, 10.400f, 10.582f, 10.632f, 11.027f, 11.229f, 11.396f, 11.431f, 11.897f, 11.936f, 12.344f, 13.203f, 13.474f, 13.491f, 13.594f, 13.615f, 13.714f, 13.751f, 14.344f, 14.667f, 15.058f, 15.075f, 15.172f, 15.207f, 15.472f, 15.488f, 15.940f, 16.010f, 16.618f,
 };

			var AudioFile = "sounds/free03_phase07_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(709, 267);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			// Index 16 counts words from zero across line breaks: The is 0, smile. is 8, home,” is
			// 14 and said is 15, so the first Black is tinted, not the one in “what Black drew”.
			// All three channels are 0/255, which gives pure black.
			ColorWordAtIndex(new Color(0f/255f,0f/255f,0f/255f,1), 16);
		}
	}
}
