/*
 * Configures a one-line, four-word text block on Start with no highlighted word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockNineteen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockNineteen() {}

		void Start () {
			var Position = new Vector3(457, 673, 0);	
			var Text = "And, ever so slowly,";
			// Holds 8 rising values, two for each of the 4 words in Text.
			var Timings = new float[] { 0.278f, 0.550f, 0.765f, 1.220f, 1.239f, 1.599f, 1.631f, 2.427f,
 };

			var AudioFile = "sounds/free03_phase10b_tb03_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(734, 687);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
