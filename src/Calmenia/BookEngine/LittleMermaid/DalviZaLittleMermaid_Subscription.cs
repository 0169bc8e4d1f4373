/*
 * Leaves the book engine with "BuyFullBook" when the subscribe button is released; presses do
 * nothing.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Subscription : MonoBehaviour,AUButtonListener
	{
		AUButton		_subscribe_button;

		void Awake()
		{
			_subscribe_button = GameObject.Find("_1_subscribe_button").GetComponent<AUButton>();
		
					
		}
		
		/// <summary>
		/// Only the button found in Awake reacts; other buttons are ignored.
		/// </summary>
		public void OnButtonUp(AUButton button)
		{
			if(button == _subscribe_button)		// subscribe
			{
				Debug.Log("call subscribe");
				
				// change to store engine
				PageManager.Instance.OnBookEngineExit("BuyFullBook");
			}
		}
		
		public void OnButtonDown(AUButton button)
		{
		}
	}
}
