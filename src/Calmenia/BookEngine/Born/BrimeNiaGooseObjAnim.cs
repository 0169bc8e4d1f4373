/*
 * Plays a goose as a flipbook in which each child of this transform is one frame and only one
 * frame is active at a time. Update advances at 6 frames per second through child ranges chosen by
 * state: 0–5 for the flying loop, 6–11 for the head turn and 12–16 for the talking loop, with the
 * head turn played backwards to return to flying. StartTalking and StopTalking only change the
 * state, and the listener is told when the talk loop begins and when flying resumes. At least 17
 * children are needed.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Frame-by-frame goose animation driven by child objects.
	/// </summary>
	public class BrimeNiaGooseObjAnim : MonoBehaviour
	{
		/// <summary>
		/// 6 frames per second, so _FRAME_DURATION is 1/6, about 0.167 s per frame.
		/// </summary>
		private const float
			_FPS = 6.0F;
		private const float
			_FRAME_DURATION = 1.0f / _FPS; // time per frame
		private int
			_currentFrameIdx;
		private float
			_timer;
		private GooseObjState
			_gooseObjState;


		
		private enum GooseObjState
		{
			GooseObjStateFlying,
			GooseObjStateTurningHead,
			GooseObjStateTurningBack,
			GooseObjStateTalking,
		}

		private BrimeNiaGooseObjAnimListener
			_listener;

		#region Public Methods
		public void
			StartTalking ()
		{
			if (_gooseObjState != GooseObjState.GooseObjStateFlying) return;

			_gooseObjState = GooseObjState.GooseObjStateTurningHead;
		}
		public void
			StopTalking ()
		{
			if (_gooseObjState != GooseObjState.GooseObjStateTalking) return;

			_gooseObjState = GooseObjState.GooseObjStateTurningBack;
		}
		public void
			SetListener (BrimeNiaGooseObjAnimListener listener)
		{
			_listener = listener;
		}

		#endregion
		#region Unity Methods
		// Use this for initialization
		void
			Start ()
		{
			_timer = 0.0f;
			_gooseObjState = GooseObjState.GooseObjStateFlying;
			_currentFrameIdx = 0;
			
			// Hides every frame first so that only frame 0 is visible when the flipbook starts.
			foreach (Transform childFrame in this.transform)
				childFrame.gameObject.SetActive(false);

			this.transform.GetChild (_currentFrameIdx).gameObject.SetActive (true);
		}
		
		// Update is called once per frame
		void
			Update ()
		{
			/// time based
			_timer += Time.deltaTime;
			if (_timer < _FRAME_DURATION) return;
			// Resetting to zero instead of subtracting drops any overshoot, so on slow frames the
			// rate falls below 6 fps.
			_timer = 0.0f;
			this.transform.GetChild (_currentFrameIdx).gameObject.SetActive (false);

			/// flying loop
			if (_gooseObjState == GooseObjState.GooseObjStateFlying)
			{
				_currentFrameIdx++;
				if (_currentFrameIdx >= 6) _currentFrameIdx = 0;
			} else if (_gooseObjState == GooseObjState.GooseObjStateTurningHead) // turning head
			{
				// Counts on from the current flying frame, so from frame 3 it shows 4 and 5 before
				// the head-turn frames 6–11.
				_currentFrameIdx++;
				if (_currentFrameIdx >= 12)
				{
					_gooseObjState = GooseObjState.GooseObjStateTalking;
					if (_listener != null) _listener.OnTalkingStarted();
				}
			} else if (_gooseObjState == GooseObjState.GooseObjStateTurningBack) // turning back
			{
				// Steps backwards from wherever the talk loop is; from 14 it shows 13, 12, then 11
				// down to 6 before jumping to frame 0.
				_currentFrameIdx--;
				if (_currentFrameIdx < 6)
				{
					_currentFrameIdx = 0;
					_gooseObjState = GooseObjState.GooseObjStateFlying;
					if (_listener != null) _listener.OnTalkingStopped();
				}
			} else if (_gooseObjState == GooseObjState.GooseObjStateTalking) // talking
			{
				_currentFrameIdx++;
				if (_currentFrameIdx >= 17) _currentFrameIdx = 12;
			}
			this.transform.GetChild (_currentFrameIdx).gameObject.SetActive (true);
		}
		#endregion
	}
}
