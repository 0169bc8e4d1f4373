/*
 * Configures the text block where the boy and turtle float to the boat, with one Config call on
 * Start and no highlighted word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockSixteen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockSixteen() {}

		void Start () {
			var Position = new Vector3(174, 134, 0);	
			var Text = "and together they\nfloated out to sea all the way\n to the waiting boat.";
			// Holds 28 rising values, two for each of the 14 words in Text.
			var Timings = new float[] { 0.164f, 0.436f, 0.466f, 1.274f, 1.479f, 1.674f, 1.684f, 2.720f, 2.856f, 3.125f, 3.207f, 3.301f, 3.321f, 3.841f, 4.056f, 4.756f, 4.790f, 4.937f, 4.970f, 5.492f, 5.625f, 5.772f, 5.791f, 5.889f, 5.914f, 6.399f, 6.416f, 6.770f,
 };

			var AudioFile = "sounds/free03_phase10a_tb04_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(600, 193);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
