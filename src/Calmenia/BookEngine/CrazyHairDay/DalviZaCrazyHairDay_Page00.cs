/*
 * Runs the book's cover page. It loads seven hair materials and then the hair mesh data. Dragging
 * over the hair bends the strands: a sphere cast from the pointer finds the hair colliders it
 * touches, and AUPathMesh bends them by the drag motion. The hair lists (_hair_meshes, _hair_gos,
 * _bend_angles) are shared by the touch handlers and the UpdateBendHair coroutine, which keeps
 * post-processing the bend after release. Bending has no effect until the load chain finishes,
 * because _hair_gos stays empty until then. The page also runs the settings popup, the paired
 * voiceover and hint toggles saved through PersonalizationData, an intro video that pauses the
 * background audio, swipe navigation and random eye blinks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Calmenia;
using BookEngine.EngineManagers;
using BookEngine.CommonComponents;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class DalviZaCrazyHairDay_Page00 : MonoBehaviour, AUSwipeListener, AUTouchListener, AUToggleButtonListener, AUButtonListener, AUSceneListener, AUVideoSpriteListener
	{
        /// <summary>
        /// Passed to every asset and hair-data load, so those loads run as coroutines on this
        /// component.
        /// </summary>
        private CoroutineManager _coroutine_manager;

        private GameObject _hair_root;
        /// <summary>
        /// Filled by the load callbacks in the order they finish, so index order can differ from
        /// the order of hair_style_names.
        /// </summary>
        private List<Material> _hair_material = new List<Material>();
        private List<List<AUPathMesh.VertexData>> _hair_meshes = new List<List<AUPathMesh.VertexData>>();
        /// <summary>
        /// Touch and post-process code runs only while this is "Bend", and the shown code only ever
        /// sets "Bend".
        /// </summary>
        private string _cur_hair_style = "Bend";
        /// <summary>
        /// _cur_start_pt is moved to the end point after each move, so every ApplyBendHair call
        /// gets only the motion since the previous touch event.
        /// </summary>
        private Vector3 _cur_start_pt;
        private Vector3 _cur_end_pt;
        private Vector3 _cur_offset_pt;
        private List<AUPathMesh.HitInfo> _hit_meshes = new List<AUPathMesh.HitInfo>();
        private List<GameObject> _hair_gos = new List<GameObject>();
        /// <summary>
        /// Parallel to _hair_meshes: one list per hair mesh, with one BendAngleInfo per vertex.
        /// </summary>
        private List<List<AUPathMesh.BendAngleInfo>> _bend_angles = new List<List<AUPathMesh.BendAngleInfo>>();
        /// <summary>
        /// Wait in seconds between post-process passes after a touch ends.
        /// </summary>
        private float _update_bend_hair_delay = 0.1f;

        private AUToggleButton _vo_on_button, _vo_off_button;
        private AUToggleButton _hints_on_button, _hints_off_button;
        private AUButton _settings, _voiceOver, _video, _library, _readbook, _skipButton;
        private GameObject _settingPopUp;
        private AULayer _pageBG;
        private bool IsSettingsPopUpEnabled = false;
        /// <summary>
        /// Set by any button press other than skip. It is cleared only by a background tap that
        /// closes the popup, or by StopAndHideVideo.
        /// </summary>
        private bool _IsButtonsDisabled;

        private AUVideoSprite _videoSprite;
        private AUAnimations _eyeAnim;
        private AudioSource _bgAudio;
        void Awake()
        {
            _coroutine_manager = new CoroutineManager(this);

            _hair_root = GameObject.Find("hairs");

            var hair_style_names = new List<string>();
            hair_style_names.Add("blueA");
            hair_style_names.Add("blueB");
            hair_style_names.Add("blueC");
            hair_style_names.Add("brownA");
            hair_style_names.Add("brownB");
            hair_style_names.Add("brownC");
            hair_style_names.Add("brownD");
            for (int i = 0; i < hair_style_names.Count; i++)
            {
                // Each callback adds one material. When the count reaches the number of names (7),
                // the hair data loads, and only once. A result that is not a Material is added as
                // null but still counts toward the 7.
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaCrazyHair_" + hair_style_names[i] + "_hair", val =>
                {
                    _hair_material.Add(val as Material);
                    if (_hair_material.Count == hair_style_names.Count)
                    {
                        LoadOriginalHairData("pg00_character_hair", _hair_root, hair_style_names);
                    }
                });
            }

            _vo_on_button = GameObject.Find("_14_vo_on_btn").GetComponent<AUToggleButton>();
            _vo_off_button = GameObject.Find("_16_vo_off_btn").GetComponent<AUToggleButton>();
            _hints_on_button = GameObject.Find("_18_hints_on_btn").GetComponent<AUToggleButton>();
            _hints_off_button = GameObject.Find("_20_hints_off_btn").GetComponent<AUToggleButton>();
            _settings = GameObject.Find("_9_Settings").GetComponent<AUButton>();
            _voiceOver = GameObject.Find("_5_Voiceover").GetComponent<AUButton>();
            _video = GameObject.Find("_7_Video").GetComponent<AUButton>();
            _library = GameObject.Find("_3_Library_Button").GetComponent<AUButton>();
            _readbook = GameObject.Find("_11_Read").GetComponent<AUButton>();
			_skipButton = GameObject.Find("Skip Button").GetComponent<AUButton>();
            _settingPopUp = GameObject.Find("_12_Settingpopupbg");
            _pageBG = GameObject.Find("_1_coverbg").GetComponent<AULayer>();
            _videoSprite = GameObject.Find("Video Sprite").GetComponent<AUVideoSprite>();
            _eyeAnim = GameObject.Find("Eye Sprite").GetComponent<AUAnimations>();
        }

        // Use this for initialization
        void Start () 
		{
            bool enable_custom_voiceover = PersonalizationData.Instance.IsCustomVoiceoverEnabled;
            bool enable_hints = PersonalizationData.Instance.IsHintsEnabled;

            // Each on/off pair is set to the saved preference and its complement. The button that
            // is already on is then disabled, so the pair works like a radio group.
            _vo_on_button.isOn = enable_custom_voiceover;
            _vo_off_button.isOn = !enable_custom_voiceover;
            _hints_on_button.isOn = enable_hints;
            _hints_off_button.isOn = !enable_hints;

            _vo_on_button.enabled = !_vo_on_button.isOn;
            _vo_off_button.enabled = !_vo_off_button.isOn;
            _hints_on_button.enabled = !_hints_on_button.isOn;
            _hints_off_button.enabled = !_hints_off_button.isOn;

            // The video starts hidden at z 0. ShowAndPlayVideo moves it to z -20, and
            // StopAndHideVideo moves it back.
            _videoSprite.renderer.enabled = false;
            _videoSprite.GetComponent<AULayer>().opacity = 0.0f;
            _videoSprite.AddListener(this);
            _videoSprite.transform.localPosition = new Vector3(_videoSprite.transform.localPosition.x, _videoSprite.transform.localPosition.y, 0.0f);
			// Started by name string, the same form used for named coroutines elsewhere in the
			// book.
			StartCoroutine("startEyeBlinkAtRandom");
			
			_IsButtonsDisabled = false;
			_bgAudio = GameObject.Find("Page00_Bg").GetComponent<AudioSource>();
        }
		
		/// <summary>
		/// Update is called once per frame
		/// </summary>
		void Update () 
		{
		
		}

        /// <summary>
        /// Runs one post-process pass after the delay and reschedules itself while the style is
        /// still "Bend" and BendHairPostProcess returns true. It stops on the first false.
        /// </summary>
        IEnumerator UpdateBendHair()
        {
            yield return new WaitForSeconds(_update_bend_hair_delay);

            if (_cur_hair_style=="Bend" && AUPathMesh.BendHairPostProcess(1.0f, _hair_material, ref _hair_meshes, ref _hair_gos, ref _bend_angles))
            {
                StartCoroutine(UpdateBendHair()); 
            }
        }
		
        /// <summary>
        /// Hair data goes into temporary lists first. The shared lists are extended only in the
        /// completion callback, so touch handlers never see a half-loaded set. After that the bend
        /// state is built and the "hairs stand in" layer is made fully transparent.
        /// </summary>
        private void LoadOriginalHairData(string filename, GameObject root, List<string> hair_style_names)
        {
            var one_set_hair_meshes = new List<List<AUPathMesh.VertexData>>();
            var one_set_hair_gos = new List<GameObject>();
            HairDataImporter.LoadHairData(_coroutine_manager, filename, root, _hair_material, hair_style_names, one_set_hair_meshes, one_set_hair_gos,
                                          (val) =>
                                          {
                                              _hair_meshes.AddRange(one_set_hair_meshes);
                                              _hair_gos.AddRange(one_set_hair_gos);

                                              InitBendEffect();
                                              
                                              var go = GameObject.Find("hairs stand in");
                                              go.GetComponent<AULayer>().opacity = 0.0f;
                                          });
        }



        private void InitBendEffect()
        {
            // Clearing forces ReloadInitAngle to rebuild angles for the meshes that were just
            // appended.
            _bend_angles.Clear();
            
            ReloadInitAngle();
            
            _cur_hair_style = "Bend";
            // GetAllHitHairs needs these colliders; without them Physics.SphereCastAll finds no
            // hair.
            AUPathMesh.AddMeshCollider(ref _hair_gos);
        }

        private void ReloadInitAngle() 
        {
            // Builds only when the list is empty, so calls from the touch handlers do nothing once
            // it is built. Example: 3 meshes of 10 vertices give 3 lists of 10 angles, each 0.
            if (_bend_angles.Count == 0)
            {
                for (var i = 0; i < _hair_meshes.Count; i++)
                {
                    var mesh = _hair_meshes[i];
                    var angle = new List<AUPathMesh.BendAngleInfo>();
                    for (var j = 0; j < mesh.Count; j++)
                    {
                        angle.Add(new AUPathMesh.BendAngleInfo(0.0f));
                    }
                    _bend_angles.Add(angle);
                }
            }
        }

        #region AULayer touch listener

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{	
            if (_cur_hair_style == "Bend")
            {
                ReloadInitAngle();

                _cur_start_pt = new Vector3(evt.pos.x, evt.pos.y, 0);
                _cur_end_pt = _cur_start_pt;
                // The drag starts here with no motion; hits are collected within a 20-unit radius.
                _hit_meshes = GetAllHitHairs(20.0f);
            }


            // A tap on the cover background closes the settings popup and unlocks the buttons.
            if (layer == _pageBG)
            {
                if (IsSettingsPopUpEnabled == true)
                {
                    //Hide Setting PopUp
                    _settingPopUp.GetComponent<AULayer>().swallowsTouches = false;
                    IsSettingsPopUpEnabled = false;
                    HideRenderer(_settingPopUp);
                    _IsButtonsDisabled = false;
                }
            }
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
            if (_cur_hair_style == "Bend")
            {
                ReloadInitAngle();

                _cur_end_pt = new Vector3(evt.pos.x, evt.pos.y, 0);
                _hit_meshes = GetAllHitHairs(20.0f);
                _cur_offset_pt = _cur_end_pt - _cur_start_pt;
                // Passes the new point and the previous one. Example: moves to (100,50) and then
                // (110,55) make the second call bend with end (110,55) and start (100,50).
                AUPathMesh.ApplyBendHair(1.0f, _hair_material, _cur_end_pt, _cur_start_pt, _hit_meshes, ref _hair_meshes, ref _hair_gos, ref _bend_angles);
                // Advances the anchor so the next move bends only by its own increment.
                _cur_start_pt = _cur_end_pt;
            }		
			
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{	
            if (_cur_hair_style == "Bend")
            {
                // One pass runs at once here, and the coroutine keeps repeating passes every
                // _update_bend_hair_delay seconds until post-processing reports done.
                StartCoroutine(UpdateBendHair());
                AUPathMesh.BendHairPostProcess(1.0f, _hair_material, ref _hair_meshes, ref _hair_gos, ref _bend_angles);
            }
			
			if (layer.name.Contains("Video Sprite"))
			{
				UnityEngine.Debug.Log("video layer touched");
				var skip_btn_layer = _skipButton.GetComponent<AULayer>();
				// Flips opacity between 0 and 1 when it is exactly one of those: (0+1)%2 = 1 and
				// (1+1)%2 = 0.
				skip_btn_layer.opacity = (skip_btn_layer.opacity+1)%2;
			}
            return false;
		}

		
		public void OnLayerTouchCanceled(AULayer layer,AUTouchEvent evt)
		{
			
		}
		#endregion
		
		#region AUSwipeListener

		public void OnRightSwipe()
		{
            UnityEngine.Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}

		public void OnLeftSwipe()
		{
            UnityEngine.Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}

		public void OnDownSwipe()
		{
            UnityEngine.Debug.Log("call OnDownSwipe");
		}

		public void OnUpSwipe()
		{
            UnityEngine.Debug.Log("call OnUpSwipe");
		}

		#endregion

        private void OnRenderObject()
        {
        }
		
		#region AUSceneListener

		public void OnSceneWillChange(AUScene scene)
		{
			UnityEngine.Debug.Log("call OnSceneWillChange");
		}

		public void OnSceneReadyForChange(AUScene scene)
		{

		}

		public void OnSceneTransitionEnded(AUScene scene)
		{
			
		}
		#endregion
		/// <summary>
		/// Casts from Input.mousePosition, not from the touch event. The ray origin's z is set to
		/// the hair root's z minus radius, and each hit collider is matched to its index in
		/// _hair_gos. The weight is 1 - distance/radius: with radius 20 and distance 5 it is 0.75.
		/// </summary>
		private List<AUPathMesh.HitInfo> GetAllHitHairs(float radius)
        {
            var hit_list = new List<AUPathMesh.HitInfo>();

            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            ray.origin = new Vector3(ray.origin.x, ray.origin.y, _hair_root.transform.position.z - radius);

            var hits = Physics.SphereCastAll(ray, radius);
            foreach (var hi in hits)
            {
                for (var i = 0; i < _hair_gos.Count; i++)
                {
                    if (hi.collider.gameObject == _hair_gos[i])
                    {
                        hit_list.Add(new AUPathMesh.HitInfo(i, 1.0f - hi.distance / radius));
                        // A collider matches at most one hair object, so the search stops at the
                        // first match.
                        break;
                    }
                }
            }

            return hit_list;
        }

        #region AUButton listeners
		public void OnButtonDown(AUButton button)
		{
			
		}
		
		public void OnButtonUp(AUButton button)
		{ 
			// The skip button ignores the lock, so the video can always be dismissed.
			if(button == _skipButton){
				UnityEngine.Debug.Log("skip button pressed");
				StopAndHideVideo();
			}else{
				if(_IsButtonsDisabled == true)
					return ;
				// The lock is set before the branch, so any other button locks further presses
				// even when no branch below matches it.
				_IsButtonsDisabled = true;
				
	            
	            if (button == _settings)
	            {
	                //Show Setting PopUp
	                _settingPopUp.GetComponent<AULayer>().swallowsTouches = true;
	                IsSettingsPopUpEnabled = true;
	                ShowRenderer(_settingPopUp);
	            }
	            else if (button == _readbook)
	            {
	                DalviZaCrazyHairDayPageNavigationHelper.NextPage();
	            }
	             
				else if (button == _video)
				{
					ShowAndPlayVideo();
				}
				else if (button == _voiceOver)
	            {
	                AUScene.ChangeScene("PageVoiceover", AUSceneTransition.TransitionType.Fade);
	            }
				
	            else if (button == _library)
	            {
					// Exits only while the library button is active.
					if (_library.gameObject.activeSelf == true)
						PageManager.Instance.OnBookEngineExit("ExitBook");
	            }
			}
		}
		
		/// <summary>
		/// Recurses through every descendant. Each object in the hierarchy must have a renderer,
		/// because go.renderer is used without a check.
		/// </summary>
		private void ShowRenderer(GameObject go)
		{
			go.renderer.enabled = true;
			foreach (Transform child_tr in go.transform)
			{
				ShowRenderer(child_tr.gameObject);
			}
		}

		private void HideRenderer(GameObject go)
		{
			go.renderer.enabled = false;
			foreach (Transform child_tr in go.transform)
			{
				HideRenderer(child_tr.gameObject);
			}
		}
        

        #endregion
        #region AUButtonToggle Listener
        public void OnButtonToggled(AUToggleButton button)
        {
            // Dispatches by name substring, and "vo" is tested first, so a hint button whose name
            // contains "vo" would take this branch.
            if (button.name.Contains("vo"))
            {
                if (button == _vo_on_button)
                {
                    // Sets the partner to the opposite state so the pair never shows both on or
                    // both off.
                    _vo_off_button.isOn = !_vo_on_button.isOn;
                }
                else {
                    _vo_on_button.isOn = !_vo_off_button.isOn;
                }

                //Disable buttons
                _vo_on_button.enabled = !_vo_on_button.isOn;
                _vo_off_button.enabled = !_vo_off_button.isOn;


                // Saves the on button's state as the preference.
                PersonalizationData.Instance.SavePersonalizationPreference("custom_vo_enabled", _vo_on_button.isOn);
            }
            else if (button.name.Contains("hints"))
            {
                if (button == _hints_on_button)
                {
                    _hints_off_button.isOn = !_hints_on_button.isOn;
                }
                else
                {
                    _hints_on_button.isOn = !_hints_off_button.isOn;
                }

                //Disable buttons
                _hints_on_button.enabled = !_hints_on_button.isOn;
                _hints_off_button.enabled = !_hints_off_button.isOn;
                PersonalizationData.Instance.SavePersonalizationPreference("hints_enabled", _hints_on_button.isOn);
            }
        }
        #endregion

        #region AUVideoSprite listener

        public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
        {
            Debug.Log("video sprite completed");
            StopAndHideVideo();
        }
        #endregion


        public void ShowAndPlayVideo()
        {
            // Stops the background audio, brings the video forward to z -20 and makes it visible,
            // then loads and plays the intro at 1369x768.
            _bgAudio.Stop();
            _videoSprite.transform.localPosition = new Vector3(_videoSprite.transform.localPosition.x, _videoSprite.transform.localPosition.y, -20.0f);
            _videoSprite.renderer.enabled = true;
            _videoSprite.GetComponent<AULayer>().opacity = 1.0f;
            string videoLocation = PageManager.Instance.videoFileDir+"intro_video"+".m4v";
            _videoSprite.Load(videoLocation, 1369, 768, false, true);
            _videoSprite.Play(false);
			
			var skip_btn_layer = _skipButton.GetComponent<AULayer>();
			// The skip button starts transparent. Tapping the video layer toggles it in
			// OnLayerTouchEnded.
			skip_btn_layer.opacity = 0.0f;
        }

        /// <summary>
        /// Reverses ShowAndPlayVideo, resumes the background audio and unlocks the buttons. It runs
        /// both on skip and when the video completes.
        /// </summary>
        public void StopAndHideVideo()
        {
            _videoSprite.Stop();
            _videoSprite.transform.localPosition = new Vector3(_videoSprite.transform.localPosition.x, _videoSprite.transform.localPosition.y, 0.0f);
            _videoSprite.GetComponent<AULayer>().opacity = 0.0f;
            _videoSprite.renderer.enabled = false;
            _bgAudio.Play();
			_IsButtonsDisabled = false;
        }
        
        // Destroy
		void OnDestroy()
		{
	        _coroutine_manager = null;

	        _hair_root = null;
		    for (var i = 0; i < _hair_material.Count; i++) _hair_material[i] = null;
		    _hair_material = null;
		    for (var i = 0; i < _hair_meshes.Count; i++) _hair_meshes[i] = null;
		    _hair_meshes = null;
		    _hit_meshes = null;
		    // Destroys each hair GameObject, not just the reference to it.
		    for (var i = 0; i < _hair_gos.Count; i++) GameObject.Destroy(_hair_gos[i]);
		    _hair_gos = null;
		    for (var i = 0; i < _bend_angles.Count; i++)
		    {
		        _bend_angles[i].Clear();
		        _bend_angles[i] = null;
		    }
		    _bend_angles = null;

	        _vo_on_button = null;
	        _vo_off_button = null;
	        _hints_on_button = null;
	        _hints_off_button = null;
	        _settings = null;
	        _voiceOver = null;
	        _video = null;
	        _library = null;
	        _readbook = null;
	        _settingPopUp = null;
	        _pageBG = null;


	        _videoSprite = null;
		}
		
		/// <summary>
		/// Start eye blinking at random, Occurs at every 3-6 sec
		/// </summary>
		IEnumerator startEyeBlinkAtRandom()
		{
			while(true){
				// The integer overload of Random.Range excludes its maximum, so each wait is 3, 4,
				// 5 or 6 seconds.
				var time = Random.Range(3,7);
				yield return new WaitForSeconds(time);
				_eyeAnim.PlayDefault(AUAnimations.AnimationType.Once);
			}
		}
	}
}
