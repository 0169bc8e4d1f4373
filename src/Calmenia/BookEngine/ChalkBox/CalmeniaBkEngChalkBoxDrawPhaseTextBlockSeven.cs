/*
 * Sets up Brown's text block on Start. It passes all settings to Config and then tints the
 * speaker's name brown.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockSeven : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockSeven() {}

		void Start () {
			var Position = new Vector3(395, 126, 0);	
			var Text = "“I know what I will draw”,\nsaid Brown,\n“a little boy standing on the sandy\nisland in the middle of the ocean\nunder the hot sun.”\nBrown also drew two tree trunks,\nlike this -";
			var Timings = new float[] { 0.252f, 0.384f, 0.412f, 0.562f, 0.574f, 0.660f, 0.681f, 0.949f, 0.968f, 1.138f, 1.147f, 1.642f, 2.207f, 2.495f, 2.511f, 2.906f, 3.537f, 3.701f, 3.721f, 4.105f, 4.121f, 4.738f, 5.009f, 5.748f, 5.772f, 5.924f, 5.952f, 6.020f, 6.040f, 6.557f, 6.581f, 7.134f, 7.364f, 7.534f, 7.540f, 7.604f, 7.617f, 7.884f, 7.907f, 7.984f, 8.011f, 8.165f, 8.193f, 8.726f, 8.964f, 9.321f, 9.346f, 9.434f, 9.456f, 9.688f, 9.720f, 10.368f, 11.396f, 11.872f, 11.896f, 12.429f, 12.453f, 12.810f, 12.990f, 13.238f, 13.274f, 13.563f, 13.592f, 14.099f, 14.444f, 14.628f, 14.696f, 15.257f,
 };

			var AudioFile = "sounds/free03_phase04_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(887, 311);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			ColorWordAtIndex(new Color(102f/255f,46f/255f,22f/255f,1), 7);
		}
	}
}
