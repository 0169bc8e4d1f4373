/*
 * Lets the user drag a card along x between 120 and 528.5 and stretches a shadow layer in
 * proportion to how far it is pulled. When a touch ends, two hints switch on or off depending on
 * where the card ended. A short, nearly still tap on the card while it is pulled past 350 plays
 * its audio. Every touch handler does nothing while the flip page reports shouldNotSlide.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc {
	public class AbcSlidingCard:MonoBehaviour, AUTouchListener {
		
		public AULayer slidingCardShadowLayer;
		
		private AULayer _layer;
		
		/// <summary>
		/// Touch x in layer-local coordinates when the touch began. Each move adds the offset from
		/// it, and because the layer moves with the finger, only the new offset is added.
		/// </summary>
		private float _initialX;
		
		private Vector2 _initialWorldPos;
		
		private float _touchBeganTime;
		
		private const float MOVE_LIMIT = 20;
		
		private const float TIME_LIMIT = 0.3f;
		
		public const float MIN_X = 120;
		
		public const float MAX_X = 528.5f;
		
		public const float SHADOW_MAX_SCALE = 3.65f;

		private AbcFlipPage _flipPage;

		private AbcBookHint _pullCardHint;
		private AbcBookHint _letterSoundHint;

		void Start() {
			
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
			
			// Overwrites any inspector value with the scene object of this name.
			slidingCardShadowLayer = GameObject.Find("_3_shadow_sliding_card").GetComponent<AULayer>();


			GameObject flipPageObj = GameObject.Find("Flipping Pages/Flipping Page");
			// The flip page is optional; without it, sliding is never blocked.
			if (flipPageObj) {
				_flipPage = flipPageObj.GetComponent<AbcFlipPage>();
			}

			_pullCardHint = GameObject.Find("_8_hint_pull_card").GetComponent<AbcBookHint>();
			_letterSoundHint = GameObject.Find("_10_hint_letter_sound").GetComponent<AbcBookHint>();
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {

			if (_flipPage && _flipPage.shouldNotSlide) {
				return false;
			}

			_initialX = evt.pos.x;
			_initialWorldPos = _layer.LocalToWorld(evt.pos);
			_touchBeganTime = Time.realtimeSinceStartup;
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {

			if (_flipPage && _flipPage.shouldNotSlide) {
				return false;
			}

			UpdatePos(layer, evt.pos);
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {

			if (_flipPage && _flipPage.shouldNotSlide) {
				return false;
			}

			// When the card ends below 150 the pull hint is on; from 350 up the letter sound hint
			// is on. For example, ending at 400 turns the pull hint off and the sound hint on.
			if (_layer.position.x < 150) {
				_pullCardHint.TurnOn();
			}
			else {
				_pullCardHint.TurnOff();
			}

			if (_layer.position.x < 350) {
				_letterSoundHint.TurnOff();
			}
			else {
				_letterSoundHint.TurnOn();
			}
			
			// Uses the same tap limits as the scroll bar: 20 world units and 0.3 seconds.
			if (Vector2.Distance(_layer.LocalToWorld(evt.pos), _initialWorldPos) > MOVE_LIMIT) {
				return false;
			}
			if (Time.realtimeSinceStartup - _touchBeganTime > TIME_LIMIT) {
				return false;
			}
			
			// Strictly above 350, while the sound hint already turns on at exactly 350.
			if (layer.position.x > 350) {
				PlayLetterAudio();
			}
			
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			// A cancel is handled like an end, so the hints still update.
			OnLayerTouchEnded(layer, evt);
		}

		private void UpdatePos(AULayer layer, Vector2 pos) {
			layer.position +=  new Vector2(pos.x - _initialX, 0);
			if (layer.position.x > MAX_X) {
				layer.position =  new Vector2(MAX_X, layer.position.y);
			}
			else if (layer.position.x < MIN_X) {
				layer.position =  new Vector2(MIN_X, layer.position.y);
			}

			UpdateShadow();

		}

		public void UpdateShadow() {
			// The shadow's x scale grows linearly from 0 at MIN_X to 3.65 at MAX_X. For example, x
			// = 324.25 gives 204.25 / 408.5 * 3.65 = 1.825.
			slidingCardShadowLayer.scale = new Vector2((_layer.position.x - MIN_X) / (MAX_X - MIN_X) * SHADOW_MAX_SCALE, slidingCardShadowLayer.scale.y);
		}
		
		
		private void PlayLetterAudio() {
			AudioSource audio = GetComponent<AudioSource>();
			// A tap during playback does not restart the sound.
			if (!audio.isPlaying) {
				audio.Play();
			}
		}
	}
}
