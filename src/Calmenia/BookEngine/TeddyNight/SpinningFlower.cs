/*
 * Spins a layer while it is held. Each frame, the angular speed ramps up toward a maximum during a
 * touch. After the touch ends or is cancelled, it ramps back down toward a minimum, and the
 * layer's rotation is reduced by that speed every frame.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class SpinningFlower : MonoBehaviour, AUTouchListener
	{
		void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}
		
		void Update()
		{
			if(_isSpinning)
			{
				// The change is per frame, not per second: from 0 at 0.2 per frame, reaching the
				// 90 cap takes 450 frames.
				_angularSpeed += _acceleration;
				if(_angularSpeed > _maxAngularSpeed)
					_angularSpeed = _maxAngularSpeed;
			}
			else
			{
				_angularSpeed -= _deceleration;
				if(_angularSpeed < _minAngularSpeed)
					_angularSpeed = _minAngularSpeed;
			}
			
			// Subtracting every frame keeps the layer turning; at the default minimum of 0 it
			// comes to rest.
			_layer.rotation -= _angularSpeed;
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(layer == _layer)
			{
				_isSpinning = true;
				PageManager.Instance.OnUserActivity();
			}

			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if(layer == _layer)
				_isSpinning = false;

			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			if(layer == _layer)
				_isSpinning = false;
		}

		AULayer layer { get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); } }
		
		AULayer _layer;
		
		[SerializeField] float _acceleration = 0.2f;
		[SerializeField] float _deceleration = 0.2f;
		[SerializeField] float _minAngularSpeed = 0f;
		[SerializeField] float _maxAngularSpeed = 90f;
		
		float _angularSpeed;
		bool _isSpinning;
	}
}
