/*
 * Turns touches on the attached AULayer into begin and end events for named rectangles. Start
 * registers this component with the layer, which then calls the touch handlers. On touch begin,
 * each area's rectangle is flipped from a top-measured y to a bottom-measured y using the layer
 * height and tested against the touch position. A hit records the area name and finger id in
 * _curTouchInfo, and listeners hear of each such pair only once. On touch end, listeners are told
 * of every recorded area for that finger. Cancel and OnDisable drop pairs without telling
 * listeners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Touch Areas")]
	public class AUTouchAreas : AUListenableMonoBehaviour<AUTouchAreasListener>, AUTouchListener
	{
		[System.Serializable]
		public class AUTouchArea
		{
			[SerializeField]
			private string _name;
			
			[SerializeField]
			private Rect _area;
			
			[SerializeField]
			private bool _gizmosEnabled = true;

			public AUTouchArea(string name, Rect area)
			{
				_name = name;
				_area = area;
			}

			public string name { get { return _name; } }
			/// <summary>
			/// The y is measured down from the top of the layer; the touch test and the gizmos both
			/// flip it.
			/// </summary>
			public Rect   area { get { return _area; } }
			public bool   gizmosEnabled { get { return _gizmosEnabled; } set { _gizmosEnabled = value; } }
		}

		[SerializeField]
		List<AUTouchArea> _touchAreas = new List<AUTouchArea>();

		private struct AreaNameFingerIdPair
		{
			private string _name;
			private int _fingerId;

			public AreaNameFingerIdPair(string name, int fingerId)
			{
				_name = name;
				_fingerId = fingerId;
			}

			public string name 		{ get { return _name; } }
			public int    fingerId { get { return _fingerId; } }
		}

		/// <summary>
		/// Holds the area name and finger id pairs that are still held down. Entries are added on
		/// begin and removed on end, cancel or disable.
		/// </summary>
		List<AreaNameFingerIdPair> _curTouchInfo = new List<AreaNameFingerIdPair>();

		#region AUTouchListener implementation
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!this.enabled) return false;
			
            Vector2 layerSize = GetComponent<AULayer>().size;
			foreach(AUTouchArea area in _touchAreas)
			{
                Rect areaInfoUpperLeft = area.area;
                // Example: if the layer height is 600 and the area has y 100 and height 50, then
                // the new y is 600 - 100 - 50 = 450, so the area spans 450 to 500.
                Rect areaInfoLowerLeft = new Rect(areaInfoUpperLeft.x, layerSize.y - areaInfoUpperLeft.y - areaInfoUpperLeft.height, areaInfoUpperLeft.width, areaInfoUpperLeft.height);

                // The pair is only added when the position is inside the area. If the pair is
                // already recorded, no second begin is sent. Areas that share a name share one
                // pair.
                if (areaInfoLowerLeft.Contains(evt.pos) && AddAreaNameFingerIdPair(area.name, evt.fingerId))
                {
					foreach(AUTouchAreasListener listener in listeners)
					{
						listener.OnAreaTouchBegan(area.name, evt);
					}
				}
			}
			return false;
		}
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!this.enabled) return false;
			
			for(int i = 0; i < _curTouchInfo.Count; i++)
			{
				AreaNameFingerIdPair infoPair = _curTouchInfo[i];
				if (infoPair.fingerId == evt.fingerId)
				{
					foreach(AUTouchAreasListener listener in listeners)
					{
						listener.OnAreaTouchEnded(infoPair.name, evt);
					}
					// One finger can be recorded in several areas, so the loop keeps going.
					// Stepping i back stops it from skipping the entry that moves into the freed
					// index.
					_curTouchInfo.RemoveAt(i);
					i--;
				}
			}
			return false;
		}
		/// <summary>
		/// This handler has no enabled check and sends listeners nothing.
		/// </summary>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			for(int i = 0; i < _curTouchInfo.Count; i++)
			{
				if (_curTouchInfo[i].fingerId == evt.fingerId)
				{
					_curTouchInfo.RemoveAt(i);
					i--;
				}
			}
		}
		#endregion

		#region MonoBehaviour implementation
		// Use this for initialization
		void Start () 
		{
			AULayer layer = GetComponent<AULayer>();
			layer.AddListener(this);
		}

		void OnDisable()
		{
			// Clearing here means pairs from before the disable never produce end events later.
			_curTouchInfo.Clear();
		}

		/// <summary>
		/// Returns true only when the pair is new.
		/// </summary>
		private bool AddAreaNameFingerIdPair(string areaName, int fingerId)
		{
			foreach(AreaNameFingerIdPair infoPair in _curTouchInfo)
			{
				if (infoPair.name == areaName && infoPair.fingerId == fingerId)
				{
					return false;
				}
			}

			AreaNameFingerIdPair pair = new AreaNameFingerIdPair(areaName, fingerId);
			_curTouchInfo.Add(pair);

			return true;
		}

		// Testing / Debugging
		void OnDrawGizmos()
		{
            foreach (AUTouchArea area in _touchAreas)
            {
                Vector2 layerSize = GetComponent<AULayer>().size;

                if (area.gizmosEnabled)
                {
                    // This applies the same y flip as the touch test, so the drawn outline, placed
                    // in the layer's local space by TransformPoint, matches the area that can be
                    // hit.
                    Vector3 upperLeft = new Vector3(area.area.x, layerSize.y - area.area.y - area.area.height, 0);
                    Vector3 upperRight = upperLeft + new Vector3(area.area.width, 0, 0);
                    Vector3 lowerLeft = upperLeft + new Vector3(0, area.area.height, 0);
                    Vector3 lowerRight = upperLeft + new Vector3(area.area.width, area.area.height, 0);

                    Vector3 wulp = transform.TransformPoint(upperLeft);
                    Vector3 wurp = transform.TransformPoint(upperRight);
                    Vector3 wllp = transform.TransformPoint(lowerLeft);
                    Vector3 wlrp = transform.TransformPoint(lowerRight);

                    Gizmos.DrawLine(wulp, wurp);
                    Gizmos.DrawLine(wulp, wllp);
                    Gizmos.DrawLine(wurp, wlrp);
                    Gizmos.DrawLine(wllp, wlrp);
                }
            }
		}
		#endregion
	}
}
