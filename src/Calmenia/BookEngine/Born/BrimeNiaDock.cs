/*
 * Drives a dock of 17 page thumbnails that magnify around the scroll position, with up, down and
 * home buttons, and dims the dock after it sits idle. Start finds its parts by name and registers
 * as listener of the scroll component, which reports page changes through OnPageChanged. Each
 * frame UpdateDock restyles the thumbnails from the scroll layer's y. An idle timer, restarted by
 * buttons and touches, fades the dock to 0.3 opacity after 10 seconds, and a release or touch on
 * the dimmed dock fades it back first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {
	public class BrimeNiaDock : MonoBehaviour, AUButtonListener, AUTouchListener, BrimeNiaDockScrollListener {
	
		private const int	_NUM_PAGES				= 17;
		/// <summary>
		/// Must equal PAGE_SPACING in BrimeNiaDockScroll, because UpdateDock divides the scroll
		/// layer's y by it to get a fractional page index.
		/// </summary>
		private const float	_PAGE_GAP				= 24f;
		private const float	_PAGE_DEFAULT_SCALE		= 0.72f;
		/// <summary>
		/// Thumbnails more than two pages from the scroll position keep this scale, opacity and
		/// depth offset, so they are hidden.
		/// </summary>
		private const float	_PAGE_DEFAULT_OPACITY	= 0f;
		private const float	_PAGE_DEFAULT_DEPTH		= -1f;
		private const float _DOCK_TIMEOUT			= 10f;	
		/// <summary>
		/// Sentinel value for _startTime meaning the idle timer is stopped; Update only counts
		/// while _startTime holds a real time.
		/// </summary>
		private const float _TIMER_OFF				= -1f;
		private const float _FADEOUT_OPACITY		= 0.3f;
		private const float _FADEIN_OPACITY			= 1f;
		private const float _FADE_DURATION			= 0.5f;
		
		private int 				_currentPage;
		private AULayer				_scrollLayer;
		private AULayer				_layer;
		private AUButton			_upButton;
		private AUButton			_downButton;
		private AUButton			_homeButton;
		private BrimeNiaDockScroll		_dockScroll;

		private List<AULayer>		_pagesLayer	= new List<AULayer>();
		
		private float				_startTime	= _TIMER_OFF;

		private AUBasicAnim<float>	_fadeAnim;
		
		public BrimeNiaDock()
		   : base() 
		{
		}
		
		private void Start() {
			_scrollLayer	= GameObject.Find("_01_ScrollLayer").GetComponent<AULayer>(); 
			_dockScroll		= _scrollLayer.GetComponent<BrimeNiaDockScroll>();
			// Passes on any page given to SetInitPage before Start ran, since SetInitPage only
			// forwards once _dockScroll exists.
			_dockScroll.SetInitPage(_currentPage);
			_dockScroll.SetListener(this);
			
			_upButton = GameObject.Find("UpButton").GetComponent<AUButton>();
			_downButton = GameObject.Find("DownButton").GetComponent<AUButton>();
			_homeButton = GameObject.Find("DockHomeButton").GetComponent<AUButton>();
			
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
			
			_fadeAnim = new AUBasicAnim<float>();
			_fadeAnim.AddTarget(delegate (float val) { _layer.opacity = val; });
			_fadeAnim.duration = _FADE_DURATION;
			
			for (int i = 0; i < _NUM_PAGES; i++)
			{
				string 		tnName		= "Page" + i.ToString("00")+"Thumbnail";
				AULayer 	pageLayer 	= GameObject.Find(tnName).GetComponent<AULayer>();
				pageLayer.scale = new Vector2(_PAGE_DEFAULT_SCALE, _PAGE_DEFAULT_SCALE);
				pageLayer.transform.localPosition = new Vector3(pageLayer.transform.localPosition.x, pageLayer.transform.localPosition.y, _scrollLayer.transform.localPosition.z + _PAGE_DEFAULT_DEPTH);
				_pagesLayer.Add(pageLayer);
			}
			
			UpdateDock();
			
			_startTime = Time.time;
		}
		
		private void Awake() {
			// Keeps the dock across scene loads, which ChangeScene in the scroll component starts.
			DontDestroyOnLoad(this.gameObject);
		}
		
		private void UpdateDock()
		{	
			// Example: a scroll y of 60 gives page 2.5, so thumbnails 2 and 3 are both 0.5 away.
			float currPage = _scrollLayer.position.y / _PAGE_GAP;
			for (int i = 0; i < _NUM_PAGES; i++)
			{
				float newPageScale 		= _PAGE_DEFAULT_SCALE;
				float newPageAlpha 		= _PAGE_DEFAULT_OPACITY;
				float newPageZOffset	= _PAGE_DEFAULT_DEPTH;
			
				float pageDist 	        = Mathf.Abs(i - currPage);
			
				// The two linear bands meet at distance 1: scale 1 and opacity 0.95 at distance 0,
				// 0.83 and 0.4 at 1, and 0.72 and 0.1 at 2.
				if (pageDist <= 1)
				{
					newPageScale = -0.17f * pageDist + 1f;
					newPageAlpha = -0.55f * pageDist + 0.95f;
				}
				else if (pageDist > 1 && pageDist <= 2)
				{
					newPageScale = -0.11f * pageDist + 0.94f;
					newPageAlpha = -0.3f * pageDist + 0.7f;
				}
				
				if (pageDist <= 2)
				{
				 	// The z offset runs from -3 for the centred page to -1 at distance 2, the same
				 	// as the default for farther pages.
				 	newPageZOffset = pageDist - 3;
				}
			
				_pagesLayer[i].scale = new Vector2(newPageScale, newPageScale);
				_pagesLayer[i].opacity = newPageAlpha;
				_pagesLayer[i].transform.localPosition = new Vector3(_pagesLayer[i].transform.localPosition.x, _pagesLayer[i].transform.localPosition.y, _scrollLayer.transform.localPosition.z + newPageZOffset);
		
			}
		}
		
		private void Update() {
			UpdateDock();
			
			_fadeAnim.Update();
 
            // Fadeout stops the timer, so the fade starts once per idle spell and not again every
            // frame.
            if (_startTime != _TIMER_OFF) {
                if (Time.time - _startTime >= _DOCK_TIMEOUT) {
                	Fadeout();
                }
            }
		}
		
		public int CurrentPage {
			get { return _currentPage; }
		}
		
		public void SetInitPage(int pageIdx) {
			_currentPage = pageIdx;
			if (_dockScroll != null) {
				_dockScroll.SetInitPage(pageIdx);
			}
		}

		public void EnableTouch() {
			_layer.childrenTouchDisabled = false;
		}
		
		public void DisableTouch() {
			_layer.childrenTouchDisabled = true;
		}
		
		/// <summary>
		/// Press restores full opacity: for up on the button's parent layer, for down on both the
		/// button and its parent, for home on the button itself.
		/// </summary>
		public void OnButtonDown(AUButton button) {
			PageManager.Instance.OnUserActivity();
			if (button == _upButton) {
				_startTime = Time.time;
				button.transform.parent.GetComponent<AULayer>().opacity = _FADEIN_OPACITY;
			}
			else if (button == _downButton) {
				_startTime = Time.time;
				button.GetComponent<AULayer>().opacity = _FADEIN_OPACITY;
				button.transform.parent.GetComponent<AULayer>().opacity = _FADEIN_OPACITY;
			}
			else if (button == _homeButton) {
				_startTime = Time.time;
				button.GetComponent<AULayer>().opacity = _FADEIN_OPACITY;
			}
		}
		
		public void OnButtonUp(AUButton button) {
			// Any opacity other than 1 means the dock is dimmed or mid-fade, so this release only
			// fades it in and does not scroll.
			if (_layer.opacity != _FADEIN_OPACITY) {
				Fadein();
				return;
			}
		
			PageManager.Instance.OnUserActivity();
			if (button == _upButton) {
				_startTime = Time.time;
				// After acting, the button drops to 0.65, halfway between the dimmed and full
				// opacities.
				button.transform.parent.GetComponent<AULayer>().opacity = (_FADEIN_OPACITY + _FADEOUT_OPACITY) / 2;
				_dockScroll.ScrollUp();
			}
			else if (button == _downButton) {
				_startTime = Time.time;
				_dockScroll.ScrollDown();
				button.transform.parent.GetComponent<AULayer>().opacity = (_FADEIN_OPACITY + _FADEOUT_OPACITY) / 2;
			}
			else if (button == _homeButton) {
				_startTime = Time.time;
				_dockScroll.ScrollToPage(0);
				button.GetComponent<AULayer>().opacity = (_FADEIN_OPACITY + _FADEOUT_OPACITY) / 2;
			}
		}
		
		public void OnPageChanged(int index) {
			_currentPage = index;
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			PageManager.Instance.OnUserActivity();
			// Only a layer at exactly 0.3 fades in; any other touch just restarts the idle timer.
			if (layer.opacity == _FADEOUT_OPACITY) {
				Fadein();
			}
			else {
				_startTime = Time.time;
			}
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}
		
		#region Fadein / Fadeout
		/// <summary>
		/// Always animates from 0.3 to 1, whatever the current opacity, and restarts the idle
		/// timer.
		/// </summary>
		private void Fadein() {
			_startTime = Time.time;
			_fadeAnim.fromValue = _FADEOUT_OPACITY;			
			_fadeAnim.toValue = _FADEIN_OPACITY;			
			_fadeAnim.Play(true);
		}

		/// <summary>
		/// Stops the idle timer first so Update does not call this again, then fades from 1 to 0.3.
		/// </summary>
		private void Fadeout() {
			_startTime = _TIMER_OFF;
			_fadeAnim.fromValue = _FADEIN_OPACITY;
			_fadeAnim.toValue = _FADEOUT_OPACITY;
			_fadeAnim.Play(true);
		}
		#endregion		
	}

}
