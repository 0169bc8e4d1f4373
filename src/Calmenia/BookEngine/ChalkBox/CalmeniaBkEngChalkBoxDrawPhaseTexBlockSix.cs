/*
 * Sets up one narrated text block when Start runs. A fixed position, the story text, timing
 * values, an audio resource path, the word and repeat-button prefab paths, the size and centre
 * alignment all go to the base class in a single Config call. Afterwards the speaker's name is
 * tinted.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTexBlockSix : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTexBlockSix() {}

		void Start () {
			var Position = new Vector3(116, 156, 0);	
			var Text = "“I am the color of the sun,”\nsaid Yellow,\n“and I am the color of the sand.\nI will make a sandy island in the middle\nof the ocean under the hot sun.”\nThis is what Yellow drew -";
			var Timings = new float[] { 0.159f, 0.465f, 0.521f, 0.660f, 0.681f, 0.807f, 0.840f, 1.102f, 1.138f, 1.250f, 1.273f, 1.356f, 1.376f, 2.173f, 2.562f, 2.780f, 2.801f, 3.210f, 3.992f, 4.121f, 4.157f, 4.319f, 4.337f, 4.469f, 4.496f, 4.599f, 4.640f, 4.997f,
5.009f,
5.145f,
5.159f,
5.242f,
5.254f,
6.162f,
7.014f,
7.154f,
7.170f,
7.301f,
7.312f,
7.527f,
7.548f,
7.604f,
7.648f,
8.367f,
8.394f,
8.892f,
9.051f,
9.190f,
9.202f,
9.268f,
9.275f,
9.576f,
9.597f,
9.688f,
9.701f,
9.819f,
9.849f,
10.304f,
10.582f,
10.859f,
10.879f,
10.985f,
11.008f,
11.311f,
11.342f,
12.112f,
13.032f,
13.203f,
13.238f,
13.368f,
13.397f,
13.545f,
13.592f,
14.099f,
14.140f,
14.754f,
 };

			var AudioFile = "sounds/free03_phase03_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(677, 296);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			ColorWordAtIndex(new Color(250f/255f,218f/255f,0f/255f,1), 8);
		}
	}
}
