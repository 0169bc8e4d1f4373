/*
 * Configures White's text block on Start. All of its settings go to the base class in one Config
 * call, and then the speaker's name is highlighted in grey.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockEleven : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockEleven() {}

		void Start () {
			var Position = new Vector3(400, 493, 0);	
			var Text = "“The boat is too far\naway to see the boy,”\nWhite complained.\n“I will give him a flag to wave.”\nAnd this is what White drew\non the end of the stick -";
			var Timings = new float[] { 0.117f, 0.313f, 0.334f, 0.574f, 0.607f, 0.819f, 0.930f, 1.329f, 1.347f, 1.673f, 1.704f, 2.524f, 2.538f, 2.604f, 2.624f, 2.815f, 2.842f, 2.947f, 2.964f, 3.525f, 3.919f, 4.144f, 4.179f, 4.844f, 5.652f, 6.266f, 6.298f, 6.377f, 6.415f, 6.536f, 6.557f, 6.684f, 6.693f, 6.798f, 6.818f, 7.425f, 7.449f, 7.573f, 7.595f, 8.193f, 8.726f, 8.857f, 8.870f, 9.029f, 9.035f, 9.190f, 9.202f, 9.376f, 9.394f, 9.720f, 9.735f, 10.324f, 10.347f, 10.548f, 10.558f, 10.686f, 10.712f, 11.036f, 11.048f, 11.130f, 11.145f, 11.209f, 11.229f, 11.814f,
 };

			var AudioFile = "sounds/free03_phase08_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(863, 646);
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
			// Index 10 counts words from zero across line breaks: “The is 0 and boy,” is 9, so the
			// first White is tinted and the later one is not. 210/255 on all three channels gives
			// a light grey of about 0.82.
			ColorWordAtIndex(new Color(210f/255f,210f/255f,210f/255f,1), 10);
		}
	}
}
