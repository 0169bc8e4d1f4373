using UnityEngine;


namespace Calmenia.BookEngine.ChalkBox
{
	/// <summary>
	/// This class will listen to the canvas when the scalar animation ends and will update the event manager
	/// the state has been so far changed. Next event will be played
	/// </summary>
	public class CalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener : MonoBehaviour
		, AUScalarAnimationsListener
	{
		/// <summary>
		/// Located by name in Start. It is the first receiver of every stop notification.
		/// </summary>
		EventManager mEventManager;
		ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener mListener;

		// Use this for initialization
		void Start()
		{
			mEventManager = GameObject.Find("EventManager").GetComponent<EventManager>();
			if (mEventManager == null)
			{
				Debug.LogError("Could not find event manager");
			}
		}
		
		// Update is called once per frame
		void Update()
		{
		}

		public void SetListener(ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener l)
		{
			mListener = l;
		}
		
		#region AUScalarAnimationsListener implementation
		public void OnAnimationStarted ()
		{
		}

		/// <summary>
		/// The stop is reported under this GameObject's name, first to EventManager and then to the
		/// optional listener. Scene listeners match on that name, so renaming the object changes
		/// their behaviour.
		/// </summary>
		public void OnAnimationStopped ()
		{
			mEventManager.OnScalarAnimationEnded(name);

			if (mListener != null)
			{
				mListener.OnAnimationDone(name);
			}
		}

		public void OnAnimationPaused ()
		{
		}

		public void OnAnimationResumed ()
		{
		}

		public void OnAnimationUpdated ()
		{
		}
		#endregion
	}
}
