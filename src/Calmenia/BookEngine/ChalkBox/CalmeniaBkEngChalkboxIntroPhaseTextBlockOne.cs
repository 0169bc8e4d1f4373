/*
 * Sets up the intro phase's first text block on Start by passing its text, narration clip, sync
 * timings, prefabs and centered alignment to the base Config. Config flips the anchor's y against
 * a 768-pixel height, so (389, 553) reaches AUTextBlock as (389, 215). The thirty ascending timing
 * values sit against the text's fifteen words, and Config logs an error and returns early if
 * attachTo is unset.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	/// <summary>
	/// This class is the text block for the intro phase of the Chalk box.
	/// </summary>
    public class CalmeniaBkEngChalkboxIntroPhaseTextBlockOne : CalmeniaBkEngChalkboxTextBlock
    {
		private void Start()
		{
			Vector3 vector = new Vector3(389, 553, 0);
			string txtBlockText = "This is a chalk box with\neight sticks of chalk inside\n waiting to get out.";
			float[] txtBlockDurationSync = new float[] { 0.074f, 0.574f, 0.807f, 0.96f, 0.968f, 1.081f, 1.16f, 1.584f, 1.704f, 2.263f, 2.842f, 3.067f, 3.216f, 3.39f, 3.444f, 3.933f, 3.947f, 4.104f, 4.121f, 4.457f, 4.469f, 5.112f, 5.33f, 6.191f, 6.266f, 6.386f, 6.415f, 6.524f, 6.536f, 7.027f };
			string txtAudioFilename = "sounds/free03_phase01_tb01_po_1";
			string wordAudioFilenamePrefix = string.Empty;
			string prefabTextObj = "Prefabs/au_TextBlockWord_Prefab";
			string prefabButtonObj = "Prefabs/au_TextBlockRepeatButton_Prefab";
			string txtAlignment = "center";
			Vector2 replayButtonPosition = new Vector2(785, 620);
			
			//config the text block
			Config(vector, txtBlockText, txtBlockDurationSync, txtAudioFilename, wordAudioFilenamePrefix, prefabTextObj, prefabButtonObj, replayButtonPosition, txtAlignment);
		}


    }
}
