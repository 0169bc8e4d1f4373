/*
 * Reports touches on named rectangles inside an AULayer to its listeners. A touch that begins
 * inside an area records the area name and finger id. The matching touch end sends an ended event
 * for every area that finger started in. Areas are stored with y measured from the top of the
 * layer and are flipped to bottom-up coordinates for hit testing and gizmo drawing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Touch Areas")]
	public class AUTouchAreas : AUListenableMonoBehaviour<AUTouchAreasListener>, AUTouchListener
	{
		[System.Serializable]
		public class AUTouchArea
		{
			[SerializeField] private string _name;
			[SerializeField] private Rect _area;
			[SerializeField] private bool _gizmosEnabled = true;
			
			public AUTouchArea (string name, Rect area)
			{
				_name = name;
				_area = area;
			}
			
			public string name { get { return _name; } }
			public Rect area { get { return _area; } }
			public bool gizmosEnabled { get { return _gizmosEnabled; } set { _gizmosEnabled = value; } }
		}

		/// <summary>
		/// Serialized areas in layer units, with y measured down from the layer's top edge.
		/// </summary>
		[SerializeField] private List<AUTouchArea> _touchAreas = new List<AUTouchArea>();

		/// <summary>
		/// Pairs an area name with the finger that started touching it.
		/// </summary>
		private struct AreaNameFingerIdPair 
		{
			private string _name; 
			private int _fingerId;

			public AreaNameFingerIdPair (string name, int fingerId)
			{
				_name = name;
				_fingerId = fingerId;
			}

			public string name { get { return _name; } }
			public int fingerId { get { return _fingerId; } }
		}
		
		private List<AreaNameFingerIdPair> _curTouchInfo = new List<AreaNameFingerIdPair>();

		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
			{
				return false;
			}

			// The layer height converts a top-down area to the bottom-up frame: with height 100,
			// an area at y 10 and height 20 becomes y 70 to 90. Every area that contains the point
			// fires, so overlapping areas each get a began event.
			var size = GetComponent<AULayer>().size;
			// Tests rect.
			foreach (AUTouchArea touchArea in _touchAreas)
			{
				var rectInWorldCoords = touchArea.area;
				var rectInLocalCoords = new Rect(rectInWorldCoords.x, size.y - rectInWorldCoords.y - rectInWorldCoords.height, 
					rectInWorldCoords.width, rectInWorldCoords.height);
					
				// The pair is added only when the point is inside, and a pair already recorded is
				// refused, so the same finger never starts the same area twice.
				if (rectInLocalCoords.Contains(evt.pos) && AddAreaNameFingerIdPair(touchArea.name, evt.fingerId))
				{
					foreach (AUTouchAreasListener listener in listeners)
					{
						listener.OnAreaTouchBegan(touchArea.name, evt);
					}
				}
			}
			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
			{
				return false;
			}

			// Every pair for the finger is reported and removed; i steps back after RemoveAt so
			// the next entry is not skipped.
			for (int i = 0; i < _curTouchInfo.Count; i++)
			{
				AreaNameFingerIdPair pair = _curTouchInfo[i];
				if (pair.fingerId == evt.fingerId)
				{
					foreach (AUTouchAreasListener listener in listeners)
					{
						listener.OnAreaTouchEnded(pair.name, evt);
					}

					_curTouchInfo.RemoveAt(i);
					i--;
				}
			}

			return false;
		}
		
		// Called by AULayer
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			// A canceled touch drops its pairs without telling listeners, and this runs even while
			// the component is disabled.
			for (int i = 0; i < _curTouchInfo.Count; i++)
			{
				if (_curTouchInfo[i].fingerId == evt.fingerId)
				{
					_curTouchInfo.RemoveAt(i);
					i--;
				}
			}
		}
		
		private void Start ()
		{
			// Registers for AULayer events.
			var layer = GetComponent<AULayer>();
			layer.AddListener(this);
		}
		
		void OnDisable ()
		{
			// Disabling forgets all active touches without sending end events.
			_curTouchInfo.Clear();
		}

		private bool AddAreaNameFingerIdPair (string areaName, int fingerId)
		{
			foreach (AreaNameFingerIdPair pair in _curTouchInfo)
			{
				if (pair.name == areaName && pair.fingerId == fingerId)
				{
					return false;
				}
			}

			AreaNameFingerIdPair areaNameFingerIdPair = new AreaNameFingerIdPair(areaName, fingerId);
			_curTouchInfo.Add(areaNameFingerIdPair);
			return true;
		}

		/// <summary>
		/// Draws each enabled area as an outline, using the same vertical flip as hit testing and
		/// mapping the corners through this transform into world space.
		/// </summary>
		private void OnDrawGizmos ()
		{
			foreach (AUTouchArea touchArea in _touchAreas)
			{
				var layerSize = GetComponent<AULayer>().size;
				if (touchArea.gizmosEnabled)
				{
					var zeroPoint = new Vector3(touchArea.area.x, layerSize.y - touchArea.area.y - touchArea.area.height, 0f);
					var xPoint = zeroPoint + new Vector3(touchArea.area.width, 0f, 0f);
					var yPoint = zeroPoint + new Vector3(0f, touchArea.area.height, 0f);
					var xyPoint = zeroPoint + new Vector3(touchArea.area.width, touchArea.area.height, 0f);
					
					var worldZeroPoint = transform.TransformPoint(zeroPoint);
					var worldXPoint = transform.TransformPoint(xPoint);
					var worldYPoint = transform.TransformPoint(yPoint);
					var worldXYPoint = transform.TransformPoint(xyPoint);
					
					Gizmos.DrawLine(worldZeroPoint, worldXPoint);
					Gizmos.DrawLine(worldZeroPoint, worldYPoint);
					Gizmos.DrawLine(worldXPoint, worldXYPoint);
					Gizmos.DrawLine(worldYPoint, worldXYPoint);
				}
			}
		}
	}
}
