/*
 * Runs an interactive page where a character video reacts to touches, plays a song, records the
 * user singing, and switches between four narration languages. A MainPageState value, together
 * with the _laughing, _loadingVideo and _layerMoving flags, decides what touches and button
 * presses may do. Each finished clip reaches OnVideoSpriteCompleted, which picks the next clip
 * from the finished clip's name, so playback runs as a chain of clip-to-clip transitions.
 * ShowAllButtons and HideAllButtons animate the button layers and set _layerMoving until the layer
 * listener clears it. Background music volume fades through an animation that Update advances each
 * frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Calmenia.BookEngine.Head2Toes
{
	public class DalviZaHead2Toes_MainPage : 
	    MonoBehaviour,
	    AUButtonListener,
	    AUFlashButtonListener,
		AUTouchListener,
		AUVideoSpriteListener,
	    DalviZaHead2ToesShowHideLayerListener
	{
		private const string _VIDEO_PREFIX = "DalviZaHead2Toes_";
		private const int _VIDEO_WIDTH = 768;
		private const int _VIDEO_HEIGHT = 1366;
		/// <summary>
		/// Number of completed Tap clips after which the tapping sequence leaves through TapOut.
		/// </summary>
		private const int _NUM_TAPS = 4;
		/// <summary>
		/// Recording length in seconds passed to Microphone.Start. The recording does not loop, so
		/// it stops filling after this time.
		/// </summary>
		private const int _MAX_RECORDING_DURATION = 20;
		/// <summary>
		/// Seconds the background music takes to fade from its current volume to 0 or 1.
		/// </summary>
		private const float _VOLUME_FADING_DURATION = 1.5f;
		
		// Coroutine
		private CoroutineManager _coroutine_manager;
		
		// Member Variables
		private enum MainPageState
		{
			/// <summary>
			/// MovingHold is the idle loop with the buttons shown. Recording, Playing and TouchMode
			/// hide the buttons and show the exit button. Transition covers the Exit and Entry
			/// clips of a language switch.
			/// </summary>
			MainPageStateMovingHold,
			MainPageStateRecording,
			MainPageStatePlaying,
			MainPageStateTouchMode,
			MainPageStateTransition,
		}
		
		private AULayer _cover;
		private AULayer _touchMask;
		private AULayer _bunnySongTouchLayer;
		/// <summary>
		/// Red channel of this mask texture encodes the body areas. It is read with GetPixel, so
		/// the texture must be readable.
		/// </summary>
		private Texture2D _touchTex;
		
		private DalviZaHead2ToesShowHideLayer _languageButtonLayer;
		private AUVideoSprite _videoSprite;
		private DalviZaHead2ToesFadingWord _fadingWord;
		private DalviZaHead2ToesTouchHint _hint;
		private AUGrayButton _englishButton;
		private AUGrayButton _frenchButton;
		private AUGrayButton _spanishButton;
		private AUGrayButton _japaneseButton;
		private AUFlashButton _recordButton;
		private AUButton _playButton;
		private AUButton _handButton;
		private AUButton _exitButton;
		private AUButton _homeButton;
		private AUButton _coverHomeButton;
		
		private AUBasicAnim<float> _volumeFadingAnim;
		private AudioClip _bgAudio;
		private AudioSource _tappingAudio;
		private AudioSource _songAudio;
		private AudioSource _changeLanguageAudio;
		/// <summary>
		/// Every AudioSource on the Giggle Audio object; one is picked at random for each belly
		/// touch.
		/// </summary>
		private AudioSource[] _giggleAudio;
		/// <summary>
		/// Language code ("Eng", "Fre", "Spa" or "Jpn"). It also names the video clips, the audio
		/// assets and the user's recording file.
		/// </summary>
		private string _currentLanguage = "Eng";
		private int _tapCount;
		private bool _laughing;
		private MainPageState _state;
		/// <summary>
		/// True from ShowAllButtons or HideAllButtons until OnLayerShowHideComplete. While it is
		/// set, touches and button presses are ignored.
		/// </summary>
		private bool _layerMoving;
		/// <summary>
		/// Set by a belly touch and cleared only when a MovingHold clip completes, so repeated
		/// belly touches before the idle loop resumes are ignored.
		/// </summary>
		private bool _loadingVideo;
		/// <summary>
		/// Set by StartRecording and consumed by StopRecording, so a stop without a start saves
		/// nothing.
		/// </summary>
		private bool _recordingStarted;
		
	    public DalviZaHead2Toes_MainPage()
	    {
	    }

	    void Awake()
	    {
			// Add coroutine manager
			_coroutine_manager = new CoroutineManager(this);
	    }

	    // Use this for initialization
	    void Start ()
	    {
			// Find returns null for a name that does not exist, so renaming any of these scene
			// objects causes a NullReferenceException below.
			_currentLanguage = "Eng";

			// AULayer
			_cover = GameObject.Find("08_Cover").GetComponent<AULayer>();
			
			// Language button layer
			_languageButtonLayer = GameObject.Find("03_Language Button Layer").
			    GetComponent<DalviZaHead2ToesShowHideLayer>();
			_languageButtonLayer.AddListener(this);
			
			// Video Sprite
		    _fadingWord = GameObject.Find("Fading Word").GetComponent<DalviZaHead2ToesFadingWord>();
		    _videoSprite = GameObject.Find("01_Video Sprite").GetComponent<AUVideoSprite>();
			// The first idle clip is only loaded here; it starts playing when the cover is
			// touched.
			_videoSprite.Load(VideoFileName("Eng", "MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			_videoSprite.AddListener(this);
			
			_touchMask = GameObject.Find("02_Touch Mask").GetComponent<AULayer>();
			_touchTex = _touchMask.renderer.material.mainTexture as Texture2D;
			_bunnySongTouchLayer = GameObject.Find("02_Touch Layer").GetComponent<AULayer>();
			_hint = GameObject.Find("02_Touch Hint").GetComponent<DalviZaHead2ToesTouchHint>();
			_englishButton = GameObject.Find("Button English").GetComponent<AUGrayButton>();
			_frenchButton = GameObject.Find("Button French").GetComponent<AUGrayButton>();
			_spanishButton = GameObject.Find("Button Spanish").GetComponent<AUGrayButton>();
			_japaneseButton = GameObject.Find("Button Japanese").GetComponent<AUGrayButton>();
			_recordButton = GameObject.Find("06_Button Record").GetComponent<AUFlashButton>();
			_playButton = GameObject.Find("05_Button Play").GetComponent<AUButton>();
			_handButton = GameObject.Find("04_Button Hand").GetComponent<AUButton>();
			_exitButton = GameObject.Find("07_Button Exit").GetComponent<AUButton>();
			_homeButton = GameObject.Find("Button Home").GetComponent<AUButton>();
			_coverHomeButton = GameObject.Find("Cover Button Home").GetComponent<AUButton>();
			// English is the starting language, so its button starts disabled, matching what
			// ShowAllButtons does.
			_englishButton.enabled = false;

			_fadingWord.SetLanguage(_coroutine_manager,_currentLanguage);

			_volumeFadingAnim = new AUBasicAnim<float>();
			// The fade drives the volume of this GameObject's own AudioSource, which plays the
			// background music.
			_volumeFadingAnim.AddTarget((val) => {
				audio.volume = val;
			});
			_volumeFadingAnim.duration = _VOLUME_FADING_DURATION;

			_tappingAudio = GameObject.Find("Tapping Audio").GetComponent<AudioSource>();
			_songAudio = GameObject.Find("Song Audio").GetComponent<AudioSource>();
			_giggleAudio = GameObject.Find("Giggle Audio").GetComponents<AudioSource>();
			_changeLanguageAudio = GameObject.Find("Change Language Audio").GetComponent<AudioSource>();
	    }
 
	    // Update is called once per frame
	    void Update ()
	    {
			if (_volumeFadingAnim != null)
				_volumeFadingAnim.Update();
	    }

	    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{	
			if (_layerMoving)
				return false;

			if (layer == _touchMask)
			{
				if (_state != MainPageState.MainPageStateTouchMode || _laughing)
					return false;
				// pos is the touch in the layer's parent space and places the fading word; the
				// mask lookup uses the layer-local evt.pos.
				Vector2 pos = new Vector2(evt.pos.x + layer.position.x, evt.pos.y + layer.position.y);
				_hint.StopHint();
				// The red value (0..1) is scaled to 0..255 and truncated to an int, then matched
				// against TouchWord's area codes.
				int touchedArea = (int)(_touchTex.GetPixel((int)evt.pos.x, (int)evt.pos.y).r * 255);
				string touchWord = TouchWord(touchedArea);
				if (touchWord != string.Empty && touchWord != "belly")
				{
					_fadingWord.Play(touchWord, pos.x, pos.y);
				}
				else if (touchWord == "belly")
				{
					if (_loadingVideo)
						return false;
					_loadingVideo = true;
					_laughing = true;
					// Range(1, 100) on ints returns 1..99, and the modulo picks a source; with 3
					// sources, 47 gives index 2.
					int ind = UnityEngine.Random.Range(1, 100) % _giggleAudio.Length;
					_giggleAudio[ind].Play();
					_videoSprite.Stop();
					_videoSprite.Load(VideoFileName(_currentLanguage,"Laugh"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
					_videoSprite.Play(false);
				}
			}
			else if (layer == _bunnySongTouchLayer && _state == MainPageState.MainPageStateMovingHold)
			{
				// Touching the character while it idles plays the bundled song, not the user's
				// recording.
				StartPlayMode(false);
			}
			return false;
		}
	
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
	
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			// Lifting a finger on the cover hides the cover, starts the idle video loaded in
			// Start, loads and loops the current language's background music, and shows the
			// buttons.
			if (layer == _cover)
			{
				_cover.opacity = 0;
				_videoSprite.Play(false);
				AUAssetLoader.LoadResources(	_coroutine_manager,
			                            PageManager.Instance.ResourceAssetBundleURL,
			                          	1,
			                          	BackgroundAudioName(), 
			                         	(UnityEngine.Object val) => {
											audio.clip = val as AudioClip;
											audio.loop = true;
											audio.Play();
										});
				ShowAllButtons();
			}
			return false;
		}
	
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			
		}
	
		public void OnButtonDown(AUButton button)
		{
		}
	
		public void OnButtonUp(AUButton button)
		{
			if (_layerMoving)
				return;

			if (button == _englishButton)
			{
				SwitchLanguage("Eng");
			}
			else if (button == _frenchButton)
			{
				SwitchLanguage("Fre");
			}
			else if (button == _spanishButton)
			{
				SwitchLanguage("Spa");
			}
			else if (button == _japaneseButton)
			{
				SwitchLanguage("Jpn");
			}
			else if (button == _exitButton)
			{
				_exitButton.enabled = false;
				// Recording and playback replace the video with the Song clip, so the idle clip is
				// reloaded for them. Touch mode keeps the idle loop running and only stops the
				// hint. Every path ends in MovingHold.
				if (_state == MainPageState.MainPageStatePlaying || _state == MainPageState.MainPageStateRecording)
				{ 
					if (_state == MainPageState.MainPageStateRecording)
					{
						// Saves whatever the microphone captured so far as the current language's
						// recording.
						StopRecording();
						_recordButton.ResetFlashButton();
					}
					else if (_state == MainPageState.MainPageStatePlaying)
					{
						if (_songAudio.isPlaying)
							_songAudio.Stop();
						BackgroundAudioFadeIn();
					}
					BackgroundAudioFadeIn();
					_videoSprite.Load(VideoFileName(_currentLanguage,"MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
					_videoSprite.Play(false);
				}
				else
				{
					_hint.StopHint();
					BackgroundAudioFadeIn();
				}
				_exitButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Hide();
				ShowAllButtons();
				_state = MainPageState.MainPageStateMovingHold;
			}
			else if (button == _handButton)
			{
				StartTouchMode();
			}
			else if (button == _playButton)
			{
				StartPlayMode(true);
			}
			else if (button == _homeButton || button == _coverHomeButton)
			{
				ExitHead2Toes();
			}
		}
	
		/// <summary>
		/// The flashing is a lead-in before recording. Setting Recording first makes HideAllButtons
		/// leave the record button visible, and OnFlashingEnded starts the actual recording.
		/// </summary>
		public void OnFlashingBegan(AUFlashButton button)
		{
			// button should be record button
			_state = MainPageState.MainPageStateRecording;
			HideAllButtons();
			BackgroundAudioFadeOut();
			_exitButton.enabled = true;
			_exitButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Show();
		}
		
		public void OnFlashingEnded(AUFlashButton button)
		{
			StartRecording();
		}

		/// <summary>
		/// Checks the finished clip's name to choose the next clip. The final Play call starts
		/// whichever clip is now loaded; if no branch loaded a new clip, it plays the one already
		/// loaded.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			// "DalviZaHead2Toes_Language"+"_MovingHold.m4v"
			if (videoName.Contains("MovingHold2"))
			{
				// MovingHold2 must be tested before MovingHold because both names contain
				// "MovingHold". The gesture clip exists only in English and always returns to the
				// English idle clip.
				_videoSprite.Load(VideoFileName("Eng","MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			}
			else if (videoName.Contains("MovingHold"))
			{
				_loadingVideo = false;
				if (_state == MainPageState.MainPageStateMovingHold || _state == MainPageState.MainPageStateTouchMode)
				{
					// Multiples of 3 in 1..99 number 33, so about one idle loop in three moves
					// into the tapping sequence, and only outside touch mode.
					int val = UnityEngine.Random.Range(1, 100);
					// Tapping, can only happen in _state == _MAIN_PAGE_STATE_MOVING_HOLD
					if (_state != MainPageState.MainPageStateTouchMode && (val % 3) == 0 )
					{
						_videoSprite.Load(VideoFileName(_currentLanguage,"TapIn"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
					}
					// Bunny gesture
					else if (videoName == VideoFileName("Eng","MovingHold"))
					{
						// The gesture is tried only after the English idle clip ends, so other
						// languages never show it. It has the same 33-in-99 chance.
						int val2 = UnityEngine.Random.Range(1, 100); 

						if ((val2 % 3) == 0)
						{
							_videoSprite.Load(VideoFileName("Eng","MovingHold2"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
						}
					}
				}
			}
			else if (videoName.Contains("TapIn"))
			{
				// If touch mode started during TapIn, the tapping is cut short with TapOut.
				if (_state == MainPageState.MainPageStateTouchMode)
				{
					_videoSprite.Load(VideoFileName(_currentLanguage,"TapOut"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
				}
				else
				{
					// The argument to AudioSource.Play is a delay in samples, so the tapping sound
					// starts a moment after the Tap clip.
					_tappingAudio.Play(6000);
					_videoSprite.Load(VideoFileName(_currentLanguage,"Tap"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
					_tapCount = 0;
				}
			}
			else if (videoName.Contains("TapOut"))
			{
				// TapIn and TapOut are checked before Tap because both names contain "Tap".
				_tappingAudio.Stop();
				_videoSprite.Load(VideoFileName(_currentLanguage,"MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			}
			else if (videoName.Contains("Tap"))
			{
				// With _NUM_TAPS 4, the Tap clip plays four times before TapOut; entering touch
				// mode ends it after the current tap.
				_tapCount += 1;
				if (_tapCount == _NUM_TAPS || _state == MainPageState.MainPageStateTouchMode)
				{
					_videoSprite.Load(VideoFileName(_currentLanguage,"TapOut"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
				}
				else
				{
					if (_tappingAudio.isPlaying)
						_tappingAudio.Stop();
					_tappingAudio.Play(6000);
				}
			}
			else if (videoName.Contains("Entry"))
			{
				// Entry finishes a language switch. The new language's idle clip and music load,
				// and because SwitchLanguage faded the music out, the fade is cancelled and volume
				// is set straight to 1.
				_videoSprite.Load(VideoFileName(_currentLanguage,"MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
				AUAssetLoader.LoadResources(_coroutine_manager,
				                            PageManager.Instance.ResourceAssetBundleURL,
				                            1,
				                            BackgroundAudioName(), 
				                            (UnityEngine.Object val) => {
					audio.clip = val as AudioClip;
					audio.loop = true;
					if (_volumeFadingAnim.isPlaying)
						_volumeFadingAnim.Stop();
					audio.volume = 1;
					audio.Play();
				});
				_state = MainPageState.MainPageStateMovingHold;
				ShowAllButtons();
			}
			else if (videoName.Contains("Exit"))
			{
				// SwitchLanguage has already changed _currentLanguage, so this Entry clip is in
				// the new language.
				_videoSprite.Load(VideoFileName(_currentLanguage,"Entry"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			}
			else if (videoName.Contains("Laugh"))
			{
				_laughing = false;
				_videoSprite.Load(VideoFileName(_currentLanguage,"MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			}
			else if (videoName.Contains("Song"))
			{
				// When the Song clip ends, any running recording is stopped and saved, and the
				// page returns to idle just as the exit button would.
				if (_state == MainPageState.MainPageStateRecording)
				{
					StopRecording();
					_recordButton.ResetFlashButton();
				}
				ShowAllButtons();
				BackgroundAudioFadeIn();
				_exitButton.enabled = false;
				_exitButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Hide();
				_state = MainPageState.MainPageStateMovingHold;
				_videoSprite.Load(VideoFileName(_currentLanguage,"MovingHold"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			}
			_videoSprite.Play(false);
		}
		
		public void OnLayerShowHideComplete(DalviZaHead2ToesShowHideLayer layer)
		{
			_layerMoving = false;
		}

		/// <summary>
		/// The Exit clip path is built before _currentLanguage changes, so the outgoing language's
		/// exit plays and the following Entry uses the new language.
		/// </summary>
		private void SwitchLanguage(string language)
		{
			HideAllButtons();
			BackgroundAudioFadeOut();
			_state = MainPageState.MainPageStateTransition;
			_laughing = false;
			_changeLanguageAudio.Play();
			_videoSprite.Load(VideoFileName(_currentLanguage,"Exit"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			_videoSprite.Play(false);
			_currentLanguage = language;
			_fadingWord.SetLanguage(_coroutine_manager, _currentLanguage);
		}

		private void StartTouchMode()
		{
			_state = MainPageState.MainPageStateTouchMode;
			HideAllButtons();
			BackgroundAudioFadeOut();
			_exitButton.enabled = true;
			_exitButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Show();
			_hint.PlayHint();
		}
		
		private void StartPlayMode(bool recordAudio)
		{
			// With recordAudio true, plays the user's saved recording for the current language, or
			// returns without any change if none exists. Otherwise it loads the bundled song and
			// starts the Song clip once the asset arrives. In both cases the state becomes Playing
			// before the audio is ready.
			if (recordAudio)
			{
				string filePath = PageManager.Instance.userDataDir + "/"+ _currentLanguage + ".wav";
				// Check preexisting audio file
				if (System.IO.File.Exists(filePath))
				{
					BackgroundAudioFadeOut();
					filePath = "file://" + filePath;
					StartCoroutine(loadAudioClipAndPlay(filePath));
				}
				else
				{
					return;
				}
			}
			else
			{
				BackgroundAudioFadeOut();
				AUAssetLoader.LoadResources(_coroutine_manager,
				                            PageManager.Instance.ResourceAssetBundleURL,
				                            1,
				                            SongAudioName(), 
				                            (UnityEngine.Object val) => {
											_songAudio.clip = val as AudioClip;								
											_songAudio.Play();
											_videoSprite.Load(VideoFileName(_currentLanguage,"Song"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
				                            _videoSprite.Play(false);
				});		                    		
			}			
			_state = MainPageState.MainPageStatePlaying;
			HideAllButtons();
			_exitButton.enabled = true;
			_exitButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Show();
		}

		private void StartRecording()
		{
			Debug.Log("StartRecording()");
			_videoSprite.Load(VideoFileName(_currentLanguage,"Song"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
			_videoSprite.Play(false);
			BackgroundAudioFadeOut();
			// A null device selects the default microphone, which fills this clip as it records
			// while the Song video plays.
			_songAudio.clip = Microphone.Start(null, false, _MAX_RECORDING_DURATION, AudioSettings.outputSampleRate);
			_recordingStarted = true;
		}

		private void StopRecording()
		{
			Debug.Log("StopRecording()");

			Microphone.End(null); //use this function to stop recording, since we only have one microphone
			bool recordingStarted = _recordingStarted;
			_recordingStarted = false;
		
			// Something wrong, don't go on
			if (!recordingStarted || _songAudio.clip == null || _songAudio.clip.samples == 0)
			{
				return;
			}
			
			// There is one file per language, such as userDataDir/Eng.wav. A new recording
			// replaces the old one, and ShowAllButtons shows the play button only when this file
			// exists.
			string clipPath = PageManager.Instance.userDataDir + "/"+ _currentLanguage + ".wav";
			if (System.IO.File.Exists(clipPath))
			{
				Debug.Log("File exists: " + clipPath);
				System.IO.File.Delete(clipPath);
			}
			Debug.Log("Clip path: " + clipPath);

			bool saved = DalviZaHead2ToesSaveWav.Save(clipPath, _songAudio.clip);
			if (!saved)
				Debug.Log("ERROR: Failed to save audio file: " + clipPath);
		}

		private string VideoFileName(string language, string action)
		{
			// For "Eng" and "Tap" this gives videoFileDir + "DalviZaHead2Toes_Eng_Tap.m4v".
			return PageManager.Instance.videoFileDir + _VIDEO_PREFIX +language
			    + "_" + action + ".m4v";
		}

		private string TouchWord(int color)
		{
			// Eight single-bit codes name body parts and 133 names the belly; any other value
			// returns an empty string, so the touch gets no reaction.
			switch (color)
			{
			case 1:
				return "head";
			case 2:
				return "shoulders";
			case 4:
				return "knees";
			case 8:
				return "toes";
			case 16:
				return "eyes";
			case 32:
				return "ears";
			case 64:
				return "mouth";
			case 128:
				return "nose";
			case 133:
				return "belly";
			default:
				return string.Empty;
			}
		}

		private void ExitHead2Toes()
		{
		    PageManager.Instance.OnBookEngineExit("ExitBook");
		}

		void ShowAllButtons()
		{
			// Enables every button except the current language's. The record button is shown only
			// outside Recording, and the play button only when a recording file exists.
			_layerMoving = true;
			_englishButton.enabled = true;
			_frenchButton.enabled = true;
            _spanishButton.enabled = true;
            _japaneseButton.enabled = true;
            _recordButton.enabled = true;
			_playButton.enabled = true;
            _handButton.enabled = true;
			_homeButton.enabled = true;			
			
			if (_currentLanguage == "Eng")
				_englishButton.enabled = false;
			else if (_currentLanguage == "Fre")
				_frenchButton.enabled = false;
			else if (_currentLanguage == "Spa")
				_spanishButton.enabled = false;
			else if (_currentLanguage == "Jpn")
				_japaneseButton.enabled = false;
			
			_languageButtonLayer.Show();
			
			if (_state != MainPageState.MainPageStateRecording)
			{
				_recordButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Show();
				_recordButton.enabled = true;
			}
				
			// Do we have the recorded file?
			string path = PageManager.Instance.userDataDir + "/"+ _currentLanguage + ".wav";
			if (System.IO.File.Exists(path))
			{
				_playButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Show();
			}
                
            _handButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Show();
		}
		
		void HideAllButtons()
		{
			_layerMoving = true;
			_englishButton.enabled = false;
			_frenchButton.enabled = false;
			_spanishButton.enabled = false;
			_japaneseButton.enabled = false;			
			_playButton.enabled = false;
			_handButton.enabled = false;
			_homeButton.enabled = false;			

			_languageButtonLayer.Hide();
			
			// While recording, the record button keeps its state and stays visible so its flashing
			// is not interrupted.
			if (_state != MainPageState.MainPageStateRecording)
			{
				_recordButton.enabled = false;
				_recordButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Hide();
			}
	
			_playButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Hide();
			_handButton.GetComponent<DalviZaHead2ToesShowHideLayer>().Hide();
		}
		
		// Audio Stuff
		private IEnumerator loadAudioClipAndPlay(string path)
		{
			// EscapeUriString percent-encodes spaces and similar characters in userDataDir so WWW
			// accepts the URL.
			string escape_path = System.Uri.EscapeUriString(path);
			WWW w_variable = new WWW(escape_path);

			// Yielding the WWW object resumes this coroutine once loading finishes.
			yield return w_variable;
			
			if (w_variable.error == null)
			{
				Debug.Log("Loading audio clip succesful for: " + path);
				// Assign loaded clip to the audio source component of the current gameObject
				_songAudio.clip = w_variable.GetAudioClip(false);					
				Debug.Log("Clip length: " + _songAudio.clip.length);
				_videoSprite.Load(VideoFileName(_currentLanguage,"Song"), _VIDEO_WIDTH, _VIDEO_HEIGHT);
				_videoSprite.Play(false);
				_songAudio.Play();
			}
			else
			{
				Debug.Log("Error: " + w_variable.error);
			}
		}
		
		private string BackgroundAudioName()
		{
			Debug.Log(_currentLanguage + "_Background");
			return _currentLanguage + "_Background";
		}
		
		private string SongAudioName()
		{
			Debug.Log(_currentLanguage + "_Song");
			return _currentLanguage + "_Song";
		}
		
		private void BackgroundAudioFadeIn()
		{
			if (_volumeFadingAnim.isPlaying)
				_volumeFadingAnim.Stop();
			// The fade starts from the current volume, so an interrupted fade continues without a
			// jump.
			_volumeFadingAnim.fromValue = audio.volume;
			_volumeFadingAnim.toValue = 1.0f;
			_volumeFadingAnim.Play(true);
		}
		
		private void BackgroundAudioFadeOut()
		{
			if (_volumeFadingAnim.isPlaying)
				_volumeFadingAnim.Stop();
			_volumeFadingAnim.fromValue = audio.volume;
			_volumeFadingAnim.toValue = 0.0f;
			_volumeFadingAnim.Play(true);
		}
	}
}
