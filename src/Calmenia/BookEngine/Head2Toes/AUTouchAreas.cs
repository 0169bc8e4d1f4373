using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// Named rectangles on a layer that report touch begin and end to listeners, keyed by finger.
	/// </summary>
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Touch Areas")]
	public class AUTouchAreas : AUListenableMonoBehaviour<AUTouchAreasListener>, AUTouchListener
	{
		[System.Serializable]
		public class AUTouchArea
		{
			[SerializeField] string _name;
			[SerializeField] Rect _area;
			[SerializeField] bool _gizmosEnabled = true;
			
			public AUTouchArea (string name, Rect area)
			{
				_name = name;
				_area = area;
			}
			
			public string name
			{
				get
				{
					return _name;
				}
			}
			
			public Rect area
			{
				get
				{
					return _area;
				}
			}
			
			public bool gizmosEnabled
			{
				get
				{
					return _gizmosEnabled;
				}
				
				set
				{
					_gizmosEnabled = value;
				}
			}
		}
		
		struct AreaNameFingerIdPair
		{
			string _name;
			int _fingerId;
			
			public AreaNameFingerIdPair (string name, int fingerId)
			{
				_name = name;
				_fingerId = fingerId;
			}
			
			public string name
			{
				get
				{
					return _name;
				}
			}
			
			public int fingerId
			{
				get
				{
					return _fingerId;
				}
			}
		}
		
		[SerializeField] List<AUTouchArea> _touchAreas = new List<AUTouchArea>();
		
		//We have to keep track of which fingerIds are fired on which touch areas.
		//If a finger is fired within a touch area and was pressed, but is moved out of the area, and released, then we must throw the touch end event from here. 
		List<AreaNameFingerIdPair> _curTouchInfo = new List<AreaNameFingerIdPair>();
		
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;
			
			Vector2 layerSize = GetComponent<AULayer>().size;
			
			foreach (AUTouchArea touchArea in _touchAreas)
			{
				Rect rect = touchArea.area;
				
				//We have to convert the Y coordinates from unity format (from-bottom) to Flash format (from-top).
				//Because all the touch areas rectangles are specified in Flash format. 
				Rect flashFormatRect = new Rect(rect.x, layerSize.y - rect.y - rect.height, rect.width, rect.height);
								
				if (flashFormatRect.Contains(evt.pos))
				{
					// Listeners hear a begin only once per area and finger pair.
					if (AddAreaNameFingerIdPair(touchArea.name, evt.fingerId))
					{
						foreach (AUTouchAreasListener listener in listeners)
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
				return false;
			
			//Do not throw touch ended for touch areas which don't have the same fingerId in the begin
			int i = 0;
			// Every area the finger began on gets an end event, wherever the finger is released.
			while (i < _curTouchInfo.Count)
			{
				AreaNameFingerIdPair nameIdPair = _curTouchInfo[i];
				
				if (nameIdPair.fingerId == evt.fingerId)
				{
					foreach (AUTouchAreasListener listener in listeners)
						listener.OnAreaTouchEnded(nameIdPair.name, evt);
					
					_curTouchInfo.RemoveAt(i);
					// Steps back after removal so the element shifted into this slot is not
					// skipped.
					i--;
				}
				
				i++;
			}
			
			return false;
		}
		
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			// Cancel forgets the finger's areas without telling listeners.
			int i = 0;
			while (i < _curTouchInfo.Count)
			{
				AreaNameFingerIdPair nameIdPair = _curTouchInfo[i];
				
				if (nameIdPair.fingerId == evt.fingerId)
				{
					_curTouchInfo.RemoveAt(i);
					i--;
				}
				
				i++;
			}
		}
		
		void Start ()
		{
			AULayer layer = GetComponent<AULayer>();
			layer.AddListener(this);
		}

		void OnDisable ()
		{
			_curTouchInfo.Clear();
		}
		
		bool AddAreaNameFingerIdPair (string areaName, int fingerId)
		{
			//The below check is to prevent the redundant additions of a touch area which was begun with the same finger-id.
			foreach (AreaNameFingerIdPair areaNameFingerId in _curTouchInfo)
			{
				if (areaNameFingerId.name == areaName && areaNameFingerId.fingerId == fingerId)
					return false;
			}
			
			AreaNameFingerIdPair areaNameFinger = new AreaNameFingerIdPair(areaName, fingerId);
			_curTouchInfo.Add(areaNameFinger);
			
			return true;
		}
		
		void OnDrawGizmos ()
		{			
			foreach (AUTouchArea touchArea in _touchAreas)
			{
				Vector2 layerSize = GetComponent<AULayer>().size;
				
				if (touchArea.gizmosEnabled)
				{
					// Draws each area using the same top-origin Y conversion as touch hit testing.
					Vector3 a = new Vector3(touchArea.area.x, layerSize.y - touchArea.area.y - touchArea.area.height, 0);
					Vector3 b = a + new Vector3(touchArea.area.width, 0, 0);
					Vector3 c = a + new Vector3(0, touchArea.area.height, 0);
					Vector3 d = a + new Vector3(touchArea.area.width, touchArea.area.height, 0);
					
					Vector3 aWorld = transform.TransformPoint(a);
					Vector3 bWorld = transform.TransformPoint(b);
					Vector3 cWorld = transform.TransformPoint(c);
					Vector3 dWorld = transform.TransformPoint(d);
					
					Gizmos.DrawLine(aWorld, bWorld);
					Gizmos.DrawLine(aWorld, cWorld);
					Gizmos.DrawLine(bWorld, dWorld);
					Gizmos.DrawLine(cWorld, dWorld);
				}
			}
		}
	}
}
