/*
 * Configures the short text block about the boy climbing onto the turtle, with no highlighted
 * word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockFifteen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockFifteen() {}

		void Start () {
			var Position = new Vector3(227, 162, 0);	
			var Text = "The boy smiled at the turtle\n and climbed onto her back";
			// Holds 22 rising values, two for each of the 11 words in Text.
			var Timings = new float[] { 0.104f, 0.221f, 0.240f, 0.749f, 0.765f, 1.580f, 1.627f, 1.760f, 1.774f, 1.880f, 1.902f, 2.289f, 2.538f, 2.720f, 2.748f, 3.432f, 3.498f, 3.792f, 3.811f, 3.957f, 3.975f, 4.462f,
 };

			var AudioFile = "sounds/free03_phase10a_tb03_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(622, 206);
			// On Start, every setting goes to the base class in one Config call.
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
