using System.Collections;
using UnityEngine;
using System.Timers;

namespace Calmenia.BookEngine.Born {

/// <summary>
/// Character that flies in after a delay, talks for the length of its audio clip, flies away and
/// then resets to fly in again.
/// </summary>
public class BrimeNiaGoose : MonoBehaviour, BrimeNiaGooseObjAnimListener {
	private BrimeNiaGooseObjAnim _objAnim;
	private AudioSource _gooseAudioSource;
	private System.Timers.Timer _animTimer;

	private enum GooseState {
		GooseStateFlyingAcross = 0, 
		GooseStateTalking,
		GooseStateFlyingAway,
	};

	private GooseState	_gooseState;
	
	private Vector3 	_startingPosition;
	private Quaternion	_startingRotation;
	
	private Animation	_flyAcrossAnim;
	private Animation	_flyAwayAnim;
	
	/// <summary>
	/// Seconds after Start before the fly-in animation begins.
	/// </summary>
	private float 		_flyAcrossAnim_delay = 3.0f;
	
	private IEnumerator PlayAcrossAnim() {
		yield return new WaitForSeconds(_flyAcrossAnim_delay);
		_flyAcrossAnim.Play();
	}

	// Use this for initialization
	void Start () {
		_gooseState = GooseState.GooseStateFlyingAcross;
		
		_objAnim = transform.GetChild(0).gameObject.GetComponent<BrimeNiaGooseObjAnim>();
		_objAnim.SetListener(this);
		
		_flyAcrossAnim = this.GetComponent<Animation>();
		GameObject gooseBody = transform.GetChild(0).gameObject;
		_flyAwayAnim = gooseBody.GetComponent<Animation>();
		_startingPosition = gooseBody.transform.localPosition;
		_startingRotation = gooseBody.transform.localRotation;
		
		StartCoroutine( PlayAcrossAnim() );
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void SetAudioSource(AudioSource audioSource) {
		_gooseAudioSource = audioSource;
	}
	
	public void StartTalking() {
		// A talk request is taken only while flying across, so repeated taps cannot restart the
		// talk.
		if (_gooseState != GooseState.GooseStateFlyingAcross) {
			return;
		}
		
		_gooseState = GooseState.GooseStateTalking;
		_flyAcrossAnim.Stop();
		_objAnim.StartTalking();
	}
	
	public void OnTalkingStarted() {
		if (_gooseAudioSource != null) {
			_gooseAudioSource.Play();
		
			// Init audio timer
			StartCoroutine(OnGooseAudioFinished(_gooseAudioSource.clip.length));
		}
		else {
			StartCoroutine(OnGooseAudioFinished(5.0f));
		}	
	}

	public void OnTalkingStopped() {
		// Taps are ignored while flying away; OnAnimFinished returns the state to flying-across,
		// so the character can be made to talk again during the next pass.
		_gooseState = GooseState.GooseStateFlyingAway;
		_flyAwayAnim.Play();
		// Waits for the fly-away clip plus 1 s before resetting position and flying in again.
		StartCoroutine(OnAnimFinished(_flyAwayAnim.clip.length + 1));
	}
	
	/// <summary>
	/// Runs as a coroutine on Unity's main thread, as the 2D goose's AudioTimer does.
	/// </summary>
	private IEnumerator OnGooseAudioFinished(float seconds) {
		yield return new WaitForSeconds(seconds);
		_objAnim.StopTalking();
	}
	
	private IEnumerator OnAnimFinished(float seconds) {
		yield return new WaitForSeconds(seconds);
	
		Debug.Log("OnAnimFinished()");
		_gooseState = GooseState.GooseStateFlyingAcross;
		_flyAcrossAnim.Play();
		GameObject gooseBody = gameObject.transform.GetChild(0).gameObject;
		gooseBody.transform.localRotation = _startingRotation;
		gooseBody.transform.localPosition = _startingPosition;				
	}
}

} // namespace Calmenia.BookEngine.Born
