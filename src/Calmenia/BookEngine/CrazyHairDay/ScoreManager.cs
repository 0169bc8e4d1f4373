/*
 * Keeps a running score for a catch game, shows it as text and as a vertical indicator bar, and
 * reports a win or loss to the CatchGame component on the "Scene" object. Start finds the UI
 * objects by name and must run before UpdateScore, because UpdateScoreUI uses the cached font and
 * layer. Reaching the target exactly wins, passing it loses, and hitting an intermediate target
 * exactly lights that target's star. Start and StopAndReset pick three new random intermediate
 * targets and move their markers.
 */
using UnityEngine;
using io.muses.calmenia.sdk;
namespace Calmenia.BookEngine.CrazyHairDay 
{
	public class ScoreManager : MonoBehaviour 
	{
		private int _currentScore;
		private exSpriteFont _scoreSpriteFont;
		private AULayer _scoreIndicatorLayer;
		/// <summary>
		/// Hitting this score exactly is a win and passing it is a loss. It is also the divisor
		/// that maps scores to indicator and marker heights.
		/// </summary>
		private int _targetScore = 123;
		
		/// <summary>
		/// These starting values are overwritten by SetIntermediateScores. _starsAchieved uses the
		/// same indexes.
		/// </summary>
		private int[] _intermediateTargetScores = new int[3]{30,65,87};
		private bool[] _starsAchieved = new bool[3];
		
		/// <summary>
		/// Indicator y at score zero and at the target score. At 61 points the bar sits at -744 +
		/// 61/123 * 682 ≈ -405.8.
		/// </summary>
		private float _indicatorInitY = -744;
		private float _indicatorFinalY = -62;        
		
		private float _starInitY = 22;
		private float _starFinalY = 706;          
		
		

		private void Start()
		{
			_scoreSpriteFont = (exSpriteFont) GameObject.Find("Score Value").GetComponent(typeof(exSpriteFont));
			_scoreSpriteFont.text = _currentScore.ToString();
			
			_scoreIndicatorLayer = GameObject.Find("ScoreIndicatorBlue").GetComponent<AULayer>();
			_scoreIndicatorLayer.position = new Vector2(_scoreIndicatorLayer.position.x, _indicatorInitY);
			
			SetIntermediateScores();
			
			
			
		}
		
		private void Update()
		{
		
		}
		
		/// <summary>
		/// Only "ADD", "SUB" and "MUL" change the score, and the match is case-sensitive. Any other
		/// operation still redraws and repeats the game-over checks.
		/// </summary>
		public void UpdateScore(string operation, int score)
		{
			Debug.Log("Updating score.. Adding: "+ score);
			
			if(operation.Equals("ADD")){
				_currentScore += score;
			}
			else if(operation.Equals("SUB")){
				_currentScore -= score;
			}
			
			if( operation.Equals("MUL")){
				_currentScore *= score;
			}
			
			
			
			UpdateScoreUI();
		}
		
		public void UpdateScoreUI()
		{
			CatchGame catchGameScript = (CatchGame) GameObject.Find("Scene").GetComponent(typeof(CatchGame));
			
			_scoreSpriteFont.text = _currentScore.ToString();
			
			float yHeight = _indicatorFinalY - _indicatorInitY;
			
			float yLayer = _indicatorInitY + ((float)_currentScore/(float)_targetScore ) *yHeight;
			
			float yMax = -50f;
			
			// Caps the bar once the score passes the target: at 126 points yLayer ≈ -45.4, which
			// is clamped to -50.
			if(yLayer >yMax){
				yLayer = yMax;
			}
			
			_scoreIndicatorLayer.position = new Vector2(_scoreIndicatorLayer.position.x, yLayer);
			
			//Check for success game over.
			if(_currentScore == _targetScore){
				Debug.Log ("--xx--Game Over--xx--");
				Debug.Log ("--xx--Victory--xx--");
				catchGameScript.OnGameOver(true, _starsAchieved, _currentScore);
			}
			//Failure
			else if(_currentScore > _targetScore){
				Debug.Log ("--xx--Game Over--xx--");
				Debug.Log ("--xx--Loss--xx--");
				catchGameScript.OnGameOver(false, _starsAchieved, _currentScore);
			}
			//Check for the reached Intermediate Score
			else{
				// A star lights only on an exact match, so a jump past a threshold only logs a
				// miss.
				for(int index=0; index < _intermediateTargetScores.Length; index++){
					if(_currentScore == _intermediateTargetScores[index]){
						Debug.Log ("Reached intermediate score: " + _intermediateTargetScores[index] + " ,index: "+  index);
						string starSpriteName = "Star"+(index+1).ToString();
						AUSprite star_sprite = GameObject.Find(starSpriteName).GetComponent<AUSprite>();
						star_sprite.SetImage("star");
						_starsAchieved[index] = true;
						
					}
					else if(_currentScore > _intermediateTargetScores[index]){
						Debug.Log ("Missed intermediate score: " + _intermediateTargetScores[index] + " ,index: "+  index);
					}
					
				}
			}
			
			
		}
		
		public void StopAndReset()
		{
			_currentScore = 0;
			
			_scoreSpriteFont.text = _currentScore.ToString();
			
			_scoreIndicatorLayer.position = new Vector2(_scoreIndicatorLayer.position.x, _indicatorInitY);
			SetIntermediateScores();
			
			for(int index = 0; index < 3; index ++){
				string starSpriteName = "Star"+(index+1).ToString();
				AUSprite star_sprite = GameObject.Find(starSpriteName).GetComponent<AUSprite>();
				star_sprite.SetImage("star_blank");
				
				_starsAchieved[index] = false;
			}
			
		}
		
		public void OnPauseGame()
		{
		}
		
		public void OnResumeGame()
		{
		}
		
		private void SetIntermediateScores()
		{
			int[] _scoreSet1 = new int[3] {20, 30, 40};
			int[] _scoreSet2 = new int[3] {55, 65, 75};
			
			
			
			// Takes one value from each three-value set. The third target falls from 90 to 122,
			// because the int overload of Random.Range excludes its upper bound.
			int index1 = _scoreSet1[Random.Range(0, _scoreSet1.Length)];
			int index2 = _scoreSet2[Random.Range(0, _scoreSet1.Length)];
			int index3 = Random.Range(90, 123);
			
			
			
			
			_intermediateTargetScores[0] =  index1;
			_intermediateTargetScores[1] =  index2;
			_intermediateTargetScores[2] =  index3;
			
			AULayer score;
			float posY ;
			float yHeight = _starFinalY - _starInitY;
			
			for(int index = 0; index<3; index++){
				score = GameObject.Find("Inter"+(index+1).ToString()).GetComponent<AULayer>();
				// Places the marker on the star scale: a target of 30 gives 22 + 30/123 * 684 ≈
				// 188.8.
				posY = _starInitY + ((float)_intermediateTargetScores[index] / (float)_targetScore) * yHeight;
				score.position = new Vector2(score.position.x, posY);
				
				exSpriteFont sprite_fonts;
				sprite_fonts = (exSpriteFont) GameObject.Find("IScore"+(index+1).ToString()).GetComponent(typeof(exSpriteFont));
				sprite_fonts.text =  _intermediateTargetScores[index].ToString();
				
				
			}
		}
		
		private void OnDestroy()
		{
			_scoreSpriteFont= null;
			_scoreIndicatorLayer = null;
		}
	}
}
