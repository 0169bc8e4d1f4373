/*
 * Makes a sprite pulse by fading its AULayer's opacity in and out, and reports touches to its
 * GlowSpriteListener listeners. Start sets up two float animations that write the layer's opacity
 * and call back here when they end. StartAnimation picks one of them by the current opacity, and
 * OnBasicAnimEnded then plays the other, so the two alternate until StopAnimation clears
 * _isAnimating. A touch on the layer stops the pulsing, hides the sprite and passes on how far the
 * touch is from the origin.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born{
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	public class GlowSprite : AUListenableMonoBehaviour<GlowSpriteListener>, AUBasicAnimListener, AUTouchListener {
		AULayer _layer;
		[SerializeField] float _fadeinDuration = 0.5f;
		public float fadeinDuration { get{ return _fadeinDuration; } set{ _fadeinDuration = value; } }
	
		[SerializeField] float _fadeoutDuration = 0.5f;
		public float fadeoutDuration { get{ return _fadeoutDuration; } set{ _fadeoutDuration = value; } }

		/// <summary>
		/// When false, touches are ignored unless the glow is animating.
		/// </summary>
		[SerializeField] bool _touchableWhenNotAnimating = true;
		public bool touchableWhenNotAnimating { get{ return _touchableWhenNotAnimating; } set { _touchableWhenNotAnimating = value; }}

		bool _isAnimating = false;
		AUBasicAnim<float> _fadeinAnim = new AUBasicAnim<float>();
		AUBasicAnim<float> _fadeoutAnim = new AUBasicAnim<float>();
		
		void Start() {
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
			
			_fadeinAnim.fromValue = 0;
			_fadeinAnim.toValue = 1;
			_fadeinAnim.AddTarget(delegate(float val) {
				this._layer.opacity = val;
			});
			_fadeinAnim.AddListener(this);
			
			_fadeoutAnim.fromValue = 1;
			_fadeoutAnim.toValue = 0;
			_fadeoutAnim.AddTarget(delegate (float val) {
				this._layer.opacity = val;
			});
			_fadeoutAnim.AddListener(this);
		}
		
		/// <summary>
		/// While _isAnimating is false neither animation advances, so StopAnimation freezes the
		/// opacity where it is.
		/// </summary>
		void Update () {
			if(_isAnimating){
				_fadeinAnim.Update();
				_fadeoutAnim.Update();
			}
		}
		
		public void StartAnimation() {
			_fadeinAnim.duration = _fadeinDuration;
			_fadeoutAnim.duration = _fadeoutDuration;
			// Only an exact zero opacity starts with a fade in; any other value, such as 0.3,
			// starts with a fade out.
			if(layer.opacity == 0){
				_fadeinAnim.Play(true);
			}
			else{
				_fadeoutAnim.Play(true);
			}
			_isAnimating = true;
		}
		
		public void StopAnimation() {
			_isAnimating = false;
		}

		/// <summary>
		/// Plays the opposite fade, but only while animating.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim) {
			if(_isAnimating){
				if(anim == _fadeinAnim){
					_fadeoutAnim.Play(true);
				}
				else if(anim == _fadeoutAnim){
					_fadeinAnim.Play(true);
				}
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			if(_touchableWhenNotAnimating || (!_touchableWhenNotAnimating && _isAnimating))
			{
				if(layer == this._layer) {
					StopAnimation();
					_layer.opacity = 0;
					
					PageManager.Instance.OnUserActivity();
					// This is the length of evt.pos as a 2D vector, so a touch at (3, 4) gives 5.
					float dist = Mathf.Sqrt(evt.pos.x*evt.pos.x + evt.pos.y*evt.pos.y);
					foreach(GlowSpriteListener l in listeners){
						l.OnGlowSpriteTouched(this, dist);
					}
				}
			}
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			return;
		}
		
		/// <summary>
		/// Looks the component up on first use, so StartAnimation can read the opacity even before
		/// Start has run.
		/// </summary>
		AULayer layer {
			get {
				if(_layer) return _layer;
				else return _layer = GetComponent<AULayer>();
			}
		}
	}
}
