/*
 * Makes a sprite pulse by fading its layer's opacity in and out, then hides it and reports the
 * touch when it is touched. Start wires two float animations, one from 0 to 1 and one from 1 to 0,
 * to the layer's opacity. Each time one ends, OnBasicAnimEnded plays the other, so they alternate
 * while _isAnimating is set. A touch on this sprite's own layer clears that flag, sets the opacity
 * to 0 and notifies each registered GlowSpriteListener.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class GlowSprite : AUListenableMonoBehaviour<GlowSpriteListener>, AUBasicAnimListener, AUTouchListener
	{
		public float fadeinDuration { get { return _fadeinDuration; } set { _fadeinDuration = value; } }
		public float fadeoutDuration { get { return _fadeoutDuration; } set { _fadeoutDuration = value; } }
		public bool touchableWhenNotAnimating { get { return _touchableWhenNotAnimating; } set { _touchableWhenNotAnimating = value; } }

		void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);

			_fadeinAnim.fromValue = 0.0f;
			_fadeinAnim.toValue = 1.0f;
			_fadeinAnim.AddTarget(val => _layer.opacity = val);
			_fadeinAnim.AddListener(this);

			_fadeoutAnim.fromValue = 1.0f;
			_fadeoutAnim.toValue = 0.0f;
			_fadeoutAnim.AddTarget(val => _layer.opacity = val);
			_fadeoutAnim.AddListener(this);
		}
		
		void Update()
		{
			// Both animations are ticked only while animating, so StopAnimation freezes the
			// opacity where it is.
			if(_isAnimating)
			{
				_fadeinAnim.Update();
				_fadeoutAnim.Update();
			}
		}

		public void StartAnimation()
		{
			_fadeinAnim.duration = _fadeinDuration;
			_fadeoutAnim.duration = _fadeoutDuration;

			// Only an exact 0 starts with the fade-in; any other value, such as 0.3, starts with
			// the fade-out. Durations are copied here, so edits take effect on the next
			// StartAnimation.
			if(layer.opacity == 0.0f)
			{
				_fadeinAnim.Play(true);
			}
			else
			{
				_fadeoutAnim.Play(true);
			}

			_isAnimating = true;
		}

		public void StopAnimation()
		{
			_isAnimating = false;
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(_isAnimating)
			{
				if(anim == _fadeinAnim)
				{
					_fadeoutAnim.Play(true);
				}
				else if(anim == _fadeoutAnim)
				{
					_fadeinAnim.Play(true);
				}
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// Same as _touchableWhenNotAnimating || _isAnimating: with that flag off, touches
			// count only mid-animation.
			if(_touchableWhenNotAnimating || (!_touchableWhenNotAnimating && _isAnimating))
			{
				if(layer == _layer)
				{
					StopAnimation();
					_layer.opacity = 0.0f;
					PageManager.Instance.OnUserActivity();

					// A touch at (3, 4) gives a distance of 5.
					float dist_from_origin = Mathf.Sqrt( evt.pos.x * evt.pos.x + evt.pos.y * evt.pos.y );

					foreach( GlowSpriteListener listener in listeners )
						listener.OnGlowSpriteTouched( this, dist_from_origin );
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
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{ }
		
		/// <summary>
		/// Fetches the AULayer on demand, so StartAnimation can read the opacity even before Start
		/// has run.
		/// </summary>
		AULayer layer { get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); } }
		
		AULayer _layer;
		
		[SerializeField] float _fadeinDuration = 0.5f;
		[SerializeField] float _fadeoutDuration = 0.5f;
		[SerializeField] bool _touchableWhenNotAnimating = true;

		AUBasicAnim<float> _fadeinAnim = new AUBasicAnim<float>();
		AUBasicAnim<float> _fadeoutAnim = new AUBasicAnim<float>();
		bool _isAnimating;
	}
}
