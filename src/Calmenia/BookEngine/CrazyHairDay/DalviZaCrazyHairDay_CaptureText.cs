/*
 * Captures text through Unity's on-screen keyboard, with the native input field hidden, and
 * reports it to one listener. InitKeyboard opens a keyboard or reuses the open one, seeding it
 * with the stored text. Update then polls every frame: it forwards length changes through
 * OnInputUpdated and, once the keyboard is done, canceled or inactive, calls DeInitKeyboard. That
 * call reports the final text through OnInputDone and drops the keyboard. SetListener must be
 * called before the keyboard finishes, or only an error is logged.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class DalviZaCrazyHairDay_CaptureText : MonoBehaviour 
    {
        private string mEnteredText = string.Empty;

        private ICHDCaptureText mListener;

        private bool mIsDebugMode = false;

        private TouchScreenKeyboard mKeyboard;

        public bool InitKeyboard()
        {
          // Reopens with the last stored text, which is the previous session's final text or a
          // value from SetEnteredText.
          return InitKeyboard(mEnteredText);                            
        }

        public bool InitKeyboard(string text)
        {
            if (mIsDebugMode)
            {
                Debug.Log("Starting key board with text :" + text + ":");
            }
            mEnteredText = text;
            if (mKeyboard == null)
            {
                TouchScreenKeyboard.hideInput = true;
                // The keyboard opens empty and is seeded with text on the next line.
                mKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, true, false, false, string.Empty);
                mKeyboard.text = mEnteredText;
            }
            else
            {
                mKeyboard.text = mEnteredText;
                Debug.LogError("Updated the mKeyboard.text from mEnteredText");
            }
            if (mKeyboard == null)
            {
                Debug.LogError("InitKeyboard() failed = " + mKeyboard);
                return false;
            }

            return true;
        }

        public void DeInitKeyboard()
        {
            if (mIsDebugMode)
            {
                Debug.Log("Deiniting the keyboard");
            }
            if (mKeyboard == null)
            {
                if (mIsDebugMode)
                {
                    Debug.Log("DeInitKeyboard: Nothign to do.");
                }
                return;
            }

            // The final text is read before the keyboard is released, so even a canceled session
            // reports its text as done.
            mEnteredText = mKeyboard.text;
            if (mListener != null)
            {
                mListener.OnInputDone(mEnteredText);
            }
            else
            {
                Debug.LogError("KeyBoard invoked and done, but not listener set.");
            }

            mKeyboard.active = false;
            // Clearing the reference makes IsKeyboardEnable false and stops Update polling.
            mKeyboard = null;
        }

        public bool IsKeyboardEnable()
        {
            return mKeyboard != null;
        }

        #region Unity Overidden Methods

        void OnGUI()
        {

        }

        void Start()
        {

        }

        void Update()
        {
            if (mKeyboard == null)
                return;

            // Only the lengths are compared, so a same-length edit such as "cat" to "cot" is not
            // forwarded until the length changes.
            if (mEnteredText.Length != mKeyboard.text.Length)
            {
                mEnteredText = mKeyboard.text;
                if (mListener != null)
                {
                    mListener.OnInputUpdated(mEnteredText);
                }
            }

            if (mKeyboard.done || mKeyboard.wasCanceled || !mKeyboard.active)
            {
                DeInitKeyboard();
            }
        }
        #endregion
        public void SetListener(ICHDCaptureText listener)
        {
            mListener = listener;
        }

        public void SetEnteredText(string text )
        {
            // The text is stored even when no keyboard is open, so a later argument-less
            // InitKeyboard starts with it.
            mEnteredText = text;
            if (mKeyboard != null)
            {
                if (mIsDebugMode)
                {
                    Debug.Log("Setting the text to:" + text);
                }
                mKeyboard.text = text;
            }
        }
    }
}
