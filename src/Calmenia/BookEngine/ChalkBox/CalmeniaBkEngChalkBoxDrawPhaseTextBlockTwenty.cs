/*
 * Configures a two-line text block at Start by passing its position, text, a list of rising times,
 * a sound path, prefab paths, rect and centered alignment to the inherited Config, along with an
 * empty scene target.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockTwenty : CalmeniaBkEngChalkboxTextBlock
	{
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockTwenty ()
		{

	}
		private void Start()
		{
			Vector3 pos	 				   = new Vector3(507, 625, 0);
			// The second line starts with a space after the line break, and Config receives it as
			// written.
			string text					   = "the eight sticks of chalk\n happily closed the lid.";
			float[] temptimelines  		   = {0.114f, 0.310f, 0.334f, 0.720f, 1.081f, 1.746f, 1.869f, 1.995f, 2.058f, 2.514f, 3.128f, 3.849f, 4.159f, 4.974f, 5.388f, 5.562f, 5.631f, 6.225f};
			string soundName			   = "sounds/free03_phase10b_tb04_po_1";
			string targetSceneToTransition = "";
			string wordPrefabPath		   = "Prefabs/au_TextBlockWord_Prefab";
			string repeatPrefabPath		   = "Prefabs/au_TextBlockRepeatButton_Prefab";
			string alignment			   = "center";
			Vector2 rect				   = new Vector2(874, 664);
			Config(pos, text, temptimelines, soundName, targetSceneToTransition, wordPrefabPath, repeatPrefabPath, rect, alignment);
		}
	}
}
