using Calmenia.BookEngine.QuickBook;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	public interface ICrayonPainter
	{

        ///<summary>
        ///called from crayon painter when an
        ///updated texture is ready
        ///necessary to distinguish between different
        ///crayon painters currently both trigger by 
        ///the same broadcast message
        ///</summary>
        void OnPaintingDone(Texture2D out_texture, int painting_id);
				
		//this function is being triggered by the OnPaintingModifyTimer (delay)
		void OnPaintingModified ();

        ///<summary>
        ///decrement the handler for any coroutines
        ///that may be running
        ///</summary>
        void decerementHandler(Coroutines.CoroutinesType type);
						
	}
}
