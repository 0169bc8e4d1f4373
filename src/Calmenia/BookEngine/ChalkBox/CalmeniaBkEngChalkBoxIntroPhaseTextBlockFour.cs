/*
 * Configures a short two-line text block at Start. Position (91, 249), the text, twelve rising
 * times, the sound path, prefab paths, a 406 by 292 rect and centered alignment all go straight to
 * the inherited Config, with an empty scene target and no word coloring.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkBoxIntroPhaseTextBlockFour : CalmeniaBkEngChalkboxTextBlock
	{
		public CalmeniaBkEngChalkBoxIntroPhaseTextBlockFour ()
		{

	}

		private void Start()
		{
			Vector3 pos	 				   = new Vector3(91, 249, 0);
			string text					   = "“Let’s make a picture,”\nthey said.";
			float[] temptimelines  		   = {0.159f, 0.607f, 0.630f, 0.852f, 0.865f, 0.968f, 1.051f, 1.955f, 2.117f, 2.249f, 2.263f, 2.747f};
			string soundName			   = "sounds/free03_phase01_tb04_po_1";
			string targetSceneToTransition = "";
			string wordPrefabPath		   = "Prefabs/au_TextBlockWord_Prefab";
			string repeatPrefabPath		   = "Prefabs/au_TextBlockRepeatButton_Prefab";
			string alignment			   = "center";
			Vector2 rect				   = new Vector2(406, 292);
			Config(pos, text, temptimelines, soundName, targetSceneToTransition, wordPrefabPath, repeatPrefabPath, rect, alignment); 
		}
	}
}
