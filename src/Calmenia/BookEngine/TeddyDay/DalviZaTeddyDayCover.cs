/*
 * Drives an interactive book cover page made of a background video, three eye animations, title
 * text with narration, and a back button. Each frame, Update reads the accelerometer and
 * DetectOrientation counts sudden movements. Otherwise it passes the tilt angle to
 * UpdateToInclinationInRadians, a state machine over _devState that loads and plays one of several
 * clips. _isVideoPlaying is set when a clip starts and cleared only by OnVideoSpriteCompleted.
 * While it is set, no tilt clip starts and EyeMove keeps the eyes hidden. Scene callbacks start
 * the first clip and text after the transition, and stop audio and video before the scene changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayCover : MonoBehaviour, AUButtonListener, AUSceneListener, AUTouchListener, AUVideoSpriteListener
	{
		/// <summary>
		/// Sentinel that Awake stores in _firstCalibrationReading to mark that no reading has been
		/// taken yet.
		/// </summary>
		private const float NOREADINGVALUE = 999.0f;
		public Camera cam;
		private Transform _transform;
		private float _lastOrthographicSize;
		private float _lastPixelWidth;
		private float _lastPixelHeight;
		
		private AUAccelerometer _accelerometer = new AUAccelerometer();

		private AUVideoSprite _videoBackground;

		private AUAnimations _eyeCenterAnim;
		private AUAnimations _eyeLeftAnim;
		private AUAnimations _eyeRightAnim;
		
		private GameObject[] _text_go = new GameObject[3];
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified;

        private AUButton _backToStoreButton;

		// Resource objects
		private AUSprite _background_sprite;

		//video playback state of boolean
		private bool _isVideoPlaying;

        /// <summary>
        /// Left, Right and Center are resting states reached after a clip is started. Towards
        /// states track a rotation that continues past the resting side. Play states are set for
        /// one inclination update and load their clip on the next one.
        /// </summary>
        public enum DeviceState
        {
           DeviceStateLeft,
           DeviceStateRight,
           DeviceStateCenter,
           DeviceStateTowardsLeft,
           DeviceStatePlayLeftFull,
           DeviceStatePlayLeft,
           DeviceStateTowardsRight,
           DeviceStatePlayRightFull,
           DeviceStatePlayRight
        }

		private DeviceState _devState;
		private float _currentRawReading;
		private float _calibrationOffset;
		private float _firstCalibrationReading;
		//shake count check
		private int _shakeCount1;
		/// <summary>
		/// GetData reading from the previous frame; DetectOrientation compares its z value against
		/// the current one to spot a jump.
		/// </summary>
		private Vector3 _lastAccel;
		//for playing stacked clips from frames
		private int _whichVideo;
		//check if rotated for more than 45 degrees then stop playing
		private float _savedLeftAngle;
		/// <summary>
		/// Starts at the angle at which TowardsRight was entered and steps down by 5 toward -35;
		/// the left value mirrors this upward toward 35.
		/// </summary>
		private float _savedRightAngle;
		void Awake ()
		{
			// find text game objects
			_text_go[0] = GameObject.Find( "pg0_title_text_gameobject_shadow" );
			_text_go[1] = GameObject.Find( "pg0_title_text_gameobject" );
			_text_go[2] = GameObject.Find( "pg0_author_text_gameobject" );

			// init
            GetComponent<TeddyDayScene>().languageChangeFunc = OnLanguageChanged;
			_videoBackground = GameObject.Find( "1_pg0_Video_Background" ).GetComponent<AUVideoSprite>();
			_isVideoPlaying = true;
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_b_anim.m4v", 1024, 768);
			_eyeCenterAnim = GameObject.Find( "2_pg0_Eye_Center_anim" ).GetComponent<AUAnimations>();
			_eyeLeftAnim = GameObject.Find( "3_pg0_Eye_Left_anim" ).GetComponent<AUAnimations>();
			_eyeRightAnim = GameObject.Find( "4_pg0_Eye_Right_anim" ).GetComponent<AUAnimations>();
			HideEyeAnimations();
			_textAudioSource = GameObject.Find( "pg0_text_read" ).GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;

            _backToStoreButton = GameObject.Find("5_pg0_back_to_store").GetComponent<AUButton>();

			_devState = DeviceState.DeviceStateCenter;
			_firstCalibrationReading = NOREADINGVALUE;
			// Started once here; EyeMove keeps itself going.
			StartCoroutine(EyeMove());
			// -1 turns off shake counting in DetectOrientation until OnVideoSpriteCompleted sets
			// it to 0.
			_shakeCount1 = -1;
			_savedLeftAngle = 0.0f;
			_savedRightAngle = 0.0f;
		}
		
		private void HideEyeAnimations()
		{
			_eyeCenterAnim.renderer.enabled = false;
			_eyeLeftAnim.renderer.enabled = false;
			_eyeRightAnim.renderer.enabled = false;
		}
		
		/// <summary>
		/// Every clip start goes through here, so the flag, the shake counter and the hidden eyes
		/// always change together.
		/// </summary>
		private void SetVideoPlaying()
		{
			_isVideoPlaying = true;
			_shakeCount1 = -1;
			HideEyeAnimations();
		}
		
		/// <summary>
		/// In the Center, Left or Right state with no clip playing, shows and plays only the
		/// matching eye animation. In Towards and Play states all three stay hidden.
		/// </summary>
		private IEnumerator EyeMove()
		{
			if (!_isVideoPlaying)
			{
				HideEyeAnimations();
				if(_devState == DeviceState.DeviceStateCenter)
				{
					_eyeCenterAnim.renderer.enabled = true;
					_eyeCenterAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				}
				else if(_devState == DeviceState.DeviceStateLeft)
				{
					_eyeLeftAnim.renderer.enabled = true;
					_eyeLeftAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				}
				else if(_devState == DeviceState.DeviceStateRight)
				{
					_eyeRightAnim.renderer.enabled = true;
					_eyeRightAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				}
			}
			yield return new WaitForSeconds(3.0f);
			// A fresh run is started before this one finishes, so the check repeats every 3
			// seconds with only one instance pending.
			StartCoroutine(EyeMove());
		}
		
		// Use this for initialization
		void Start ()
		{
			//initialize the accelerometer for finding the device positioning
			_accelerometer.lowPassKernelWidth = 0.25f;
			_accelerometer.Init(true);
			_lastAccel = _accelerometer.GetData();
			// Same angle formula as DetectOrientation, so the first frame has a reading before any
			// update.
			_currentRawReading = Mathf.Atan2(_lastAccel.y, _lastAccel.x);
			
		}
		
		// Update is called once per frame
		void Update ()
		{
			//getting in the current raw data from accelerometer with orinetation
			_accelerometer.Update();
			DetectOrientation();	
		}
		
		//we calibrate the angle corresponding to the current calibration.
		private float CalibratedAngleFromAngle( float rawAngle )
		{
			return _calibrationOffset + rawAngle;
		}
		
		//check the acceleromete values and see determine with the threshold
		private bool DetectTilt(Vector3 last, Vector3 current, float threshold)
		{
			// Per-axis absolute difference; any single axis over the threshold counts. Example:
			// (0,-1,0) against (0.5,-0.8,0) gives an x delta of 0.5, which is true for 0.4.
			Vector3 gravityDelta = new Vector3(Mathf.Abs(last.x - current.x), Mathf.Abs(last.y - current.y), Mathf.Abs(last.z - current.z));
			return (gravityDelta.x > threshold ||
				    gravityDelta.y > threshold ||
				    gravityDelta.z > threshold);
		}
		
		private void DetectOrientation()
		{
			//wildy rotated checking holder
			int doShake = 0;
			//current accelerometer data
			Vector3 currentAccel = _accelerometer.GetData();
			// The raw reading is compared with the GetData reading below; a large gap marks a
			// sudden movement rather than a steady tilt.
			Vector3 rawAccel = _accelerometer.GetRawData();
			_currentRawReading = Mathf.Atan2(currentAccel.y, currentAccel.x);
			
			float calibratedReading = CalibratedAngleFromAngle(_currentRawReading);

			// Shake counting is active only once a clip has completed.
			if(_shakeCount1 != -1)
			{
				// Each sharp frame adds 4, so starting from 0 the counts go 4, 8, 12, and the
				// fourth consecutive sharp frame triggers.
				if(DetectTilt(rawAccel, currentAccel, 0.4f) && _shakeCount1 >= 9)
				{	
					//playthe new video
					if(_devState == DeviceState.DeviceStateCenter && !_isVideoPlaying)
					{	
						// The cover clip replays only from the Center state when nothing is
						// playing; a shake in other states just resets the counter.
						_whichVideo = 6;
						SetVideoPlaying();
						_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_b_anim.m4v", 1024, 768);
						_videoBackground.Play(false);
					}
					//back to videoplaying set clicked to 0 in order not to step on each other
					_shakeCount1 =  0;

				}
				else if(DetectTilt(rawAccel, currentAccel, 0.4f))
				{
					_shakeCount1 = _shakeCount1 + 4;
				}
				else if(!DetectTilt(rawAccel, currentAccel, 0.3f))
				{
					// Calm frames decay the count by one, down to 0. Deltas between 0.3 and 0.4
					// leave it unchanged.
					if(_shakeCount1 > 0)
					{
						_shakeCount1--;
					}
				}
				
				// A frame-to-frame z change over 0.2 skips tilt handling for this frame only.
				if(Mathf.Abs(currentAccel.z - _lastAccel.z) > 0.2)
				{
					doShake = 1;
				}
				_lastAccel = currentAccel;
			}
			
			// With the counter at -1 this still runs, but the inclination update does nothing
			// while a clip plays.
			if(_shakeCount1 < 5 && doShake != 1)
			{
				UpdateToInclinationInRadians(calibratedReading);
			}
		}
		
		//for calibrartion detection
		private void UpdateToInclinationInRadians ( float rads ) 
		{
			//check for left or right rotation
			float rotatedAngle = -Mathf.Rad2Deg * rads;
			// Maps an upright device to 0 degrees. For gravity (0,-1), atan2 gives -90 degrees,
			// negated to 90, minus 90 gives 0; for gravity (-0.5,-0.866) it gives 30.
			rotatedAngle = rotatedAngle - 90.0f;
			if(!_isVideoPlaying)
			{	
				if(_devState == DeviceState.DeviceStateTowardsLeft)
				{
					// Tracking ends once the saved angle has been stepped up to 35.
					if(_savedLeftAngle >= 35.0f)
					{
						_devState = DeviceState.DeviceStatePlayLeftFull;
						//back to the initial state of angle find
						_savedLeftAngle = 0.0f;
					}
					else
					{
						// The saved angle rises 5 per frame only while the device stays more than
						// 5 degrees beyond it. Entering at 10 and holding at 45 steps 15, 20, 25,
						// 30, 35, then PlayLeftFull. Holding at 25 instead falls through to
						// PlayRight at the saved value 20.
						if(rotatedAngle - _savedLeftAngle > 5.0f)
						{
							_savedLeftAngle = _savedLeftAngle + 5.0f;
						}
						else
						{
							_devState = DeviceState.DeviceStatePlayRight;
							_savedRightAngle = 0.0f;
						}
					}
				}
				else if(_devState == DeviceState.DeviceStateTowardsRight)
				{
					if(_savedRightAngle <= -35.0f)
					{
						_devState = DeviceState.DeviceStatePlayRightFull;
						_savedRightAngle = 0.0f;
					}
					else
					{	
						// Mirror of the left tracking, with an extra check that the device is
						// still at or below 0.
						if(_savedRightAngle - rotatedAngle > 5.0f && rotatedAngle <= 0.0f)
						{
							_savedRightAngle = _savedRightAngle - 5.0f;
						}
						else
						{
							_devState = DeviceState.DeviceStatePlayLeft;
							_savedRightAngle = 0.0f;
						}
					}
				}
				else if(_devState == DeviceState.DeviceStateLeft)
				{
					// A device resting Left starts tracking once it returns to the 0 to -90 range.
					if(rotatedAngle <= 0.0f && rotatedAngle >= -90.0f)
					{
						_devState = DeviceState.DeviceStateTowardsRight;
						_savedRightAngle = rotatedAngle;
					}
				}
				else if(_devState == DeviceState.DeviceStateRight)
				{
					if(rotatedAngle >= 0.0f && rotatedAngle <= 90.0f)
					{
						_devState = DeviceState.DeviceStateTowardsLeft;
						_savedLeftAngle = rotatedAngle;
					}	
				}
				else if(_devState == DeviceState.DeviceStateCenter)
				{
					// The two ranges are disjoint, so at most one clip starts. Angles between -20
					// and 20 leave the state at Center.
					if(rotatedAngle >= 20.0f && rotatedAngle <= 90.0f)
					{
						_whichVideo = 0;
						SetVideoPlaying();					
						_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_c_anim.m4v", 1024, 768);
						_videoBackground.Play(false);
						_devState = DeviceState.DeviceStateLeft;
					}
					if(rotatedAngle <= -20.0f && rotatedAngle >= -90.0f)
					{
						_whichVideo = 2;
						SetVideoPlaying();
						_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_e_anim.m4v", 1024, 768);
						_videoBackground.Play(false);
						_devState = DeviceState.DeviceStateRight;
					}
				}
				else if(_devState == DeviceState.DeviceStatePlayLeftFull)
				{
					_whichVideo = 5;
					SetVideoPlaying();	
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_h_anim.m4v", 1024, 768);
					_videoBackground.Play(false);
					_devState = DeviceState.DeviceStateLeft;
				}
				else if(_devState == DeviceState.DeviceStatePlayRightFull)
				{
					_whichVideo = 4;
					SetVideoPlaying();
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_g_anim.m4v", 1024, 768);
					_videoBackground.Play(false);
					_devState = DeviceState.DeviceStateRight;
				}
				else if(_devState == DeviceState.DeviceStatePlayLeft)
				{
					_whichVideo = 1;
					SetVideoPlaying();
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_d_anim.m4v", 1024, 768);
					_videoBackground.Play(false);
					_devState = DeviceState.DeviceStateCenter;
				}
				else if(_devState == DeviceState.DeviceStatePlayRight)
				{
					_whichVideo = 3;
					SetVideoPlaying();
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_cover_f_anim.m4v", 1024, 768);
					_videoBackground.Play(false);
					_devState = DeviceState.DeviceStateCenter;
				}
			}
		}
		
		
		// Video sprite listener method
		public void OnVideoSpriteCompleted( AUVideoSprite videoSprite, String videoName )
		{
			// Let user rotate after video finishes
			_isVideoPlaying = false;
			// Clears the -1 set by SetVideoPlaying, re-enabling shake counting and tilt handling
			// together.
			_shakeCount1 = 0;
		}
		
		#region AUTouchListener interface
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// do nothing
			return false;
		}
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			// do nothing
			return false;
		}
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			// do nothing
			return false;
		}
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			// do nothing
		}
		#endregion AUTouchListener interface
		
		#region TeddyDayScene listeners
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			// Restarts the page-0 text and narration in the newly chosen language.
			PageManager.Instance.SetText(new CoroutineManager(this), 0, _text_go, _textAudioSource, true, null);
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// Plays the clip loaded in Awake.
			_videoBackground.Play(false);

			// start the text animation and audio, because when changing language we will have to stop them both and play them again
			PageManager.Instance.SetText(new CoroutineManager(this), 0, _text_go, _textAudioSource, true, null);
		}
		
		// listening for when this scene will change
		public void OnSceneWillChange(AUScene scene)
		{
			// destroy audio when scene changes to stop any playing audio
			DestroyImmediate(_textAudioSource);

			// stop video
			if (_videoBackground.IsPlaying)
			{
				// DestroyImmediate above removes the audio source at once, stopping narration
				// before the scene is replaced.
				_videoBackground.Pause();
			}
		}
		#endregion TeddyDayScene listeners
		
		#region AUButtonListener interface
		public void OnButtonUp(AUButton button)
		{
            // Presses are ignored while the button's object is inactive.
            if (button == _backToStoreButton &&
                _backToStoreButton.gameObject.activeSelf)
            {
                PageManager.Instance.OnBookEngineExit("ExitBook");
            }
		}
		public void OnButtonDown(AUButton button)
		{
		}
		#endregion AUButtonListener interface
		
		/// <summary>
		/// Drops references so the scene objects they point to are not held by this component after
		/// it is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			_videoBackground = null;
			
			_eyeCenterAnim = null;
			_eyeLeftAnim = null;
			_eyeRightAnim = null;
			
			_textAudioSource = null;

			_accelerometer = null;
			
			for (int i = 0; i < _text_go.Length; i++)
			{
				_text_go[i] = null;
			}
			_text_go = null;
			
            _backToStoreButton = null;
			
			// account for specific page settings
			_background_sprite = null;
		}
	}
}
