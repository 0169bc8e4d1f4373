/*
 * Shows a sample page whose subscribe button asks PageManager to leave the book engine with the
 * "BuyFullBook" request.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightSample : MonoBehaviour, AUButtonListener, AUSceneListener
	{
		private AUButton _subscribeButton;
		
		private void Awake()
		{			
			_subscribeButton = GameObject.Find("1_sample_page_subscribe_button").GetComponent<AUButton>();
		}
		
		
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
		}
		
		public void OnSceneWillChange(AUScene scene)
		{}
		
		
		public void OnButtonUp(AUButton button)
		{
			if(button == _subscribeButton)
			{
				Debug.Log ("call subscribe");
				PageManager.Instance.OnBookEngineExit("BuyFullBook");
			}
		}
		public void OnButtonDown(AUButton button){}
	}
}
