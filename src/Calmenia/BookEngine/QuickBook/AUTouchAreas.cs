/*
 * Turns touches on its layer into begin and end events for named rectangular areas. Areas are
 * stored with y measured downward from the layer's top and are flipped to bottom-up coordinates
 * using the layer's height before hit testing. A touch that begins inside an area records an
 * (area, finger) pair once and notifies listeners. When that finger ends, listeners get an end
 * event for each recorded area and the pairs are removed. Cancels and OnDisable drop pairs without
 * notifying.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
/// <summary>
/// Root class for AUTouchButton
/// </summary>
[RequireComponent(typeof(AULayer))]
[AddComponentMenu("Calmenia/AU Touch Areas")]
public class AUTouchAreas : AUListenableMonoBehaviour<AUTouchAreasListener>, AUTouchListener {

	#region inner classes
	[System.Serializable]
	public class AUTouchArea
	{
		[SerializeField] string _name;
		[SerializeField] Rect _area;
		[SerializeField] bool _gizmosEnabled = true;

		public AUTouchArea(string name, Rect area)
		{
			this._name = name;
			this._area = area;
		}

		public string name { get { return _name; } }
		public Rect area { get { return _area; } }
		public bool gizmosEnabled 
		{ 
			get { return _gizmosEnabled; }
			set 
			{
				_gizmosEnabled = value;
			} 
		}
	}

	struct AreaNameFingerIdPair
	{
		private string _name;
		private int	_fingerId;

		public AreaNameFingerIdPair(string name, int fingerId) 
		{ 
			this._name = name;
			this._fingerId = fingerId;
		}

		public string name { get { return _name; } }
		public int fingerId { get { return _fingerId; } }
	}
	#endregion
	
	[SerializeField] private List<AUTouchArea> _touchAreas = new List<AUTouchArea>();
	/// <summary>
	/// Active (area name, finger) pairs; one finger inside overlapping areas gets one entry per
	/// area.
	/// </summary>
	private List<AreaNameFingerIdPair> _curTouchInfo = new List<AreaNameFingerIdPair>();
	
	/// <see cref="AUTouchListener.OnLayerTouchBegan()"/>
	
	#pragma warning disable 0219 // variable assigned but never used.
	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
		// if not enabled, do not response touch event
		if(!enabled) return false;

		Vector2 layerSize;
		layerSize = GetComponent<AULayer>().size;

		foreach(AUTouchArea touchArea in _touchAreas)
		{
			Rect area = touchArea.area;
			// Flips y against the layer height: with height 768, y = 100 and height 50, the
			// rectangle becomes y 618 to 668. evt.pos is compared directly, so it must be in the
			// same layer space.
			Rect areaProper = new Rect(area.x, layerSize.y - area.y - area.height, area.width, area.height);

			if(areaProper.Contains(evt.pos))
			{
				// Listeners are notified only when the pair is new, so a repeated begin for the
				// same finger and area is not reported twice.
				if(AddAreaNameFingerIdPair(touchArea.name, evt.fingerId))
					foreach(AUTouchAreasListener listener in listeners) listener.OnAreaTouchBegan(touchArea.name, evt);
			}
		}

		return false;
	}
	#pragma warning restore 0219

	/// <see cref="AUTouchListener.OnLayerTouchMoved()"/>
	#pragma warning disable 0219 // variable assigned but never used.
	public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
		return false;
	}
	#pragma warning restore 0219

	/// <see cref="AUTouchListener.OnLayerTouchEnded()"/>
	#pragma warning disable 0219 // variable assigned but never used.
	public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
		// if not enabled, do not response touch event
		if(!enabled) return false;
		
		// Notifies before removing so the name at index i is still valid. The decrement re-checks
		// the element that shifted into slot i, so consecutive matches are not skipped.
		for(int i = 0; i < _curTouchInfo.Count; ++i) {
			if(_curTouchInfo[i].fingerId == evt.fingerId) {
				foreach(AUTouchAreasListener listener in listeners) listener.OnAreaTouchEnded(_curTouchInfo[i].name, evt);
				
				_curTouchInfo.RemoveAt(i);
				--i;
			}
		}
		
		return false;
	}
	#pragma warning restore 0219
	
	/// <see cref="AUTouchListener.OnLayerTouchCanceled()"/>
	#pragma warning disable 0219 // variable assigned but never used.
	public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		// Same removal loop as on touch end, but without notifying, so listeners get no end event
		// for cancelled touches.
		for(int i = 0; i < _curTouchInfo.Count; ++i) {
			if(_curTouchInfo[i].fingerId == evt.fingerId) 
			{
				_curTouchInfo.RemoveAt(i);
				--i;
			}
		}
	}
	#pragma warning restore 0219

	void Start()
	{
		AULayer layer;
		layer = GetComponent<AULayer>();
		layer.AddListener(this);
	}

	void OnDisable()
	{
		// Dropped here because ended touches are not processed while the component is disabled.
		_curTouchInfo.Clear();
	}

	/// <summary>
	/// Returns false and adds nothing if the exact name and finger pair is already recorded.
	/// </summary>
	bool AddAreaNameFingerIdPair(string areaName, int fingerId)
	{
		foreach(var curAreaInfo in _curTouchInfo) {
			if(curAreaInfo.name == areaName && curAreaInfo.fingerId == fingerId) return false;
		}
		
		_curTouchInfo.Add(new AreaNameFingerIdPair(areaName, fingerId));

		return true;

	}

	void OnDrawGizmos()
	{
		foreach(AUTouchArea touchArea in _touchAreas) 
		{
			Vector2 layerSize;
			layerSize = GetComponent<AULayer>().size;

			if (touchArea.gizmosEnabled) 
			{
				Vector3 topLeft, topRight, bottomLeft, bottomRight;

				// Uses the same y flip as hit testing, then maps each corner through this
				// transform so the outline matches the clickable rectangle in world space.
				topLeft = new Vector3(touchArea.area.x, layerSize.y - touchArea.area.y - touchArea.area.height, 0f);
				topRight = topLeft + new Vector3(touchArea.area.width, 0f, 0f);
				bottomLeft = topLeft + new Vector3(0f, touchArea.area.height, 0f);
				bottomRight = topLeft + new Vector3(touchArea.area.width, touchArea.area.height, 0f);
				
				Vector3 topLeftWorld, topRightWorld, bottomLeftWorld, bottomRightWorld;
				
				topLeftWorld = transform.TransformPoint(topLeft);
				topRightWorld = transform.TransformPoint(topRight);
				bottomLeftWorld = transform.TransformPoint(bottomLeft);
				bottomRightWorld = transform.TransformPoint(bottomRight);
				
				Gizmos.DrawLine(topLeftWorld, topRightWorld);
				Gizmos.DrawLine(topLeftWorld, bottomLeftWorld);
				Gizmos.DrawLine(topRightWorld, bottomRightWorld);
				Gizmos.DrawLine(bottomLeftWorld, bottomRightWorld);
			}
		}
	}
}

} // namespace Calmenia.BookEngine.QuickBook
