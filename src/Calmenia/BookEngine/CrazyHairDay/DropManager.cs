/*
 * Runs a falling-drop minigame. A coroutine spawns numbered drops at four faucet positions, and
 * each swipe is fitted to a straight line whose collider can split a drop into two thrown halves.
 * Touch handlers gather points for ComputeLine, which places the line renderer and the collider. A
 * half-second fade started on each touch bounds the window in which a slice is accepted. Catches
 * and misses go to the scene's ScoreManager and Character. Pause, resume and reset find drops
 * again by scanning every GameObject for "drop_" in its name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calmenia.BookEngine;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DropManager : MonoBehaviour ,AUBasicAnimListener, AUTouchListener
	{
		/// <summary>
		/// Only seeds _prevFaucetIndex; the actual spawn points come from _emitterPositions, built
		/// in Start.
		/// </summary>
		private const int _numFaucets = 4;
		
		private ScoreManager _scoreManager;
		private Character _character;
		
		//loaded from asset bundles
		private UnityEngine.Object _drop_prefab;
		
		////slice
		private AULayer _touchLayer;
		private UnityEngine.Object _touch_pt_prefab;
		
		private Vector3 _lineLeftV = new Vector3(0,0,0);
		private Vector3 _lineRightV = new Vector3(0,0,0);
		private LineRenderer _lineR;
		private AULayer _lineColliderLayer;
		
		private float _sliceThreshold = 2.0f;
		/// <summary>
		/// Fades the line collider's opacity from 1 to 0 over 0.5 s. While the opacity is above
		/// zero, a drop contact counts as a slice, and the end of the fade closes any open slice.
		/// </summary>
		private AUBasicAnim<float> _sliceFadeAnim = new AUBasicAnim<float>();
		
		/// <summary>
		/// Set when a touch begins and cleared when the touch ends or a split completes, so one
		/// touch can finish at most one split.
		/// </summary>
		private bool _isSliceViable;
		private string _sliceDropName;
		
		
		//drop generation
		private int _prevFaucetIndex = _numFaucets -1;
		private System.Timers.Timer _dropEmissionTimer;
		/// <summary>
		/// Seconds BeginDrops waits between spawns.
		/// </summary>
		private float _dropDelay = 0.8f;
		
		/// <summary>
		/// Counter behind the unique names "drop_1", "drop_2" and so on; StopAndReset sets it back
		/// to 0.
		/// </summary>
		private int _dropsCount;
		private Vector2[] _emitterPositions;
		private string[] _dropOperators;
		
		/// <summary>
		/// Inclusive score range; BeginDrops adds 1 to the maximum because integer Random.Range
		/// excludes its upper bound.
		/// </summary>
		private int _minDropScore = 1;
		private int _maxDropScore = 25;

		//for line slice determination

		public List<Vector2> _Touches;
		public List<string> _dropsQueue;

		public List<string> DropsQueue{
			get{ return _dropsQueue; }
		}
		
		private CoroutineManager _coroutine_manager;
		
		
		
		//pre-init
		void Awake ()
		{
			// Both prefabs load asynchronously through callbacks. Until they arrive, BeginDrops
			// skips spawning and CreateTouchPoint does nothing.
			_coroutine_manager = new CoroutineManager( this );
			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL ,1, "Drop", (UnityEngine.Object val)=>{
				_drop_prefab = val;
			});
			
			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL ,1, "Touch Pt", (UnityEngine.Object val)=>{
				_touch_pt_prefab = val;
			});
		}
		
		
		// Use this for initialization
		void Start ()
		{
			// Scene objects are looked up by name, so objects with exactly these names must exist
			// when Start runs.
			_scoreManager = (ScoreManager)GameObject.Find("BG").GetComponent(typeof(ScoreManager));
			
			_lineR = GameObject.Find("LineRenderer").GetComponent<LineRenderer>();
			_lineColliderLayer = GameObject.Find("LineCollider").GetComponent<AULayer>();
			
			// The line renderer starts hidden and is hidden again each time the fade animation
			// ends.
			_lineR.renderer.enabled = false;
			
			_character = (Character)GameObject.Find("Character").GetComponent(typeof(Character));
			_touchLayer = GameObject.Find("Touch Indicator").GetComponent<AULayer>();
			_dropsQueue = new List<string>();
			
			// Local x/y positions of the four faucets under BG; BeginDrops picks one by index.
			_emitterPositions = new Vector2[]{
				new Vector2(406,640),
				new Vector2(613,640),
				new Vector2(778,640),
				new Vector2(1020,640)
			};
			
			_sliceFadeAnim = new AUBasicAnim<float>();
			_sliceFadeAnim.name = "sliceFadeAnim";
			_sliceFadeAnim.easingFunc = AUBasicAnim.EaseIn;
			_sliceFadeAnim.fromValue = 1.0f;
			_sliceFadeAnim.toValue = 0.0f;
			_sliceFadeAnim.duration = 0.5f;
			_sliceFadeAnim.AddTarget( (float val) => { 
				_lineColliderLayer.opacity = val;
			 });
			_sliceFadeAnim.AddListener(this);
			
		}
		
		// Update is called once per frame
		void Update ()
		{
			// The fade is advanced manually from Update, and only while it is playing.
			if(_sliceFadeAnim.isPlaying)
				_sliceFadeAnim.Update();
		}
		
		
		/// <summary>
		/// Base overload that every other CreateDrop ends in. It instantiates the prefab under BG
		/// at z = -1 with unit scale, parents its AULayer to BG's, and names it from the
		/// incremented counter. It requires _drop_prefab to be loaded.
		/// </summary>
		public GameObject CreateDrop(Vector2 pos){
			
			GameObject drop = (GameObject)GameObject.Instantiate(_drop_prefab) ;
			Drop drop_script = (Drop) drop.GetComponent(typeof(Drop));
			
			drop.transform.parent = GameObject.Find("BG").transform;
			drop.transform.localPosition = new Vector3( pos.x, pos.y,-1);
			drop.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f);
			drop.GetComponent<AULayer>().parent = GameObject.Find("BG").GetComponent<AULayer>();
			_dropsCount++;
			drop.name = "drop_"+_dropsCount;
			
			return drop;
		}
		
		public GameObject CreateDrop(Vector2 pos, string oper, int score){
			int[] add_score = new int[]{1};
			int[] mul_score = new int[]{4,5,6};
			
			
			GameObject drop = null;
			
			// Scores 1–9 give a drop scaled 0.8 and scores 20–25 a drop scaled 1.2; scores 10–19
			// keep full size.
			if( score>=1 && score<=9)
				drop = CreateDrop(pos, 0.8f, 0.8f);
			else if( score>=20 && score<=25)
				drop = CreateDrop(pos, 1.2f, 1.2f);
			else
				drop = CreateDrop(pos);
				
			if( drop != null)
			{
				Drop drop_script = (Drop) drop.GetComponent(typeof(Drop));
				drop_script.Score = score;
				
				AUSprite sprite_script = drop.GetComponent<AUSprite>();
				exSpriteFont dropValue = (exSpriteFont)drop.GetComponentInChildren(typeof(exSpriteFont));
				// The score is also shown as text on the drop's child sprite font.
				dropValue.text = score.ToString();
			}
			return drop;
		}
		
		/// <summary>
		/// Builds the halves of a split drop: isRight picks the thrown origin, and the drop is put
		/// in the thrown state. With isThrown false it matches the three-argument overload.
		/// </summary>
		public GameObject CreateDrop(Vector2 pos, string oper, int score, bool isThrown, bool isRight)
		{
			GameObject drop = CreateDrop(pos, oper, score);
			Drop drop_script = (Drop) drop.GetComponent(typeof(Drop));
			if(isThrown)
			{
				if(isRight)
					drop_script.Origin = Drop.drop_origin.origin_thrown_right;
				else
					drop_script.Origin = Drop.drop_origin.origin_thrown_left;
					
				drop_script.State = Drop.drop_state.state_thrown;
			}
			return drop;
		}
		
		public GameObject CreateDrop(Vector2 posV, float scale_x, float scale_y)
		{
			GameObject drop = CreateDrop(posV);
			AULayer dropSprite = drop.GetComponentInChildren<Transform>().Find("Drop Sprite").GetComponent<AULayer>();
			drop.transform.localScale = new Vector3(scale_x, scale_y, 1.0f);
			
			float initPosX = drop.transform.localPosition.x;
			float initSizeX = dropSprite.size.x;
			// Shifts the drop by half the width change. For a 100-wide sprite at scale 0.8,
			// denotedX = 50 × 0.2 = 10, moving it 10 right; at scale 1.2 it is -10.
			float denotedX = (initSizeX)/2*(1 - scale_x);
			
			drop.GetComponent<AULayer>().position = drop.GetComponent<AULayer>().position + new Vector2( denotedX, 0);
			
			return drop;
		}
		
		public void Begin(){
			Debug.Log("Beginning drop manager");
		}
		
		/// <summary>
		/// Endless spawn loop, started by name from StartDrops and OnResumeGame and stopped by
		/// name. Each pass spawns at most one drop, then waits _dropDelay.
		/// </summary>
		public IEnumerator BeginDrops()
		{
			Debug.Log("Beginning drops");
			while (true){
				
				int index = _prevFaucetIndex;
				// Redraws until the faucet differs from the last one, so two consecutive drops
				// never share a faucet. This needs at least two emitter positions.
				while( index == _prevFaucetIndex){
					index = UnityEngine.Random.Range(0, _emitterPositions.Length);
				}
				_prevFaucetIndex = index;
				
				int oper_index = UnityEngine.Random.Range(1,20);
				
				string this_operator = "ADD";
				
				// With the defaults this yields 1 to 25 inclusive.
				int score = UnityEngine.Random.Range(_minDropScore, _maxDropScore+1);
				
				
				if( _drop_prefab!=null)
					CreateDrop(_emitterPositions[index], this_operator, score);

				yield return new WaitForSeconds(_dropDelay);
			}
		}
		

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// Touches below y = 200 are refused by returning false and open no slice.
			if(evt.pos.y < 200) 
				return false;
			
			_isSliceViable = true;
			
			// Each touch restarts the slice window. The collider is made fully opaque and
			// collapsed to zero scale at the origin until ComputeLine places it, then it fades out
			// over 0.5 s.
			if(_sliceFadeAnim.isPlaying)
				_sliceFadeAnim.Stop();
			
			_lineColliderLayer.opacity = 1.0f;
			_lineColliderLayer.transform.localPosition = new Vector3( 0.0f, 0.0f, -1.0f);
			_lineColliderLayer.scale = new Vector2(0f,0f);
			_sliceFadeAnim.Play(true);
			
			_touchLayer.center = evt.pos;
			_touchLayer.opacity = 1.0f;
			_Touches.Add( evt.pos);
			return true;
		}
		
		/// <summary>
		/// Each move appends the point and refits the line to every point of the swipe so far.
		/// </summary>
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			_touchLayer.center = evt.pos;
			_Touches.Add( evt.pos);
			ComputeLine();
			return true;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			// Clearing here makes the next swipe fit a fresh line.
			_Touches.Clear();
			
			//don't change this part!!
			_isSliceViable = false;
			_touchLayer.opacity = 0.0f;
			
			return true;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			
		}
		
		/// <summary>
		/// If the character is chasing this drop, it is reported as a miss; otherwise the drop is
		/// only removed from the queue, if present.
		/// </summary>
		public void OnDropFall(string dropName)
		{
			//check if it was the current drop
			if(_character.CurrentDrop.Equals(dropName))
			{
				Debug.Log("Missed drop: "+dropName);
				_character.OnDropMiss(dropName);
			}else if(_dropsQueue.Contains(dropName))
			{
				Debug.Log("Deleting drop from the queue: "+dropName);
				_dropsQueue.Remove(dropName);
			}
		}
		
		/// <summary>
		/// Scores the drop by its Operator and Score, then notifies the character. The drop is
		/// found by name, so it must still exist.
		/// </summary>
		public void OnDropCatch(string dropName)
		{
			Drop drop_script = (Drop) GameObject.Find(dropName).GetComponent(typeof(Drop)); 
			_scoreManager.UpdateScore(drop_script.Operator, drop_script.Score);
			
			_character.OnDropCatch(dropName);
		}
		
		/// <summary>
		/// Scores without notifying the character, optionally removing the drop from the queue
		/// first.
		/// </summary>
		public void OnDropCatch(string dropName, bool ifNeedDeque)
		{
			
			if(ifNeedDeque && _dropsQueue.Contains(dropName))
			{
				Debug.Log("Deleting drop from the queue: "+dropName);
				_dropsQueue.Remove(dropName);
			}
			
			Drop drop_script = (Drop) GameObject.Find(dropName).GetComponent(typeof(Drop)); 
			_scoreManager.UpdateScore(drop_script.Operator, drop_script.Score);
		}
		
		public void OnDropMiss()
		{
		}

		/// <summary>
		/// Accepted only while a touch is active and the fade has not reached zero.
		/// </summary>
		public void OnDropSliceBegan(string dropName)
		{
			if( _isSliceViable && _lineColliderLayer.opacity != 0)
			{
				_sliceDropName = dropName;
				
				OnDropSlice();
			}
		}
		
		public void OnDropSliceEnded(string dropName)
		{
			if( _isSliceViable)
			{
				_sliceDropName = string.Empty;
				
				//don't change this part
				_isSliceViable = false;
			}
		}
		
		/// <summary>
		/// Splits the drop into two thrown drops whose scores add up to the original: 7 gives 3 and
		/// 4, and 8 gives 4 and 4. A breaking drop or a score-1 drop is left whole and the slice
		/// stays open. The chasing character is stopped even for a score-1 drop.
		/// </summary>
		public void OnDropSlice()
		{
			Debug.Log ("---Drop Sliced");
			
			//separate into 2 
			GameObject drop = GameObject.Find( _sliceDropName);
			Drop drop_script = (Drop) drop.GetComponent(typeof(Drop));
			if( drop_script.State == Drop.drop_state.state_breaking)
				return;
				
			Vector3 drop1_pos = drop.transform.localPosition + new Vector3( 40.0f, -20.0f, 0);
			Vector3 drop2_pos = drop.transform.localPosition + new Vector3( -40.0f, -20.0f, 0);
			
			if(_character.CurrentDrop.Equals(_sliceDropName))
			{
				_character.StopMoving();
				_character.MakeIdle();
			}
			
			
			string op = drop_script.Operator;
			int cur_score = drop_script.Score;
			
			if( cur_score == 1)
			{
				Debug.Log ("Score:1 .. Not sliceable");
				return;
			}
			
			int drop1_score, drop2_score;
			if( cur_score % 2 == 0)
			{
				drop1_score = cur_score/2;
				drop2_score = cur_score/2;
			}
			else
			{
				drop1_score = cur_score/2;
				drop2_score = cur_score/2+1;
			}
			// GameObject.Destroy takes effect at the end of the frame, so the drop's transform is
			// still read below to place the halves: the first is thrown right, the second left.
			GameObject.Destroy(drop);
			if(_dropsQueue.Contains( _sliceDropName))
			{
				_dropsQueue.Remove( _sliceDropName);
			}
			
			//now create new 2 drops
			GameObject drop1 = CreateDrop((Vector2)drop.transform.localPosition, op, drop1_score, true, true);
			GameObject drop2 = CreateDrop((Vector2)drop.transform.localPosition, op, drop2_score, true, false); 
			
			// Closes the slice so the same touch cannot split again.
			OnDropSliceEnded(_sliceDropName);
		}
		
		/// <summary>
		/// Names added here are removed again on fall, catch, slice and reset.
		/// </summary>
		public void AddToQueue(string dropName)
		{
			_dropsQueue.Add(dropName);
		}
		
		/// <summary>
		/// Spawns a touch indicator under BG at the given position, if its prefab has loaded.
		/// </summary>
		private void CreateTouchPoint(Vector2 position)
		{
			if(_touch_pt_prefab != null)
			{
				GameObject touchIndicatorPt = (GameObject) GameObject.Instantiate(_touch_pt_prefab);
				touchIndicatorPt.transform.localPosition = position;
				touchIndicatorPt.transform.parent = GameObject.Find("BG").transform;
				touchIndicatorPt.GetComponent<AULayer>().parent = GameObject.Find("BG").GetComponent<AULayer>();
			}
		}
		
		
		/// <summary>
		/// Fits a least-squares line through the swipe, with coordinates truncated to int. The avg
		/// variables hold sums: m = (nΣxy − ΣxΣy)/det and b = (Σx²Σy − ΣxΣxy)/det, where det = nΣx²
		/// − (Σx)². For example, points (0,0) and (10,10) give det 100, m 1 and b 0.
		/// </summary>
		private void ComputeLine()
		{
			if(_Touches.Count < 2)
			{
				Debug.Log("No touches available");
				return;
			}
			
			int x,y;
			int count = _Touches.Count;
			int[] x_values = new int[count];
			int[] y_values = new int[count];
			
			for(x = 0; x<_Touches.Count; x++)
			{
				x_values[x] = (int) _Touches[x].x;
				y_values[x] = (int) _Touches[x].y;
			}
			
			float avgX = 0, avgY=0, avgX2=0, avgXY=0;
			for( int xx = 0; xx<_Touches.Count; xx++){
				avgX += x_values[xx];
				avgY += y_values[xx];
				
				avgX2 += x_values[xx]*x_values[xx];
				avgXY += x_values[xx]*y_values[xx];
			}
			
			float detA = count*avgX2 - (avgX*avgX);
			
			// det is 0 when every point has the same x, as in a vertical swipe; the line then
			// keeps its previous placement.
			if( detA == 0)
				return;
			
			float m = ((count*avgXY - (avgX*avgY))/detA);
			float b = ((avgX2*avgY - (avgX*avgXY))/detA);
			
			// The segment runs from the leftmost to the rightmost x of the swipe, with y taken
			// from the fit rather than from the touches.
			Vector2 minX = _Touches[0];
			Vector2 maxX = _Touches[0];
			
			
			float minX_val = _Touches[0].x;
			float maxX_val = _Touches[0].x;
			
			for( int z = 0; z < _Touches.Count; z++){
				if( _Touches[z].x < minX_val){
					minX = _Touches[z];
					minX_val = _Touches[z].x;
				}
				
				if( _Touches[z].x > maxX_val){
					maxX = _Touches[z];
					maxX_val = _Touches[z].x;
				}
			}
			
			_lineLeftV = new Vector3( minX.x, m * minX.x + b, 0);
			_lineRightV = new Vector3( maxX.x, m * maxX.x + b, 0);
			
			
			_lineR.SetPosition( 0, _lineLeftV);
            _lineR.SetPosition( 1, _lineRightV);
			
			//set position of linecollider and apply rotation and scale
			UpdateLineCollider(m);
		}
		
		/// <summary>
		/// Anchors the collider at the left end and sets its x scale to half the segment length; a
		/// 200-unit segment gives scale 100.
		/// </summary>
		private void UpdateLineCollider(float lineSlope)
		{
			AUSprite lineColliderSprite = GameObject.Find("LineCollider").GetComponent<AUSprite>();
			_lineColliderLayer.transform.localPosition = new Vector3(_lineLeftV.x, _lineLeftV.y,-1);
			_lineColliderLayer.scale = new Vector2((_lineRightV-_lineLeftV).magnitude/2.0f, 1.0f);
			
			// Converts the slope to degrees (Mathf.Rad2Deg is 180/pi). A slope of 1 gives 45
			// degrees.
			float lineAngle = Mathf.Atan(lineSlope) * Mathf.Rad2Deg;
			_lineColliderLayer.transform.localRotation = Quaternion.Euler(0,0,lineAngle);
		}

/// <summary>
/// When the fade finishes, the drawn line is hidden and any open slice is closed.
/// </summary>
public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(anim.name.Equals("sliceFadeAnim"))
			{
				_lineR.renderer.enabled = false;
				OnDropSliceEnded(_sliceDropName);
			}
		}

		public void StartDrops()
		{
			StartCoroutine("BeginDrops");
		}
		
		/// <summary>
		/// Stops spawning, destroys every object whose name contains "drop_", empties the queue,
		/// collapses the line and restarts numbering at drop_1.
		/// </summary>
		public void StopAndReset(){
			Debug.Log ("Stopping drops");
			StopCoroutine("BeginDrops");
			UnityEngine.Object[] allDrops = GameObject.FindObjectsOfType(typeof(GameObject));
			foreach(UnityEngine.GameObject gameObject in allDrops){
				
				if(gameObject.name.Contains("drop_")){
					Destroy(gameObject);
				}
			}
			
			//to clear the drops queue
			_dropsQueue.Clear();
			
			
			_lineR.SetPosition( 0, new Vector3(0,0,0));
            _lineR.SetPosition( 1, new Vector3(0,0,0));
			_lineColliderLayer.opacity = 0;
			
			_dropsCount = 0;
		}
		
		public string CurrentDrop()
		{
			return _character.CurrentDrop;
		}
		
		/// <summary>
		/// Stops spawning and forwards the pause to every "drop_" object, each of which must carry
		/// a Drop component.
		/// </summary>
		public void OnPauseGame()
		{
			Debug.Log( "Manager: On Game Pause");
			StopCoroutine("BeginDrops");
			UnityEngine.Object[] allDrops = GameObject.FindObjectsOfType(typeof(GameObject));
			foreach( GameObject gameObject in allDrops)
			{
				if(gameObject.name.Contains("drop_")){
					Drop drop_comp = (Drop)gameObject.GetComponent(typeof(Drop));
					drop_comp.OnGamePause();
				}
			}
			
		}
		
		/// <summary>
		/// Restarts the spawn coroutine from its beginning and resumes every drop.
		/// </summary>
		public void OnResumeGame()
		{
			Debug.Log( "Manager: On Game Resume");
			StartCoroutine("BeginDrops");
			UnityEngine.Object[] allDrops = GameObject.FindObjectsOfType(typeof(GameObject));
			foreach( GameObject gameObject in allDrops)
			{
				if(gameObject.name.Contains("drop_")){
					Drop drop_comp = (Drop)gameObject.GetComponent(typeof(Drop));
					drop_comp.OnGameResume();
				}
			}
		}
		
		void Destroy(){
			_scoreManager = null;
			_character = null;
			
			_drop_prefab = null;
			
			_touchLayer = null;
			_touch_pt_prefab = null;
			
			_lineR = null;
			_lineColliderLayer = null;
			
			_sliceFadeAnim = null;	
			
			_coroutine_manager = null;
		}

	}
}
