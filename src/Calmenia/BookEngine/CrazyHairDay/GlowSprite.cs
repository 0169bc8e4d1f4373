/*
 * Fades a layer's opacity in and out and reports touches on that layer to listeners. Start wires
 * two opacity animations to the layer. StartAnimation plays one of them, and Update advances both
 * only while the animating flag is set. When the fade-in ends, the fade-out plays; the fade-out
 * leads back into the fade-in only when the loop flag is set. A touch that begins on the layer
 * notifies the page manager and passes each listener the length of the touch position.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// ExecuteInEditMode makes Start and Update run in the editor as well, so the fades can play
	/// outside play mode.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	public class GlowSprite  : AUListenableMonoBehaviour<GlowSpriteListener>, AUBasicAnimListener, AUTouchListener
	{
		AULayer _layer = null;
		bool _isAnimating = false;
		/// <summary>
		/// When true, the end of the fade-out restarts the fade-in so the glow repeats; when false,
		/// one fade-in is followed by one fade-out.
		/// </summary>
		bool _isFadeInAndFadeOutInLoop = false;
		
		[SerializeField]
		float _fadeinDuration            = 0.5f;
		[SerializeField]
		float _fadeoutDuration           = 0.5f;
		[SerializeField]
		bool _touchableWhenNotAnimating  = true;
		
		/// <summary>
		/// Both animations write into the same layer opacity through targets added in Start, so
		/// Start must run before any animation is played.
		/// </summary>
		AUBasicAnim<float> _fadeinAnim  = new AUBasicAnim<float>();
		AUBasicAnim<float> _fadeoutAnim = new AUBasicAnim<float>();
		
		public float fadeinDuration
		{
			get { return _fadeinDuration;  }
			set { _fadeinDuration = value; }			
		}
		public float fadeoutDuration
		{
			get { return _fadeoutDuration;  }
			set { _fadeoutDuration = value; }			
		}
		public bool touchableWhenNotAnimating
		{
			get { return _touchableWhenNotAnimating;  }
			set { _touchableWhenNotAnimating = value; }			
		}
		
		void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
			
			_fadeinAnim.fromValue = 0.0f;
			_fadeinAnim.toValue   = 1.0f;
			_fadeinAnim.AddTarget((val) => {_layer.opacity = val;});
			_fadeinAnim.AddListener(this);
			
			_fadeoutAnim.fromValue = 1.0f;
			_fadeoutAnim.toValue   = 0.0f;
			_fadeoutAnim.AddTarget((val) => {_layer.opacity = val;});
			_fadeoutAnim.AddListener(this);
		}	
		
		void Update()
		{
			// StopAnimation only stops this ticking, so opacity freezes at its current value
			// rather than being reset.
			if(_isAnimating)
			{
				_fadeinAnim.Update();
				_fadeoutAnim.Update();
			}
		}
		
		public void StartAnimation()
		{
			// Durations are copied at every start, so changes made through the properties apply
			// from the next StartAnimation call.
			_fadeinAnim.duration  = _fadeinDuration;
			_fadeoutAnim.duration = _fadeoutDuration;
			
			// The comparison is exact: only a fully transparent layer fades in first, and any
			// other opacity, even 0.01, starts with the fade-out.
			if(layer.opacity == 0.0f)
			{
				_fadeinAnim.Play();
			}
			else
			{
				_fadeoutAnim.Play();
			}
			
			_isAnimating = true;
		}
		
		public void StopAnimation()
		{
			_isAnimating = false;
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			// Once StopAnimation has cleared the flag, animation-end events no longer chain into
			// the next fade.
			if(_isAnimating)
			{
				if(anim == _fadeinAnim)
				{
					_fadeoutAnim.Play();
				}
				else if(anim == _fadeoutAnim && _isFadeInAndFadeOutInLoop)
				{
					_fadeinAnim.Play();
				}
			}
		}
		
		#region  AUTouchListener
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// This reduces to _touchableWhenNotAnimating || _isAnimating: with the flag off,
			// touches count only during an animation.
			if(_touchableWhenNotAnimating || (!_touchableWhenNotAnimating && _isAnimating) )
			{
				if(layer == _layer)
				{
					PageManager.Instance.OnUserActivity();
					
					// The distance is the length of evt.pos, for example 5 for a position of (3,
					// 4), in whatever space the touch event reports.
					float dist = Mathf.Sqrt(evt.pos.x*evt.pos.x + evt.pos.y*evt.pos.y);
					foreach(GlowSpriteListener listener in listeners)
					{
						listener.OnGlowSpriteTouched(this, dist);
					}
				}
			}
	
			// Returning false leaves the touch unconsumed, so other listeners still receive it.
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
		
		AULayer layer
		{ 
			get
			{
				// This uses Unity's null check on the component and fetches the layer lazily, so
				// StartAnimation works even if called before Start has cached it.
				if(_layer)
				{
					return _layer; 
				}
				else
				{
					return _layer = GetComponent<AULayer>();
				}
			}
		}

		void OnDestroy()
		{
			_layer = null;
			_fadeinAnim = null;
			_fadeoutAnim = null;
		}
	}
}
