/*
 * Gives one book page a voice-over widget that records from the microphone and plays the result
 * back, driven by the states enum. Start finds the shared layers view and the child buttons and
 * light, reads the page index from the object's name and loads any saved clip. Button-up presses
 * move between default, recording and playing, first stopping another page's active layer through
 * the layers view. Update restyles the buttons each frame, ends recording at the time limit and
 * returns to default when playback finishes. Stopping a recording trims the clip to the elapsed
 * time and saves it.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class AudioLayer : MonoBehaviour, AUButtonListener, AUToggleButtonListener
	{
		public enum states{
			state_null,
			state_default,
			state_recording,
			state_playing
		};
		private states _state;
		public states LayerState{get{return _state;}set{_state = value;}}
		
		private int _pageIndex;
		public int PageIndex{get{return _pageIndex;} set{_pageIndex = value;}}

		/// <summary>
		/// The limit is used twice: as the clip length passed to Microphone.Start and as the cap on
		/// the elapsed time counted in Update.
		/// </summary>
		private int _maxDuration = 120; // seconds
		private LayersView _layersView;

		private AUButton _recButton;
		private AUButton _playButton;	
		private AUSprite _audioLight;

		/// <summary>
		/// Seconds counted in Update while recording; StopRecording uses it to size the trimmed
		/// clip and then sets it back to zero.
		/// </summary>
		private float _recordDuration;

	// Initialization
		void Start()
		{	
			_state = states.state_null;

			_layersView = (LayersView) GameObject.Find("Audio Layers View").GetComponent(typeof(LayersView));

			_recButton = GetComponentInChildren<Transform>().Find("Record Button").GetComponent<AUButton>();

			_playButton = GetComponentInChildren<Transform>().Find("Play Button").GetComponent<AUButton>();

			_audioLight = GetComponentInChildren<Transform>().Find("Audio Light").GetComponent<AUSprite>();

			_state = states.state_default;

			// Takes the text after "Audio Layer " (12 characters) in the object name, so "Audio
			// Layer 3" gives page 3. It must be set before LoadPageAudio, which looks up the saved
			// audio by this index.
			_pageIndex = System.Convert.ToInt32(gameObject.name.Substring(name.IndexOf("Audio Layer ") + 12));

			LoadPageAudio();
		}
		
	// Update is called once per frame
		void Update () 
		{
			// Button images are set again on every frame, so a state change made by a handler
			// shows on the next frame.
			switch(_state){
			case states.state_default:
				_audioLight.SetImage("recordlight_off");
				_playButton.defaultImageName = "playbutton";
				_playButton.pressedImageName = "playbutton_pressed";
				_recButton.defaultImageName = "recordbutton";
				_recButton.pressedImageName = "recordbutton_pressed";
				break;
			case states.state_recording:
				_playButton.defaultImageName = "playbutton";
				_playButton.pressedImageName = "playbutton_pressed";				
				_recButton.defaultImageName = "stopbutton_01";
				_recButton.pressedImageName = "stopbutton_01_pressed";
				_audioLight.SetImage("recordlight_on");
				
				// Counts elapsed recording time, used both for the two-minute cut-off and for
				// sizing the saved clip. Time is not counted until the microphone delivers samples.
				if(!Microphone.IsRecording(null) || Microphone.GetPosition(null) > 0){
					_recordDuration += Time.deltaTime;
				}
				
				if(_recordDuration > _maxDuration)
				{
					StopRecording();
				}
				break;
			case states.state_playing:
				_playButton.defaultImageName = "stopbutton_02";
				_playButton.pressedImageName = "stopbutton_02_pressed";
				_recButton.defaultImageName = "recordbutton";
				_recButton.pressedImageName = "recordbutton_pressed";
				_audioLight.SetImage("recordlight_off");
				// A finished clip ends playback without a press, returning the layer to default.
				if(!audio.isPlaying){
					StopPlayback();
				}
				break;
			}
		}

		/// <summary>
		/// Uses the same record and play rules as OnButtonUp, but does not check or stop the layers
		/// view's current layer first.
		/// </summary>
		public void OnButtonToggled(AUToggleButton button)
		{
			Debug.Log("button toggled: " + button.name);
			
			// Set the button depending on the state it's in
			switch(button.name){
			case "Record Button":
				if(_state == states.state_default){
					StartRecording();
				}
				else if(_state == states.state_playing){
					StopPlayback();
					StartRecording();
				}
				else if(_state == states.state_recording){
					StopRecording();
					_layersView.CurrentAudioLayer = null;
				}
				break;
			case "Play Button":
				if(_state == states.state_playing){
					StopPlayback();
				}
				else if(_state == states.state_default){
					audio.Play();
					_state = states.state_playing;
				}
				break;
			}
		}

		public void StartRecording(){
			_state = states.state_recording;

			Debug.Log("Begin recording");
			// A null device means the default microphone. The clip is allocated at the full
			// _maxDuration length, which is why StopRecording trims it.
			audio.clip = Microphone.Start(null, false, _maxDuration, AudioSettings.outputSampleRate);
			// Recording time is not counted before capture starts; Update checks the microphone position.
		}
		public void StopRecording(){
			
			Debug.Log("Stopping recording");
			Microphone.End(null);
			// Capped because Update can add a frame's time past the limit before StopRecording
			// runs.
			_recordDuration = _recordDuration > _maxDuration ? _maxDuration : _recordDuration;
			
			// Cut unused portion off the audioclip
			float[] samples = new float[audio.clip.samples * audio.clip.channels];
			audio.clip.GetData(samples, 0);
			// At 44100 Hz, 5.5 s gives 242550 frames. Multiplying by the channel count gives the
			// number of interleaved samples copied from the start of the buffer.
			int newsize = (int)(_recordDuration * audio.clip.frequency);
			float[] samples2 = new float[newsize * audio.clip.channels];
			System.Array.Copy(samples, samples2, samples2.Length);
			
			AudioClip ac = AudioClip.Create("newclip", newsize, audio.clip.channels, audio.clip.frequency, false, false);
			ac.SetData(samples2, 0);

			// The full-length clip is destroyed once its samples are copied, so it is not kept
			// alongside the trimmed clip.
			Object.Destroy(audio.clip);
			Resources.UnloadUnusedAssets();
			
			audio.clip = ac;
			_recordDuration = 0;
			
			// Runs after audio.clip holds the trimmed clip, so the shorter recording is what gets
			// saved.
			SavePageAudio();
			
			_playButton.enabled = true;
			_playButton.GetComponent<AULayer>().opacity = 1.0f;

			_state = states.state_default;
		}

		public void StopPlayback(){
			audio.Stop();
			_state = states.state_default;
		}

			
		public void LoadPageAudio(){
			Debug.Log(string.Format("{0} - Loading audio",name));

			// Attempt to grab the page audio for this widget, --> sets the audio clip which is then played through the play button
			string audioPath = PersonalizationData.Instance.GetCustomVoiceoverAudio(_pageIndex);
			if(audioPath != null){
				// Turns the stored file path into a URI, the form WWW loads from.
				string path = new System.Uri(audioPath).AbsoluteUri;
				// The clip arrives later through the coroutine, but the play button is enabled
				// straight away.
				StartCoroutine( loadAudioClip(path) );

				_playButton.enabled = true;
				_playButton.GetComponent<AULayer>().opacity = 1.0f;
			}
			else{
				// Indicate this page has no audio to play. Disable play button for page.
				_playButton.enabled = false;
				// Half opacity shows that the button is disabled.
				_playButton.GetComponent<AULayer>().opacity = 0.5f;
			}
		}

		public void SavePageAudio(){
			PersonalizationData.Instance.SaveCustomVoiceover( _pageIndex, audio );
		}

		public IEnumerator loadAudioClip (string path)
		{
			WWW www = new WWW(path);
			yield return www;
			// On error the existing clip is left in place.
			if (www.error == null){
				Debug.Log("Loading audio clip succesful for: " + path);
				audio.clip = www.GetAudioClip(false); // last bool toggles streaming
				
				Debug.Log("Clip length: " + audio.clip.length);
			}
			else {
				Debug.Log("Error: " + www.error);//Something went wrong!
			}
		}

		public void OnButtonDown(AUButton button){}

		public void OnButtonUp(AUButton button){

			// Reset the state of the previous layer if there was a current layer already recording
			AudioLayer currLayer = _layersView.CurrentAudioLayer;

			// Only a different page's layer is stopped; a press on this layer's own buttons is
			// handled by the state checks below.
			if(currLayer != null && currLayer.PageIndex != this._pageIndex){ 
				if(currLayer.LayerState == states.state_recording){
					Debug.Log("Currently recording: " + currLayer.PageIndex);

					_layersView.StopCurrentRecording();
				}
				else if(currLayer.LayerState == states.state_playing){
					Debug.Log("Currently playing: " + currLayer.PageIndex);

					_layersView.StopCurrentPlayback();
				}
			}

			_layersView.CurrentAudioLayer = this;

			// Need to get the button id to determine action
			if(button.name.Contains("Record Button")){
				Debug.Log("Record button pressed");

				if(_state == states.state_default){
					StartRecording();
				}
				else if(_state == states.state_playing){
					StopPlayback();
					StartRecording();
				}
				else if(_state == states.state_recording){
					StopRecording();

					// Once we stop recording, nothing is the current layer
					_layersView.CurrentAudioLayer = null;
				}
			}
			else if(button.name.Contains("Play Button")){
				Debug.Log("Play button pressed");
				if(_state == states.state_default){
					audio.Play();
					_state = states.state_playing;
				}
				else if(_state == states.state_recording){
					// Pressing play while recording saves the trimmed take and then plays it.
					StopRecording();
					audio.Play();
					_state = states.state_playing;
				}
				else if(_state == states.state_playing){
					StopPlayback();
				}
			}
		}
				
		/// <summary>
		/// Clears the clip and the stored voice-over for this page, and disables play until the
		/// next recording.
		/// </summary>
		public void ResetAudio(){
			Debug.Log("Resetting voiceovers to default: AudioLayer" + _pageIndex);
			
			audio.clip = null;
			_state = states.state_default;
			
			_playButton.enabled = false;
			_playButton.GetComponent<AULayer>().opacity = 0.5f;
			
			PersonalizationData.Instance.ClearCustomVoiceover(_pageIndex);
		}

		void OnDestroy(){

			// Release the references
			_layersView = null;

			_recButton = null;
			_playButton = null;
			_audioLight = null;
		}
	}
}
