using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.Born {
public class PageAudioLayer : MonoBehaviour, AUButtonListener, AUToggleButtonListener 
{
	public enum states{
		state_none = 0,
		state_recording = 1,
		state_playing = 2
	}
	
	states _state;
	public states LayerState{
		get{return _state;}
		set{_state = value;}
	}
	/// <summary>
	/// Sets the length of the microphone clip in seconds and the point at which Update ends a
	/// recording.
	/// </summary>
	int _maxDuration = 120;
	int _pageIndex;
	public int PageIndex{
		get{return _pageIndex;}
		set{_pageIndex = value;}
	}

	string _pageName = null;
	
	CustomReaderView _readerViewObject = null;
	
	Transform _recButtonT;
	Transform _playButtonT;
	Transform _audioLightT;
	Transform _scrollBgT;
	Transform _scrollHandleT;
	
	float _recordDuration = 0;

	void Start () 
	{
		_state = states.state_none;
		
		// For example, a PageIndex of 3 gives "page_3", the key used to look up this page's audio
		// on the reader.
		_pageName = "page_" + _pageIndex;

		Debug.Log("------Initializing Page layer for :" + _pageName);

		_readerViewObject =  (CustomReaderView)GameObject.Find("Custom Reader View").GetComponent(typeof(CustomReaderView));
		
		Transform parT = gameObject.GetComponentInChildren<Transform>();
		if(parT != null)
		{
			_recButtonT = parT.Find("Record Button");
			_playButtonT = parT.Find("Play Button");
			_audioLightT = parT.Find("Audio Light");
		}
		
		// The clip is loaded asynchronously. The play button is enabled as soon as a path exists,
		// before loading finishes.
		if(!_readerViewObject.isReaderSetsEmpty())
		{
			string expectedPageAudio = _readerViewObject.CurrentReader.getPageAudio(_pageName);
			if(expectedPageAudio != null)
			{
				Debug.Log("Loading audio file: " + expectedPageAudio);
				string path = "file://" + expectedPageAudio;
				StartCoroutine(loadAudioClip(path));
				if(_playButtonT != null)
				{
					_playButtonT.GetComponentInChildren<AULayer>().opacity = 1;
					_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = true;
				}
			}
			else
			{
				Debug.Log("No audio exists for the page: " + _pageName);
				audio.clip = null;
				if(_playButtonT != null)
				{
					_playButtonT.GetComponentInChildren<AULayer>().opacity = 0.5f;
					_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = false;
				}
				
			}
		}

	}

	void Update ()
	{
		// Runs every frame: each state turns off the toggle that conflicts with it and shows the
		// matching light image.
		switch(_state)
		{
		case states.state_none:
			
			if(_recButtonT.GetComponent<AUToggleButton>().isOn)
				_recButtonT.GetComponent<AUToggleButton>().isOn = false;
			
			if(_playButtonT.GetComponent<AUToggleButton>().isOn)
				_playButtonT.GetComponent<AUToggleButton>().isOn = false;
			
			_audioLightT.GetComponent<AUSprite>().SetImage("Born_Light_Off");
			break;
			
		case states.state_recording:
			if(_playButtonT.GetComponent<AUToggleButton>().isOn)
				_playButtonT.GetComponent<AUToggleButton>().isOn = false;
			
			_audioLightT.GetComponent<AUSprite>().SetImage("Born_Light_Rec");
			
			// Recording time is summed from frame times; stopRecording later uses this total to
			// trim the clip.
			_recordDuration += Time.deltaTime;
			Debug.Log("time: " + _recordDuration);
			// After more than 120 seconds the recording stops itself, which matches the fixed clip
			// length passed to Microphone.Start.
			if(_recordDuration > _maxDuration){
				stopRecording ();
				_state = states.state_none;
				_readerViewObject.CurrentReader.IsRecording = false;
				_readerViewObject.CurrentReader.CurrentPageIndex = -1;
			}
				
			break;
			
		case states.state_playing:
			if(_recButtonT.GetComponent<AUToggleButton>().isOn)
				_recButtonT.GetComponent<AUToggleButton>().isOn = false;
			
			_audioLightT.GetComponent<AUSprite>().SetImage("Born_Light_Play");
			
			Debug.Log("audio.length: " + audio.clip.length);
			Debug.Log("audio.time: " + audio.time);
			// Reaching the end of the clip returns the layer to the idle state, and Update then
			// turns the play toggle off.
			if(!audio.isPlaying) // If everything has finished playing, stop the playback
			{
				Debug.Log("Stopping playback");
				audio.Stop();
				_state = states.state_none;
			}
			else
				Debug.Log(" currently playing");
			
			break;
		}
	
	}

	#region IAUTouchListener implementation
	public void OnButtonDown (AUButton button)
	{
		
	}
	public void OnButtonUp (AUButton button)
	{
		
	}
	public void OnButtonToggled (AUToggleButton tButton)
	{
		Debug.Log("button toggled: " + tButton.name);
		
		// Stops playback on other page layers found by name, for indices 1 up to one less than the
		// page count.
		for(int i = 1; i < PageManager.Instance.bookConfig.book.pages.Count; i++)
		{
			if(GameObject.Find("Page Audio Layer " + i) != null && GameObject.Find("Page Audio Layer " + i).GetComponent<AudioSource>().isPlaying)
			{
				GameObject.Find("Page Audio Layer " + i).GetComponent<AudioSource>().Stop();
			}
		}
		switch(tButton.name)
		{
		case "Record Button":
			// If some other recording is going on, stop it first
			if(_readerViewObject.CurrentReader.IsRecording && _readerViewObject.CurrentReader.CurrentPageIndex != _pageIndex)
			{
				Debug.Log("Currently recording: " + _readerViewObject.CurrentReader.CurrentPageIndex);
				_readerViewObject.StopCurrentRecording();
			}
			
			if(_state == states.state_recording)
			{
				stopRecording();
				_state = states.state_none;
				_readerViewObject.CurrentReader.IsRecording = false;
				_readerViewObject.CurrentReader.CurrentPageIndex = -1;

			}
			else
			{
				if(_state == states.state_playing)
					audio.Stop();
				
				_state = states.state_recording;
				_readerViewObject.CurrentReader.IsRecording = true;
				_readerViewObject.CurrentReader.CurrentPageIndex = _pageIndex;
				
				Debug.Log("Begin recording");
				// Records from the default device into a non-looping clip of _maxDuration seconds
				// at the output sample rate.
				audio.clip = Microphone.Start (null, false, _maxDuration, AudioSettings.outputSampleRate);
				// Spins until the microphone reports a position above zero, or is no longer
				// recording, so recording has started before this returns when a device works.
				while(Microphone.IsRecording(null) && Microphone.GetPosition(null) <= 0)
				{}
			}
			break;
			
		case "Play Button":
			// If some other recording is going on, stop it first
			if(_readerViewObject.CurrentReader.IsRecording && _readerViewObject.CurrentReader.CurrentPageIndex != _pageIndex)
			{
				Debug.Log("Currently recording: " + _readerViewObject.CurrentReader.CurrentPageIndex);
				_readerViewObject.StopCurrentRecording();
			}
			
			if(_state == states.state_playing)
			{
				audio.Stop();
				_state = states.state_none;
			}
			else
			{
				// Ending a recording here also trims and saves it before playback starts.
				if(_state == states.state_recording)
				{
					stopRecording ();
					_readerViewObject.CurrentReader.IsRecording = false;
					_readerViewObject.CurrentReader.CurrentPageIndex = -1;
				}
				
				if(audio.clip != null){
					Debug.Log("PLaying");
					audio.Play();
					_state = states.state_playing;
				}
				else
					Debug.Log("No audio clip found");
			}
			break;
		}
	}
	#endregion
	/// <summary>
	/// Resets this layer: it ends any microphone recording, stops playback, returns to idle and
	/// reloads the page audio from CurrentReader.
	/// </summary>
	public void updateState()
	{
		if(Microphone.IsRecording(null))
			Microphone.End(null);
		if(audio.isPlaying)
			audio.Stop();
		
		_state = states.state_none;
		
		string expectedPageAudio = _readerViewObject.CurrentReader.getPageAudio(_pageName);
		if(expectedPageAudio != null)
		{
			Debug.Log("Updating audio file: " + expectedPageAudio);
			string path = "file://" + expectedPageAudio;
			Debug.Log("path: " + path);
			StartCoroutine(loadAudioClip(path));
			
			if(_playButtonT != null)
			{
				_playButtonT.GetComponentInChildren<AULayer>().opacity = 1;
				_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = true;
			}
		}
		else
		{
			Debug.Log("No audio file found for the page, resetting to null");
			audio.clip = null;
			_playButtonT.GetComponentInChildren<AULayer>().opacity = 0.5f;
			_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = false;
		}
	}
	
	/// <summary>
	/// Yields until the WWW request finishes. On an error only a log is written, and audio.clip
	/// keeps its previous value.
	/// </summary>
	public IEnumerator loadAudioClip(string path)
	{
		Debug.Log("Creating the www request from path: " + path);
		WWW w_variable = new WWW(path);
		Debug.Log("Executing the www request.");
		yield return w_variable;
		if(w_variable.error == null)
		{
			Debug.Log("Loading audio clip succesful for: " + path);
			audio.clip = w_variable.GetAudioClip(false);
			Debug.Log("Clip length: " + audio.clip.length);
		}
		else
		{
			Debug.Log("Loading audio Error: " + w_variable.error);
		}
	}

	public void savePageAudio()
	{
		string parent = null;
		if(_readerViewObject.CurrentReader != null)
		{
			parent = _readerViewObject.CurrentReader.ReaderName;
		}
		else
		{
			Debug.LogWarning("parent reader name not set");
			return;
		}
		
		Debug.Log("parent: " + parent);
		
		// For example, page index 2 gives CustomReaderPath + reader name + "/page_2.wav".
		string path = PersonalizationData.Instance.CustomReaderPath + parent + "/page_" + _pageIndex + ".wav";
		bool saved = SavWav.Save(path, audio.clip);
		
		if (saved)
		{
			Debug.Log("Save successful");
			
			if(_playButtonT != null)
			{
				_playButtonT.GetComponentInChildren<AULayer>().opacity = 1;
				_playButtonT.GetComponentInChildren<AUToggleButton>().enabled = true;
			}
		}
		else
			Debug.LogWarning("Failed to save file");
		
		if(SystemInfo.operatingSystem.Contains("iPhone OS"))
		{
			// Set to relative path, since on the iPhone the path always changes, load from relative path instead
			_readerViewObject.CurrentReader.setPageAudio(_pageName, path);
		}
		else
		{
			// Load audio file using absolute path
			_readerViewObject.CurrentReader.setPageAudio(_pageName, Application.dataPath + "/" + path);
		}
	}
	
	
	#region audio_clip_trim_methods

	/// <summary>
	/// The microphone clip is always _maxDuration seconds long, so this keeps only the recorded
	/// part.
	/// </summary>
	public void stopRecording()
	{
		
		Debug.Log("Stopping recording");
		// Ends recording before the samples are read, so the clip's data no longer changes.
		Microphone.End(null);
		
		Debug.Log("Clip length: " + _recordDuration);
		
		float[] data = new float[audio.clip.samples * audio.clip.channels];
		audio.clip.GetData(data, 0);
		
		// The sample count per channel is the seconds recorded times the frequency; 10 seconds at
		// 44100 Hz gives 441000.
		int sampleBlock = (int)( _recordDuration * audio.clip.frequency);
		
		float[] test = new float[sampleBlock * audio.clip.channels];
		
		// Copying at most the shorter length keeps a recording measured past the clip's end from
		// overrunning the source array.
		System.Array.Copy(data, test, Mathf.Min(test.Length, data.Length));
		AudioClip clip2 = null;
		
		clip2 = AudioClip.Create("newclip", sampleBlock, audio.clip.channels, audio.clip.frequency, false, false);
		
		clip2.SetData(test, 0);
		
		Destroy(audio.clip); // try to force some destroy + memory cleanup here (if that works)
		Resources.UnloadUnusedAssets();
		
		audio.clip = clip2;
		_recordDuration = 0;
		
		// Saving happens every time a recording stops, whether it ended by timeout or through a
		// button.
		savePageAudio();
		

	}
	
	private void stopPlayback()
	{
	}
	
	#endregion

}
}
