/*
 * Handles the sample page's subscribe button: on release, it logs and asks PageManager to exit the
 * book engine with "BuyFullBook".
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDaySample : MonoBehaviour, 
	                                      AUButtonListener,
	                                      AUSceneListener
	{
		private AUButton _subscribeButton;
	
		void Awake()
		{
			_subscribeButton = GameObject.Find("1_sample_page_subscribe_button").GetComponent<AUButton>();
		}
	
		public void OnSceneTransitionEnded(AUScene scene)
		{
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
		}
		
		/// <summary>
		/// Only the release of the subscribe button acts; presses and scene events are ignored.
		/// </summary>
		public void OnButtonUp(AUButton button)
		{
			if (button == _subscribeButton)
			{
				Debug.Log("call subscribe");
				PageManager.Instance.OnBookEngineExit("BuyFullBook");
			}
		}
		
		public void OnButtonDown(AUButton button)
		{			
		}
	}
}
