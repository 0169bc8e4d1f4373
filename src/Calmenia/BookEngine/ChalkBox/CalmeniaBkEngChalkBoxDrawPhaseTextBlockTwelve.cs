/*
 * Sets up one story text block when Unity calls Start. It hands the screen position, the
 * multi-line text, a rising list of times, a sound resource path, an empty scene target, word and
 * repeat-button prefab paths, a rect and an alignment to the inherited Config, and then tints one
 * word.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkBoxDrawPhaseTextBlockTwelve : CalmeniaBkEngChalkboxTextBlock
	{
		public CalmeniaBkEngChalkBoxDrawPhaseTextBlockTwelve ()
		{

	}
		private void Start()
		{
			Vector3 pos	 				   = new Vector3(294, 484, 0);
			string text					   = "“The boat is still not coming!”\nRed exclaimed.\n“We must do something, quick.”\n“It’s your turn!” cried the other colors.\n“Hurry! Hurry!” Red jumped\nout of the box and wrote these\ntwo words on the flag -";
			float[] temptimelines  		   = {0.117f, 0.384f, 0.401f, 0.731f, 0.865f, 1.133f, 1.146f, 1.635f, 1.774f, 2.203f, 2.288f, 2.993f, 3.534f, 3.7f, 3.711f, 4.463f, 5.051f, 5.149f, 5.173f, 5.388f, 5.429f, 5.547f, 5.568f, 6.188f, 6.254f, 6.635f, 7.648f, 7.848f, 7.876f, 8.146f, 8.193f, 8.812f, 8.945f, 9.245f, 9.265f, 9.376f, 9.394f, 9.553f, 9.576f, 10.069f, 10.461f, 10.956f, 11.462f, 12.301f, 12.831f, 13.101f, 13.122f, 13.438f, 13.455f, 13.615f, 13.639f, 13.727f, 13.751f, 13.826f, 13.84f, 14.297f, 14.612f, 14.754f, 14.775f, 14.938f, 14.985f, 15.236f, 15.246f, 15.434f, 15.451f, 15.842f, 15.851f, 15.979f, 15.991f, 16.05f, 16.073f, 16.567f};
			string soundName			   = "sounds/free03_phase09_tb01_po_1";
			string targetSceneToTransition = "";
			string wordPrefabPath		   = "Prefabs/au_TextBlockWord_Prefab";
			string repeatPrefabPath		   = "Prefabs/au_TextBlockRepeatButton_Prefab";
			string alignment			   = "center";
			Vector2 rect				   = new Vector2(853, 662);
			Config(pos, text, temptimelines, soundName, targetSceneToTransition, wordPrefabPath, repeatPrefabPath, rect, alignment); 
			// The color is 248/255 red with 1/255 green and blue, so nearly pure red. Counting
			// words from zero across spaces and line breaks, index 6 falls on "Red".
			ColorWordAtIndex(new Color(0.972549f,0.003921569f,0.003921569f,1.0f),6);
		}

	}

}
