/*
 * Records, saves and plays back one short voice clip for personalization, and drives a record
 * button, a play button and a progress bar from a four-value state. Start loads any existing file
 * at the path from PersonalizationData, sets the play button from whether that file exists, and
 * calls Enable. Update then restyles the buttons every frame and advances the progress bar for the
 * current state. Button toggles move between states, and stopping a recording trims the microphone
 * clip, writes it to disk and marks it changed so that ApplyAudioEffect passes it on.
 */
using UnityEngine;
using System.Collections;

namespace  Calmenia.BookEngine.Born
{
		public class Personalization1_AudioLayer : MonoBehaviour, AUToggleButtonListener
		{
			/// <summary>
			/// Recording length limit in seconds; it is used as the microphone buffer length and as
			/// the cap for the trimmed clip.
			/// </summary>
			int _max_duration = 30;
		
			AULayer _progress_layer;
		
			public enum state
			{
					state_disabled,
					state_enabled,
					state_recording,
					state_playing
			};
		
		state _state;
		
		public state State {
			get {
					return _state;
			}
			set {
					_state = value;
			}
		}
		
		
		public string NameAudio {
			get {
					return _audio_filepath;
			}
			set {
					_audio_filepath = value;
			}
		}
		
		string _audio_filepath;
		
		// Audio record duration
		float _record_duration;
		/// <summary>
		/// Seconds elapsed since playback began, used with the clip length for the progress bar; it
		/// is reset to 0 whenever playback stops.
		/// </summary>
		float _play_duration;
		
		private AULayer _popupProcessing;
		
		/// <summary>
		/// Set only after a recording has been saved, so ApplyAudioEffect ignores a clip that was
		/// only loaded from disk.
		/// </summary>
		bool _audio_clip_changed;
		
		Transform _recButtonT;
		Transform _playButtonT;
		
		void Start()
		{
			Debug.Log ("Initializing Audio layer");
			_state = state.state_disabled;
			_audio_clip_changed = false;
		
			// A scene object named "popup_processing" must exist here, or GetComponent is called
			// on null.
			_popupProcessing = GameObject.Find ("popup_processing").GetComponent<AULayer> ();
		
			Transform transform = GetComponentInChildren<Transform>();
		
			if (transform != null)
			{
					_recButtonT = transform.Find("Button Record");
					_playButtonT = transform.Find("Button Play");
			
					// The progress bar is scaled on x between 0 (empty) and 1 (full) rather than
					// resized.
					_progress_layer = transform.Find("Record Meter").GetComponentInChildren<Transform>().Find("Progress Indicator").GetComponent<AULayer>();
	
					// Dim record button
					_recButtonT.GetComponentInChildren<AULayer>().opacity = 0.5f;
			} 
			else 
			{
					Debug.Log ("buttonsTransforms not found");	
			}
		
			// Make sure play button icon is enabled if there is an audio file
			_audio_filepath = PersonalizationData.Instance.NameAudioFilepath;
			if (System.IO.File.Exists (_audio_filepath)) {
					// WWW needs a URL, so the local path gets a file scheme, and the clip arrives
					// later through the coroutine.
					string path = "file://" + _audio_filepath;
					StartCoroutine (
							loadAudioClip (path)
					);
		
					if (_playButtonT != null) {
							_playButtonT.GetComponentInChildren<AULayer> ().opacity = 1.0f;
							_playButtonT.GetComponentInChildren<AUToggleButton> ().enabled = true;
					}
					
					// Setting progress indicator to full width
					_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (1, 1, 1);
		
			} else {
					Debug.Log ("No recorded audio exists");	
					audio.clip = null;
			
					if (_playButtonT != null) {
							_playButtonT.GetComponentInChildren<AULayer> ().opacity = 0.5f;
							_playButtonT.GetComponentInChildren<AUToggleButton> ().enabled = false;
					}
			}
		
			// Moves to the enabled state so Update lights the record button from the next frame.
			Enable ();
		}
		
