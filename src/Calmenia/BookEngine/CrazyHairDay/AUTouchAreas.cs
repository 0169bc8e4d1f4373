/*
 * Turns touches on the attached AULayer into named-area events. Start registers this component as
 * a listener on its AULayer. When a touch begins, each configured rectangle is converted to layer
 * coordinates and tested, and each new area/finger pair is recorded and announced to listeners.
 * When that finger ends, its recorded pairs are announced as ended and removed. A cancel removes
 * them without notifying anyone, and disabling the component clears them all.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay {
	[AddComponentMenu("Calmenia/AU Touch Areas")]
	[RequireComponent(typeof(AULayer))]
	public class AUTouchAreas : AUListenableMonoBehaviour<AUTouchAreasListener> , AUTouchListener {
		
		[System.Serializable]
        public class AUTouchArea {
            [SerializeField] private string _name;
            public string name { get { return _name; } }
            [SerializeField]private Rect _area;
            public Rect area { get { return _area; } }
			[SerializeField] private bool _gizmosEnabled = true;
			public bool gizmosEnabled { get { return _gizmosEnabled; } set { _gizmosEnabled = value; } }
        
            public AUTouchArea(string name, Rect area) {
                _name = name;
                _area = area;
            }
        }
		
		#region AreaNameFingerIdPair
		private struct AreaNameFingerIdPair {
			private string _name;
			private int _fingerId;
			
			public AreaNameFingerIdPair(string name, int fingerId) {
				_name = name;
				_fingerId = fingerId;
			}
			
			public string name {
				get { return _name; }
			}
			
			public int fingerId {
				get { return _fingerId; }
			}
		}
		#endregion
		
		/// <summary>
		/// Areas are stored with y measured down from the top of the layer; hit testing and gizmos
		/// flip them into bottom-up layer space.
		/// </summary>
		[SerializeField] private List<AUTouchArea> _touchAreas = new List<AUTouchArea>();
		
		/// <summary>
		/// Holds one entry per area a finger is currently inside, so one finger over overlapping
		/// areas has several entries.
		/// </summary>
		private List<AreaNameFingerIdPair> _curTouchInfo = new List<AreaNameFingerIdPair>();

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			if (!enabled)
				return false;
			
			Vector2 layerSize = GetComponent<AULayer>().size;
			
			foreach (var area in _touchAreas) {
				var r = area.area;
				// Flips y: with layer height 100, r.y 10 and r.height 20, the rect starts at y =
				// 100 - 10 - 20 = 70.
				Rect rect = new Rect(r.x, layerSize.y - r.y - r.height, r.width, r.height);
				if (rect.Contains(evt.pos)) {
					// The began event fires only when the pair is new, so a repeated began for the
					// same finger and area is not announced twice.
					if (AddAreaNameFingerIdPair(area.name, evt.fingerId)) {
						foreach (var listener in listeners) {
							listener.OnAreaTouchBegan(area.name, evt);
						}
					}
				}
			}
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			
			if (!enabled)
				return false;
			
			for (int i = 0; i < _curTouchInfo.Count; i++) {
				var e = _curTouchInfo[i];
				if (e.fingerId == evt.fingerId) {
					foreach (var listener in listeners) {
						listener.OnAreaTouchEnded(e.name, evt);
					}
					// Decrementing i keeps the loop on the element that shifted into slot i, so
					// adjacent matches are not skipped.
					_curTouchInfo.RemoveAt(i);
					i--;
				}
			}
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			for (int i = 0; i < _curTouchInfo.Count; i++) {
				if (_curTouchInfo[i].fingerId == evt.fingerId) {
					_curTouchInfo.RemoveAt(i);
					i--;
				}
			}
		}
		
		void Start() {
			AULayer layer = GetComponent<AULayer>();
			layer.AddListener(this);
		}
				
		void OnDisable() {
			// Pairs cleared here get no ended event when their fingers lift after the component is
			// re-enabled.
			_curTouchInfo.Clear();
		}
		
		/// <summary>
		/// Returns false if the pair is already recorded, otherwise records it and returns true.
		/// </summary>
		private bool AddAreaNameFingerIdPair(string areaName, int fingerId) {
			foreach (var e in _curTouchInfo) {
				if (e.name == areaName && e.fingerId == fingerId) {
					return false;
				}
			}
			AreaNameFingerIdPair pair = new AreaNameFingerIdPair(areaName, fingerId);
			_curTouchInfo.Add(pair);
			return true;
		}
		
		void OnDrawGizmos() {
			
			// Draw areas bounding box
			foreach (var a in _touchAreas) {
				Vector2 layerSize = GetComponent<AULayer>().size;
				if (a.gizmosEnabled) {
					// Bottom-left corner, using the same flip as the hit test; TransformPoint then
					// maps each corner to world space.
					Vector3 P1 = new Vector3(a.area.x, layerSize.y - a.area.y - a.area.height, 0);
					Vector3 P2 = P1 + new Vector3(a.area.width, 0, 0);
					Vector3 P3 = P1 + new Vector3(0, a.area.height, 0);
					Vector3 P4 = P1 + new Vector3(a.area.width, a.area.height, 0);
					
					Vector3 p1 = transform.TransformPoint(P1);
					Vector3 p2 = transform.TransformPoint(P2);
					Vector3 p3 = transform.TransformPoint(P3);
					Vector3 p4 = transform.TransformPoint(P4);
					
					Gizmos.DrawLine(p1, p2);
					Gizmos.DrawLine(p1, p3);
					Gizmos.DrawLine(p2, p4);
					Gizmos.DrawLine(p3, p4);
				}
			}
		}
	}
}
