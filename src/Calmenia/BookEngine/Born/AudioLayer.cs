using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	//Audio layer for a single whisperer game object
	public class AudioLayer : MonoBehaviour, AUButtonListener, AUToggleButtonListener
	{
		//audio layer states
		enum state {state_disabled, state_enabled, state_recording, state_playing};
		/// <summary>
		/// Update reapplies the button looks for the current state every frame. Button changes made
		/// elsewhere in the disabled or enabled state are overwritten on the next frame.
		/// </summary>
		state _state;
		
		private string _whisperer_name;
		private WhisperersView _view_object;
		
		/// <summary>
		/// One file path per slot, where null means nothing is recorded. Indices run 0-15, but file
		/// and button names use index+1.
		/// </summary>
		private string[] _slot_audios;
		private int _current_slot_index;		

		private float _record_duration;		
		private float _play_duration;	
		
		//buttons
		private Transform _selectionButtonT;
		private Transform _recButtonT;
		private Transform _playButtonT;
		private Transform _nameT;		
		private Transform _scrollBgT;
		private Transform _scrollHandleT;	
		
		private AUSprite _current_button_img;
		private AULayer _slot_indicator_layer;
		private AULayer _progress_layer;
		
		private Transform[] _slot_buttons;
		int _num_slots = 16;
		/// <summary>
		/// Recording limit in seconds. It is also the length of the microphone buffer.
		/// </summary>
		int _max_duration = 30;
		
		public AudioLayer()
		{
			// Field initializers run before the constructor body, so _num_slots is already 16
			// here.
			_slot_audios = new string[_num_slots];
			_slot_buttons = new Transform[_num_slots];
		}

		public String Name
		{
			get{return _whisperer_name;}
			set{_whisperer_name = value;}
		}
		
		public void SetName(String name)
		{
			_whisperer_name = name;
		}
		
		void  Start()
		{
			//Init state
			Debug.Log("------Initializing Audio layer for :"+_whisperer_name);	
			
			_state = AudioLayer.state.state_disabled;
			_view_object = (WhisperersView)GameObject.Find("Whisperers View").GetComponent(typeof(WhisperersView));
			
			//Get transforms for the buttons as a whole

			Transform buttonsTransforms =	GetComponentInChildren<Transform>();
			if(buttonsTransforms != null)
			{
				_recButtonT = buttonsTransforms.Find("Recorder Pane").Find("Button Record");			
				_playButtonT = buttonsTransforms.Find("Recorder Pane").Find("Button Play");
				
				_selectionButtonT = buttonsTransforms.Find("Button Selection");
				
				// Each Find returns null for a missing child, so the next call throws. The child
				// names must match exactly.
				_slot_indicator_layer = GetComponentInChildren<Transform>().Find("Whisper Slots Layer").Find("Indicator").GetComponent<AULayer>() ;

				_progress_layer = GetComponentInChildren<Transform>().Find("Recorder Pane").Find("Progress Indicator").GetComponent<AULayer>();

				//get transforms for whisper slot buttons
				for(int i=0;i<_num_slots;i++)
				{
					// Slot buttons are named "Whisperer Slot Button 1" to "16", one-based.
					_slot_buttons[i] = buttonsTransforms.Find("Whisper Slots Layer").Find("Whisperer Slot Button " + Convert.ToString(i+1));
				}
				
				//disable this on start
				_selectionButtonT.GetComponentInChildren<AUToggleButton>().enabled = false;
				_recButtonT.GetComponentInChildren<AULayer>().opacity = 0.5f;
				
				_nameT = buttonsTransforms.Find("Name");
				
				if(_whisperer_name==null)
				{	_nameT.GetComponent<exSpriteFont>().text = "whisperer";
					Debug.LogWarning("No name set");
				}
				else
				{_nameT.GetComponent<exSpriteFont>().text = _whisperer_name;}
				
				_current_button_img = _slot_buttons[0].GetComponent<AUSprite>();	//0th slot 
			}
			else
			{Debug.Log("buttonsTransforms not found");}
			
			
			//Set images as done images, for button slots that have stored slot audios (if any)
			AUButton button;
			// Paths handed in through setSlotAudio before Start get the done image here.
			for(int i=0; i<_num_slots; i++)
			{
				if(_slot_audios[i] != null)
				{
					
					button = buttonsTransforms.Find("Whisper Slots Layer").Find("Whisperer Slot Button " + (i+1)).GetComponent<AUButton>();
					button.defaultImageName = "Personalization3_Born_CheckBox_Done";
					button.pressedImageName = "Personalization3_Born_CheckBox_Done";					
				}
			}
			
			
			//Current slot 
			_current_slot_index = 0;
			
			//Current slot audio clip
			if(_slot_audios[_current_slot_index]!=null)
			{
				//set play button as visible again
				string path = _slot_audios[_current_slot_index];
				string filepath = new Uri(path).AbsoluteUri;
				StartCoroutine(loadAudioClip(filepath));
				
				
				if(_playButtonT != null)
				{
					_playButtonT.GetComponentInChildren<AULayer>().opacity = 1.0f;
					_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = true;							
				}				
			}
			else
			{
				Debug.Log("No audio exists for the whisperer slot index" + _current_slot_index);
				audio.clip = null;
				if(_playButtonT != null)
				{
					//disable play button
					_playButtonT.GetComponentInChildren<AULayer>().opacity = 0.5f;
					_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = false;							
				}				
				
			}
			
			//Enable/Disable if this(selected) object is current
			if(_view_object.CurrentAudioLayer == this)
				Enable();
			else
				Disable();
			
		}
		
		void Update()
		{
			//Update state
			switch(_state)
			{
			// The selection toggle is the only live control while disabled.
			case state.state_disabled:
			
				_selectionButtonT.GetComponent<AUToggleButton>().enabled = true;
				_selectionButtonT.GetComponent<AUToggleButton>().isOn = false;
				
				_recButtonT.GetComponent<AULayer>().opacity = 0.5f;
				_recButtonT.GetComponent<AUToggleButton>().enabled = false;				
				_recButtonT.GetComponent<AUToggleButton>().isOn = false;

				_playButtonT.GetComponent<AULayer>().opacity = 0.5f;
				_playButtonT.GetComponent<AUToggleButton>().enabled = false;	
				_playButtonT.GetComponent<AUToggleButton>().isOn = false;
				
				_slot_indicator_layer.opacity = 0.5f;
				
				//Disable slot buttons
				for(int i=0;i<_num_slots;i++)
				{
					_slot_buttons[i].GetComponent<AULayer>().opacity = 0.5f;
					_slot_buttons[i].GetComponent<AUButton>().enabled = false;
				}
				
				break;
			
			
			case state.state_enabled:
			
				if(!_selectionButtonT.GetComponent<AUToggleButton>().isOn)
					_selectionButtonT.GetComponent<AUToggleButton>().isOn = true;
				
				// Locked on so the selected layer cannot be toggled off.
				_selectionButtonT.GetComponent<AUToggleButton>().enabled = false;
				
				_recButtonT.GetComponent<AULayer>().opacity = 1f;
				_recButtonT.GetComponent<AUToggleButton>().enabled = true;				
				_recButtonT.GetComponent<AUToggleButton>().isOn = false;
				
				// Play is offered only when the current slot has a saved path.
				if(_slot_audios[_current_slot_index] == null)
				{
					_playButtonT.GetComponent<AULayer>().opacity = 0.5f;
					_playButtonT.GetComponent<AUToggleButton>().enabled = false;					
				}
				else
				{
					_playButtonT.GetComponent<AULayer>().opacity = 1f;
					_playButtonT.GetComponent<AUToggleButton>().enabled = true;	
				}					
				_playButtonT.GetComponent<AUToggleButton>().isOn = false;
				
				
				_slot_indicator_layer.opacity = 1.0f;
				
				//Enable buttons
				for(int i=0;i<_num_slots;i++)
				{
					_slot_buttons[i].GetComponent<AULayer>().opacity = 1f;
					_slot_buttons[i].GetComponent<AUButton>().enabled = true;
				}

				break;
				
				
			case state.state_recording:				
				
				_record_duration += Time.deltaTime;
	
				//Update the progress indicator to let the user know the progress in terms of remaining duration	(30sec max)
				float progress = _record_duration/(float)_max_duration;
				_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(progress, 1.0f, 1.0f);
				Debug.Log("duration: " + _record_duration);

				//Check if time is up (max is 30 seconds), if so, stop recording and save audio
				if(_record_duration > _max_duration)
				{
					stopRecording();
					
					//Switch to enabled state
					_state = AudioLayer.state.state_enabled;
				}
				break;
				
				
			case state.state_playing:
					
				_recButtonT.GetComponent<AULayer>().opacity = 0.5f;
				_recButtonT.GetComponent<AUToggleButton>().isOn = false;
				_recButtonT.GetComponent<AUToggleButton>().enabled = false;
			
				_play_duration += Time.deltaTime;
	
				//Progress = the amount of track played, in % 
				float play_progress = _play_duration / audio.clip.length;
				Debug.Log("progress: " + play_progress);
				if(play_progress > 1.0f)
					play_progress = 1.0f;
					
				_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(play_progress, 1.0f, 1.0f);
				
				//Check if finished playing
				if(audio.isPlaying == false)
				{Debug.Log("Stopping playback");
					
					//stop playing
					audio.Stop();
					
					_play_duration = 0.0f;
					
					//Switch back to enabled state
					_state = AudioLayer.state.state_enabled;
				}
				
				break;
				
			default:
				break;			
			}		
		}
		
		//AUToggleButtonListener implementation
		public void OnButtonToggled(AUToggleButton tButton)
		{			
			switch(tButton.name)
			{
				case "Button Record":
					if(_state == AudioLayer.state.state_recording)
					{
						Debug.Log("Stop recording");
						_state = AudioLayer.state.state_enabled;
						stopRecording();
					}
					else
					{
						Debug.Log ("Begin recording");					
						
						//hide the play button
						_playButtonT.GetComponent<AULayer>().opacity = 0.5f;
						_playButtonT.GetComponent<AUToggleButton>().isOn = false;
						_playButtonT.GetComponent<AUToggleButton>().enabled = false;	
						
						_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);	

						// Records into a buffer the full 30 s long at the output sample rate.
						// stopRecording later trims it to the time actually recorded.
						audio.clip = Microphone.Start(null, false, _max_duration, AudioSettings.outputSampleRate);
						
						//wait on microphone to start recording, stopping it before it has started gives an error
						StartCoroutine(waitForMicrophone());
					}
					
					break;
				
				case "Button Play":
					if(_state == AudioLayer.state.state_playing)
					{
						Debug.Log("Stop playback");
						audio.Stop();
						_play_duration = 0.0f;
						_state = AudioLayer.state.state_enabled;
					}
					else
					{						
						//Start playback if we have something in clip buffer
						if(audio.clip != null)
						{
							_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);						
							Debug.Log ("Begin playback");
							_state = AudioLayer.state.state_playing;						
							audio.Play();
							
						}
						else
						{Debug.Log ("No audio clip found");}
					}
					
					break;				
				
				case "Button Selection": //selection toggle
					
					Debug.Log("Selecting audioLayer: " + _whisperer_name);
					
					//make this the selected audio layer
					_view_object.DisableAudioLayers();
					// The other layers are disabled first, and then this one becomes current.
					_view_object.CurrentAudioLayer = this;		
					Enable();
					
					break;
			}
		
		}

		
		//AUButtonListener implementation
		public void OnButtonDown(AUButton button)
		{
			//Check if it is a whisperer slot button
			if(button.name.Contains("Whisperer Slot Button"))
			{	
				// The slot number is the fourth word of the name. For example, "Whisperer Slot
				// Button 7" gives index 6.
				int i =  Convert.ToInt32(button.name.Split(' ')[3]) - 1;
				
				//Ignore if same button selected
				if(i == _current_slot_index)
				{Debug.Log("Same slot.. returning");
					return;					
				}
				
				//Stop first if some action was going on
				if(_state == state.state_recording)
				{
					//Stop and save 
					stopRecording();
				}
				else if(_state == state.state_playing)
				{
					audio.Stop();
					_play_duration = 0.0f;					
				}
				
				_current_slot_index = i;

				Debug.Log("selected slot index: " + _current_slot_index);
				
				AULayer layer = GameObject.Find(button.name).GetComponent<AULayer>();
				
				_current_button_img = GameObject.Find(button.name).GetComponent<AUSprite>();
				
				//Move indicator
				if(_slot_indicator_layer!=null)
				{
					// The indicator sits 4 units right of the chosen button.
					_slot_indicator_layer.position = new Vector2(layer.position.x + 4.0f, _slot_indicator_layer.position.y);
				}
				else
				{
					Debug.Log("Error: Indicator null");
				}
				
				//Update controls
				updateCurrentSlot(_current_slot_index);
			}
				
		}
		
		//AUButtonListener implementation
		public void OnButtonUp(AUButton button)
		{
		}
		
		//Enter the recording state once the microphone has started delivering samples
		private IEnumerator waitForMicrophone()
		{
			while(Microphone.IsRecording(null) && Microphone.GetPosition(null)<=0)
				yield return null;
			
			if(Microphone.GetPosition(null) > 0)
			{
				_state = AudioLayer.state.state_recording;
				//the enabled state turned the record toggle off while waiting
				_recButtonT.GetComponent<AUToggleButton>().isOn = true;
			}
		}
				
		public void stopRecording()
		{
			//stop recording and trim to record time if greater than max
			Microphone.End(null);
			Debug.Log("Clip duration: " + _record_duration);
			
			_record_duration = _record_duration > _max_duration ? _max_duration : _record_duration;
			
			//trim audio clip to record time
			float[] samples = new float[audio.clip.samples * audio.clip.channels];
			audio.clip.GetData(samples, 0);
			// Samples per channel equal seconds times frequency. For example, 2.5 s at 44100 Hz
			// gives 110250, or 220500 floats in stereo. Math.Min keeps the copy within both
			// arrays.
			int trimmed_length = (int)(_record_duration * audio.clip.frequency);
			float[] trimmed = new float[trimmed_length * audio.clip.channels];
			Array.Copy(samples, trimmed, Math.Min(trimmed.Length, samples.Length));			
			AudioClip new_clip = AudioClip.Create("newclip", trimmed_length, audio.clip.channels, audio.clip.frequency, false, false );
			new_clip.SetData(trimmed, 0);
			
			//delete old clip
			UnityEngine.Object.Destroy(audio.clip);
			Resources.UnloadUnusedAssets();
			
			audio.clip = new_clip;
			
			_record_duration = 0.0f;
			
			//set as final progress and save
			if(saveSlotAudio())
			{
				_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);				
			}
			else
			{Debug.Log("Error: Save unsuccessful");}
				
			_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
		

		
		public bool saveSlotAudio()
		{		
			//Save to local directory path (for this whisperer)
			string path = PersonalizationData.Instance.MoonWhisperersPath + _whisperer_name + "/slot_" + (_current_slot_index+1) + ".wav";
			
			bool saved = SavWav.Save(path, audio.clip);
			
			if(saved)
			{
				Debug.Log("Save successful");
				//set play button as visible again
				if(_playButtonT != null)
				{
					_playButtonT.GetComponentInChildren<AULayer>().opacity = 1.0f;
					_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = true;							
				}
				
				//Set the current button image as the DONE 
				_current_button_img.SetImage("Personalization3_Born_CheckBox_Done");
			}
			else
			{
				Debug.LogWarning("Failed to save file");
				return false;
			}
			
			//store audio path as it is a part of the slot data for this whisperer
			setSlotAudio(_current_slot_index, path);

			return true;
		}
		
		/// <summary>
		/// A null file clears the path but leaves the button image as it is.
		/// </summary>
		public void setSlotAudio(int i, string file)
		{
			_slot_audios[i] = file;

			//also set image for button
			if(file != null)
			{
				AUSprite sprite = GetComponentInChildren<Transform>().Find("Whisper Slots Layer").Find("Whisperer Slot Button " + (i+1)).GetComponent<AUSprite>();
			
				sprite.SetImage("Personalization3_Born_CheckBox_Done");
			}
		}
		
		
		public string getSlotAudio(int i)
		{
			return _slot_audios[i];
		}

		//Update the controls from the model 
		public void updateCurrentSlot(int slot_index)
		{
			//Default state is enabled
			_state = AudioLayer.state.state_enabled;
			
			//Update the audio clip
			string path = _slot_audios[slot_index];
			if(path != null)
			{
				Debug.Log("Loading audio file: " + path);
				//Load the file
				string filepath = new Uri(path).AbsoluteUri;
				StartCoroutine(loadAudioClip(filepath));
				
				//Update the progress indicator
				_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);				
			}
			else
			{
				//Hide progress bar
				_progress_layer.GetComponent<Transform>().transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);	
				
				//Set the clip to null
				audio.clip = null;
			}
		}		
		
		/// <summary>
		/// On error the current clip is left unchanged and only the error is logged.
		/// </summary>
		public IEnumerator loadAudioClip(string path)
		{
			WWW w_variable = new WWW(path);
			yield return w_variable;
			
			if(w_variable.error == null)
			{
				Debug.Log("Loading audio clip succesful for: " + path);
				//load the audio clip for the current whisperer on currect slot
				audio.clip = w_variable.GetAudioClip(false);
				
				Debug.Log("Clip length: " + audio.clip.length);
			}
			else
			{
				Debug.Log("Error: " + w_variable.error);
			}
			
		}
		
		/// <summary>
		/// Enable and Disable only set the state. Update applies the visuals on the next frame.
		/// </summary>
		public void Enable()
		{
			_state = AudioLayer.state.state_enabled;
		}
		
		public void Disable()
		{
			_state = AudioLayer.state.state_disabled;
		}
		
	}
}