		void Update()
		{
			switch (_state)
			{
					case state.state_disabled:
					{
							_recButtonT.GetComponent<AULayer>().opacity = 0.5f;
							_recButtonT.GetComponent<AUToggleButton>().enabled = false;
							_recButtonT.GetComponent<AUToggleButton>().isOn = false;
					
							_playButtonT.GetComponent<AULayer>().opacity = 0.5f;
							_playButtonT.GetComponent<AUToggleButton>().enabled = false;
							_playButtonT.GetComponent<AUToggleButton>().isOn = false;
					}
							break;
			
					case state.state_enabled:
					{
							_recButtonT.GetComponent<AULayer>().opacity = 1.0f;
							_recButtonT.GetComponent<AUToggleButton>().enabled = true;
							_recButtonT.GetComponent<AUToggleButton>().isOn = false;
					
							// The file check runs every frame, so the play button follows a file
							// that is written or removed while the page is open.
							if(System.IO.File.Exists(_audio_filepath)) 
							{
									_playButtonT.GetComponent<AULayer>().opacity = 1.0f;
									_playButtonT.GetComponent<AUToggleButton>().enabled = true;
					
									_playButtonT.GetComponent<AUToggleButton>().isOn = false;
							}
							else
							{
									_playButtonT.GetComponent<AULayer>().opacity = 0.5f;
									_playButtonT.GetComponent<AUToggleButton>().enabled = false;
					
									_playButtonT.GetComponent<AUToggleButton>().isOn = false;					
							}
					}
							break;
					
					case state.state_recording:
					{
							// The count starts only once the microphone reports a position above
							// 0, so startup delay is not counted; the `if` covers only the
							// increment, while the bar updates every frame. At 15 s, 15 / 30 gives
							// a bar scale of 0.5.
							if (_record_duration > 0 || Microphone.GetPosition (null) > 0)
									_record_duration += Time.deltaTime;
							          float width_factor = _record_duration / (float)_max_duration;
							          _progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (width_factor, 1, 1);
						
							          Debug.Log("duration: " + _record_duration);
							          // Ending at the limit goes through the same trim-and-save
							          // path as a manual stop.
							          if (_record_duration > _max_duration ) 
							          {
									          stopRecording ();   
									          _state = state.state_enabled;
							          }
					}
							break;
					
					case state.state_playing:
					{
							// Disable recording					
							_recButtonT.GetComponent<AULayer>().opacity = 0.5f;
							_recButtonT.GetComponent<AUToggleButton>().isOn = false;
							_recButtonT.GetComponent<AUToggleButton>().enabled = false;
						
							_play_duration += Time.deltaTime;
							          // Progress comes from elapsed frame time, not from the audio
							          // position, so it can pass 1 and is clamped below.
							          float progress = _play_duration / audio.clip.length;
							
							          Debug.Log ("progress: " + progress);
							
							          if (progress > 1.0f) 
							          {
									          progress = 1.0f;
							          }
							
							          _progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (progress, 1, 1);
							
							          // Playback that ends by itself is noticed here and the page
							          // returns to enabled.
							          if (audio.isPlaying == false) 
							          {		
									          Debug.Log ("Stopping playback");	
									          audio.Stop ();
									          _play_duration = 0;
									          _state = state.state_enabled;
							          }
					}
							break;
		
			}
		}
		
		
		public void OnButtonToggled( AUToggleButton tButton )
		{
			// Buttons are told apart by GameObject name, so renaming a button in the scene breaks
			// this switch.
			switch( tButton.name)
			{
					case "Button Record":	// Record button pressed
					{
							Debug.Log ("Record button toggled");	
		
							if (_state == state.state_recording) {
									// Stop recording							
									Debug.Log ("Stop recording");			
									_state = state.state_enabled;
							
									// Stop Record
									stopRecording (); 
							
							} else {
									Debug.Log ("Begin recording");
							
									// Disable playback
									_playButtonT.GetComponent<AULayer>().opacity = 0.5f;
									_playButtonT.GetComponent<AUToggleButton>().isOn = false;
									_playButtonT.GetComponent<AUToggleButton>().enabled = false;
				
									// Reset progress indicator
									_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (0, 1, 1);
									_state = state.state_recording;
									// A null device uses the default microphone, false turns off
									// looping, and the clip is _max_duration seconds long at the
									// output sample rate.
									audio.clip = Microphone.Start (null, false, _max_duration, AudioSettings.outputSampleRate);
							
									// Update starts counting once the microphone position is found
							}
					}
					break;	
			
					case "Button Play":		// Play button pressed
					{
							if (_state == state.state_playing) {
									// Stop playback						
									Debug.Log ("Stop playback");
									audio.Stop ();
									_play_duration = 0;
									_state = state.state_enabled;

							} else if (audio.clip != null) {
									// Reset progress bar
									_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (0, 1, 1);
					
									Debug.Log ("Begin playback");
									_state = state.state_playing;
									audio.Play ();
							} else {
									Debug.Log ("No audio clip found");	
							}
					}
					break;
		
			}	
		}
		
