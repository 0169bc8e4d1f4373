/*
 * Turns mouse input into a FlickType each time GetFlick is called. A left-button press stores the
 * start point. On release, a move of more than 60 pixels along its larger axis gives Left, Right,
 * Up or Down, and anything shorter counts as a tap (Touchd). Exactly two touches report DoubleTap
 * before the mouse is checked, and a right-button release reports RightButtonClick.
 */
using UnityEngine;

public class SwipeScript {
	public enum FlickType { Touchd, Left, Right, Up, Down, DoubleTap, RightButtonClick, None }
	
	protected Touch [] touch;
	protected Vector2 touchStartPos;
	protected Vector2 touchEndPos;

	/// <summary>
	/// Both constructors change Input.multiTouchEnabled, which is global to the application.
	/// </summary>
	public SwipeScript() {
		SetMultiTouchSupport(true);
		Initialize();
	}
	public SwipeScript(bool multiTouchSupport) {
		SetMultiTouchSupport(multiTouchSupport);
		Initialize();
	}
	
	void Initialize() {
		touchStartPos = Vector2.zero;
		touchEndPos = Vector2.zero;
	}
	public void SetMultiTouchSupport(bool b) {
		Input.multiTouchEnabled = b;
	}
	public bool GetMultiTouchSupport() {
		return Input.multiTouchEnabled;
	}
	public Touch [] GetTouches() {
		return touch;
	}
	public FlickType GetFlick() {
		touch = Input.touches;
		if(touch.Length > 0 && Input.touchCount == 2) {
			return FlickType.DoubleTap;
		}
		if (Input.GetMouseButtonDown(0)) {
			StartFlick(Input.mousePosition);
		}
		if (Input.GetMouseButtonUp(0)) {
			return GetFlickType(Input.mousePosition);
		}
		if (Input.GetMouseButtonUp(1)) {
			return FlickType.RightButtonClick;
		}
		return FlickType.None;
	}
	void StartFlick(Vector2 t) {
		touchStartPos = t;		
	}
	bool IsTouchEnded(){
		if (touch[0].phase == TouchPhase.Ended || touch[0].phase == TouchPhase.Canceled) {
			return true;
		}
		return false;
	}	
	FlickType GetFlickType(Vector2 t) {
		touchEndPos = t;
		float x = touchEndPos.x - touchStartPos.x;
		float y = touchEndPos.y - touchStartPos.y;
		float xAbs = Mathf.Abs(x);
		float yAbs = Mathf.Abs(y);
		// Start (100,100) and end (130,20) give x 30 and y -80, so the vertical axis wins and the
		// result is Down; equal axes also count as vertical.
		if (Mathf.Max(xAbs, yAbs) > 60.0f) {
			if (xAbs > yAbs) {
				if(x > 0){
					return FlickType.Right;					
				} else {
					return FlickType.Left;	
				}
			}
			else {
				if(y < 0){	
					return FlickType.Down;
				} else {
					return FlickType.Up;
				}
			}
		}
		return FlickType.Touchd;
	}
}
