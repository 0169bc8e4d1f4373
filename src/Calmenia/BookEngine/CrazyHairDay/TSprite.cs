/*
 * Turns one sprite into a toilet with three states: it starts closed, and only Reset opens it.
 * Touching an open sprite plays its flush animation once, plays its audio and reports the close to
 * the TLayersManager on the "BG" object right away. The state becomes closed only when the
 * animation ends. Update sets the image for open and closed every frame and leaves the flushing
 * frames to the animation.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class TSprite : MonoBehaviour, AUAnimationsListener, AUTouchListener 
	{
		public enum TStates
		{
			state_open,
			state_flushing,
			state_closed
		}

		TStates _tState;

		AULayer _layer;
		AUSprite _sprite;
		AUAnimations _flushAnimation;
		TLayersManager _layerManager;

		// Use this for initialization
		void Start() 
		{
			_tState = TStates.state_closed;
			
			// The manager is looked up on the "BG" object and must be present there when Start
			// runs.
			_layerManager = (TLayersManager) GameObject.Find("BG").GetComponent(typeof(TLayersManager));

			_layer = gameObject.GetComponent<AULayer> ();
			_sprite = gameObject.GetComponent<AUSprite> ();
			_flushAnimation = gameObject.GetComponent<AUAnimations>();
			_flushAnimation.AddListener(this);
		}

		// Update is called once per frame
		void Update ()
		{
			switch (_tState) 
			{
			case TStates.state_open:
				// Set every frame, so an open or closed sprite always shows its fixed frame;
				// flushing leaves the image to the animation.
				_sprite.SetImage("toilet_1");
				break;
			case TStates.state_flushing:
				break;
			case TStates.state_closed:
				_sprite.SetImage("toilet_8");
				break;
			}
		}
		
		public void Reset()
		{
			_tState = TStates.state_open;
		}

		// AULayerTouchListener methods
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// Touches while flushing or closed are ignored, so each sprite counts only once per
			// open state.
			if (_tState == TStates.state_open) 
			{
				_flushAnimation.PlayDefault(AUAnimations.AnimationType.Once);
				_tState = TStates.state_flushing;
				audio.Play ();

				// Reported at touch time, before the animation finishes, so the remaining count
				// drops immediately.
				_layerManager.OnTSpriteClosed(name);
			}
			return true; 
		}
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) { return true; }
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt){ return true; }
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) { }

		public void OnAnimationEnded(AUAnimations anim)
		{
			if (anim == _flushAnimation) 
			{
				_tState = TStates.state_closed;
			}
		}

		void OnDestroy() {
			_layer = null;
			_sprite = null;
			_flushAnimation = null;
			_layerManager = null;
		}
	}
}
