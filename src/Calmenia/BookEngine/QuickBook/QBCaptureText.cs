/*
 * Wraps the touch-screen keyboard for text entry. InitKeyboard opens a keyboard, or puts new text
 * into the one already open. Update polls it each frame and copies its text; on done or cancel it
 * drops the keyboard and passes the text to the listener. SaveAndExit does the same hand-off at
 * once, while SetTextCaptureMode(false) or a keyboard that turns inactive closes it without
 * telling the listener.
 */
using System.Runtime.CompilerServices;


using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	public class QBCaptureText : MonoBehaviour 
	{
		private IQBCaptureText mListener = null;
		private TouchScreenKeyboard  mKeyboard = null;
		private string mEnteredText = string.Empty;

		public bool InitKeyboard()
		{            
			return InitKeyboard(string.Empty);
		}

		public bool InitKeyboard(string text)
		{
			Debug.Log("Starting key board with text :" + text + ":");            
			mEnteredText = text;

			// Open is called only when no keyboard is held, so repeated calls reuse one keyboard.
			if (mKeyboard == null)
			{
				mKeyboard = TouchScreenKeyboard.Open(mEnteredText, TouchScreenKeyboardType.Default, false, true, false, false, string.Empty);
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

		private void DeInitKeyboard()
		{
			if (mKeyboard == null)
			{
				return;
			}
			mKeyboard.active = false;
			mKeyboard = null;
		}

		public bool IsKeyboardEnable()
		{
			return (mKeyboard != null);
		}

		void Start()
		{
		}

		void Update()
		{
			if (mKeyboard == null)
			{
				return;
			}

			// Copying every frame keeps the last typed text after the keyboard reference is
			// dropped.
			mEnteredText = mKeyboard.text;

			if (mKeyboard.done)
			{
				// The field is cleared before the callback, so a listener calling InitKeyboard
				// gets a new keyboard.
				mKeyboard = null;
				if(mListener != null)
				{
					mListener.OnInputDone(mEnteredText);
				}
				else
				{
					Debug.LogError("KeyBoard invoked and done, but not listener set.");
				}
			}
			else if (mKeyboard.wasCanceled)
			{
				// A cancel still reports the text captured this frame, like done.
				mKeyboard = null;
				if(mListener != null)
				{
					mListener.OnInputDone(mEnteredText);
				}
			}
			else if(mKeyboard.active == false)
			{
				DeInitKeyboard();
			}
		}

		public void SaveAndExit()
		{
			if (mKeyboard != null)
			{
				mEnteredText = mKeyboard.text;
				mKeyboard = null;
				if(mListener != null)
				{
					mListener.OnInputDone(mEnteredText);
				}
			}
		}

		public void SetTextCaptureMode(bool flag)
		{
			if (flag == false)
			{
				DeInitKeyboard();
			}
		}

		public void SetListener(IQBCaptureText listener)
		{
			mListener = listener;
		}
	}
}
