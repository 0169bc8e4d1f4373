using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
    public interface IQBColorToolBar
    {
        ///<summary>
        ///called from QBColorToolBar when the 
        ///current color in the toolbar is modified
        ///either through the slider or the preset colors
        ///</summary>
        ///<param name="c">
        ///The modified color
        ///</param>
        void OnColorChange(Color c);

        ///<summary>
        ///called when the current (pencil) tool is 
        ///modified 
        ///</summary>
        void OnToolChange(QBButton.ButtonState bs);
    }

}
