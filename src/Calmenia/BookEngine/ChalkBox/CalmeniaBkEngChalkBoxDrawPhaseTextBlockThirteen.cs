/*
 * Configures the text block where the chalks wait and Blue speaks. All settings pass through one
 * Config call on Start, and no word is highlighted.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockThirteen : CalmeniaBkEngChalkboxTextBlock {
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockThirteen() {}

		void Start () {
			var Position = new Vector3(209, 80, 0);	
			var Text = "The chalks peered out of\ntheir box and waited and waited.\nBut nothing happened. “Oh, what a sad\npicture we’ve drawn,” said Blue.\n“And there’s nothing we can\n do to change it.”";
			// Holds 64 values, two for each of the 32 words in Text, in non-decreasing order.
			var Timings = new float[] { 0.163f, 0.326f, 0.345f, 0.848f, 0.920f, 1.167f, 1.195f, 1.325f, 1.339f, 1.433f, 1.466f, 1.684f, 1.704f, 2.289f, 2.345f, 2.520f, 2.538f, 3.206f, 3.622f, 4.078f, 4.121f, 4.757f, 5.457f, 5.596f, 5.637f, 6.382f, 6.405f, 7.028f, 7.908f, 8.451f, 8.451f, 8.652f, 8.667f, 8.746f, 8.763f, 9.333f, 9.491f, 9.917f, 9.932f, 10.166f, 10.178f, 10.986f, 11.331f, 11.618f, 11.642f, 12.030f, 12.580f, 12.684f, 12.706f, 12.894f, 12.912f, 13.676f, 13.705f, 13.840f, 13.853f, 14.025f, 14.043f, 14.414f, 14.466f, 14.580f, 14.602f, 15.098f, 15.114f, 15.354f,
 };

			var AudioFile = "sounds/free03_phase10a_tb01_po_1";
			var Font = string.Empty;
			var WordPrefabPath = "Prefabs/au_TextBlockWord_Prefab";
			var RepeatButtonPrefabPath = "Prefabs/au_TextBlockRepeatButton_Prefab";
			var Alignment = "center";
			var Dimension = new Vector2(733, 227);
			// Position, text, timings, audio path, prefab paths, the 733 by 227 size and centre
			// alignment go to the base class in this single call.
			Config(Position, Text, Timings, AudioFile, Font, WordPrefabPath, RepeatButtonPrefabPath, Dimension, Alignment);
		}
	}
}
