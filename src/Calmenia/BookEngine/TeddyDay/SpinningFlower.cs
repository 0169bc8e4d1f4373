/*
 * Spins its AULayer while the layer is touched. Start registers the component as a touch listener
 * on its own layer. A touch that begins there sets _isSpinning and reports user activity to
 * PageManager, and a touch that ends or is cancelled clears the flag. Each frame, Update raises or
 * lowers _angularSpeed by a fixed step, clamps it between the min and max, and subtracts it from
 * the layer's rotation.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay {
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode()]
	public class SpinningFlower : MonoBehaviour, AUTouchListener {
		private AULayer _layer;
		
		[SerializeField]
		private float _acceleration = .2f;
		
		[SerializeField]
		private float _deceleration = .2f;
		
		[SerializeField]
		private float _maxAngularSpeed = 90.0f;
		
		/// <summary>
		/// Defaults to zero, so the flower comes to rest after release; a positive value keeps it
		/// turning slowly.
		/// </summary>
		[SerializeField]
		private float _minAngularSpeed;
		private float _angularSpeed;
		
		private bool _isSpinning = false;
		
		private AULayer layer {
			get {
				if (_layer) {
					return _layer;
				}
				return _layer = GetComponent<AULayer>();
			}
		}

		private void Start() {
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}
		
		private void Update() {
			// Spin faster and faster while the user is holding down his finger.
			if (_isSpinning){
				// The steps are per frame, not per second: with the defaults, 0.2 per frame
				// reaches 90 after 450 frames.
				_angularSpeed += _acceleration;
				if (_angularSpeed > _maxAngularSpeed ){
					_angularSpeed = _maxAngularSpeed;
				}
				
			} else { // Spin slower and slower after the user took his finger off.
				_angularSpeed -= _deceleration;
				if ( _angularSpeed < _minAngularSpeed ){
					_angularSpeed = _minAngularSpeed;
				}
			}
			_layer.rotation -= _angularSpeed;
		}
				
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			if (layer == _layer){
				_isSpinning = true;
				PageManager.Instance.OnUserActivity();
			}

			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			if (layer == _layer){
				_isSpinning = false;
			}

			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			if (layer == _layer){
				_isSpinning = false;
			}
		}
	}
}
