/*
 * Sets up Blue's opening text block on Start. Position, text, timings, audio path, prefab paths,
 * size and centre alignment go to Config, and the first word is then tinted blue.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockFive : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockFive() {}

		void Start () {
			var Position = new Vector3(92, 444, 0);	
			var Text = "Blue was the first color to hop out.\n“I will draw the sky,” said Blue,\n“and the ocean too.”\nThis is what Blue drew -";
			var Timings = new float[] { 0.097f, 0.660f, 0.772f, 0.958f, 0.968f, 1.064f, 1.102f, 1.565f, 1.574f, 1.875f, 1.883f, 1.948f, 1.958f, 2.229f, 2.288f, 2.675f, 3.402f, 4.077f, 4.104f, 4.266f, 4.292f, 4.469f, 4.496f, 4.576f, 4.599f, 5.543f, 5.637f, 5.873f, 5.902f, 6.345f, 6.722f, 6.872f, 6.905f, 7.005f, 7.027f, 7.595f, 7.609f, 8.220f, 8.609f, 8.919f, 8.945f, 9.107f, 9.124f, 9.275f, 9.302f, 9.735f, 9.759f, 10.160f,
 };

			var AudioFile = "sounds/free03_phase02_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(615, 541);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			// Index 0 is the first word, Blue; the later two Blues stay untinted. Dividing 0, 144
			// and 255 by 255 gives channel values 0, about 0.56 and 1.
			ColorWordAtIndex(new Color(0f/255f,144f/255f,255f/255f,1), 0);
		}
	}
}
