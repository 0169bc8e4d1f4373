/*
 * Builds Green's text block on Start by passing position, text, timings, audio path, prefab paths,
 * size and alignment to Config, then tints the speaker's name.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockEight : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockEight() {}

		void Start () {
			var Position = new Vector3(458, 261, 0);	
			var Text = "“The trees need palm leaves,”\nsaid Green,\n“and there should be a\nturtle resting in the sun.”\nThis is what Green drew -";
			var Timings = new float[] { 0.200f, 0.384f, 0.395f, 1.123f, 1.141f, 1.450f, 1.518f, 2.078f, 2.092f, 2.815f, 3.067f, 3.324f, 3.352f, 3.841f, 4.266f, 4.390f, 4.416f, 4.522f, 4.532f, 4.748f, 4.758f, 4.840f, 4.856f, 5.051f, 5.112f, 5.711f, 5.743f, 6.376f, 6.381f, 6.490f, 6.504f, 6.562f, 6.573f, 7.183f, 8.279f, 8.956f, 9.140f, 9.317f, 9.333f, 9.517f, 9.597f, 10.246f, 10.286f, 10.985f,
 };

			var AudioFile = "sounds/free03_phase05_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(901, 390);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			// Index 6 counts words from zero: “The through said fill 0 to 5, so the first Green is
			// tinted; 66, 122 and 0 are divided by 255 to give 0–1 channels.
			ColorWordAtIndex(new Color(66f/255f,122f/255f,0f/255f,1), 6);
		}
	}
}
