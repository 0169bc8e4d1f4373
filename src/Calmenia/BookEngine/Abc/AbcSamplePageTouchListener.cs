/*
 * Detects swipes over the sample page and turns pages through the scroll bar; its subscribe button
 * leaves the book engine. Start looks up the page flipper, the about panel and the scroll bar by
 * name, then creates a listening layer over the page. Touch began records a start point and time.
 * Touch ended turns one page if the gesture was quick and long enough.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Abc
{
	public class AbcSamplePageTouchListener : MonoBehaviour, AUButtonListener, AUTouchListener
	{
		private const float MOVE_LIMIT = 40f;
		private const float TIME_LIMIT = 0.5f;
		
		public AbcSlidingCard slidingCard;
		
		private AULayer _animalPageLayer;
		private AUButton _subscribeButton;
		
		private AbcFlipPage _flipPage;
		private AbcAboutFendedex _aboutFendedex;
		private AbcScrollBar _scrollBar;
		
		private AULayer 	_flipLayer;
		
		private Vector2 _initialWorldPos;
		private float _touchBeganTime;

		private void Start ()
		{
			_animalPageLayer = GetComponent<AULayer>();
			
			GameObject go = GameObject.Find("Flipping Pages/Flipping Page");
			if(go){
				_flipPage = go.GetComponent<AbcFlipPage>();
			}
			
			go = GameObject.Find("_9_about_fendedex");
			if(go){
				_aboutFendedex = go.GetComponent<AbcAboutFendedex>();
			}
			
			go = GameObject.Find("_2_nav_bar_parent/_1_nav_bar_scroll");
			if(go){
				_scrollBar = go.GetComponent<AbcScrollBar>();
			}
			
			go = new GameObject("Flip Layer");
			_flipLayer = go.AddComponent<AULayer>();
			_flipLayer.parent = _animalPageLayer;
			_flipLayer.position = new Vector2(0, 0);
			// The flip layer is 100 units wider than the page layer it is parented to.
			_flipLayer.size = _animalPageLayer.size + new Vector2(100, 0);
			_flipLayer.AddListener(this);

			_subscribeButton = GameObject.Find("_2_page_sample_subscribe_button").GetComponent<AUButton>();
		}
			
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt){
			if(_flipPage && _flipPage.shouldNotSlide){
				return true;
			}
			
			// && binds tighter than ||, so the region is (x > 500 and 240 < y < 330) or x > 570.
			// In that region a start is recorded only when y < 100. Otherwise _initialWorldPos and
			// _touchBeganTime keep their earlier values.
			if(evt.pos.x > 500 && (evt.pos.y > 240 && evt.pos.y < 330) || evt.pos.x > 570){
				if(evt.pos.y < 100)
				{
					_initialWorldPos = layer.LocalToWorld(evt.pos);
					_touchBeganTime = Time.realtimeSinceStartup;
				}
				return false;
			}
			
			
			_initialWorldPos = layer.LocalToWorld(evt.pos);
			_touchBeganTime = Time.realtimeSinceStartup;
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt){
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			// Swipes are ignored while a page flips or transitions, or while the about panel
			// animates or is shown.
			if(_flipPage.isFlipping || _flipPage.isTransitioning || _aboutFendedex.isPlayingAnim || _aboutFendedex.isShown)
			{
				return false;
			}
			
			// A touch that lasts more than 0.5 s is not a swipe. One that began at 10.0 s and
			// ended at 10.6 s turns no page.
			if(Time.realtimeSinceStartup - _touchBeganTime > TIME_LIMIT)
			{
				return false;
			}
						
			// Moves shorter than 40 world units count as taps and turn no page.
			if(Vector2.Distance(layer.LocalToWorld(evt.pos), _initialWorldPos) < MOVE_LIMIT)
			{
			}
			else 
			{
				if(layer.LocalToWorld(evt.pos).x > _initialWorldPos.x){
					// A rightward swipe goes back one page only if it started left of local x 570.
					if(layer.WorldToLocal(_initialWorldPos).x < 570){
						_scrollBar.GoToPage(_flipPage.curPageIndex - 1);
					}
				}
				else if(layer.LocalToWorld(evt.pos).x < _initialWorldPos.x){
 					// A leftward swipe goes forward one page unless curPageIndex is 25.
 					if(_flipPage.curPageIndex != 25){
 						_scrollBar.GoToPage(_flipPage.curPageIndex + 1);
					}
				}
			}
			
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt){

		}
		
		public void OnButtonDown(AUButton button){
		}
		
		public void OnButtonUp(AUButton button){
			if(button == _subscribeButton){
				Debug.Log("Subscribe!!!");
				
				AbcSampleModeHelper.Reset();
				
				AbcBookEngineArgs abcArgs = GameObject.Find("AbcBookEngineArgsHolder").GetComponent<AbcBookEngineArgs>();
				
				if (abcArgs.BookEngineClient != null) {
						abcArgs.BookEngineClient.OnBookEngineActiveChanged(false);
						abcArgs.BookEngineClient.AddAnalyticsEvent ("bookClose",new Dictionary<string, string> ());
						// Destroy is deferred until the end of the frame, so abcArgs can still be
						// used for OnExit after the holder is destroyed.
						GameObject.Destroy(GameObject.Find("AbcBookEngineArgsHolder"));

						AUAssetLoader.UnLoadAllAssetBundles(AUAssetLoader.LevelAssetBundleURL, AUAssetLoader.PrefabAssetBundleURL, 1);

						abcArgs.BookEngineClient.OnExit("BuyFullBook");						
				}	
				
			}
		}

		private void Update ()
		{
		
		}
	}
}
