/*
 * Handles a sample page. A subscribe button exits the book engine with "BuyFullBook", a right
 * swipe goes to the previous page and a left swipe to the next; up and down swipes only log.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDaySample : MonoBehaviour, AUButtonListener, AUSwipeListener
	{	
		private AUButton _subscribeButton;

		void Awake ()
		{	
			// A missing button object makes Awake throw at this GetComponent call.
			_subscribeButton = GameObject.Find("_2_sample_page_subscribe_button").GetComponent<AUButton>();
		}

		#region AUButtonListener implementation
		public void OnButtonUp (AUButton button)
		{
			if (button == _subscribeButton) {
				Debug.Log("call subscribe");
				PageManager.Instance.OnBookEngineExit("BuyFullBook");
			}
		}

		public void OnButtonDown (AUButton button)
		{
		}
		#endregion

		#region AUSwipeListener implementation
		public void OnRightSwipe ()
		{
			Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe ()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		public void OnDownSwipe ()
		{
			Debug.Log("call OnDownSwipe");
		}
		
		public void OnUpSwipe ()
		{
			Debug.Log("call OnUpSwipe");
		}
		#endregion
	}
}
