/*
 * Makes a layer pulse by alternating two float tweens on the AULayer's opacity, 0 to 1 and 1 to 0;
 * while the glow is animating, the end of each tween starts the other. Update advances both tweens
 * only in that state, and StartAnimation picks the direction from the current opacity. A touch
 * stops the pulse, hides the layer, reports user activity, and tells every listener how far the
 * touch position lies from the origin. Because of ExecuteInEditMode, Start and Update also run in
 * the editor.
 */
using UnityEngine;


namespace Calmenia.BookEngine.TeddyDay
{
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class GlowSprite : AUListenableMonoBehaviour<GlowSpriteListener>, AUBasicAnimListener, AUTouchListener
	{
		[SerializeField] private float _fadeinDuration		= 0.5f;
		[SerializeField] private float _fadeoutDuration		= 0.5f;
		/// <summary>
		/// When false, touches count only while the glow is animating.
		/// </summary>
		[SerializeField] private bool _touchableWhenNotAnimating = true;
		
		private AULayer _layer;
		private bool _isAnimating = false;
		
		private AUBasicAnim<float> _fadeinAnim		= new AUBasicAnim<float>();
		private AUBasicAnim<float> _fadeoutAnim	= new AUBasicAnim<float>();
		
		public float fadeinDuration {
			get {
				return _fadeinDuration;
			}
			set {
				_fadeinDuration = value;
			}
		}

		public float fadeoutDuration {
			get {
				return _fadeoutDuration;
			}
			set {
				_fadeoutDuration = value;
			}
		}

		public bool touchableWhenNotAnimating {
			get {
				return _touchableWhenNotAnimating;
			}
			set {
				_touchableWhenNotAnimating = value;
			}
		}

		#region UnityOverride

		void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
			// Set up for fade-in
			_fadeinAnim.fromValue = 0.0f;
			_fadeinAnim.toValue = 1.0f;
			_fadeinAnim.AddTarget((float val) => {
				_layer.opacity = val;
			});
			_fadeinAnim.AddListener(this);

			// Set up for fade-out
			_fadeoutAnim.fromValue = 1.0f;
			_fadeoutAnim.toValue = 0.0f;
			_fadeoutAnim.AddTarget((float val) => {
				_layer.opacity = val;
			});
			_fadeoutAnim.AddListener(this);
		}
		
		/// <summary>
		/// Nothing advances while stopped, so StopAnimation leaves the opacity at its current value
		/// until something else sets it.
		/// </summary>
		void Update()
		{
			if (_isAnimating) {
				_fadeinAnim.Update();
				_fadeoutAnim.Update();
			}
		}
		
		#endregion
		
		#region PublicMethods
		
		public void StartAnimation()
		{
			// Durations are copied into the tweens here, so changing the properties only affects
			// the next start.
			_fadeinAnim.duration = _fadeinDuration;
			_fadeoutAnim.duration = _fadeoutDuration;

			// The comparison is exact: only a fully hidden layer, such as after a touch set
			// opacity to 0, fades in; any other value starts with the fade-out.
			if (layer.opacity == 0.0f) {
				_fadeinAnim.Play(true);
			} else {
				_fadeoutAnim.Play(true);
			}
			
			_isAnimating = true;
		}
		
		public void StopAnimation()
		{
			_isAnimating = false;
		}
		
		#endregion

		#region AUBasicAnimListener
		
		/// <summary>
		/// Ping-pong: the end of the fade-in starts the fade-out and vice versa. After
		/// StopAnimation, the chain ends at whichever tween finishes.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if (_isAnimating) {
				if (anim == _fadeinAnim) {
					_fadeoutAnim.Play(true);
				} else if (anim == _fadeoutAnim) {
					_fadeinAnim.Play(true);
				}
			}
		}
		
		#endregion
		 
		#region AUTouchListener

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// Equivalent to touchableWhenNotAnimating || _isAnimating.
			if (_touchableWhenNotAnimating || (!_touchableWhenNotAnimating && _isAnimating)) {
				if (layer == _layer) {
					// Stop animation if we're animating
					StopAnimation();
					_layer.opacity = 0.0f;
					PageManager.Instance.OnUserActivity();
				
					// Distance of the touch position from the origin; for example, pos (3, 4)
					// gives 5.
					float dist = Mathf.Sqrt(evt.pos.x*evt.pos.x + evt.pos.y*evt.pos.y);
				
					foreach (var listener in listeners) {
						listener.OnGlowSpriteTouched(this, dist);
				}
				}
			}
			// Returns false in every case, including after a handled touch.
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{	
		}
		
		#endregion

		/// <summary>
		/// Fetches the AULayer on demand, so StartAnimation can read opacity even when called
		/// before Start has cached _layer, for example from another object's Awake.
		/// </summary>
		private AULayer layer {
			get {
				if (_layer) {
					return _layer;
				} else {
					_layer = GetComponent<AULayer>();
					return _layer;
				}
			}
		}
	}
}