		public void stopRecording()
		{
			// Stopping the microphone before reading samples keeps the clip at its full buffer
			// length.
			Microphone.End (null); //Stop the audio recording
		
			Debug.Log("Clip duration: " + _record_duration);
		
			// Check if recoding is > max_duration
			if (_record_duration > _max_duration) 
			{
					_record_duration = _max_duration;
			}
			
			// The microphone clip always covers the whole buffer, so its samples are read and cut
			// down to the part actually recorded.
			float[] samples = new float[audio.clip.samples * audio.clip.channels];
			audio.clip.GetData (samples, 0);//Gets all the sample from the audio clip
			
			// Frames to keep: for example 12.5 s at 44100 Hz gives 551250 frames, and the buffer
			// holds that count times the channel count.
			int samples_final = (int)(_record_duration * audio.clip.frequency);
			
			float[] buffer = new float[samples_final * audio.clip.channels];//Our buffer array that will ensure safe data usages
			// Copying the shorter length keeps the copy in bounds if the rounded duration exceeds
			// the recorded buffer.
			System.Array.Copy (samples, buffer, Mathf.Min (buffer.Length, samples.Length));
			AudioClip audioClip = AudioClip.Create ("newclip", samples_final, audio.clip.channels, audio.clip.frequency, false, false);
			// data: we assign our buffer array to the audio.clip(audioClip)
			audioClip.SetData (buffer, 0);
			// The old microphone clip is destroyed before the trimmed clip replaces it, to free
			// its samples.
			UnityEngine.Object.Destroy (audio.clip);
			Resources.UnloadUnusedAssets ();  //to release unused resources
			audio.clip = audioClip;
		
			// Reset so the next recording starts counting from zero.
			_record_duration = 0;
		
			if (saveAudio ()) 
			{
					_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (1, 1, 1);
					_audio_clip_changed = true;
			} 
			else 
			{
					Debug.Log ("Error: Save unsuccessful");
			}
		
			// The bar is left full whether or not the save worked.
			_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3 (1, 1, 1);
		}
		
		
		/// <summary>
		/// Writes the current clip to _audio_filepath as a WAV file; on success it also turns on
		/// the play button and returns true.
		/// </summary>
		public bool  saveAudio() 
		{
			//	Save audio
			bool saved_audio = SavWav.Save(_audio_filepath, audio.clip);
			
			if(saved_audio) 
			{
					Debug.Log ("Save successful");
			
					// Turn on play button    	
					if (_playButtonT != null) 
					{
							_playButtonT.GetComponentInChildren<AULayer> ().opacity = 1.0f;
							_playButtonT.GetComponentInChildren<AUToggleButton> ().enabled = true;
					}
					
			} 
			else
			{
								
					Debug.LogWarning("Failed to save file");
					return false;
			}	
			return true;
		}
		
		public IEnumerator loadAudioClip(string path)
		{
			WWW w = new WWW(path);
			yield return w;
			if (w.error == null)
			{
					Debug.Log("Loading audio clip succesful for: " + path);
					// This replaces any clip already on the AudioSource; on error the source keeps
					// what it had.
					audio.clip = w.GetAudioClip (false);
					Debug.Log("Clip length: "+ audio.clip.length);
			}
			else 
			{
					Debug.Log("Error: " + w.error);
			}
		}

		#region Public functions

		public void Enable()
		{
			Debug.Log ("Enabling state");
			_state = state.state_enabled;
		}
		
		public void Disable()
		{
			Debug.Log ("Disabling state");
			_state = state.state_disabled;
		}

		public void ApplyAudioEffect()
		{
				if (_audio_clip_changed) 
				{
						PersonalizationData.Instance.SaveAudioEffects (audio.clip);
				}
		}
		#endregion
	}
}
