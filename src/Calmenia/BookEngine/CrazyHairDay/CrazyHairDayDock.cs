/*
 * Runs the page dock: a scrolling strip of page thumbnails with a selection frame, plus next,
 * previous and home buttons. Setting currentPageIdx finds the thumbnail named "Pg" + two-digit
 * index + "Thumbnail", moves the frame onto it, updates the arrow buttons' images and tweens the
 * strip so that thumbnail is centered. During that tween the strip's drag-scroll component is
 * disabled and OnBasicAnimEnded enables it again. Button releases are routed to
 * DalviZaCrazyHairDayPageNavigationHelper. In the sample version, pages beyond the normal sample
 * count are sent to the sample page instead.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Calmenia.BookEngine.CrazyHairDay;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class CrazyHairDayDock : MonoBehaviour, AUBasicAnimListener, AUButtonListener
	{
		private const float _SLIDE_DURATION = 0.3f;
		
		private float _CENTER_X;
		private float _MIN_POS;
		private float _MAX_POS;
		
		/// <summary>
		/// Pages count from 1 here; Start passes this value through the setter so the dock opens on
		/// it.
		/// </summary>
		private int _currentPageIdx = 1;
		private AULayer _selectionFrame;
		private AULayer _contentLayer;
		
		private CrazyHairDayDockButton _nextButton;
		private CrazyHairDayDockButton _previousButton;
		
		private AUBasicAnim<Vector2> _slideAnim;
		
		#region Properties
		/// <summary>
		/// Example: index 3 looks up "Pg03Thumbnail". If no such object exists, the index is stored
		/// but the frame, buttons and strip stay where they were.
		/// </summary>
		public int currentPageIdx
		{
			get {return _currentPageIdx;}
			set 
			{
				_currentPageIdx = value;
				
				if (GameObject.Find("Pg" + _currentPageIdx.ToString("00") + "Thumbnail") == null){
					return;
				}
				
				AULayer thumbnail = GameObject.Find("Pg" + _currentPageIdx.ToString("00") + "Thumbnail").GetComponent<AULayer>();
				if (_selectionFrame != null){
					_selectionFrame.position = thumbnail.position;
				}
				if (_nextButton != null){
					_nextButton.SetPageIndex(_currentPageIdx);
				}
				if (_previousButton != null){
					_previousButton.SetPageIndex(_currentPageIdx);
				}
				
				SlideSelectionToCenter(thumbnail);
			}
		}
		#endregion
		
		void Awake()
		{
		}
		
		// Use this for initialization
		void Start () 
		{
			_selectionFrame = GameObject.Find("SelectionFrame").GetComponent<AULayer>();
			Debug.Log ("dock thumbnail:" + "Pg" + _currentPageIdx.ToString("00") + "Thumbnail");
			_selectionFrame.position = GameObject.Find("Pg" + _currentPageIdx.ToString("00") + "Thumbnail").GetComponent<AULayer>().position;
			_contentLayer = GameObject.Find("ContentLayer").GetComponent<AULayer>();
			
			AULayer clipLayer = GameObject.Find("_01_ClipLayer").GetComponent<AULayer>();
			// Example: clip width 800 and content width 2000 give a center of 400 and a lowest
			// strip x of -1200.
			_CENTER_X = clipLayer.size.x / 2;
			_MIN_POS = clipLayer.size.x - _contentLayer.size.x;
			
			_nextButton = GameObject.Find("_02_ButtonNext").GetComponent<CrazyHairDayDockButton>();
			_previousButton = GameObject.Find("_03_ButtonPrevious").GetComponent<CrazyHairDayDockButton>();

			_slideAnim = new AUBasicAnim<Vector2>();
			_slideAnim.AddTarget((Vector2 val) => {_contentLayer.position = val;});
			_slideAnim.duration = _SLIDE_DURATION;
			_slideAnim.AddListener(this);

			// Assigning through the property is what positions the frame, button images and strip
			// at startup.
			currentPageIdx = _currentPageIdx;
		}
		
		// Update is called once per frame
		void Update () 
		{
			if (_slideAnim != null)
			{
				_slideAnim.Update();
			}
		}
		
		// Implementing AUBasicAnimListener
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			if (anim == _slideAnim)
			{
				// Hands control back to drag scrolling once the centering slide has finished.
				CrazyHairDayDockScroll scroll = _contentLayer.GetComponent<CrazyHairDayDockScroll>();
				scroll.enabled = true;
			}
		}

		public void OnButtonDown (AUButton button)
		{
		}
		
		public void OnButtonUp (AUButton button)
		{
			// An inactive dock ignores every button release.
			if (!this.gameObject.activeSelf)
			{
				Debug.Log("Dock not active");
				return;
			}
			
			if (Regex.IsMatch(button.name, @"Pg\d+Thumbnail"))
			{
				bool slideRight = true;
				// Tapping the thumbnail already under the frame does nothing; the page turn slides
				// left when the frame was to the right of the tapped thumbnail.
				if (_selectionFrame.position == button.GetComponent<AULayer>().position)
				{
					return;
				}
				
				if (_selectionFrame.position.x > button.GetComponent<AULayer>().position.x)
				{
					slideRight = false;
				}
				_selectionFrame.position = button.GetComponent<AULayer>().position;
				
				SlideSelectionToCenter(button.GetComponent<AULayer>());
				
				// The first digit run in the name is the page, so "Pg07Thumbnail" gives 7.
				string pageNrStr = Regex.Match(button.name, @"\d+").Value;  
				int pageNr = Convert.ToInt32(pageNrStr);
				PageManager.Instance.OnUserActivity();
			
                // In the sample version a page past the normal sample count still moves the frame
                // there, but opens the sample page.
                if (PageManager.Instance.isSampleVersion() && pageNr > DalviZaCrazyHairDayPageNavigationHelper._NUM_NORMAL_PAGES_IN_SAMPLE) {
                     currentPageIdx = pageNr;
			        DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(DalviZaCrazyHairDayPageNavigationHelper._SAMPLE_PAGE_NAME,slideRight);
                }else{
                    DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(pageNr,slideRight);
                }
                base.audio.Play();
			}
			
			else if(button.name.Equals("_02_ButtonNext"))
			{
				Debug.Log("Next");
				
				
                PageManager.Instance.OnUserActivity();
				// The sample version steps the index through the setter, which also moves the
				// frame and slides the strip, then opens that page or the sample page once past
				// the count. The full version leaves stepping to NextPage.
				if (PageManager.Instance.isSampleVersion())
				{
					currentPageIdx++; 
					if(this._currentPageIdx>DalviZaCrazyHairDayPageNavigationHelper._NUM_NORMAL_PAGES_IN_SAMPLE){
						DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(DalviZaCrazyHairDayPageNavigationHelper._SAMPLE_PAGE_NAME,true);
					}
					else{
						DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(this._currentPageIdx,true);
					}
				}
				else
				{
					DalviZaCrazyHairDayPageNavigationHelper.NextPage();
				}
			    this.audio.Play();
			}
			
			else if(button.name.Equals("_03_ButtonPrevious"))
			{
				Debug.Log("Previous");
				PageManager.Instance.OnUserActivity();
				if (PageManager.Instance.isSampleVersion())
				{
					currentPageIdx--;
					if(this._currentPageIdx>DalviZaCrazyHairDayPageNavigationHelper._NUM_NORMAL_PAGES_IN_SAMPLE){
						DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(DalviZaCrazyHairDayPageNavigationHelper._SAMPLE_PAGE_NAME,false);
					}
					else{
						DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(this._currentPageIdx,false);
					}
				}
				else
				{
					DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
				}
				this.audio.Play();
			}else if(button.name.Equals("_04_ButtonHome"))
			{
				
				Debug.Log("Home");
				PageManager.Instance.OnUserActivity();
                // Home is page 0, entered with a leftward slide.
                DalviZaCrazyHairDayPageNavigationHelper.MoveToPage(0,false);
				this.audio.Play();
			}
		}
		
		private void SlideSelectionToCenter(AULayer targetLayer)
		{
			if (_contentLayer != null)
			{
				// New target position
				float targetPos = _CENTER_X - targetLayer.center.x;
				targetPos = Mathf.Clamp(targetPos, _MIN_POS, _MAX_POS);
				
				CrazyHairDayDockScroll scroll = _contentLayer.GetComponent<CrazyHairDayDockScroll>();
				// Drag scrolling is turned off so touches cannot move the strip during the slide.
				scroll.enabled = false;
				_slideAnim.fromValue = _contentLayer.position;
				_slideAnim.toValue = new Vector2(targetPos, _contentLayer.position.y);
				_slideAnim.Play(true);
			}
		}
		
		private void OnDestroy ()
		{
			_selectionFrame = null;
			_contentLayer = null;
			
			_nextButton = null;
			_previousButton = null;
		}
		
	}
}
