using UnityEngine;
namespace Calmenia.BookEngine.ChalkBox
{
	public interface ICrayonPainter
	{
		
		/// <summary>
		/// The painting id lets one listener tell apart results from several painters.
		/// </summary>
		void OnPaintingDone (Texture2D out_texture, int painting_id);
		//this function is being triggered by the OnPaintingModifyTimer (delay)
		void OnPaintingModified ();
						
	}
}
