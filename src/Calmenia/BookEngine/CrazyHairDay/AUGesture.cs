/*
 * Adds two-finger rotation and pinch scaling to a layer on top of AUMovable's handling, and every
 * touch handler still forwards to that base handling. Touching fingers are kept by ID with their
 * screen positions and arrival order, and only the first two in that order drive the gesture. Each
 * time a finger lands or lifts, the Prepare methods snapshot a baseline. It holds the fingers'
 * angle, the layer's screen rotation, the finger spans along the layer's own axes, its scale and
 * the scale limits. Each move recomputes rotation and scale from that baseline with the anchor
 * temporarily set to Center.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Calmenia.BookEngine.CrazyHairDay {

	[AddComponentMenu("Calmenia/AU Gesture")]
	public class AUGesture : AUMovable {
		
		//============================================================
		// フィールド
		//-----------------------------------------------------------------
		[SerializeField] private bool _rotationEnabled = true;
		[SerializeField] private bool _scaleXEnabled = true;
		[SerializeField] private bool _scaleYEnabled = true;
		[SerializeField] private bool _keepRatio = true;
		/// <summary>
		/// Scale limits. The setters turn negative input into 0, and a gesture that starts outside
		/// these limits is not snapped back (see PrepareForScale).
		/// </summary>
		[SerializeField] private float _maxScaleX = 1f;
		[SerializeField] private float _maxScaleY = 1f;
		[SerializeField] private float _minScaleX = 0.5f;
		[SerializeField] private float _minScaleY = 0.5f;
		
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
		private List<int> _fingersOrder = new List<int>();
		
		private float _initialTwoFingersScreenAngle = 0f;
		private float _initialLayerScreenRotation = 0f;
		
		private float _initialTwoFingersScreenSpanX = 0f;
		private float _initialTwoFingersScreenSpanY = 0f;
		private float _initialScaleX = 1f;
		private float _initialScaleY = 1f;
		/// <summary>
		/// Which axes this gesture scales, chosen in PrepareForScale from the dominant finger span.
		/// </summary>
		private bool _shouldScaleX = false;
		private bool _shouldScaleY = false;
		/// <summary>
		/// Limits for the current gesture: the configured limits widened to include the scale the
		/// gesture started from.
		/// </summary>
		private float _maxX = 0;
		private float _maxY = 0;
		private float _minX = 0;
		private float _minY = 0;
		
		//============================================================
        // プロパティー
        //-----------------------------------------------------------------
		public bool rotationEnabled {
			get { return this._rotationEnabled; }
			// Changing a flag mid-gesture takes a new baseline, so the next move continues from
			// the current fingers instead of jumping.
			set {
				if(this._rotationEnabled == value) { return; }
				
				this._rotationEnabled = value;
				this.PrepareForRotation();
			}
		}
		public bool scaleXEnabled {
			get { return this._scaleXEnabled; }
			set {
				if(this._scaleXEnabled == value) { return; }
				
				this._scaleXEnabled = value;
				this.PrepareForScale();
			}
		}
		public bool scaleYEnabled {
			get { return this._scaleYEnabled; }
			set {
				if(this._scaleYEnabled == value) { return; }
				
				this._scaleYEnabled = value;
				this.PrepareForScale();
			}
		}
		public bool keepRatio {
			get { return this._keepRatio; }
			set {
				if(this._keepRatio == value) { return; }
				
				this._keepRatio = value;
				this.PrepareForScale();
			}
		}
		new public bool moveEnabled {
			get { return base.moveEnabled; }
			set { base.moveEnabled = value; }
		}
		public float maxScaleX {
			get { return this._maxScaleX; }
			set { this._maxScaleX  = (value > 0f) ? value : 0f; }
		}
		public float maxScaleY {
			get { return this._maxScaleY; }
			set { this._maxScaleY = (value > 0f) ? value : 0f; }
		}
		public float minScaleX {
			get { return this._minScaleX; }
			set { this._minScaleX  = (value > 0f) ? value : 0f; }
		}
		public float minScaleY {
			get { return this._minScaleY; }
			set { this._minScaleY = (value > 0f) ? value : 0f; }
		}
		
		//============================================================
		// AULayerコールバック関数
		//-----------------------------------------------------------------
		override public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			//////////////////////////////////////////////////////////////////////
			// 初期化の時点で enabled　のチェック
			if(!this.enabled) { return false; }
			// Positions are stored in screen space so angles and spans stay comparable across
			// frames while the layer rotates and scales under the fingers. A finger ID that is
			// already tracked makes Dictionary.Add throw.
			this._fingersScreenPos.Add (evt.fingerId, this._layer.LocalToScreen (evt.pos));
			this._fingersOrder.Add (evt.fingerId);
			this.PrepareForRotation ();
			this.PrepareForScale ();
			
			//////////////////////////////////////////////////////////////////////
			// 親クラスのメソッドを呼ばない限りは、回転・拡大縮小以外の機能は使えない
			base.OnLayerTouchBegan(layer, evt);
			
			// Returns false whatever the base handler returns.
			return false;
		}
		
		
		override public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			//////////////////////////////////////////////////////////////////////
			// 初期化の時点で enabled　のチェック
			if(!this.enabled) { return false; }
			
			if (!this._fingersScreenPos.ContainsKey (evt.fingerId)) {
				return false;
			}
			this._fingersScreenPos [evt.fingerId] = this._layer.LocalToScreen (evt.pos);
			// The anchor is switched to Center only while rotation and scale are applied, then
			// restored, so the layer's stored anchor is unchanged after the move.
			AULayer.Anchor currentAnchor = this._layer.anchor;
			this._layer.anchor = AULayer.Anchor.Center;
			this.ProcessRotation ();
			this.ProcessScale ();
			this._layer.anchor = currentAnchor;
			
			
			//////////////////////////////////////////////////////////////////////
			// 親クラスのメソッドを呼ばない限りは、回転・拡大縮小以外の機能は使えない
			base.OnLayerTouchMoved(layer, evt);
			
			return false;
		}
		
		
		
		override public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			//////////////////////////////////////////////////////////////////////
			// 初期化の時点で enabled　のチェック
			if(!this.enabled) { return false; }

			if (!this._fingersScreenPos.ContainsKey (evt.fingerId)) {
				return false;
			}
			// Lifting a finger takes a new baseline. If one of the first two fingers lifts while a
			// third is down, that third finger becomes the second and the gesture continues
			// without a jump.
			this._fingersScreenPos.Remove (evt.fingerId);
			this._fingersOrder.Remove (evt.fingerId);
			this.PrepareForRotation ();
			this.PrepareForScale ();
			
			//////////////////////////////////////////////////////////////////////
			// 親クラスのメソッドを呼ばない限りは、回転・拡大縮小以外の機能は使えない
			base.OnLayerTouchEnded(layer, evt);
			
			return false;
		}

		/// <summary>
		/// A cancelled touch is handled exactly like a lifted one.
		/// </summary>
		override public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			this.OnLayerTouchEnded(layer, evt);
		}
		
		
		//============================================================
		// Unityイベント関数
		//-----------------------------------------------------------------
		override protected void Start () {
			base.Start();
		}
		
		/// <summary>
		/// Ended returns early while disabled, so clearing here stops fingers that lifted during
		/// that time from staying tracked.
		/// </summary>
		override protected void OnDisable () {
			base.OnDisable();
			this._fingersScreenPos.Clear();
			this._fingersOrder.Clear();
		}
		
		//==================================================
		// 回転・拡大縮小
		//--------------------------------------------------
		private void PrepareForRotation () {
			if (!this.rotationEnabled) {
				return;
			}
			// With fewer than two fingers the old baseline is kept. ProcessRotation also needs two
			// fingers, so that baseline is not used in the meantime.
			if (this._fingersScreenPos.Count < 2) {
				return;
			}
			
			Vector2 firstFingerScreenPos = this._fingersScreenPos [this._fingersOrder [0]];
			Vector2 seccondFingerScreenPos = this._fingersScreenPos [this._fingersOrder [1]];

			this._initialTwoFingersScreenAngle = GetAngleTwoPoints (firstFingerScreenPos, seccondFingerScreenPos);
			this._initialLayerScreenRotation = this._layer.screenRotation;
		}

		/// <summary>
		/// Measures how far apart the first two fingers are along the layer's screen-space x and y
		/// axes and picks the axis with the larger span. Spans of 120 and 40 scale x only, equal
		/// spans scale both, and a zero span on one axis selects the other. Disabled axes are then
		/// masked out.
		/// </summary>
		private void PrepareForScale () {
			if (!this.scaleXEnabled && !this.scaleYEnabled) {
				this._shouldScaleX = false;
				this._shouldScaleY = false;
				return;
			}
			if (this._fingersScreenPos.Count < 2) {
				return;
			}
			
			Vector2 firstFingerScreenPos = this._fingersScreenPos [this._fingersOrder [0]];
			Vector2 seccondFingerScreenPos = this._fingersScreenPos [this._fingersOrder [1]];
			
			Vector2 xAxis = this.GetXAxis ();
			Vector2 yAxis = this.GetYAxis ();
			
			this._initialTwoFingersScreenSpanX = Mathf.Abs (Vector2.Dot (firstFingerScreenPos - seccondFingerScreenPos, xAxis));
			this._initialTwoFingersScreenSpanY = Mathf.Abs (Vector2.Dot (firstFingerScreenPos - seccondFingerScreenPos, yAxis));
			
			this._shouldScaleX = (this._initialTwoFingersScreenSpanY == 0f) || (this._initialTwoFingersScreenSpanX / this._initialTwoFingersScreenSpanY >= 1f);
			this._shouldScaleY = (this._initialTwoFingersScreenSpanX == 0f) || (this._initialTwoFingersScreenSpanY / this._initialTwoFingersScreenSpanX >= 1f);
			
			this._shouldScaleX = this._scaleXEnabled && this._shouldScaleX;
			this._shouldScaleY = this._scaleYEnabled && this._shouldScaleY;
			
			this._initialScaleX = this._layer.scale.x;
			this._initialScaleY = this._layer.scale.y;

			// For example, starting at scale 1.5 with maxScaleX 1 gives _maxX 1.5, so the pinch
			// cannot enlarge further but the layer is not snapped down to 1.
			this._maxX = (this._initialScaleX > this._maxScaleX) ? this._initialScaleX : this._maxScaleX;
			this._maxY = (this._initialScaleY > this._maxScaleY) ? this._initialScaleY : this._maxScaleY;
			this._minX = (this._initialScaleX < this._minScaleX) ? this._initialScaleX : this._minScaleX;
			this._minY = (this._initialScaleY < this._minScaleY) ? this._initialScaleY : this._minScaleY;
		}

		private void ProcessRotation () {
			if (!this.rotationEnabled) {
				return;
			}
			if (this._fingersScreenPos.Count < 2) {
				return;
			}
			
			Vector2 firstFingerScreenPos = this._fingersScreenPos [this._fingersOrder [0]];
			Vector2 seccondFingerScreenPos = this._fingersScreenPos [this._fingersOrder [1]];
			
			float guesterAngle = GetAngleTwoPoints (firstFingerScreenPos, seccondFingerScreenPos);

			// Adds the change in finger angle to the starting rotation: fingers at 30° at the
			// start and 75° now turn a layer that started at 10° to 55°.
			this._layer.screenRotation = this._initialLayerScreenRotation + (guesterAngle - this._initialTwoFingersScreenAngle);
		}

		/// <summary>
		/// Scale follows the ratio of current to starting span, floored at 0.1 and clamped to the
		/// gesture limits. A zero starting span skips that axis, so there is no division by it.
		/// When both axes are selected the y block runs last, and with keepRatio its result
		/// replaces the x one.
		/// </summary>
		private void ProcessScale () {
			if (!this._shouldScaleX && !this._shouldScaleY) {
				return;
			}
			if (this._fingersScreenPos.Count < 2) {
				return;
			}
			
			Vector2 firstFingerScreenPos = this._fingersScreenPos [this._fingersOrder [0]];
			Vector2 seccondFingerScreenPos = this._fingersScreenPos [this._fingersOrder [1]];
			
			Vector2 xAxis = this.GetXAxis ();
			Vector2 yAxis = this.GetYAxis ();
			
			float currentTwoFingersScreenSpanX = Mathf.Abs (Vector2.Dot (firstFingerScreenPos - seccondFingerScreenPos, xAxis));
			float currentTwoFingersScreenSpanY = Mathf.Abs (Vector2.Dot (firstFingerScreenPos - seccondFingerScreenPos, yAxis));
			
			if (this._shouldScaleX && this._initialTwoFingersScreenSpanX != 0f) {
				float scale = currentTwoFingersScreenSpanX / this._initialTwoFingersScreenSpanX;
				scale = (scale < 0.1f) ? 0.1f : scale;
				float newScaleX = this._initialScaleX * scale;
				if (newScaleX > this._maxX) {
					newScaleX = this._maxX;
				}
				if (newScaleX < this._minX) {
					newScaleX = this._minX;
				}
				
				// keepRatio applies one factor to both axes: clamp x, derive y, clamp y, then
				// derive x again from y. Starting at (1, 0.5) with _maxX 2 and _maxY 0.8, a span
				// ratio of 1.8 gives x 1.8 and y 0.9, which is clamped to 0.8. That makes the
				// factor 1.6 and the result (1.6, 0.8).
				if (this._keepRatio) {
					scale = newScaleX / this._initialScaleX;
					float newScaleY = this._initialScaleY * scale;
					if (newScaleY > this._maxY) {
						newScaleY = this._maxY;
					}
					if (newScaleY < this._minY) {
						newScaleY = this._minY;
					}
					scale = newScaleY / this._initialScaleY;
					newScaleX = this._initialScaleX * scale;
					this._layer.scale = new Vector2 (newScaleX, newScaleY);
				} else {
					this._layer.scale = new Vector2 (newScaleX, this._layer.scale.y);
				}
			}
			
			if (this._shouldScaleY && this._initialTwoFingersScreenSpanY != 0f) {
				float scale = currentTwoFingersScreenSpanY / this._initialTwoFingersScreenSpanY;
				scale = (scale < 0.1f) ? 0.1f : scale;
				float newScaleY = this._initialScaleY * scale;
				if (newScaleY > this._maxY) {
					newScaleY = this._maxY;
				}
				if (newScaleY < this._minY) {
					newScaleY = this._minY;
				}
				
				if (this.keepRatio) {
					scale = newScaleY / this._initialScaleY;
					float newScaleX = this._initialScaleX * scale;
					if (newScaleX > this._maxX) {
						newScaleX = this._maxX;
					}
					if (newScaleX < this._minX) {
						newScaleX = this._minX;
					}
					scale = newScaleX / this._initialScaleX;
					newScaleY = this._initialScaleY * scale;
					this._layer.scale = new Vector2 (newScaleX, newScaleY);
				} else {
					this._layer.scale = new Vector2 (this._layer.scale.x, newScaleY);
				}
			}
		}

		//==================================================
		// ヘルパー処理
		//--------------------------------------------------
		private static float GetAngleTwoPoints (Vector2 point1, Vector2 point2) {
			// Angle in degrees of the vector from point1 to point2, measured from +x in the range
			// -180 to 180; (0,0) to (1,1) gives 45.
			Vector2 difference = point2 - point1;
			return Mathf.Atan2 (difference.y, difference.x) * Mathf.Rad2Deg;
		}

		/// <summary>
		/// Unit vector, in screen space, along the layer's local +x. Projecting the finger offset
		/// onto it measures the span along the layer's own width whatever its rotation.
		/// </summary>
		private Vector2 GetXAxis () {
			Vector2 xAxis = this.VectorLocalToScreen (Vector2.right);
			xAxis.Normalize ();
			return xAxis;
		}

		private Vector2 GetYAxis () {
			Vector2 yAxis = this.VectorLocalToScreen (Vector2.up);
			yAxis.Normalize ();
			return yAxis;
		}
		
		private Vector2 VectorLocalToScreen (Vector2 vec) {
			// Subtracting the mapped origin removes translation, leaving only how the layer
			// rotates and scales a direction.
			return (this._layer.LocalToScreen (vec) - this._layer.LocalToScreen (Vector2.zero));
		}
		
	}
}
