/*
 * Sample page that sends the reader to buy the full book when its subscribe button is released.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    public class BrimeNiaSample : MonoBehaviour, AUButtonListener
	{
		AUButton 			_subscribeButton		= null;
		
		void Awake ()
		{
			_subscribeButton = GameObject.Find("1_sample_page_subscribe_button").GetComponent<AUButton>();
		}
		
		public void OnButtonUp( AUButton button )
		{
			// Only releases of the button found in Awake are acted on.
			if(button == _subscribeButton)
			{
				Debug.Log("call subscribe");
				PageManager.Instance.OnBookEngineExit("BuyFullBook");
			}
		}
		public void OnButtonDown( AUButton button ){}
	}
}
