/*
 * Configures the closing turtle text block on Start with one Config call and no highlighted word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockEighteen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockEighteen() {}

		void Start () {
			var Position = new Vector3(350, 113, 0);	
			var Text = "The turtle then\nreturned to her sandy island\nin the middle of the ocean under\nthe setting sun and went\n to sleep.";
			// Holds 44 rising values, two for each of the 22 words in Text; keep that two-per-word
			// pattern when the text is edited.
			var Timings = new float[] { 0.186f, 0.334f, 0.348f, 0.781f, 0.807f, 1.243f, 1.267f, 1.934f, 1.950f, 2.058f, 2.079f, 2.194f, 2.201f, 2.856f, 2.878f, 3.468f, 3.716f, 3.843f, 3.865f, 3.997f, 4.019f, 4.275f, 4.293f, 4.389f, 4.417f, 4.519f, 4.547f, 5.088f, 5.438f, 5.827f, 5.846f, 5.919f, 5.931f, 6.416f, 6.424f, 6.905f, 7.279f, 7.508f, 7.533f, 7.818f, 8.159f, 8.280f, 8.317f, 8.797f,
 };

			var AudioFile = "sounds/free03_phase10b_tb02_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(810, 231);
			// Position, text, timings, audio path, prefab paths, the 810 by 231 size and centre
			// alignment all reach the base class together.
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
