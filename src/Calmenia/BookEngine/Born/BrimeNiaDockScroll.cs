/*
 * Scrolls the dock's page strip vertically through a touch-driven state machine, snapping to
 * 24-unit page steps, and starts a scene change after the strip rests on a new page for two
 * seconds. Touch moves the layer through the AUMovable base while Update measures velocity. On
 * release, momentum decays and then either snaps to the nearest page or, when out of bounds,
 * bounces back. When a snap or bounce ends, OnBasicAnimEnded arms a timer, and Update then changes
 * scene at once, hands pages 13 and 14 to their shared scene, or asks the transition listener to
 * prepare. RunTransition plays departure and landing videos whose completion calls ChangeScene.
 */
using System;
using UnityEngine;
using Calmenia.XMLRPC;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {

public class BrimeNiaDockScroll : AUMovable, AUBasicAnimListener, AUVideoSpriteListener {

	#region Enum
	public enum State {
		None,		// No touch, still
		Held,		// Touch held, may or may not be moving
		Momentum,	// No touch, but still moving
		Bounce,		// No touch, moving to boundary
		Snap,		// No touch, moving to grid position
	}
	#endregion
	
	#region Constants	
	/// <summary>
	/// Per-frame velocity multipliers in momentum: 0.9 inside bounds and 0.2 once out of bounds, so
	/// overshoot dies within a few frames.
	/// </summary>
	private	const float	FRICTION_IN			= 0.9f;
	private	const float FRICTION_OUT		= 0.2f;
	/// <summary>
	/// Momentum ends below these speeds: under 200 out of bounds a bounce starts, under 50 in
	/// bounds a snap starts.
	/// </summary>
	private const float BOUNCE_THRESHOLD	= 200f;
	private	const float STOP_THRESHOLD		= 50f;
	private const float BOUNCE_DURATION		= 0.2f;
	/// <summary>
	/// Highest allowed bottom edge, 16 pages of 24, matching the last page index 16.
	/// </summary>
	private	const float BOUNCE_SIZE			= 384f;
 	private const float	PAGE_SPACING			= 24f;
	private const float NUM_PAGES				= 17f;
	/// <summary>
	/// Band of touch y that may start a drag on the strip itself; both limits shift down by the
	/// layer's y position.
	/// </summary>
	private	const float	TOUCH_UPPER_BOUND		= 476f;
	private	const float	TOUCH_LOWER_BOUND		= 336f;
	private	const float	SCENE_CHANGE_DELAY		= 2f;
	private	const float	TIMER_OFF				= -1f;
	#endregion
	
	#region Private Fields
	State						_state	= State.None;
	Vector2						_previousCenter;
	Vector2						_velocity;
	Vector2						_contentSize;
	AUBasicAnim<Vector2>		_bounceAnim	= new AUBasicAnim<Vector2>();
	AUBasicAnim<Vector2>		_snapAnim	= new AUBasicAnim<Vector2>();
	List<int>					_fingerIds	= new List<int>();
	int							_initPage;
	int							_currentPage;
	BrimeNiaDockScrollListener	_listener = null;
	BrimeNiaPageTransitionListener _pg_trans_listener = null;
	/// <summary>
	/// Scene-change timer, set when a snap or bounce lands on a new page and read by Update while
	/// idle.
	/// </summary>
	float						_startTime	= TIMER_OFF;
	
	AUVideoSprite				_sceneDepartChangeVideo;
	AUVideoSprite				_sceneLandChangeVideo;
	#endregion
	
	#region Public API	
	public new bool horizontalEnabled {
		get { return base.horizontalEnabled; }
		set { base.horizontalEnabled = value; }
	}
	
	public new bool verticalEnabled {
		get { return base.verticalEnabled; }
		set { base.verticalEnabled = value; }
	}
	
	public State state {
		get { return _state; }
	}
	
	public BrimeNiaPageTransitionListener transitionListener {
		get { return _pg_trans_listener; }
		set { _pg_trans_listener = value; }
	}
	
	/* Scroll Dock */ 	
	public void ScrollUp() {
		// Ignored unless idle, so presses during a drag, momentum, bounce or snap do nothing.
		if (_state != State.None) {
			return;
		}
		
		// Reset timer
		_startTime = TIMER_OFF;
		
		float currBottom = _layer.center.y - _contentSize.y / 2f;		
		// Example: a bottom edge at 360 (page 15) moves to 384; at 384 the next step would pass
		// BOUNCE_SIZE, so nothing happens.
		if (currBottom + PAGE_SPACING > BOUNCE_SIZE) {
			return;
		}
			
		_snapAnim.fromValue = _layer.center;
		float yPos = _layer.center.y + PAGE_SPACING;
		_snapAnim.toValue = new Vector2(_layer.center.x, yPos);
		_state = State.Snap;
		_snapAnim.Play(false);
	}
	
	public void ScrollDown() {
		if (_state != State.None) {
			return;
		}
		
		// Reset timer
		_startTime = TIMER_OFF;

		float currBottom = _layer.center.y - _contentSize.y / 2f;
		Debug.Log("bottom = " + currBottom);
		if (currBottom - PAGE_SPACING < 0) {
			return;
		}
			
		_snapAnim.fromValue = _layer.center;
		float yPos = _layer.center.y - PAGE_SPACING;
		_snapAnim.toValue = new Vector2(_layer.center.x, yPos);
		_state = State.Snap;
		_snapAnim.Play(false);
	}

	/* Scroll To Page – 0 ~ 16 */
	public void ScrollToPage(int index) {
		// Runs without checking the state. Example: index 20 clamps to 16, giving a centre y of
		// 384 plus half the content height.
		int newPage = Mathf.Clamp(index, 0, 16);		
		float yPos = newPage * PAGE_SPACING + _contentSize.y / 2f;
		_snapAnim.fromValue = _layer.center;
		_snapAnim.toValue = new Vector2(_layer.center.x, yPos);
		_state = State.Snap;
		_snapAnim.Play(false);
	}
	
	public void SetListener(BrimeNiaDockScrollListener listener) {
		_listener = listener;
	}
	
	public void SetInitPage(int page) {
		_initPage = page;
		_currentPage = Mathf.Clamp(_initPage, 0, 16);
		if (_layer != null) {
			_layer.position = new Vector2(_layer.position.x, _currentPage * PAGE_SPACING);
		}
	}
	#endregion
	
	#region Input Handling
	public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
		if (!enabled) {
			return false;
		}
		// Touches are refused while an animation moves the layer, so a drag cannot compete with a
		// bounce or snap.
		if (_state == State.Bounce || _state == State.Snap) {
			return false;
		} 
		if (layer == _layer) {
			// Example: with the layer at y 48 only touches with y from 288 to 428 start a drag;
			// touches on other layers skip this check.
			if (evt.pos.y < TOUCH_LOWER_BOUND - _layer.position.y || evt.pos.y > TOUCH_UPPER_BOUND - _layer.position.y) {
				return false;
			}
		}
						
		base.OnLayerTouchBegan(layer, evt);
		
		// Only tracked fingers are passed on by the move and end handlers.
		_fingerIds.Add(evt.fingerId);
		_state = State.Held;
		_previousCenter = _layer.center;
		return false;
	}
	
	public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {		
		if (!enabled) {
			return false;
		}
		if (!_fingerIds.Contains(evt.fingerId)) {
			return false;
		}
		
		base.OnLayerTouchMoved(layer, evt);
		return false;
	}
	
	public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
		if (!enabled) {
			return false;
		}
		if (!_fingerIds.Contains(evt.fingerId)) {
			return false;
		}
		
		base.OnLayerTouchEnded(layer, evt);		
		_fingerIds.Remove(evt.fingerId);
		
		// Momentum starts only when the last tracked finger lifts; the content size is recomputed
		// so the bounds checks use the current size.
		if (_fingerIds.Count == 0) {
			_state = State.Momentum;
			CalculateContentSize();
		}
		return false;
	}
	
	public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		OnLayerTouchEnded(layer, evt);
	}
	#endregion
	
	#region Animation Listener
	public void OnBasicAnimEnded(AUBasicAnim anim) {
		// Every animation end returns to idle, which lets ScrollUp, ScrollDown and new drags
		// proceed.
		_state = BrimeNiaDockScroll.State.None;
		if (anim == _snapAnim || anim == _bounceAnim) {
			// The page is rounded to the nearest grid position, so float error cannot drop it a page.
			int newPage = Mathf.RoundToInt((_layer.center.y - _contentSize.y / 2) / PAGE_SPACING);			
			// Landing back on the current page clears the timer and so cancels a pending change;
			// page 0 in the sample version arms it even when unchanged.
			if (_currentPage != newPage || (newPage == 0 && PageManager.Instance.isSampleVersion()) ) {
				_startTime = Time.time;
			}
			else {
				_startTime = TIMER_OFF;
			}
		}
	}
	#endregion
	
	#region VideoSprite Listener
	IEnumerator ShowLandVideoWithDelay(float delay) {
		yield return new WaitForSeconds(delay);
		_sceneDepartChangeVideo.renderer.enabled = false;
		_sceneLandChangeVideo.renderer.enabled = true;
		// Only the departure AUVideoSprite component is destroyed here; its GameObject remains
		// until ResetVideoSprites.
		DestroyImmediate(_sceneDepartChangeVideo);
	}
	
	public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) {
		int newPage = Mathf.RoundToInt((_layer.center.y - _contentSize.y / 2) / PAGE_SPACING);			
		
		// When the departure clip finishes, the landing clip starts and the visible renderer
		// switches to it 0.2 seconds later.
		if (videoName.Equals(PageManager.Instance.DepartureVideoName(_currentPage))) {
			_sceneLandChangeVideo.Play(false);
			StartCoroutine(ShowLandVideoWithDelay(0.2f));
		} else if (videoName.Equals(PageManager.Instance.LandingVideoName(newPage))) {
			Debug.Log("Changing scene!");
			ChangeScene(newPage);
		}
	}	
	#endregion
	
	#region Monobehaviour
	protected override void Start() {
		base.Start();
		
		// Both animations last 0.2 seconds, ease in and out and write the layer centre; this
		// component listens to both, so each end reaches OnBasicAnimEnded.
		_bounceAnim.duration = BOUNCE_DURATION;
		_bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
		_bounceAnim.AddTarget( delegate (Vector2 val) { _layer.center = val; } );
		_bounceAnim.AddListener(this);
		
		_snapAnim.duration = BOUNCE_DURATION;
		_snapAnim.easingFunc = AUBasicAnim.EaseInOut;
		_snapAnim.AddTarget( delegate (Vector2 val) { _layer.center = val; } );
		_snapAnim.AddListener(this);
		
		CalculateContentSize();
		
		_currentPage = Mathf.Clamp(_initPage, 0, 16);
		// Page p sets the layer's y position to p times 24, the same mapping SetInitPage uses.
		_layer.position = new Vector2(_layer.position.x, _currentPage * PAGE_SPACING);
	}
	
	protected override void OnDisable() {
		base.OnDisable();
		_fingerIds.Clear();
	}
	
	private void Update() {
		// Animations
		_bounceAnim.Update();
		_snapAnim.Update();
		
		// Velocity
		if (_state == State.Held) {
			// Velocity is the centre's movement since the previous frame per second, carried into
			// momentum on release.
			_velocity = (_layer.center - _previousCenter) / Time.deltaTime;
			_previousCenter = _layer.center;
		}
		else if (_state == State.Momentum) {
			_layer.position += _velocity * Time.deltaTime;
			if (!OutOfBoundary()) {
				// Example: 1000 per second inside bounds shrinks by 0.9 each frame and falls under
				// 50 after 29 frames.
				_velocity *= FRICTION_IN;
				if (_velocity.magnitude < STOP_THRESHOLD) {
					_velocity = Vector2.zero;
					_snapAnim.fromValue = _layer.center;
					// Example: a bottom edge at 70 gives 2.92, rounded to page 3, so the snap
					// brings the bottom to 72.
					float currPage = Mathf.Clamp( Mathf.Round((_layer.center.y - _contentSize.y / 2f) / PAGE_SPACING), 0, 16 );
					float yPos = currPage * PAGE_SPACING + _contentSize.y / 2f;
					_snapAnim.toValue = new Vector2(_layer.center.x, yPos);
					_state = State.Snap;
					_snapAnim.Play(false);
				}
			}
			else {
				// Example: 1000 per second out of bounds becomes 200, not yet under 200, then 40,
				// so the bounce starts on the second frame.
				_velocity *= FRICTION_OUT;
				if (_velocity.magnitude < BOUNCE_THRESHOLD) {
					_velocity = Vector2.zero;
					_state = State.Bounce;
					PrepareForBounce();	
				}
			}
		}
		else if (_state == State.None) {
			if (_startTime != TIMER_OFF) {
            	if (Time.time - _startTime >= SCENE_CHANGE_DELAY) {	// timeout
					_startTime = TIMER_OFF;
					int newPage = Mathf.RoundToInt((_layer.center.y - _contentSize.y / 2) / PAGE_SPACING);
					
					// Cancel the following events
					BrimeNiaDock dock = transform.parent.gameObject.GetComponent<BrimeNiaDock>();
					// Dock touch is disabled before any branch; only the 13 and 14 branch turns it
					// back on here.
					dock.DisableTouch();

					// Change Scene					
					if (newPage == 0 || (_currentPage == 0 && !PageManager.Instance.isSampleVersion()) || (_currentPage == 0 && PageManager.Instance.isSampleVersion() && newPage <= 3)) {
						ChangeScene(newPage);
					} else if (PageManager.Instance.isSampleVersion() && newPage>3) {
						BornScene.ChangeScene("BrimeNiaSample");
					} else if (_currentPage == 14 && newPage == 13 || _currentPage == 13 && newPage == 14) {
						BrimeNiaPage14 sceneBrimeNiaPage14 = 
							GameObject.Find("Scene").GetComponent<BrimeNiaPage14>();
						if (sceneBrimeNiaPage14 != null) {
							sceneBrimeNiaPage14.GoToPage(newPage); 
							_currentPage = newPage; 
							dock.EnableTouch();
						}
					} else {
						if (_currentPage == 16) {
							// stop sound for Page 16, in case the scene changes manually
							GameObject.Find("Scene").GetComponent<BrimeNiaPage16>().instrument01_audio_source.Stop();
							GameObject.Find("Scene").GetComponent<BrimeNiaPage16>().instrument02_audio_source.Stop();
						}
						
						if (_pg_trans_listener != null) {
							// All remaining moves only notify the transition listener; no scene is
							// changed here.
							_pg_trans_listener.transitionPrepared(newPage);
						}
					}					
				}
            }
		}
	}
	#endregion
	#region Private Methods
	
	IEnumerator PlayVideo() {
		_sceneDepartChangeVideo.Play(false);
		yield return null;
	}

	public void ResetVideoSprites() {
		if (GameObject.Find("SceneChangeDepartVideoSprite") != null) {
			DestroyImmediate(GameObject.Find("SceneChangeDepartVideoSprite"));
		}
		if (GameObject.Find("SceneChangeLandVideoSprite") != null) {
			DestroyImmediate(GameObject.Find("SceneChangeLandVideoSprite"));
		}
	}

	public void RunTransition(int targetIdx) {
		// Cancel the following events 
		BrimeNiaDock dock = transform.parent.gameObject.GetComponent<BrimeNiaDock>();
		dock.DisableTouch();
		
		// Both sprites sit under the main camera at the same local spot, offset by half the 1366
		// by 768 video size, at a tenth of the clip range in z; the landing one stays hidden until
		// ShowLandVideoWithDelay.
		GameObject sceneDepartChangeVideoSprite = new GameObject("SceneChangeDepartVideoSprite");
		_sceneDepartChangeVideo = sceneDepartChangeVideoSprite.AddComponent<AUVideoSprite>();
		_sceneDepartChangeVideo.AddListener(this);
		GameObject cameraObject = Camera.main.gameObject;
		sceneDepartChangeVideoSprite.transform.parent = cameraObject.transform;
		float nearPlaneDist = cameraObject.camera.near;
		float farPlaneDist = cameraObject.camera.far;
		sceneDepartChangeVideoSprite.GetComponent<AULayer>().manualZ = true;
		sceneDepartChangeVideoSprite.transform.localPosition = new Vector3(-683, -384, (farPlaneDist - nearPlaneDist) / 10);
		_sceneDepartChangeVideo.Load(PageManager.Instance.DepartureVideoName(_currentPage), 1366, 768);
		
		GameObject sceneLandChangeVideoSprite = new GameObject("SceneChangeLandVideoSprite");
		_sceneLandChangeVideo = sceneLandChangeVideoSprite.AddComponent<AUVideoSprite>();
		_sceneLandChangeVideo.AddListener(this);
		sceneLandChangeVideoSprite.transform.parent = cameraObject.transform;
		sceneLandChangeVideoSprite.GetComponent<AULayer>().manualZ = true;
		sceneLandChangeVideoSprite.transform.localPosition = new Vector3(-683, -384, (farPlaneDist - nearPlaneDist) / 10);
		_sceneLandChangeVideo.Load(PageManager.Instance.LandingVideoName(targetIdx), 1366, 768);
		_sceneLandChangeVideo.renderer.enabled = false;
		 
		StartCoroutine(PlayVideo());

		if (_pg_trans_listener != null) {
			_pg_trans_listener.transitionStarted();
		}
	}
	
	private void ChangeScene(int index) {
		// Remove dock on switch
		GameObject dockPrefab = GameObject.Find("BrimeNiaDockPrefab(Clone)");
		if (dockPrefab != null) {
			Debug.Log("Remove dock from parent");
			dockPrefab.transform.parent = null;
		}
	
		// The listener sees the requested index, 13 included, before the remap below.
		_currentPage = index;
		if (_listener != null) {
			_listener.OnPageChanged(_currentPage);
		}
		
		if (index == 0) {
			BornScene.ChangeScene( PageManager.Instance.NameOfPage(index) );
		}
		else {
			// Page 13 loads the scene named for page 14.
			if (index == 13) {
				index = 14;
			}
			BornScene.ChangeSceneFromEmptyScene( PageManager.Instance.NameOfPage(index), true );
		}
		
	}
	
	private bool OutOfBoundary() {
		AULayer parent = _layer.parent;
		// Without a parent layer nothing counts as out of bounds, so PrepareForBounce, reached
		// only after this returns true, always has a parent.
		if (!parent) {
			return false;
		}
		
		float left = _layer.center.x - _contentSize.x / 2f;
		float right = _layer.center.x + _contentSize.x / 2f;
		float bottom = _layer.center.y - _contentSize.y / 2f;
		float top = _layer.center.y + _contentSize.y / 2f;

		switch (parent.anchor) {
		// Horizontally the content must cover the parent; vertically only the bottom edge counts,
		// and it must stay within 0 to BOUNCE_SIZE.
		case AULayer.Anchor.BottomLeft:
			if (left > 0) {
				return true;	// Left
			} 
			if (right < parent.size.x) {
				return true;	// Right
			}
			if (bottom < 0) {	// Top
				return true;
			}
			if (bottom > BOUNCE_SIZE) {	// Bottom
				return true;
			}
			break;
		// Here the content must cover the parent on all four sides, measured from the parent's
		// centre.
		case AULayer.Anchor.Center:
			if (left > -parent.size.x / 2f) {
				return true;	// Left
			}
			if (right < parent.size.x / 2f) {
				return true;	// Right
			} 
			if (bottom > -parent.size.y / 2f) {	// Top
				return true;
			}
			if (top < parent.size.y / 2f) {	// Bottom
				return true;
			}
			break;
		}
		
		return false;	
	}
		
	private void CalculateContentSize() {
		// Box around the rotated, scaled layer: at 0 degrees width and height are size times
		// scale, and at 90 degrees they swap.
		float width = 
			Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x +
			Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;

		float height = 
			Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x +
			Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;

		_contentSize = new Vector2(width, height);
	}
	
	private void PrepareForBounce() {
		_bounceAnim.fromValue = _layer.center;
		float left = _layer.center.x - _contentSize.x / 2f;
		float right = _layer.center.x + _contentSize.x / 2f;
		float bottom = _layer.center.y - _contentSize.y / 2f;
		float top = _layer.center.y + _contentSize.y / 2f;
		
		float posX = 0, posY = 0;
		
		AULayer parent = _layer.parent;		
		switch (parent.anchor) {
		case AULayer.Anchor.BottomLeft:
			// X
			if (_contentSize.x < parent.size.x) {
				posX = parent.size.x / 2f;
			}
			else if (left > 0) {
				posX = _contentSize.x / 2f;
			}
			else if (right < parent.size.x) {
				posX = parent.size.x - _contentSize.x / 2f;
			}
			else {
				posX = _layer.center.x;
			}
			// Y
			if (_contentSize.y < parent.size.y) {
				posY = parent.size.y / 2f;
			}
			else if (bottom < 0) {
				posY = _contentSize.y / 2f;
			}
			else if (bottom > BOUNCE_SIZE) {
				posY = _contentSize.y / 2f + BOUNCE_SIZE;
			}
			else {
				posY = _layer.center.y;
			}
			break;
		case AULayer.Anchor.Center:
			// X
			if (_contentSize.x < parent.size.x) {
				posX = 0;
			}
			else if (left > -parent.size.x / 2f) {
				posX = -parent.size.x / 2f + _contentSize.x / 2f;
			}
			else if (right < parent.size.x / 2f) {
				posX = parent.size.x / 2f - _contentSize.x / 2f;
			}
			else {
				posX = _layer.center.x;
			}
			// Y
			if (_contentSize.y < parent.size.y) {
				posY = 0;
			}
			else if (bottom > -parent.size.y / 2f) {
				posY = -parent.size.y / 2f + _contentSize.y / 2f;
			}
			else if (top < parent.size.y / 2f) {
				posY = parent.size.y / 2f - _contentSize.y / 2f;
			}
			else {
				posY = _layer.center.y;
			}
			break;			
		}
		
		_bounceAnim.toValue = new Vector2(posX, posY);
		_bounceAnim.Play(true);
	}
	#endregion
}

} // namespace Calmenia.BookEngine.Born
