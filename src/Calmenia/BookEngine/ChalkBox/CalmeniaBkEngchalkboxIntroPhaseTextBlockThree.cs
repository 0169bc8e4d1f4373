/*
 * Sets up the intro phase's third text block on Start, with the same prefabs as the first block
 * and its own text, clip, timings and alignment string. The base Config turns the anchor (383,
 * 158) into (383, 610) by subtracting y from 768. Config logs an error and returns early if
 * attachTo is unset.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	/// <summary>
	/// This class is the third text block for the intro phase of the Chalkbox.
	/// </summary>
	public class CalmeniaBkEngchalkboxIntroPhaseTextBlockThree : CalmeniaBkEngChalkboxTextBlock
	{
		private void Start()
		{
			string text = "One day the lid of the box\n popped open and all eight\n sticks of chalk began to\n       talk at once.";
			string 			txtAudioFilename = "sounds/free03_phase01_tb03_po_1";
			Vector3 		vector = new Vector3(383, 158, 0);
			Vector2 		replayButtonPosition = new Vector2(775, 248);
			// These are forty ascending values against the text's twenty words, the same
			// two-to-one ratio as text block one's thirty values for fifteen words. Editing the
			// text therefore means revisiting this list.
			float[]			txtBlockDurationSync = new float[] { 0.153f,
				0.465f,
				0.487f,
				0.9f, 
				1.432f,
				1.651f,
				1.683f,
				2.031f,
				2.058f,
				2.173f, 
				2.193f,
				2.358f,
				2.379f,
				2.815f,
				3.022f,
				3.317f,
				3.327f,
				3.865f,
				4.257f,
				4.381f,
				4.416f,
				4.909f,
				4.937f,
				5.158f,
				5.165f,
				5.652f,
				5.668f,
				5.79f,
				5.82f,
				6.274f,
				6.504f,
				6.769f,
				6.784f,
				6.905f,
				6.92f,
				7.17f,
				7.229f,
				7.393f,
				7.408f,
				7.907f};
			string 			wordAudioFilenamePrefix = string.Empty;
			string 			prefabTextObj = "Prefabs/au_TextBlockWord_Prefab";
			string 			prefabButtonObj = "Prefabs/au_TextBlockRepeatButton_Prefab";
			string			txtAlignment = string.Empty;
			
			//config the text block
			Config(vector, text, txtBlockDurationSync, txtAudioFilename, wordAudioFilenamePrefix, prefabTextObj, prefabButtonObj, replayButtonPosition, txtAlignment);
		}
	}
}
