/*
 * Sets up Purple's text block on Start. Its settings pass through one Config call, and afterwards
 * a single word is tinted purple.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockNine : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockNine() {}

		void Start () {
			var Position = new Vector3(339, 103, 0);	
			var Text = "“Why does the boy look so sad?”\nPurple asked.\n“I wonder if he would like something\nto play with.” And Purple drew a stick\nfor the boy and made some designs\non the turtle’s shell.";
			var Timings = new float[] { 0.200f, 0.772f, 0.840f, 1.016f, 1.025f, 1.183f, 1.250f, 1.629f, 1.651f, 1.819f, 1.851f, 2.037f, 2.058f, 2.842f, 3.352f, 3.674f, 3.709f, 4.157f, 4.842f, 4.969f, 4.995f, 5.720f, 5.902f, 6.020f, 6.040f, 6.162f, 6.170f, 6.298f, 6.309f, 6.497f, 6.504f, 6.806f, 6.830f, 6.956f, 7.027f, 7.480f, 7.513f, 7.907f, 8.797f, 9.083f, 9.100f, 9.601f, 9.805f, 10.009f, 10.044f, 10.138f, 10.154f, 10.582f, 10.698f, 10.879f, 10.904f, 11.008f, 11.027f, 11.539f, 12.059f, 12.226f, 12.248f, 12.395f, 12.402f, 12.566f, 12.579f, 13.397f, 13.455f, 13.576f, 13.592f, 13.697f, 13.727f, 14.072f, 14.099f, 14.985f,
 };

			var AudioFile = "sounds/free03_phase06_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(882, 252);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			// Index 7 counts words from zero across line breaks: “Why is 0 and sad?” is 6, so the
			// Purple in the second line is tinted and the later “And Purple” is not. The bytes
			// 177, 0 and 209 over 255 give about 0.69, 0 and 0.82.
			ColorWordAtIndex(new Color(177f/255f,0f/255f,209f/255f,1), 7);
		}
	}
}
