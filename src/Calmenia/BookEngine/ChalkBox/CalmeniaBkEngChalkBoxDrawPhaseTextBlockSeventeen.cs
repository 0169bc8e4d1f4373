/*
 * Configures the text block where the chalks cheer the boat away, using one Config call and no
 * highlighted word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockSeventeen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockSeventeen() {}

		void Start () {
			var Position = new Vector3(307, 116, 0);	
			var Text = "“Hooray!”\nshouted the chalks as the\nboat sailed away carrying\n the boy safely home.";
			// Holds 28 rising values, two for each of the 14 words in Text.
			var Timings = new float[] { 0.139f, 1.479f, 1.694f, 2.098f, 2.117f, 2.240f, 2.263f, 2.996f, 3.150f, 3.312f, 3.331f, 3.441f, 3.451f, 3.675f, 3.678f, 4.241f, 4.266f, 4.809f, 5.163f, 5.707f, 5.726f, 5.846f, 5.862f, 6.211f, 6.227f, 6.881f, 6.905f, 7.544f,
 };

			var AudioFile = "sounds/free03_phase10b_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(685, 202);
			// All settings reach the base class together when Start runs.
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
