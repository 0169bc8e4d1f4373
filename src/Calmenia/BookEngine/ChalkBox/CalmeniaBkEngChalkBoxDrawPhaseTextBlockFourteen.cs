/*
 * Configures the text block where the turtle looks up at the boy; it makes one Config call and
 * highlights no word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockFourteen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockFourteen() {}

		void Start () {
			var Position = new Vector3(318, 96, 0);	
			var Text = "Then, all at once,\nthe turtle lifted her\nhead and looked up at the\nlittle boy waving\n the flag.";
			// Holds 38 rising values, two for each of the 19 words in Text, so any change to the
			// wording needs matching pairs here.
			var Timings = new float[] { 0.252f, 0.562f, 0.613f, 0.937f, 0.957f, 1.133f, 1.167f, 1.704f, 2.329f, 2.458f, 2.474f, 2.996f, 3.022f, 3.432f, 3.451f, 3.564f, 3.596f, 4.019f, 4.686f, 4.832f, 4.851f, 5.151f, 5.176f, 5.432f, 5.625f, 5.743f, 5.765f, 5.862f, 5.889f, 6.189f, 6.205f, 6.770f, 6.889f, 7.279f, 7.302f, 7.393f, 7.410f, 8.110f,
 };

			var AudioFile = "sounds/free03_phase10a_tb02_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(671, 219);
			// Position, text, timings, audio path, prefab paths, the 671 by 219 size and centre
			// alignment go to the base class at once.
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
