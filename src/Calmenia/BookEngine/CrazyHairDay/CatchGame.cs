/*
 * Runs the catch game's screens as a state machine. Start looks up layers, audio sources and the
 * drop, character and score components by object name, and loads four sound clips. Button handlers
 * and OnGameOver change _gameState and drive those components, and Update reapplies the layer
 * opacities for the current state every frame. PauseGame saves the state it leaves in
 * _prevGameState so ResumeGame can restore it, and ExitGame moves to page 14.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
/// <summary>
/// Handles most of the catch game tasks and UI logic.
/// </summary>
public class CatchGame : MonoBehaviour, AUButtonListener {
	/// <summary>
	/// Covers pregame, playing, three end results, and a pause with the exit popup open; each value
	/// maps to one branch of Update.
	/// </summary>
	public enum GameState {
		game_state_pregame, game_state_playing, game_state_postgame_lose, 
		game_state_postgame_win_3Stars, game_state_postgame_win_no3Stars, game_state_pause_and_exit
	}
	
	private GameState _gameState;
	/// <summary>
	/// State in force when PauseGame was called; ResumeGame returns to it.
	/// </summary>
	private GameState _prevGameState;
	
	private DropManager _dropManager;
	private Character _character;
	private ScoreManager _scoreManager;
	
	
	private AULayer _exitPopupLayer;
	private AULayer _pregamePopupLayer;
	private AULayer _postgamePopupLayer;
	
	private AULayer _winLayer; // Contains both 'win w/ stars' and 'win w/out stars' sprite
	private AULayer _loseLayer;
	private AULayer _scoredStarsLayer; // Contains stars in gold
	private AULayer _notScoredStarsLayer; // Contains stars in gray
	private AULayer _resetButtonLayer;
	private AULayer _exitButtonLayer;
	/// <summary>
	/// Filled in Start in the order Star1, Star2, Star3; each index plus one names its star image.
	/// </summary>
	private System.Collections.Generic.List<AUSprite> _postgameStars = new System.Collections.Generic.List<AUSprite>();
	
	private exSpriteFont _finalScoreSpriteFont;
	
	private AudioSource _loseAudio;
	private AudioSource _winAudio;
	private AudioSource _buttonAudio;
	
	private AudioClip _winAudioClip_3Stars;
	private AudioClip _winAudioClip_No3Stars;
	private AudioClip _button_aclip_click;
	private AudioClip _button_aclip_back;

	void Start () {
		_gameState = GameState.game_state_pregame;
		// DropManager, ScoreManager and the button AudioSource all live on the 'BG' object.
		_dropManager = (DropManager) GameObject.Find("BG").GetComponent(typeof(DropManager));
		_character = (Character) GameObject.Find("Character").GetComponent(typeof(Character));
		_scoreManager = (ScoreManager) GameObject.Find("BG").GetComponent(typeof(ScoreManager));
		
		_exitPopupLayer = GameObject.Find("Exit Popup").GetComponent<AULayer>();
		
		_pregamePopupLayer = GameObject.Find("Pregame Popup").GetComponent<AULayer>();
		_postgamePopupLayer = GameObject.Find("Postgame Popup").GetComponent<AULayer>();
		
		_winLayer = GameObject.Find("Win Layer").GetComponent<AULayer>();
		_loseLayer = GameObject.Find("Lose Layer").GetComponent<AULayer>();
		_scoredStarsLayer = GameObject.Find("Scored Stars Sprite").GetComponent<AULayer>();
		_notScoredStarsLayer = GameObject.Find("Not Scored Stars Sprite").GetComponent<AULayer>();
		
		_resetButtonLayer = GameObject.Find("Reset Button").GetComponent<AULayer>();
		_exitButtonLayer = GameObject.Find("Exit Button").GetComponent<AULayer>();
		
		_postgameStars.Add(GameObject.Find("Postgame Star1").GetComponent<AUSprite>());
		_postgameStars.Add(GameObject.Find("Postgame Star2").GetComponent<AUSprite>());
		_postgameStars.Add(GameObject.Find("Postgame Star3").GetComponent<AUSprite>());
		
		
		_finalScoreSpriteFont = GameObject.Find ("Final Score SpriteFont").GetComponent<exSpriteFont>();
		
		_loseAudio = GameObject.Find("Lose Layer").GetComponent<AudioSource>();
		_winAudio = GameObject.Find("Win Layer").GetComponent<AudioSource>();
		_buttonAudio = GameObject.Find("BG").GetComponent<AudioSource>();
		
		// Each clip arrives through a callback, so each clip field stays null until its load
		// completes.
		AUAssetLoader.LoadResources(
			new CoroutineManager(this),
			PageManager.Instance.ResourceAssetBundleURL,
			1,
			"crazy_sfx_game_clapping",
			delegate (UnityEngine.Object val) {
				_winAudioClip_3Stars = val as AudioClip;
			}
		);
		
		AUAssetLoader.LoadResources(
			new CoroutineManager(this),
			PageManager.Instance.ResourceAssetBundleURL,
			1,
			"crazy_sfx_game_win",
			delegate (UnityEngine.Object val) {
				_winAudioClip_No3Stars = val as AudioClip;
			}
		);
		
		AUAssetLoader.LoadResources(
			new CoroutineManager(this),
			PageManager.Instance.ResourceAssetBundleURL,
			1,
			"crazy_sfx_ui_button_click",
			delegate (UnityEngine.Object val) {
				_button_aclip_click = val as AudioClip;
			}
		);
		
		AUAssetLoader.LoadResources(
			new CoroutineManager(this),
			PageManager.Instance.ResourceAssetBundleURL,
			1,
			"crazy_sfx_ui_button_back",
			delegate (UnityEngine.Object val) {
				_button_aclip_back = val as AudioClip;
			}
		);
	}
	
	void Update () {
		
		// Opacities are set every frame, so other code only has to change _gameState for the
		// screens to follow.
		switch (_gameState) {
			case GameState.game_state_pregame:
				_exitButtonLayer.opacity = 0;
				_resetButtonLayer.opacity = 0;
				_pregamePopupLayer.opacity = 1;
				_postgamePopupLayer.opacity = 0;
				_exitPopupLayer.opacity = 0;
				_finalScoreSpriteFont.renderer.enabled = false;	// Turn off the final score
				break;
			
			case GameState.game_state_playing:
				_exitButtonLayer.opacity = 1;
				_resetButtonLayer.opacity = 1;
				_exitPopupLayer.opacity = 0;
				_pregamePopupLayer.opacity = 0;
				_postgamePopupLayer.opacity = 0;
				_exitPopupLayer.opacity = 0;
				
				_finalScoreSpriteFont.renderer.enabled = false;		// Turn off the final score
				break;
			
			// Only the lose screen shows the final score; every other state hides it.
			case GameState.game_state_postgame_lose:
				_exitButtonLayer.opacity = 0;
				_resetButtonLayer.opacity = 0;
				_exitPopupLayer.opacity = 0;
				_pregamePopupLayer.opacity = 0;
				_postgamePopupLayer.opacity = 1;
				_winLayer.opacity = 0;
				_loseLayer.opacity = 1;
				
				_finalScoreSpriteFont.renderer.enabled = true;		// Turn on the final score
				break;
			
			case GameState.game_state_postgame_win_3Stars:
				_exitButtonLayer.opacity = 0;
				_resetButtonLayer.opacity = 0;
				_exitPopupLayer.opacity = 0;
				_pregamePopupLayer.opacity = 0;
				_postgamePopupLayer.opacity = 1;
				_winLayer.opacity = 1;
				_loseLayer.opacity = 0;
				// The gold and gray star layers are swapped only by the two win states.
				_scoredStarsLayer.opacity = 1;
				_notScoredStarsLayer.opacity = 0;
				
				_finalScoreSpriteFont.renderer.enabled = false;		// Turn off the final score
				break;
			
			case GameState.game_state_postgame_win_no3Stars:
				_exitButtonLayer.opacity = 0;
				_resetButtonLayer.opacity = 0;
				_exitPopupLayer.opacity = 0;
				_pregamePopupLayer.opacity = 0;
				_postgamePopupLayer.opacity = 1;
				_loseLayer.opacity = 0;
				_winLayer.opacity = 1;
				_scoredStarsLayer.opacity = 0;
				_notScoredStarsLayer.opacity = 1;
				
				_finalScoreSpriteFont.renderer.enabled = false;		// Turn off the final score
				break;
			
			case GameState.game_state_pause_and_exit:
				_exitButtonLayer.opacity = 0;
				_resetButtonLayer.opacity = 0;
				_pregamePopupLayer.opacity = 0;
				_postgamePopupLayer.opacity = 0;
				_exitPopupLayer.opacity = 1;
				
				_finalScoreSpriteFont.renderer.enabled = false;		// Turn off the final score
				break;
		}
	}
	
	/// <summary>
	/// Starts the drops and enters the playing state; DropManager is the only component started
	/// here.
	/// </summary>
	public void OnGameBegin() {
		_dropManager.StartDrops();
		_gameState = GameState.game_state_playing;
	}
	
	/// <summary>
	/// Stars are counted, not matched by position: the first num_star postgame sprites get
	/// star1..starN. For example, {true, false, true} fills Star1 and Star2 and, on a win, picks
	/// the no-3-stars clip and state.
	/// </summary>
	public void OnGameOver(bool is_win, bool[] stars_achieved, int finalScore) {
		int num_star = 0;
		
		// Count the number of stars
		for(int i=0; i<stars_achieved.Length; ++i) {
			if(stars_achieved[i]) {
				num_star += 1;
			}
		}
		
		// Show the score stars
		for(int i=0; i<num_star; ++i) {
			_postgameStars[i].SetImage("star" + (i+1).ToString());
		}
		
		if(is_win) {
			if(num_star < 3) {
				_winAudio.clip = _winAudioClip_No3Stars;
				_gameState = GameState.game_state_postgame_win_no3Stars;
			} else {
				_winAudio.clip = _winAudioClip_3Stars;
				_gameState = GameState.game_state_postgame_win_3Stars;
			}
			_winAudio.Play();
		} else {
			// The score text is set only on a loss, which is the only state Update shows it in.
			_finalScoreSpriteFont.text = finalScore.ToString();
			_loseAudio.Play();
			_gameState = GameState.game_state_postgame_lose;
		}
		
		// Drops are stopped and reset on every outcome, win or lose.
		_dropManager.StopAndReset();
	}
	
	public void OnButtonDown (AUButton button) {}

	public void OnButtonUp (AUButton button) {
		// The click clip is the default and the four exit and back buttons switch to the back
		// clip; the sound plays before the button's action.
		_buttonAudio.clip = _button_aclip_click;
		
		if(button.name == "Pregame Exit Button" || button.name == "Postgame Exit Button" || button.name == "Exit Button" || button.name == "Exit No Button") {
			_buttonAudio.clip = _button_aclip_back;
		}
		
		_buttonAudio.Play();
		
		
		
		// Reset and Postgame Play reset the components and stars before starting again, while
		// Pregame Play starts without a reset.
		if(button.name == "Reset Button") {
			ResetGame();
			OnGameBegin();
		} else if(button.name == "Pregame Play Button") {
			OnGameBegin();
		} else if(button.name == "Postgame Play Button") {
			ResetGame();
			OnGameBegin();
		} else if(button.name == "Pregame Exit Button" || button.name == "Postgame Exit Button") {
			ExitGame();
		} else if(button.name == "Exit Button") {
			// Skipping a second pause keeps _prevGameState from being overwritten with the pause
			// state, which would make Exit No return to the popup.
			if(_gameState != GameState.game_state_pause_and_exit) {
				PauseGame();
			}
		} else if(button.name == "Exit Yes Button") {
			ExitGame();
		} else if(button.name == "Exit No Button") {
			ResumeGame();
		}
	}
	
	private void ExitGame() {
		// Exit from the pregame, postgame or confirm popup fades to the page 14 scene.
		AUScene.ChangeScene("DalviZaCrazyHairDay_Page14", AUSceneTransition.TransitionType.Fade);
	}
	
	/// <summary>
	/// Only a game in progress notifies the drop, character and score components; pausing from a
	/// popup just saves that state and shows the exit popup.
	/// </summary>
	public void PauseGame () {
		_prevGameState = _gameState;
		
		if(_gameState == GameState.game_state_playing) {
			_dropManager.OnPauseGame();
			_character.OnPauseGame();
			_scoreManager.OnPauseGame();
		}
		
		_gameState = GameState.game_state_pause_and_exit;
	}

	public void ResumeGame() {
		_gameState = _prevGameState;
		
		// Components resume only when the restored state is playing, mirroring PauseGame.
		if(_gameState == GameState.game_state_playing) {
			_dropManager.OnResumeGame();
			_character.OnResumeGame();
			_scoreManager.OnResumeGame();
		}
	}
	
	/// <summary>
	/// Stops and resets the three components and sets each star sprite back to its _blank image. It
	/// leaves _gameState alone, so callers follow it with OnGameBegin.
	/// </summary>
	public void ResetGame() {
		_dropManager.StopAndReset();
		_character.StopAndReset();
		_scoreManager.StopAndReset();
		for(int i=0; i<_postgameStars.Count; ++i) {
			_postgameStars[i].SetImage("star" + (i+1).ToString() + "_blank");
		}
	}
	
	/// <summary>
	/// Clears references held by this component when it is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		_dropManager = null;
		_character = null;
		_scoreManager = null;
	
		_exitPopupLayer = null;

		_pregamePopupLayer = null;
		_postgamePopupLayer = null;

		_winLayer = null;
		_loseLayer = null;
		_scoredStarsLayer = null;
		_notScoredStarsLayer = null;

		_resetButtonLayer = null;
		_exitButtonLayer = null;
	
		for(int i = 0; i < _postgameStars.Count; ++i)
		{
			_postgameStars[i] = null;
		}
		
		_postgameStars = null;

		_finalScoreSpriteFont = null;

		_loseAudio = null;
		_winAudio = null;
	
		_winAudioClip_3Stars = null;
		_winAudioClip_No3Stars = null;
	}
}
}
