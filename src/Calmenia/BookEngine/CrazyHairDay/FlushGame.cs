/*
 * Controls a timed minigame through a five-value state. Update redraws the popups, score bar and
 * texts for that state every frame, and while playing it advances the elapsed time toward a
 * 60-second limit that ends the game as a loss. Button releases, matched by name, change state and
 * drive the TLayersManager on BG. A win saves the elapsed time to PersonalizationData when it
 * beats the best and picks the win sound. The camera's visible bounds are exposed through
 * read-only properties.
 */
using System;
using Calmenia.BookEngine;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class FlushGame : MonoBehaviour, AUButtonListener
	{
		public enum GameState {
			game_state_pregame,
			game_state_playing,
			game_state_postgame_win,
			game_state_postgame_lose,
			game_state_pause_and_exit
		};
		
		private FlushGame.GameState _state;
		private FlushGame.GameState _prevState;
		
		private TLayersManager _layerManager;
		
		/// <summary>
		/// Seconds of play before OnGameOver(false); also used as the best time when none is saved
		/// yet.
		/// </summary>
		private float _timeLimit = 60.0f;
		
		private float _xScreenBoundLeft;
		private float _xScreenBoundRight;
		private float _yScreenBoundTop;
		private float _yScreenBoundBottom;
		
		private exSpriteFont _flushLeftSpriteFont;
		private exSpriteFont _timerSpriteFont;
		
		private exSpriteFont _bestTimeSpriteFont;
		private exSpriteFont _yourTimeSpriteFont;
		
		/// <summary>
		/// Grows by Time.deltaTime in the playing state and is capped at _timeLimit.
		/// </summary>
		private float _timeElapsed;
		private float _bestTime;
		
		private AULayer _exitgamePopup;
		private AULayer _pregamePopup;
		private AULayer _postgamePopup;
		private AULayer _scoreLayer;
		
		private AudioSource _winAudio;
		private AudioSource _buttonAudio;
		
		private AudioClip _aclip_win_3Stars;
		private AudioClip _aclip_win_No3Stars;
		private AudioClip _button_aclip_click;
		private AudioClip _button_aclip_back;
		
		public float ScreenBoundLeftX{
			get{ return _xScreenBoundLeft; }
		}
		
		public float ScreenBoundRightX{
			get{ return _xScreenBoundRight; }
		}
		
		public float ScreenBoundTopY{
			get{ return _yScreenBoundTop; }
		}
		
		public float ScreenBoundBottomY{
			get{ return _yScreenBoundBottom; }
		}
		
		// Use this for initialization
		void Start ()
		{
			Debug.Log("Starting game");
			
			Camera camera = GameObject.Find("Main Camera").GetComponent<Camera>();
			
			// An orthographic camera shows 2 × orthographicSize units vertically and that times
			// aspect horizontally. For example, size 384 and aspect 4:3 give 768 × 1024, so the
			// left bound is camera x − 512.
			float camHeight = 2* camera.orthographicSize;
			float camWidth = camHeight * camera.aspect;
			
			_xScreenBoundLeft = (((Component)camera).transform.localPosition.x - camWidth/2.0f);
			_xScreenBoundRight = (((Component)camera).transform.localPosition.x + camWidth/2.0f);
			
			_yScreenBoundTop = (((Component)camera).transform.localPosition.y + camHeight/2.0f);
			_yScreenBoundBottom = (((Component)camera).transform.localPosition.y - camHeight/2.0f);
			
			 //effective width will depend on camera's orthographicSize , orthographic and aspect ratio

			
			
			_layerManager = (TLayersManager)GameObject.Find("BG").GetComponent(typeof(TLayersManager));
			
			_exitgamePopup = GameObject.Find("Exit Popup").GetComponent<AULayer>();
			_pregamePopup = GameObject.Find("Pregame Popup").GetComponent<AULayer>();
			_postgamePopup = GameObject.Find("Postgame Popup").GetComponent<AULayer>();
			_scoreLayer = GameObject.Find("Score Bar").GetComponent<AULayer>();
			
			//timer
			_flushLeftSpriteFont = GameObject.Find("TLeft").GetComponent<exSpriteFont>();
			_timerSpriteFont = GameObject.Find("Timer Value").GetComponent<exSpriteFont>();
			_timeElapsed = 0.0f;
			_timerSpriteFont.text = _timeElapsed.ToString("0.0");
			
			//best time and your time
			_bestTimeSpriteFont = GameObject.Find("Best Time Spritefont").GetComponent<exSpriteFont>();
			_yourTimeSpriteFont = GameObject.Find("Your Time Spritefont").GetComponent<exSpriteFont>();
			
			// A stored 0 means no best time yet. The limit is then used, so any win under 60 s is
			// a record, and the best-time text keeps its scene value.
			_bestTime = PersonalizationData.Instance.FlushGameBestTime;
			
			if( _bestTime == 0.0f) //not yet allotted
				_bestTime = _timeLimit;
			else
				_bestTimeSpriteFont.text = _bestTime.ToString("0.0");
				
			// Starts in pregame, so only the pregame popup shows until a Play button is pressed.
			_state = FlushGame.GameState.game_state_pregame;
			
			//audios
			_winAudio = GameObject.Find("Postgame Popup").GetComponent<AudioSource>();
			_buttonAudio = GameObject.Find("BG").GetComponent<AudioSource>();
			
			// Each clip loads asynchronously, and its field stays null until the callback runs.
			AUAssetLoader.LoadResources( new CoroutineManager( this ), PageManager.Instance.ResourceAssetBundleURL ,1, "crazy_sfx_game_clapping", (UnityEngine.Object val) => {
				_aclip_win_3Stars = val as AudioClip;
			});
			
			AUAssetLoader.LoadResources( new CoroutineManager( this ), PageManager.Instance.ResourceAssetBundleURL ,1, "crazy_sfx_game_win", (UnityEngine.Object val) => {
				_aclip_win_No3Stars = val as AudioClip;
			});
			
			AUAssetLoader.LoadResources( new CoroutineManager( this ), PageManager.Instance.ResourceAssetBundleURL ,1, "crazy_sfx_ui_button_click", (UnityEngine.Object val) => {
				_button_aclip_click = val as AudioClip;
			});
			
			AUAssetLoader.LoadResources( new CoroutineManager( this ), PageManager.Instance.ResourceAssetBundleURL ,1, "crazy_sfx_ui_button_back", (UnityEngine.Object val) => {
				_button_aclip_back = val as AudioClip;
			});
			
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Visibility is rewritten every frame from _state, so setting _state is all it takes
			// to switch screens.
			float downYBoundWhenHide = -1000;
			switch(_state){
				case FlushGame.GameState.game_state_pregame:
					_exitgamePopup.opacity = 0;
					_pregamePopup.opacity = 1;
					_postgamePopup.opacity = 0;
					
					_scoreLayer.opacity = 0;
					
					_flushLeftSpriteFont.renderer.enabled = false;
					_timerSpriteFont.renderer.enabled = false;
					_bestTimeSpriteFont.renderer.enabled = false;
					_yourTimeSpriteFont.renderer.enabled = false;
					
					break;
				case FlushGame.GameState.game_state_playing:
					_exitgamePopup.opacity = 0;
					_pregamePopup.opacity = 0;
					_postgamePopup.opacity = 0;
					
					_scoreLayer.opacity = 1;
					
					_flushLeftSpriteFont.renderer.enabled = true;
					_timerSpriteFont.renderer.enabled = true;
					_bestTimeSpriteFont.renderer.enabled = false;
					_yourTimeSpriteFont.renderer.enabled = false;
					
					_timeElapsed+= Time.deltaTime;
					
					if( _timerSpriteFont!=null)
						_timerSpriteFont.text = _timeElapsed.ToString("0.0");
					
					// Reaching the limit clamps the time and ends the game as a loss. OnGameOver
					// moves _state out of playing, so this fires once.
					if( _timeElapsed >= _timeLimit)
					{
						_timeElapsed = _timeLimit;
						OnGameOver( false);
					}
					
					break;
				case FlushGame.GameState.game_state_postgame_win:
					_exitgamePopup.opacity = 0;
					_pregamePopup.opacity = 0;
					_postgamePopup.opacity = 1;
					
					_scoreLayer.opacity = 1;
					
					_flushLeftSpriteFont.renderer.enabled = true;
					_timerSpriteFont.renderer.enabled = true;
					_bestTimeSpriteFont.renderer.enabled = true;
					_yourTimeSpriteFont.renderer.enabled = true;
					
					break;
				case FlushGame.GameState.game_state_postgame_lose:
					_exitgamePopup.opacity = 0;
					_pregamePopup.opacity = 0;
					_postgamePopup.opacity = 1;
					
					_scoreLayer.opacity = 1;
					
					_flushLeftSpriteFont.renderer.enabled = true;
					_timerSpriteFont.renderer.enabled = true;
					_bestTimeSpriteFont.renderer.enabled = true;
					_yourTimeSpriteFont.renderer.enabled = true;
					
					// After a loss the timer shows exactly the limit.
					if( _timerSpriteFont!=null)
						_timerSpriteFont.text = _timeLimit.ToString("0.0");
					
					break;
				case FlushGame.GameState.game_state_pause_and_exit:
					_exitgamePopup.opacity = 1;
					_pregamePopup.opacity = 0;
					_postgamePopup.opacity = 0;
					
					_scoreLayer.opacity = 0;
					
					_flushLeftSpriteFont.renderer.enabled = false;
					_timerSpriteFont.renderer.enabled = false;
					_bestTimeSpriteFont.renderer.enabled = false;
					_yourTimeSpriteFont.renderer.enabled = false;
					
					break;
			}
		}
		
		public void OnGameStart()
		{
			_layerManager.StartLayers();
		}
		
		/// <summary>
		/// Stops the layers and shows the final time. A win plays the plain win clip unless it
		/// beats the best time, in which case the best is saved and the clapping clip plays; a time
		/// equal to the best does not count.
		/// </summary>
		public void OnGameOver(bool isWin)
		{
			_layerManager.OnGameOver();
			
			_yourTimeSpriteFont.text = _timeElapsed.ToString("0.0");
			if( isWin)
			{
				_state = FlushGame.GameState.game_state_postgame_win;
				
				_winAudio.clip = _aclip_win_No3Stars;
				if( _timeElapsed < _bestTime)
				{
					_bestTime = _timeElapsed;
					_bestTimeSpriteFont.text = _bestTime.ToString("0.0");
					PersonalizationData.Instance.SaveFlushGameTime( _bestTime);
					
					_winAudio.clip = _aclip_win_3Stars;
				}
				
				_winAudio.Play(); //play audio
			}
			else
				_state = FlushGame.GameState.game_state_postgame_lose;
		}
		
		/// <summary>
		/// Zeroes the timer, resets the layers and enters playing. It does not call StartLayers.
		/// </summary>
		public void OnGameReset()
		{
			_timeElapsed = 0.0f;
			
			_layerManager.Reset();
			
			_state = FlushGame.GameState.game_state_playing;
		}
		
		public void OnButtonDown(AUButton button)
		{
			
		}
		
		/// <summary>
		/// Each release plays the click sound, or the back sound for the four exit-style buttons,
		/// before the action is chosen by name.
		/// </summary>
		public void OnButtonUp(AUButton button)
		{
			_buttonAudio.clip = _button_aclip_click;
			
			if( (button.name == "Pregame Exit Button") || (button.name == "Postgame Exit Button") || (button.name == "Exit Button") || (button.name == "Exit No Button"))
				_buttonAudio.clip = _button_aclip_back;
				
			_buttonAudio.Play();
			
			// Play buttons reset, start the layers and enter playing.
			if( (button.name =="Pregame Play Button") || (button.name == "Postgame Play Button"))
			{
				OnGameReset();
				_layerManager.StartLayers();
				_state = FlushGame.GameState.game_state_playing;
			}
			else if( (button.name == "Pregame Exit Button") || (button.name == "Postgame Exit Button") || (button.name == "Exit Button"))
			{
				// PauseGame saves the current state in _prevState, so Exit No can return to it
				// through ResumeGame.
				PauseGame();
				_state = FlushGame.GameState.game_state_pause_and_exit;
			}
			else if( button.name.Contains("Restart Button"))
			{
				Debug.Log( "Restarting game");
				OnGameReset();
			}
			else if( button.name.Contains("Exit No Button"))
			{
				ResumeGame();
			}
			else if( button.name.Contains("Exit Yes Button"))
			{
				// The confirm buttons are disabled so they stop responding while the scene
				// changes.
				disableInteractivity();
				AUScene.ChangeScene("DalviZaCrazyHairDay_Page13", AUSceneTransition.TransitionType.None );
			}
					
		}
		
		private void disableInteractivity(){
			AUButton buttonExitYes = GameObject.Find("Exit Yes Button").GetComponent<AUButton>();
			buttonExitYes.enabled = false;
			
			AUButton buttonExitNo = GameObject.Find("Exit No Button").GetComponent<AUButton>();
			buttonExitNo.enabled = false;
		}
		
		public void PauseGame()
		{
			_layerManager.OnPauseGame();
			
			_prevState = _state;
			_state = FlushGame.GameState.game_state_pause_and_exit;
		}
		
		/// <summary>
		/// Returns to the state saved by the last PauseGame; without an earlier pause, _prevState
		/// holds its default, game_state_pregame.
		/// </summary>
		public void ResumeGame()
		{
			_layerManager.OnResumeGame();
			
			_state = _prevState;
		}
		
		private void OnDestroy(){
			_layerManager = null;

			_flushLeftSpriteFont = null;
			_timerSpriteFont = null;
			_bestTimeSpriteFont = null;
			_yourTimeSpriteFont = null;
			
			_exitgamePopup = null;
			_pregamePopup = null;
			_postgamePopup = null;
			_scoreLayer = null;
			
			_winAudio = null;
			_aclip_win_3Stars = null;
			_aclip_win_No3Stars = null;
		}
	}
}
