using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	/// <summary>
	/// Chalk box audio sprite animation.
	/// 
	/// This class uses the AUAnimations component to play a sprite animation
	/// together with the audio clip of the attached AudioSource.
	/// </summary>
	[RequireComponent(typeof(AUAnimations))]
	[RequireComponent(typeof(AudioSource))]
	public class CalmeniaBkEngChalkBoxAudioSpriteAnimation : MonoBehaviour {
		public CalmeniaBkEngChalkBoxAudioSpriteAnimation() {}

		// Use this for initialization
		void Start() {
			
		}
		
		// Update is called once per frame
		void Update() {
			
		}

		/// <summary>
		/// Plays the specified type previously loaded animation.
		/// </summary>
		/// <param name="t">The AnimationType, PingPong, Loop, or Once.</param>
		/// <param name="startIndex">The start index of the animation into the sprite sheet.</param>
		/// <param name="endIndex">The end index of the animation into the sprite sheet.</param>
		public void Play(AUAnimations.AnimationType t, int startIndex, int endIndex) {
			// The renderer is turned on here, so a sprite hidden until first play shows up when it
			// starts.
			this.gameObject.renderer.enabled=true;
			GetComponent<AUAnimations>().PlayDefault(t, startIndex, endIndex);
			// Equal min and max distances of 1000 keep the clip at full volume for any listener
			// inside that range, so placing the sprite never makes it quieter.
			GetComponent<AudioSource>().minDistance = 1000;
			GetComponent<AudioSource>().maxDistance = 1000;
			GetComponent<AudioSource>().Play();
		}

		////////// THE FLEXIBLE METHODS WHICH YOU CAN USE
		/// <summary>
		/// Plays the audio and sprite animation once from the startIndex to the endIndex
		/// </summary>
		/// <param name="startIndex">Sprite Start Index</param>
		/// <param name="endIndex">Sprite End Index</param>
		public void Play(int startIndex, int endIndex) {
			// A single pass: one animation loop and a non-looping clip, so sound and picture both
			// end after one run.
			GetComponent<AUAnimations>().numOfLoops = 1;
			GetComponent<AudioSource>().loop = false;
			Play(AUAnimations.AnimationType.Once, startIndex, endIndex);
		}
		
		/// <summary>
		/// Assumes the indicies -1 -1
		/// </summary>
		public void Play() { Play(-1, -1); }
		
		/// <summary>
		/// Loops the audio and animation from start index to end index
		/// </summary>
		/// <param name="startIndex">Sprite Start Index</param>
		/// <param name="endIndex">Sprite End Index</param>
		public void Loop(int startIndex, int endIndex) {
			// The animation is given a loop count of 10000 and the clip loops, so both keep going
			// until Stop is called.
			GetComponent<AUAnimations>().numOfLoops = 10000;
			GetComponent<AudioSource>().loop = true;
			Play(AUAnimations.AnimationType.Loop, startIndex, endIndex);
		}
		
		/// <summary>
		/// Assumes the indices 0 -1
		/// </summary>
		public void Loop() { Loop(0,-1); }
		
		/// <summary>
		/// Stops Audio and Animation
		/// </summary>
		public void Stop() {
			// Animation and audio are stopped together so neither keeps going alone.
			GetComponent<AUAnimations>().StopAllAnims();
			GetComponent<AudioSource>().Stop();
		}
	}
}
