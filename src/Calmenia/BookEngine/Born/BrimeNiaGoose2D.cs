/*
 * Moves a goose layer across the page in a loop and lets a touch interrupt it so it can talk.
 * Start builds two Vector2 animations that write the layer position. One flies from the start x to
 * x = 2000, and the other flies from wherever the goose stopped to that same end; Start then
 * queues the first fly-across after a delay. A touch during the fly-across stops it and plays the
 * head-turn clip and the audio. AudioTimer later triggers the turn-back, and OnAnimationEnded
 * chains each one-shot sprite clip into the next and launches the fly-away. When either flight
 * ends the goose resets to the start and the cycle repeats, with _gooseState keeping touches out
 * of the talk and fly-away phases.
 */
using UnityEngine;
using System.Collections;
namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Goose that flies across the page and talks when touched.
	/// </summary>
	public class BrimeNiaGoose2D : MonoBehaviour,
		AUAnimationsListener,
		AUBasicAnimListener,
		AUTouchListener
	{
		/// <summary>
		/// The animation index.
		/// </summary>
		private const int
			_FLY_ANIM = 0,
			_TURN_HEAD_ANIM = 1,
			_TALK_ANIM = 2,
			_TURN_BACK_ANIM = 3;
		/// <summary>
		/// The fly-across runs from x = _GOOSE_START_POS to x = 2000 in this time; with the default
		/// -500 that is 2500 units in 16 s, about 156 units per second.
		/// </summary>
		private const float
			_FLY_ACROSS_DURATION = 16.0f;
		
		/// <summary>
		/// The fly-away covers only the distance left to x = 2000, so from x = 800 it moves 1200
		/// units in 3 s, 400 units per second.
		/// </summary>
		private const float
			_FLY_AWAY_DURATION = 3.0f;

		/// <summary>
		/// Start x used both as the fly-across origin and as the reset position after either flight
		/// ends.
		/// </summary>
		[SerializeField]
		public float
			_GOOSE_START_POS = -500.0f;

		/// <summary>
		/// Seconds PlayAcrossAnim waits before each fly-across, both at start and after every
		/// reset.
		/// </summary>
		[SerializeField]
		public float
			_FLY_ACROSS_ANIM_DELAY = 3.0f;

		/// <summary>
		/// The animations.
		/// </summary>
		private AUAnimations
			_gooseAnim;
		private AUBasicAnim<Vector2>
			_flyAcrossAnim,
			_flyAwayAnim;
		/// <summary>
		/// The layer.
		/// </summary>
		private AULayer
			_layer;
		private AudioSource
			_gooseAudioSource;

		/// <summary>
		/// Gates touches: only GooseStateFlyingAcross lets a touch start the talk sequence.
		/// </summary>
		private GooseState
			_gooseState;

		private enum GooseState
		{
			GooseStateFlyingAcross,
			GooseStateTalking,
			GooseStateFlyingAway
		}
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start ()
		{
			_gooseAnim = this.GetComponent<AUAnimations> ();
			_gooseAnim.AddListener (this);

			/// fly across anim
			_flyAcrossAnim = new AUBasicAnim<Vector2> ();
			// Both animation targets write straight to the layer position, so the goose moves only
			// while one of them is playing.
			_flyAcrossAnim.AddTarget ( delegate(Vector2 val)
			                                     {
				layer.position = val;
			});
			_flyAcrossAnim.fromValue = new Vector2 (_GOOSE_START_POS,
			                                        layer.position.y);
			_flyAcrossAnim.toValue = new Vector2 (2000, layer.position.y);
			_flyAcrossAnim.duration = _FLY_ACROSS_DURATION;
			_flyAcrossAnim.AddListener (this);
			/// fly away anim
			_flyAwayAnim = new AUBasicAnim<Vector2> ();
			_flyAwayAnim.AddTarget (delegate(Vector2 val)
			                                    {
				layer.position = val;
			});
			// No fromValue is set here; it is taken from the layer position when the turn-back
			// clip ends, so the flight starts where the goose stopped.
			_flyAwayAnim.toValue = new Vector2 (2000, layer.position.y);
			_flyAwayAnim.duration = _FLY_AWAY_DURATION;
			_flyAwayAnim.AddListener (this);

			_gooseState = GooseState.GooseStateFlyingAcross;

			// Registers for the layer's touch callbacks; OnLayerTouchBegan routes a touch to
			// StartTalking.
			layer.AddListener (this);

			StartCoroutine (PlayAcrossAnim());
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update ()
		{
			// Both basic animations are ticked here each frame; the null checks cover any frame
			// before Start has built them.
			if (_flyAcrossAnim != null)
				_flyAcrossAnim.Update ();

			if (_flyAwayAnim != null)
				_flyAwayAnim.Update ();

		}
		
		#region Public Methods
		/// <summary>
		/// Sets the audio source.
		/// </summary>
		/// <param name="audioSource">The audio source.</param>
		public void
			SetAudioSource (AudioSource audioSource)
		{
			_gooseAudioSource = audioSource;
		}
		#endregion
		#region Private Methods
		private void
			StartTalking ()
		{
			// Ignores touches while talking or flying away, so repeated taps do not restart the
			// audio or the head turn.
			if (_gooseState != GooseState.GooseStateFlyingAcross)
				return;
			
			_gooseState = GooseState.GooseStateTalking;

			_flyAcrossAnim.Stop ();

			// Starts the chain turn head, talk loop, turn back, fly loop; OnAnimationEnded moves
			// it along after each one-shot clip.
			_gooseAnim.defaultImageAnimIndex = _TURN_HEAD_ANIM;
			_gooseAnim.PlayDefault (AUAnimations.AnimationType.Once);
			if (_gooseAudioSource != null)
			{
				_gooseAudioSource.Play();
				// The talk lasts as long as the clip; without an audio source a fixed 5 s is used
				// instead.
				StartCoroutine( AudioTimer( _gooseAudioSource.clip.length ) );
			} else  StartCoroutine (AudioTimer (5.0f));
		}
		
		private void
			StopTalking ()
		{
			// Only plays the one-shot turn-back; the fly-away starts when OnAnimationEnded sees
			// this clip end.
			_gooseAnim.defaultImageAnimIndex = _TURN_BACK_ANIM;
			_gooseAnim.PlayDefault (AUAnimations.AnimationType.Once);
		}
		
		#endregion
		#region AUTouchListener implementation
		public bool
			OnLayerTouchBegan (AULayer layer,
		                   AUTouchEvent evt)
		{
			StartTalking ();
			return false;
		}
		public bool
			OnLayerTouchMoved (AULayer layer,
		                   AUTouchEvent evt)
		{
			return false;
		}
		public bool
			OnLayerTouchEnded (AULayer layer,
		                   AUTouchEvent evt)
		{
			return false;
		}
		public void
			OnLayerTouchCanceled (AULayer layer,
		                      AUTouchEvent evt)
		{
		}
		#endregion
		#region AUBasicAnimListener implementation
		public void
			OnBasicAnimEnded (AUBasicAnim anim)
		{
			// Either flight ending puts the goose back at the start x and queues the next
			// fly-across after the delay, so flights repeat.
			if (anim == _flyAcrossAnim || anim == _flyAwayAnim)
			{
				layer.position =(Vector2) new Vector3 (_GOOSE_START_POS, layer.position.y);
				_gooseState = GooseState.GooseStateFlyingAcross;

				StartCoroutine(PlayAcrossAnim());
			}
		}
		#endregion
		#region AUAnimationsListener implementation
		public void
			OnAnimationEnded (AUAnimations anim)
		{
			if (anim == _gooseAnim)
			{
				// Picks the next step from which one-shot clip just finished, read back from
				// defaultImageAnimIndex.
				if (_gooseAnim.defaultImageAnimIndex == _TURN_HEAD_ANIM)
				{
					_gooseAnim.defaultImageAnimIndex = _TALK_ANIM;
					_gooseAnim.PlayDefault (AUAnimations.AnimationType.Loop);
				} else if (_gooseAnim.defaultImageAnimIndex == _TURN_BACK_ANIM)
				{
					_gooseAnim.defaultImageAnimIndex = _FLY_ANIM;
					_gooseAnim.PlayDefault (AUAnimations.AnimationType.Loop);
					
					_gooseState = GooseState.GooseStateFlyingAway;
					
					// Starting from the current position keeps the goose from jumping back when
					// the fly-away begins.
					_flyAwayAnim.fromValue = layer.position;
					_flyAwayAnim.Play (false);
				}
			}
		}
		#endregion
		#region Coroutine
		private IEnumerator
			PlayAcrossAnim ()
		{
			yield return new WaitForSeconds (_FLY_ACROSS_ANIM_DELAY);
			_flyAcrossAnim.Play (true);

		}
		private IEnumerator
			AudioTimer (float seconds)
		{
			yield return new WaitForSeconds (seconds);
			StopTalking ();
		}
		private IEnumerator
			OnAnimFinished (float seconds)
		{
			yield return new WaitForSeconds (seconds);
			Debug.Log ("OnAnimFinished()");
		}
		#endregion
		#region Private Properties
		private AULayer
			layer
		{
			get
			{
				// Looked up on first use and cached; Start depends on this because it reads layer
				// before anything else sets _layer.
				if (_layer == null)
					_layer  = GetComponent <AULayer> ();
				return _layer;
			}
		}
		#endregion
		
	}
}
