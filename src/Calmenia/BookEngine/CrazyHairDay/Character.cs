/*
 * Drives the catcher character that walks along the floor to catch drops. Each frame while idle it
 * takes the oldest drop name from the DropManager's queue and finds that object. It aims at the
 * drop's landing or current x and picks a speed that gets it there before the drop reaches the
 * bucket. It then tweens its layer sideways with looping walk animations and a movement sound.
 * When the tween ends it waits; outside callers report the catch or miss, which returns it to
 * idle. OnPauseGame saves the state, and OnResumeGame restores it and re-aims at the same drop.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class Character : MonoBehaviour, AUAnimationsListener,AUBasicAnimListener
	{
		/// <summary>
		/// Cast to int, these are the Character AUAnimations default image slots: 0 walk left, 1
		/// walk right, 2 head.
		/// </summary>
		private enum char_anims
		{
			move_left_anim,move_right_anim,head_anim
		}
		
		public enum character_state
		{
			state_idle,state_moving_to_catch,state_waiting_to_catch,state_catch_over,state_missed_catch,state_paused
		}
		
		private character_state _characterState;
		/// <summary>
		/// Holds the state saved by OnPauseGame so OnResumeGame can put it back.
		/// </summary>
		private character_state _characterPrevState;
		private GameObject _currentDrop = null;
		private string _currentDropName = string.Empty;
		
		private float _minSpeed = 100.0f;
		private float _maxSpeed = 286.0f;
		private float _catchHeightMax = 400f;
		private float _catchHeightMin = 200f;
		/// <summary>
		/// Added to every target x, so the character stops this far from the drop's x.
		/// </summary>
		private float _charBucketXOffset = -5.5f;
		
		private DropManager _dropManager;
		
		private float _floorY;
		/// <summary>
		/// Recorded once in Start; every move tween keeps this y, so the character only ever
		/// travels horizontally.
		/// </summary>
		private float _characterCenterY;
		private float _targetX;
		
		private AUBasicAnim<Vector2> _moveAnim = new AUBasicAnim<Vector2>();
		private float _speed;
		
		private AUAnimations _charAnimations;
		private AUAnimations _bucketAnimations;
		
		private AULayer _characterLayer;
		private AULayer _bucketLayer;
		
		private AudioSource _moveAudio;
		
		public character_state State
		{
			get{return this._characterState;}
			set{this._characterState = value;}				
		}
		
		public string CurrentDrop
		{
			get{return this._currentDropName;}
		}
		private void Start()
		{
			this._dropManager = (DropManager)GameObject.Find("BG").GetComponent(typeof(DropManager));
			this._characterLayer = GetComponent<AULayer>();
			this._bucketLayer = GameObject.Find("Bucket").GetComponent<AULayer>();
			this._floorY = this._characterLayer.position.y;
			this._characterState = character_state.state_idle;
			this._speed = _minSpeed;
			
			_moveAnim.easingFunc = AUBasicAnim.EaseInOut;
			// Each interpolated value is written to the layer's center, and the listener
			// registration routes the tween's end to OnBasicAnimEnded.
			_moveAnim.AddTarget((Vector2 val)=>{_characterLayer.center = val;});
			_moveAnim.AddListener(this);
            _moveAnim.fromValue = this._characterLayer.center;
            _characterCenterY = _characterLayer.center.y;
			
			_charAnimations = GameObject.Find("Character").GetComponent<AUAnimations>();
			_bucketAnimations = GameObject.Find("Bucket").GetComponent<AUAnimations>();
			_moveAudio = GetComponent<AudioSource>();
		}
		private void Update()
		{
			// The tween is advanced here each frame, and the movement sound follows it: it is
			// started while the tween plays and stopped once the tween has ended.
			if (this._moveAnim.isPlaying == true)
			{
				this._moveAnim.Update();
				if(this._moveAudio.isPlaying==false)
				{
					this._moveAudio.Play();
				}
			
			}
			else
			if(this._moveAudio.isPlaying==true)
			{
				this._moveAudio.Stop();	
			}
			
			
			switch(this._characterState)
			{
				case character_state.state_idle:
					// MoveToCatch ignores a null name, so an empty pop is harmless.
					if(this._dropManager.DropsQueue.Count>0)
					{
						string dropToCatchName = this.GetDropFromQueue();
						this.MoveToCatch(dropToCatchName);
					}
					
					break;
				case character_state.state_moving_to_catch:
					if(this._currentDrop.transform.position.y <=this._catchHeightMax)
					{
						if(this._currentDrop.transform.position.y >=this._catchHeightMin)
						{
						}
					}
					break;
				case character_state.state_waiting_to_catch:
					break;
				// A catch reported through OnDropCatch turns into idle on the next frame, letting
				// the idle branch take the next queued drop.
				case character_state.state_catch_over:
					
					this._characterState = character_state.state_idle;
					break;
				case character_state.state_missed_catch:
					break;
			}
		}
		
		/// <summary>
		/// Removes the first entry from the DropManager's own list, so each drop name is handed out
		/// once; returns null when the list is empty.
		/// </summary>
		public string GetDropFromQueue()
		{
			string fromList = null;
			List<string> Drops  = this._dropManager.DropsQueue;
			if (Drops.Count > 0)
			{
				fromList = Drops[0];			
				Debug.Log (" Manager: Assigning catch drop: " + fromList);
				Drops.RemoveAt(0);
			}
			return fromList;
		}
		
		public void MoveToCatch(string drop_name)
		{
			if(drop_name!=null)
			{
				Debug.Log("Moving to catch: "+drop_name);
				this._currentDropName = drop_name;
				this._currentDrop = GameObject.Find(drop_name);
		
				GameObject dropObject = GameObject.Find(drop_name);
				if(dropObject != null)
				{
					Drop drop = (Drop)dropObject.GetComponent(typeof(Drop));
					float destx;
					// A drop that is mid-throw is aimed at the x where its throw ends; any other
					// drop at its current center x.
					if(drop.IsDropAnimatingThrow()==true)
					{
						destx = drop.ThrowEndPositionX + this._charBucketXOffset;
						this._targetX = destx;
					}
					else
					{
						destx = dropObject.GetComponent<AULayer>().center.x + this._charBucketXOffset;
						this._targetX = destx;
					}	
					// Gap from the drop down to the bucket top (character y + bucket y + bucket
					// height). Dividing Velocity.y by deltaTime gives a rate per second, so
					// agetotravel is the seconds the drop needs to cover that gap.
					float ydiff = dropObject.GetComponent<AULayer>().position.y - (this._characterLayer.position.y + this._bucketLayer.position.y + this._bucketLayer.size.y);
					float agetotravel = Mathf.Abs(ydiff / (drop.Velocity.y/Time.deltaTime)); 
					float timetoTravelX = Mathf.Abs(destx - this._characterLayer.center.x) / this._minSpeed;
					// Example: ydiff -300 and Velocity.y -5 at deltaTime 0.02 give 1.2 s. A
					// 240-unit walk at 100/s needs 2.4 s, so speed becomes 240 / 1.1 ≈ 218,
					// clamped into 100–286.
					if(timetoTravelX< agetotravel)
					{
						this._speed = this._minSpeed;
					}
					else
					{
						float sp = Mathf.Abs((destx - this._characterLayer.center.x ) / (agetotravel-0.1f));
						this._speed = Mathf.Clamp(sp,this._minSpeed,this._maxSpeed);
						Debug.Log("Increasing speed to : "+this._speed);
					}

					this.MoveTo(destx);
				}
				else
				{
					Debug.Log("The drop does nt exist");
				}
			}

		
		}
		
		/// <summary>
		/// Restarts the tween from the current center to (x, recorded center y), taking distance /
		/// speed seconds; 200 units at speed 100 take 2 s. A target equal to the current center x
		/// moves nothing and goes straight to waiting.
		/// </summary>
		public void MoveTo(float x)
		{
			Debug.Log ("---MoveTo: "+ x);
			if (this._moveAnim.isPlaying == true)
			{
				StopMoving();
			} 
			
			this._moveAnim.fromValue = this._characterLayer.center;
			this._moveAnim.toValue = new Vector2(x, this._characterCenterY);
			
			if (x != this._characterLayer.center.x)
			{
				this._moveAnim.duration = Mathf.Abs(x - this._characterLayer.center.x) / this._speed;
				
				if (this._moveAnim.duration > 0.0f)
				{

					this._moveAnim.Play(true);
					// Direction is chosen by comparing x with the layer's position x.
					if(x >this._characterLayer.position.x)
					{
						this._charAnimations.defaultImageAnimIndex = (int)char_anims.move_right_anim;
					}
					else
					{
						this._charAnimations.defaultImageAnimIndex = (int)char_anims.move_left_anim;
					}
					this._charAnimations.PlayDefault (AUAnimations.AnimationType.Once);
					this._characterState = character_state.state_moving_to_catch;
				}
			}
			else
			{
				this._characterState = character_state.state_waiting_to_catch;
			}
		}
		
		/// <summary>
		/// Only the move tween matters here. A walking character now waits for its drop; if a walk
		/// animation is still looping it is stopped, the still image is shown, and center x is set
		/// to _targetX.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if (anim == this._moveAnim)
            {
				if (this._characterState == character_state.state_moving_to_catch)
				{
					this._characterState = character_state.state_waiting_to_catch;
				}
				if(this._charAnimations.isPlayingAnim == true)
				{
					this._charAnimations.StopAllAnims();
					this.GetComponent<AUSprite>().SetImage ("cwg_stanley_01");
					this._characterLayer.center = new Vector2(this._targetX,this._characterLayer.center.y);
				}
            }
		}
		
		public void OnCollisionEnter(Collision coll)
		{	
			float bucketNearness = 10f;
			// Ten units below the top of the character layer; contacts at or above this height
			// count as hitting the head.
			float bucketY = this._characterLayer.position.y + this._characterLayer.size.y - bucketNearness;
			if(coll.gameObject.name.Contains("drop_"))
			{
				Drop drop = (Drop)coll.gameObject.GetComponent(typeof(Drop));
				if(drop.State != Drop.drop_state.state_selected)
				{
					// Drops in their selected state, and any hit while the character is walking,
					// do not trigger the head animation.
					if(coll.contacts[0].point.y>=bucketY && this._characterState != character_state.state_moving_to_catch)
					{
						this._charAnimations.defaultImageAnimIndex = (int)char_anims.head_anim;
						this._charAnimations.PlayDefault (AUAnimations.AnimationType.Once);
					}					
				}
			}
		}
		
		/// <summary>
		/// A miss stops the walk and frees the character at once, whereas a catch passes through
		/// state_catch_over and leaves the position unchanged.
		/// </summary>
		public void OnDropMiss(string dropName)
		{	
			this.StopMoving();
			this._currentDropName = string.Empty;
			this._characterState = character_state.state_idle;
		}
		
		public void OnDropCatch(string _dropName)
		{
			this._characterState = character_state.state_catch_over;
			this._currentDropName = string.Empty;
		}
		
		public void StopMoving()
		{
			
			if (this._moveAnim.isPlaying == true)
			{
				this._moveAnim.Stop();
			
			}
			
		}
		
		public void StopAndReset()
		{
			this.StopMoving ();
			this._characterState = character_state.state_idle;
			// Fixed reset spot; walk animations are left alone, and the sound stops on the next
			// Update because the tween is no longer playing.
			this._characterLayer.position = new Vector2(711f,30f);
		}
		
		/// <summary>
		/// Walk animations play Once, so replaying them here while still moving makes them loop.
		/// When the head animation ends mid-walk, MoveToCatch recomputes target and speed from
		/// where the drop is now. A finished animation also moves state_catch_over to idle.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{
			
			if(anim.defaultImageAnimIndex == (int)char_anims.move_right_anim)
			{
				if(this._characterState == character_state.state_moving_to_catch)
				{
					this._charAnimations.PlayDefault (AUAnimations.AnimationType.Once);
				}
			}
			else
			if(anim.defaultImageAnimIndex == (int)char_anims.move_left_anim)
			{
				if(this._characterState == character_state.state_moving_to_catch)
				{
					this._charAnimations.PlayDefault (AUAnimations.AnimationType.Once);
				}
				
			}
			else
			if(anim.defaultImageAnimIndex == (int)char_anims.head_anim)
			{
				if(this._characterState == character_state.state_moving_to_catch)
				{
					this.MoveToCatch(this._currentDropName);
				}
			}
			if(this._characterState == character_state.state_catch_over)
			{
				this._characterState = character_state.state_idle;
			}
		}
		
		public void MakeIdle()
		{
			this._characterState = character_state.state_idle;
		}
		
		/// <summary>
		/// state_paused has no branch in Update, so nothing new is started. The tween is stopped
		/// only when walking, because it is not resumed; OnResumeGame instead calls MoveToCatch
		/// again.
		/// </summary>
		public void OnPauseGame()
		{
			this._characterPrevState = this._characterState;
			
			if(this._characterPrevState == character_state.state_moving_to_catch)
			{
				this.StopMoving();
			}
			
			if(this._charAnimations.isPlayingAnim == true)
			{
				this._charAnimations.StopAllAnims();
			}
			this._characterState = character_state.state_paused;
		}

		public void OnResumeGame()
		{
			this._characterState = this._characterPrevState;
			// Restores the still image because pausing stopped whatever animation was showing.
			this.GetComponent<AUSprite>().SetImage ("cwg_stanley_01");
			if(this._characterState == character_state.state_moving_to_catch)
			{
				this.MoveToCatch(this._currentDropName);
			}
		}
		
		/// <summary>
		/// Clears references to scene objects and components when this object is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			this._currentDrop = null;
			this._dropManager = null;
			this._moveAnim = null;
			this._charAnimations = null;
			this._bucketAnimations = null;
			this._characterLayer = null;
			this._bucketLayer = null;
			this._moveAudio = null;
		}

	}
}
