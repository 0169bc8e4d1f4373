/*
 * Drives one falling drop: it moves down a fixed step each frame, can be selected by touch, and
 * breaks on contact with the floor, the character or the bucket. Events are reported by name to
 * the DropManager on the "BG" object, which takes selected drops through AddToQueue and names the
 * catchable one through CurrentDrop. A drop whose origin is set to thrown before Start arcs
 * sideways along three chained curve segments while spinning, then becomes normal. A break
 * animation's end starts a fade, and the fade's end destroys the GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class Drop : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUTouchListener
	{
		/// <summary>
		/// Cast to int and used as animation indices in the sprite's AUAnimations, so this order
		/// has to match that component's list.
		/// </summary>
		private enum drop_anims
		{
			drop_anim_fall_floor,
			drop_anim_fall_character,
			drop_anim_fall_bucket
		};
		
		public enum drop_origin
		{
			origin_normal,
			origin_thrown_right,
			origin_thrown_left
		};
		
		public enum drop_state
		{
			state_thrown,
			state_normal,
			state_selected,
			state_breaking
		};
		
		private drop_origin	_dropOrigin;
		/// <summary>
		/// Update chooses the sprite image and score visibility from this state on every frame.
		/// </summary>
		private drop_state 	_dropState	= drop_state.state_normal;
		private DropManager _dropManager;
		private string 		_operator	= "ADD";
		private int 		_score		= 1;
		private Vector2 	_pos;
		private Vector2 	_scale;
		/// <summary>
		/// Zero after a pause or after landing on the floor or in the bucket; touches and
		/// collisions are then ignored.
		/// </summary>
		private Vector3 	_velocity;
		
		
		private List<AUBasicAnim<float>>	_throwAnims = new List<AUBasicAnim<float>> ();
		private AUBasicAnim<float>			_throwRotationAnim;
		private AUBasicAnim<float>			_dropFadeAnimation;
		private AUAnimations				_dropAnimations;
		private AULayer						_layer;
		private float						_throwEndPositionX;
		
		private AUSprite 		_dropSprite;
		private exSpriteFont 	_scoreSpritefont;

		private AudioSource 	_fallAudio;
		private AudioClip 		_aclip_ground;
		private AudioClip 		_aclip_bucket;
		private AudioClip 		_aclip_head;

		// Properties for drops:
		public drop_state State
		{
			get {return(_dropState);}
			set {_dropState = value;}
		}
		
		public drop_origin Origin
		{
			get {return(_dropOrigin);}
			set {_dropOrigin = value;}
		}
		
		public string Operator
		{
			get {return(_operator);}
			set {_operator = value;}
		}
		
		public int Score
		{
			get {return(_score);}
			set {_score = value;}
		}
		
		public Vector3 Velocity
		{
			get { return(_velocity);}
		}
		
		public float ThrowEndPositionX 
		{
			get {return(_throwEndPositionX);}
		}

		/// <summary>
		/// Order matters: the animations and _layer must exist before throwDrop uses them.
		/// _dropOrigin is read only here, so Origin must be set before Start for a throw to happen.
		/// The three sound clips arrive later through load callbacks.
		/// </summary>
		private void Start ()
		{
			_dropManager = (DropManager)GameObject.Find ("BG").GetComponent (typeof(DropManager));
			_layer = GetComponent<AULayer>();

			// Four units down per frame, not scaled by frame time; OnGameResume restores this same
			// value.
			_velocity = new Vector3 (0, -4, 0);
			
			// Should alloc all the animation objects here:
			for (int i = 0; i < 3; i++)
			{
				AUBasicAnim<float> anim = new AUBasicAnim<float> ();
				anim.name = "throwAnim" + i;
				anim.easingFunc = AUBasicAnim.EaseNone;
				anim.fromValue = 0f;
				anim.toValue = 1f;
				anim.AddListener(this);
				_throwAnims.Add (anim);
			}
			
			_throwRotationAnim = new AUBasicAnim<float> ();
			_throwRotationAnim.name = "throwRotationAnim";
			_throwRotationAnim.easingFunc = AUBasicAnim.EaseIn;
			_throwRotationAnim.fromValue = 180f;
			_throwRotationAnim.AddListener (this);
			
			// The segments last 0.3 + 0.4 + 0.3 = 1 s, matching the 1 s spin started alongside
			// them, so the arc and the spin end together.
			_throwAnims[0].duration = 0.3f;
			_throwAnims[1].duration = 0.4f;
			_throwAnims[2].duration = 0.3f;
			_throwRotationAnim.duration = 1f;
			
			_dropFadeAnimation = new AUBasicAnim<float> ();
			_dropFadeAnimation.name = "dropFadeAnimation";
			_dropFadeAnimation.easingFunc = AUBasicAnim.EaseOut;
			_dropFadeAnimation.fromValue = 1f;
			_dropFadeAnimation.toValue = 0f;
			_dropFadeAnimation.duration = 0.5f;
			_dropFadeAnimation.AddTarget ((float val) =>
			{
				_layer.opacity = val;
			});
			_dropFadeAnimation.AddListener (this);


			// GetComponentInChildren returns this object's own Transform first, so Find looks
			// among its children.
			Transform t = GetComponentInChildren<Transform>();

			GameObject tempObject =  t.Find ("Drop Sprite").gameObject;
			_dropSprite = tempObject.GetComponent<AUSprite> ();
			_dropAnimations = _dropSprite.GetComponent<AUAnimations> ();
			_dropAnimations.AddListener (this);
			
			// We're gonna have a throwing animation for thrown drops:
			if (_dropOrigin == drop_origin.origin_thrown_right)
			{
				throwDrop (true);
			}
			else if (_dropOrigin == drop_origin.origin_thrown_left)
			{
				throwDrop (false);
			}
			
			tempObject = t.Find ("Drop Score").gameObject;
			_scoreSpritefont = tempObject.GetComponent<exSpriteFont> ();
			_fallAudio = GetComponent<AudioSource>();

			AUAssetLoader.LoadResources(new CoroutineManager(this),
			                            PageManager.Instance.ResourceAssetBundleURL,
			                            1,
			                            "crazy_sfx_waterdrop_game_ground",
			delegate (UnityEngine.Object val){
				_aclip_ground = val as AudioClip;
			});

			AUAssetLoader.LoadResources(new CoroutineManager(this),
			                            PageManager.Instance.ResourceAssetBundleURL,
			                            1,
			                            "crazy_sfx_waterdrop_game_bucket",
			delegate (UnityEngine.Object val){
				_aclip_bucket = val as AudioClip;
			});

			AUAssetLoader.LoadResources(new CoroutineManager(this),
			                            PageManager.Instance.ResourceAssetBundleURL,
			                            1,
			                            "crazy_sfx_waterdrop_game_head",
			delegate (UnityEngine.Object val){
				_aclip_head = val as AudioClip;
			});
		}

		private void Update ()
		{
			//Move drops down:
            transform.position = transform.position + _velocity;
			
			// Breaking only hides the score and leaves the current image unchanged.
			switch (_dropState)
			{
			case drop_state.state_thrown :
				_scoreSpritefont.renderer.enabled = false;
				_dropSprite.SetImage ("drop");
				break;
			case drop_state.state_normal :
				_scoreSpritefont.renderer.enabled = true;
				_dropSprite.SetImage ("drop");
				break;
			case drop_state.state_selected :
				_scoreSpritefont.renderer.enabled = true;
				_dropSprite.SetImage ("drop_highlighted");
				break;
			case drop_state.state_breaking :
				_scoreSpritefont.renderer.enabled = false;
				break;
			}
						
			// Do the animations:
			if (_throwRotationAnim.isPlaying)
				_throwRotationAnim.Update ();
			
			if (_dropFadeAnimation.isPlaying)
				_dropFadeAnimation.Update ();
			
			// Only the first playing segment advances each frame; the segments run in turn because
			// OnBasicAnimEnded starts the next one.
			for (int i = 0; i < _throwAnims.Count; i++)
			{
				if (_throwAnims[i].isPlaying)
				{
					_throwAnims[i].Update ();
					break;
				}
			}
		}
		
		/// <summary>
		/// Returns false for a stopped drop. Only a normal drop becomes selected and is queued by
		/// layer name; other states return true without changing anything.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (_velocity == Vector3.zero)
			{
				return false;
			}
			
			if (_dropState == drop_state.state_normal)
			{
				Debug.Log (string.Format ("Drop: Selected: {0}", name));
				_dropState = drop_state.state_selected;
				_dropSprite.SetImage ("drop_highlighted");
				_dropManager.AddToQueue(layer.name);
			}
			return true;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return true;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return true;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}

		/// <summary>
		/// The other object is recognised only by a substring of its name, checked in the order
		/// Floor, LineCollider, Character, Bucket.
		/// </summary>
		public void OnCollisionEnter(Collision coll)
		{
			if (_velocity == Vector3.zero)
			{
				return;
			}
			
			if (coll.gameObject.name.Contains ("Floor"))
			{
				_velocity = Vector3.zero;
				
				_dropAnimations.defaultImageAnimIndex = (int)drop_anims.drop_anim_fall_floor;
				_dropAnimations.defaultTransformAnimIndex = (int)drop_anims.drop_anim_fall_floor;
				_dropAnimations.PlayDefault (AUAnimations.AnimationType.Once);
				
				_fallAudio.clip = _aclip_ground;
				_fallAudio.Play();
				
				_dropState = drop_state.state_breaking;
				// The manager is told only after the state has become breaking.
				_dropManager.OnDropFall (name);
			}
			else if (coll.gameObject.name.Contains ("LineCollider"))
			{
				// This means we've landed on a line. And that means there were no falls on the floor so far!
				_dropManager.OnDropSliceBegan(gameObject.name);
			}
			else if (coll.gameObject.name.Contains ("Character"))
			{
				// Only an unselected drop breaks on the character, and unlike the floor and bucket
				// cases its velocity is left unchanged.
				if (_dropState == drop_state.state_normal)
				{
					_dropAnimations.defaultImageAnimIndex = (int)drop_anims.drop_anim_fall_character;
					_dropAnimations.defaultTransformAnimIndex = (int)drop_anims.drop_anim_fall_character;
					_dropAnimations.PlayDefault (AUAnimations.AnimationType.Once);

					_fallAudio.clip = _aclip_head;
					_fallAudio.Play();

					_dropState = drop_state.state_breaking;	
				}
			}
			else if (coll.gameObject.name.Contains ("Bucket"))
			{
				AULayer charRef 		= GameObject.Find ("Character").GetComponent<AULayer> ();
				AULayer bucketRef 		= GameObject.Find ("Bucket").GetComponent<AULayer>();
				// Example: character y 100, bucket y 50 and bucket height 40 give a line at 190,
				// so a contact at y 195 is caught and one at 185 is ignored.
				float	hairLineY		= charRef.position.y + bucketRef.position.y + bucketRef.size.y;
				
				// Only a selected drop that the manager reports as current can be caught; other
				// drops leave this branch unchanged.
				if ((_dropState == drop_state.state_selected) && (gameObject.name.Equals (_dropManager.CurrentDrop ())))
				{
					if (coll.contacts[0].point.y >= hairLineY)
					{
						Debug.Log ("Drop collected by bucket");

						_velocity = Vector3.zero;
	
						_dropAnimations.defaultImageAnimIndex = (int)drop_anims.drop_anim_fall_bucket;
						_dropAnimations.defaultTransformAnimIndex = -1;
						_dropAnimations.PlayDefault (AUAnimations.AnimationType.Once);

						_fallAudio.clip = _aclip_bucket;
						_fallAudio.Play();

						_dropState = drop_state.state_breaking;
						_dropManager.OnDropCatch (name);
					}
				}
			}
		}

		public void OnCollisionExit(Collision coll)
		{
		}
		
		/// <summary>
		/// Four points are built from the current center. For example, center (100, 200) thrown
		/// right gives (100,200), (130,250), (180,280), (230,200), with an end X of 230. The
		/// segments run p0→p1, p1→p2 and p2→p3, with p0 and p3 repeated at the ends. The spin goes
		/// from 180 to 0 for a right throw and to 360 for a left one.
		/// </summary>
		public void throwDrop (bool _isRight)
		{
			Vector2 p0;
			Vector2 p1;
			Vector2 p2;
			Vector2 p3;
			Vector2 cachedCenter = _layer.center;

			
			// Start position is center
			if (_isRight == true)
			{
				p0 = _layer.center;
				p1 = _layer.center + new Vector2 (30, 50);
				p2 = _layer.center + new Vector2 (80, 80);
				p3 = _layer.center + new Vector2 (130, 0);
				
				_throwRotationAnim.toValue = 0f;
			}
			else
			{
				p0 = _layer.center;
				p1 = _layer.center + new Vector2 (-30, 50);
				p2 = _layer.center + new Vector2 (-80, 80);
				p3 = _layer.center + new Vector2 (-130, 0);

                _throwRotationAnim.toValue = 360f;
			}
			
			_throwEndPositionX = p3.x;
			
			_throwAnims[0].AddTarget ((float val) =>
			{
                _layer.center = CurveInterpolation (p0, p0, p1, p2, val);
			});
             
			_throwAnims[1].AddTarget ((float val) =>
			{
				_layer.center = CurveInterpolation (p0, p1, p2, p3, val);					
			});
			
			_throwAnims[2].AddTarget ((float val) =>
			{
				_layer.center = CurveInterpolation (p1, p2, p3, p3, val);
			});	

            _throwRotationAnim.AddTarget((float val) =>
            {
                _layer.rotation = val;
            });
			_throwAnims[0].Play (true);
			// The anchor stays at the center during the spin, and OnBasicAnimEnded sets it back to
			// BottomLeft.
			_layer.anchor = AULayer.Anchor.Center;
			_throwRotationAnim.Play (true);
		}
		
		public bool IsDropAnimatingThrow()
		{
			return _throwRotationAnim.isPlaying;
		}

        /// <summary>
        /// Catmull-Rom form: it returns p1 at t 0 and p2 at t 1, with p0 and p3 shaping the
        /// tangents.
        /// </summary>
        Vector2 CurveInterpolation(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t);
        }
		
        /// <summary>
        /// Matches the names set in Start. Segment 0 starts segment 1, and segment 1 starts segment
        /// 2. The spin's end restores the anchor and makes the drop normal, and the fade's end
        /// destroys the GameObject.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim.name.Equals("throwAnim0"))
            {
                _throwAnims[1].Play(true);
            }
            else if (anim.name.Equals("throwAnim1"))
            {
                _throwAnims[2].Play(true);
            }
            else if (anim.name.Equals("throwRotationAnim"))
            {
				_layer.anchor = AULayer.Anchor.BottomLeft;
                _dropState = Drop.drop_state.state_normal;
            }
            else if (anim.name.Equals("dropFadeAnimation"))
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The end of the break animation starts the 0.5 s fade of opacity from 1 to 0.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {
            if (anim == _dropAnimations)
            {
                _dropFadeAnimation.Play(true);
            }
        }
		
		/// <summary>
		/// Pausing stops movement only; animations still advance in Update.
		/// </summary>
		public void OnGamePause()
		{
			_velocity = Vector3.zero;
		}
		
		public void OnGameResume()
		{
			_velocity = new Vector3 (0, -4, 0);
		}
		
		private void Destroy ()
		{
			_dropManager = null;
			
			for (int ctr = 0; ctr < _throwAnims.Count; ctr++)
			{
				_throwAnims[ctr] = null;
			}

			_throwAnims = null;
			_throwRotationAnim = null;
			_dropFadeAnimation = null;
			_dropAnimations = null;
			_layer = null;
			
			_dropSprite = null;
			_scoreSpritefont = null;

			_fallAudio = null;
			_aclip_ground = null;
			_aclip_bucket = null;
			_aclip_head = null;
		}
	}
}
