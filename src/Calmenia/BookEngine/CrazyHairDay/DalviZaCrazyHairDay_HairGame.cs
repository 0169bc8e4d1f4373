/*
 * Runs a touch-driven hair styling game in which each strand is a path mesh parented under the
 * "hairs" object. The hair material loads asynchronously, and its callback builds the default
 * hairdo. Tapping a tool button calls HighLightButton, which animates the button, sets the mode
 * string _cur_hair_style and adds or removes strand colliders. The touch callbacks branch on that
 * string and pass sphere-cast hits to AUPathMesh functions, which rewrite the parallel lists
 * _hair_meshes and _hair_gos. Pieces cut off go into _cut_hair_gos until Update destroys them
 * below the screen, and SetButtonClicked blocks touch input for one second after a reload.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
    /// <summary>
    /// Receives callbacks for touches, buttons, basic animations, animations and video sprites; the
    /// animation and video-sprite handlers and OnButtonDown are empty, so touches, button releases
    /// and tool-button animation ends carry all the behaviour.
    /// </summary>
    public class DalviZaCrazyHairDay_HairGame : MonoBehaviour, AUAnimationsListener, AUButtonListener, AUTouchListener, AUVideoSpriteListener, AUBasicAnimListener
    {
        /// <summary>
        /// Static, so the value is shared by every instance. Awake replaces it with six names and
        /// then uses its Count to index both _all_color_tools_go and _color_tools_position, which
        /// each hold six entries, so the count must stay at six or below.
        /// </summary>
        static List<string> _color_tools_names = new List<string>();
        private static int m_transit_type = 0;
        
        /// <summary>
        /// Keeps the caller's list object itself rather than a copy, so later changes the caller
        /// makes to that list are seen here.
        /// </summary>
        public static void SetColorTools(List<string> color_names)
        {
            _color_tools_names = color_names;
        }
        
        /// <summary>
        /// Passed to every AUPathMesh and importer call. It stays empty until the loader callback
        /// in Awake adds the loaded material, which is why that callback is what builds the default
        /// hair.
        /// </summary>
        private List<Material> _hair_material = new List<Material>();
        /// <summary>
        /// Points of the strand being drawn in "Add" mode, started on touch-down and extended on
        /// each move.
        /// </summary>
        private List<AUPathMesh.VertexData> _input_points = new List<AUPathMesh.VertexData>();
        /// <summary>
        /// Width value given to each new VertexData in "Add" mode and to RandomCreatePaths.
        /// </summary>
        private float _hair_half_width = 20.0f;
        /// <summary>
        /// Index i here is the vertex path of the strand object at index i in _hair_gos.
        /// GetAllHitHairs returns indices into _hair_gos that the tool functions then apply to both
        /// lists, so the two lists must stay the same length and order.
        /// </summary>
        private List<List<AUPathMesh.VertexData>> _hair_meshes = new List<List<AUPathMesh.VertexData>>();
        private List<GameObject> _hair_gos = new List<GameObject>();
        /// <summary>
        /// Parent of every strand, cut piece and color particle. ClearHair destroys all its
        /// children, and its child count sets each new child's z offset.
        /// </summary>
        private GameObject _hair_root = null;
        /// <summary>
        /// Preview strand for "Add" mode; it is destroyed and rebuilt on every move and is only put
        /// into the lists on touch end.
        /// </summary>
        private GameObject _cur_hair_go = null;
        /// <summary>
        /// In "Cut", "Comb" and "Bend" modes, _cur_start_pt and _cur_end_pt bound the motion since
        /// the previous touch event. Start is moved to end after each step, so each step acts only
        /// on the latest bit of the drag.
        /// </summary>
        private Vector3 _cur_start_pt;
        private Vector3 _cur_end_pt;
        /// <summary>
        /// Mode string tested by all touch handlers. HighLightButton sets it to "Band", "Comb",
        /// "Cut", "Trim", "Grow", "Curler", "Straightener", "Drier" or "Color", and InitBendEffect
        /// sets "Bend". With "None" no branch matches, so a touch only disables and re-enables the
        /// buttons.
        /// </summary>
        private string _cur_hair_style = "None";
        /// <summary>
        /// Result of the most recent GetAllHitHairs: strand indices with a strength between near 1
        /// and lower values for farther hits.
        /// </summary>
        private List<AUPathMesh.HitInfo> _hit_meshes = new List<AUPathMesh.HitInfo>();
        /// <summary>
        /// Cut-off pieces made by DoHairCut and the trimmer. DestroyOffScreenHairs removes each
        /// piece once it is below the screen, and ClearHair empties the list because it has already
        /// destroyed these children of the root.
        /// </summary>
        private List<GameObject> _cut_hair_gos = new List<GameObject>();
        
        /// <summary>
        /// Color applied in "Color" mode; selecting a color can replaces it with that can's sprite
        /// color.
        /// </summary>
        private Color32 _hair_color = new Color32(255, 0, 0, 255);
        
        /// <summary>
        /// One list per strand with one bend angle per vertex, sized to _hair_meshes by
        /// ReloadInitAngle and passed by reference to the bend functions.
        /// </summary>
        private List<List<AUPathMesh.BendAngleInfo>> _bend_angles = new List<List<AUPathMesh.BendAngleInfo>>();
        /// <summary>
        /// Seconds between repeated bend post-processing steps in UpdateBendHair.
        /// </summary>
        private float _update_bend_hair_delay = 0.1f;
        /// <summary>
        /// When true, the touch began, moved and ended handlers return at once. SetButtonClicked
        /// sets it and clears it one second later.
        /// </summary>
        private bool _gui_button_clicked = false;
        private bool _show_color_picker = false;
        /// <summary>
        /// Latest drag delta (end minus start) in the "Comb", "Comb2" and "Bend" modes.
        /// </summary>
        private Vector3 _cur_offset_pt;
        
        private GameObject _character_hair_go = null;
        
        /// <summary>
        /// Particle prefab spawned on each "Color" move; null until its asynchronous load
        /// completes.
        /// </summary>
        private UnityEngine.Object _hair_color_particle_effect_prefab = null;
        
        /// <summary>
        /// Order sets the tool mapping in HighLightButton. Indices 0 to 7 are the eight tool
        /// buttons in the order Awake adds them, and index 8+i is color can i, added for each
        /// personalization color.
        /// </summary>
        private List<AUButton> _hair_tool_buttons = new List<AUButton>();
        /// <summary>
        /// Tool button currently raised, which must be lowered when another tool is chosen.
        /// OnBasicAnimEnded moves _current_select_tool into it once the lowering animation
        /// finishes.
        /// </summary>
        private AUButton _previous_select_tool = null;
        /// <summary>
        /// Tool being raised or shown as raised; HighLightButton ignores a tap on this same button.
        /// </summary>
        private AUButton _current_select_tool = null;
        
        /// <summary>
        /// Lowers the previous tool by 50 units and raises the new one by 50 units; both advance
        /// only through the Update calls in this class.
        /// </summary>
        AUBasicAnim<Vector3> _previous_tool_hide_anim = new AUBasicAnim<Vector3>();
        AUBasicAnim<Vector3> _current_tool_show_anim = new AUBasicAnim<Vector3>();
        
        /// <summary>
        /// Passed to AUAssetLoader and HairDataImporter so their loads can run as coroutines on
        /// this component.
        /// </summary>
        private CoroutineManager _coroutine_manager;
        
        /// <summary>
        /// Textures for the band, curler and straightener tools. Each is null until its load
        /// finishes, and the tool call receives whatever value is set at that moment.
        /// </summary>
        private Texture2D _spike_hair_texture = null;
        private Texture2D _curl_hair_texture = null;
        private Texture2D _original_hair_texture;
        
        /// <summary>
        /// Local positions for the six color cans, matched by index to _all_color_tools_go.
        /// </summary>
        List<Vector3> _color_tools_position = new List<Vector3>();
        List<GameObject> _all_color_tools_go = new List<GameObject>();
        List<GameObject> _available_color_tools_go = new List<GameObject>();
        
        /// <summary>
        /// Objects, with their direct children, that ScreenCapture moves to the TransparentFX layer
        /// so that only they are rendered into the capture.
        /// </summary>
        List<GameObject> _screen_capture_gos = new List<GameObject>();

        /// <summary>
        /// Audio source shared by the dryer start, loop and end clips.
        /// </summary>
        private AudioSource _dryerAudioSource = null;
        /// <summary>
        /// Set true when a dryer stroke ends or is canceled. Loader callbacks and playDrierAudio
        /// check it so a clip that finishes loading after the finger lifts does not start the start
        /// or loop sound.
        /// </summary>
        private bool _dryerAudioStopLoop = false;
        
        /// <summary>
        /// Finds scene objects by name, queues the asset loads and builds the tool lists. Any
        /// missing object name makes the following GetComponent or transform call throw. The loads
        /// finish later through their callbacks, so their fields can still be null when the first
        /// touches arrive.
        /// </summary>
        void Awake()
        {
            _coroutine_manager = new CoroutineManager(this);
            
            // Replaces any earlier color tool list with six entries, so the placement loop below
            // covers all six can objects.
            SetColorTools(new List<string>(){"0","1","2","3","4","5"});
            
            _hair_root = GameObject.Find("hairs");
            _character_hair_go = GameObject.Find("2_hairgame_character_hair");
            _dryerAudioSource = GameObject.Find("34_AudioDryer").GetComponent<AudioSource>();
            

            // The callback builds the default hair only after the material arrives, because every
            // strand mesh needs an entry in _hair_material.
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaCrazyHair_original_hair", delegate(Object val)
            {
                Debug.Log("finish load DalviZaCrazyHair_original_hair");
                
                _hair_material.Add(val as Material);
                
                LoadDefaultHair();
            });
            
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaCrazyHairDay_hairgame_colorparticle_prefab", delegate(Object val) {
                Debug.Log("finish load DalviZaCrazyHairDay_hairgame_colorparticle_prefab");
                
                _hair_color_particle_effect_prefab = val;
            });
            

            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "curlyhair", delegate(Object val) {
                Debug.Log("finish load curlyhair");

                _curl_hair_texture = (Texture2D)val;
            });
            
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "spike", delegate(Object val) {
                Debug.Log("finish load spike");
                
                _spike_hair_texture = (Texture2D)val;
            });
            
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "original_hair_texture", delegate(Object val) {
                Debug.Log("finish load hair");
                
                _original_hair_texture = (Texture2D)val;
            });
            
            // Six slots, one per color can, spaced about 53 to 59 units apart along x.
            _color_tools_position.Add(new Vector3(819f, 173f, 0f));
            _color_tools_position.Add(new Vector3(878f, 173f, 0f));
            _color_tools_position.Add(new Vector3(931f, 173f, 0f));
            _color_tools_position.Add(new Vector3(985f, 173f, 0f));
            _color_tools_position.Add(new Vector3(1038f, 171f, 0f));
            _color_tools_position.Add(new Vector3(1092f, 172f, 0f));
            
            _all_color_tools_go.Add(GameObject.Find("6_hairgame_0"));
            _all_color_tools_go.Add(GameObject.Find("6_hairgame_1"));
            _all_color_tools_go.Add(GameObject.Find("6_hairgame_2"));
            _all_color_tools_go.Add(GameObject.Find("6_hairgame_3"));
            _all_color_tools_go.Add(GameObject.Find("6_hairgame_4"));
            _all_color_tools_go.Add(GameObject.Find("6_hairgame_5"));
            
            // The order of these adds is what HighLightButton's index checks rely on: band 0, comb
            // 1, scissors 2, razor 3, hair grow 4, curler 5, straightener 6, blow dryer 7.
            _hair_tool_buttons.Add(GameObject.Find("5_hairgame_band").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("12_hairgame_comb").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("13_hairgame_scissors").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("14_hairgame_razor").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("15_hairgame_hairgrow").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("16_hairgame_curler").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("17_hairgame_straightener").GetComponent<AUButton>());
            _hair_tool_buttons.Add(GameObject.Find("18_hairgame_blowdryer").GetComponent<AUButton>());

            Debug.Log("Color Count = " + _color_tools_names.Count);
            // Places and hides each color can; the loop further down shows only the cans that have
            // a personalization color.
            for(int i=0; i<_color_tools_names.Count; ++i)
            {
                _all_color_tools_go[i].transform.localPosition = _color_tools_position[i];
                _all_color_tools_go[i].SetActive(false);
            }
            
            // Capture set for ScreenCapture: background, character, open eyes and the hair root
            // with its strands.
            _screen_capture_gos.Add(GameObject.Find("1_hairgame_Background"));
            _screen_capture_gos.Add(GameObject.Find("2_hairgame_stanley"));
            _screen_capture_gos.Add(GameObject.Find("3_hairgame_eyesopen"));
            _screen_capture_gos.Add(GameObject.Find("hairs"));

            // Cap that matches the six can objects and the Sprite_0 to Sprite_5 objects named
            // below.
            int maxColorsCount = 6;

            List<Color> input_colors = PersonalizationData.Instance.hairGameColors;

            // For personalization color i, up to six, shows can i, appends its button at index 8+i
            // and tints Sprite_i with that color. With three colors, buttons 8, 9 and 10 map to
            // Sprite_0, Sprite_1 and Sprite_2, and cans 3 to 5 stay hidden.
            for(int i = 0; i < maxColorsCount && i < input_colors.Count; i++)
            {
                _all_color_tools_go[i].SetActive(true);
                _hair_tool_buttons.Add(_all_color_tools_go[i].GetComponent<AUButton>());
                
                GameObject.Find("Sprite_" + i).renderer.material.SetColor("_CanColor", input_colors[i]);
            }
        }
        
        void Start()
        {
        }
        
        /// <summary>
        /// Rebuilds the starting hairdo from an XML file in the book data directory. It blocks
        /// touch input for a second, destroys all current strands, and then replaces both strand
        /// lists through the out parameters.
        /// </summary>
        void LoadDefaultHair()
        {
            string file_path = string.Empty;
            // Uri.LocalPath gives the file-system form of the directory. The file name is appended
            // with no separator, so bookDataDir must end with one.
            System.Uri uri = new System.Uri(PageManager.Instance.bookDataDir);
            file_path = uri.LocalPath + "TormeDexCrazyHair_hair_style1.xml";
            
            SetButtonClicked();
            ClearHair();
            
            AUPathMesh.LoadDefaultPathData(file_path, 1.0f, _hair_material, out _hair_meshes, out _hair_gos);
            
            // The loaded strands come back without a parent and are attached under the hair root
            // here.
            AddHair();
        }
        
        /// <summary>
        /// Creates 20 random strands inside the 100 by 30 rectangle at (600, 384) and replaces both
        /// strand lists.
        /// </summary>
        void CreateHairs()
        {
            AUPathMesh.RandomCreatePaths(1.0f, _hair_material, 20, new Rect(600, 384, 100, 30), _hair_half_width, out _hair_meshes, out _hair_gos);
        }
        
        /// <summary>
        /// Destroy is deferred to the end of the frame, so destroying children while iterating the
        /// root's transform does not disturb the loop. The strand lists are not cleared here;
        /// callers overwrite them right after.
        /// </summary>
        void ClearHair()
        {
            foreach(Transform child in _hair_root.transform)
            {
                if(child != null)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
            
            // Cut pieces are children of the root and were just destroyed, so the list drops its
            // references to them.
            _cut_hair_gos.Clear();
        }
        
        /// <summary>
        /// Parents each non-null strand and offsets it in z by the root's child count, which
        /// already includes the strand just added. For example, the third child gets z -0.003, so
        /// later strands have a more negative z than earlier ones.
        /// </summary>
        void AddHair()
        {
            for(int i = 0; i < _hair_gos.Count; ++i)
            {
                if(_hair_gos[i] != null)
                {
                    _hair_gos[i].transform.parent = _hair_root.transform;
                    _hair_gos[i].transform.localPosition = new Vector3(0.0f, 0.0f, _hair_root.transform.childCount * -0.001f);
                    // The name uses the list index, so "hairN" matches position N in _hair_gos.
                    _hair_gos[i].name = "hair" + i.ToString();
                }
            }
        }
        
        /// <summary>
        /// Advances the tool button animations each frame, since they are only updated from here,
        /// and then removes cut pieces that have left the screen.
        /// </summary>
        void Update()
        {
            if(_previous_tool_hide_anim.isPlaying)
            {
                _previous_tool_hide_anim.Update();
            }
            
            if(_current_tool_show_anim.isPlaying)
            {
                _current_tool_show_anim.Update();
            }
            
            DestroyOffScreenHairs();
        }
        
        /// <summary>
        /// Repeats the bend post-process every _update_bend_hair_delay seconds for as long as the
        /// mode is still "Bend" and BendHairPostProcess returns true; it stops on the first false
        /// or after a mode change.
        /// </summary>
        IEnumerator UpdateBendHair()
        {
            yield return new WaitForSeconds(_update_bend_hair_delay);
            if(_cur_hair_style == "Bend" && AUPathMesh.BendHairPostProcess(1.0f, _hair_material, ref _hair_meshes, ref _hair_gos, ref _bend_angles))
            {
                StartCoroutine(UpdateBendHair());
            }
        }
        
        /// <summary>
        /// Clears the touch block one second after SetButtonClicked. If several of these are
        /// running, the earliest one to finish clears the flag.
        /// </summary>
        IEnumerator ResetButtonClicked()
        {
            yield return new WaitForSeconds(1.0f);
            _gui_button_clicked = false;
        }
        
        /// <summary>
        /// Blocks touch handling and hides the color picker state; called before strands are
        /// rebuilt so a touch in progress does not act on objects being replaced.
        /// </summary>
        void SetButtonClicked()
        {
            _gui_button_clicked = true;
            _show_color_picker = false;
            StartCoroutine(ResetButtonClicked());
        }
        
        /// <summary>
        /// Same steps as LoadDefaultHair, but reads the strand data saved under a name through
        /// AUPathMesh.LoadPathData instead of from the XML file path.
        /// </summary>
        void LoadHair()
        {
            SetButtonClicked();
            ClearHair();
            
            AUPathMesh.LoadPathData("TormeDexCrazyHair_hair_style1", 1.0f, _hair_material, out _hair_meshes, out _hair_gos);
            
            AddHair();
        }
        
        /// <summary>
        /// Imports strands into root, excluding "hair", with the importer filling two local lists.
        /// It appends them to the existing strand lists rather than replacing them, and then saves
        /// all strands under the name LoadHair reads. The appended objects are not parented by
        /// AddHair here.
        /// </summary>
        void LoadOriginalHairData(string filename, GameObject root)
        {
            SetButtonClicked();
            
            List<List<AUPathMesh.VertexData>> hair_meshes = new List<List<AUPathMesh.VertexData>>();
            List<GameObject> hair_gos = new List<GameObject>();
            
            List<string> excludes = new List<string>();
            excludes.Add("hair");
            
            HairDataImporter.LoadHairData(_coroutine_manager, filename, root, _hair_material, excludes, hair_meshes, hair_gos, null);
            
            _hair_meshes.AddRange(hair_meshes);
            _hair_gos.AddRange(hair_gos);
            
            SetButtonClicked();
            
            AUPathMesh.SavePathData("TormeDexCrazyHair_hair_style1", _hair_meshes);
        }
        
        /// <summary>
        /// Clearing first makes ReloadInitAngle rebuild zero angles sized to the current strands.
        /// It then switches to "Bend" and adds colliders, which GetAllHitHairs needs to find
        /// strands.
        /// </summary>
        void InitBendEffect()
        {
            _bend_angles.Clear();
            
            ReloadInitAngle();
            SetButtonClicked();
            _cur_hair_style = "Bend";
            AUPathMesh.AddMeshCollider(ref _hair_gos);
        }
        
        /// <summary>
        /// IMGUI helper, so it must be called from OnGUI. It draws four 0 to 255 sliders whose
        /// float values are cast to byte, so 127.9 becomes 127, and returns the edited color. The
        /// preview tint goes through GUI.color, which is reset to white so later GUI elements are
        /// drawn untinted.
        /// </summary>
        static Color32 ColorPicker(Rect rect, Color32 color)
        {
            Texture2D preview = new Texture2D(40, 40);
            
            GUILayout.BeginArea(rect, string.Empty, "Box");
            GUILayout.BeginHorizontal();
            
            GUILayout.BeginVertical("Box");
            GUILayout.BeginHorizontal();
            GUILayout.Label("R", GUILayout.Width(10));
            color.r = (byte)GUILayout.HorizontalSlider((float)color.r, 0, 255);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("G", GUILayout.Width(10));
            color.g = (byte)GUILayout.HorizontalSlider((float)color.g, 0, 255);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("B", GUILayout.Width(10));
            color.b = (byte)GUILayout.HorizontalSlider((float)color.b, 0, 255);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("A", GUILayout.Width(10));
            color.a = (byte)GUILayout.HorizontalSlider((float)color.a, 0, 255);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            
            GUILayout.BeginVertical("Box", GUILayout.Width(44), GUILayout.Height(44));
            GUI.color = color;
            GUILayout.Label(preview);
            GUI.color = Color.white;
            GUILayout.EndVertical();
            
            GUILayout.EndHorizontal();
            GUILayout.Label("Current Colour = " + color.r + "|" + color.g + "|" + color.b + "|" + color.a);
            GUILayout.EndArea();
            
            return color;
        }
        
        
        /// <summary>
        /// Acts only when the angle list is empty, adding one zero angle per vertex for each
        /// strand. For strands with 12 and 9 vertices it creates lists of 12 and 9 zeros. Once
        /// filled, the list is not resized when strands change until something clears it.
        /// </summary>
        void ReloadInitAngle()
        {
            if(_bend_angles.Count == 0)
            {
                for(int i = 0; i < _hair_meshes.Count; i++)
                {
                    List<AUPathMesh.BendAngleInfo> new_info = new List<AUPathMesh.BendAngleInfo>();
                    for(int j = 0; j < _hair_meshes[i].Count; ++j)
                    {
                        new_info.Add(new AUPathMesh.BendAngleInfo(0.0f));
                    }
                    _bend_angles.Add(new_info);
                }
            }
        }
        
        /// <summary>
        /// Stops tool and color buttons reacting during a stroke; OnLayerTouchEnded and
        /// OnLayerTouchCanceled call enableAllButtons to undo this.
        /// </summary>
        void disableAllButtons()
        {
            foreach( GameObject tool_go in _all_color_tools_go)
            {
                tool_go.GetComponent<AUButton>().enabled = false;
            }
            foreach( AUButton btn in _hair_tool_buttons)
            {
                btn.enabled = false;
            }
        }

        void enableAllButtons()
        {
            foreach (GameObject tool_go in _all_color_tools_go)
            {
                tool_go.GetComponent<AUButton>().enabled = true;
            }
            foreach (AUButton btn in _hair_tool_buttons)
            {
                btn.enabled = true;
            }
        }
        
        /// <summary>
        /// Sets up the start of a stroke for the current mode and returns false on every path.
        /// Buttons are disabled even in "None" mode, but not while _gui_button_clicked blocks the
        /// touch.
        /// </summary>
        public bool OnLayerTouchBegan( AULayer layer, AUTouchEvent evt )
        {
            if(_gui_button_clicked == true)
            {
                return false;
            }
            
            Debug.Log ("OnLayerTouchBegan: " + evt.pos);
          
            disableAllButtons();
            
            if(_cur_hair_style == "Add")
            {
                 // A new stroke starts a fresh point list at the touch position and forgets any
                 // previous preview object.
                 _input_points.Clear();
                _input_points.Add(new AUPathMesh.VertexData(new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hair_half_width));
                _cur_hair_go = null;
            }
            else if(_cur_hair_style == "Cut")
            {
                // Plays whatever clip HighLightButton's loader last put on the common source, here
                // the scissor sound.
                GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Play();
                
                // Start and end begin at the touch point, so the first move cuts along the segment
                // from where the finger went down.
                _cur_start_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                _cur_end_pt = _cur_start_pt;
            }
            else if(_cur_hair_style == "Comb")
            {
                _cur_start_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                _cur_end_pt = _cur_start_pt;
                // Hits are taken from Input.mousePosition inside GetAllHitHairs, not from evt.pos.
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Water")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Curler")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Straightener")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Band")
            {
                GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Play();
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Color")
            {
                GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Play();
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Grow")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Trim")
            {
                // The looping trimmer clip is loaded on each touch-down, and playback starts when
                // the loader's callback runs.
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_trimmer", delegate(Object val) {

                    AudioClip clip = val as AudioClip;
                    
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().clip = clip;
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().loop = true;
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Play();
                });
                
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Comb2")
            {
                _cur_start_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                _cur_end_pt = _cur_start_pt;
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Bend")
            {
                ReloadInitAngle();
                
                _cur_start_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                _cur_end_pt = _cur_start_pt;
                _hit_meshes = GetAllHitHairs(20.0f);
            }
            else if(_cur_hair_style == "Drier")
            {
                // Clears the stop flag so this stroke can play. The callback checks it again, so
                // lifting the finger before the start clip loads plays nothing, and otherwise the
                // start clip is handed to playDrierAudio, which is started by its name string.
                _dryerAudioStopLoop = false;
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_hair_dryer_start", delegate(Object val) {
                    if(_dryerAudioStopLoop == false)
                    {
                        AudioClip clip = val as AudioClip;
                        
                        _dryerAudioSource.clip = clip;
                        StartCoroutine("playDrierAudio");
                    }
                });
            }
            
            return false;
        }
        
        /// <summary>
        /// Applies the current tool at each move position and returns false on every path. Most
        /// modes recompute hits first, because the strands move and reshape under the finger
        /// between events.
        /// </summary>
        public bool OnLayerTouchMoved( AULayer layer, AUTouchEvent evt )
        {
            if(_gui_button_clicked == true)
            {
                return false;
            }
            
            if(_cur_hair_style == "Add")
            {
                // Extends the path and rebuilds the preview mesh from all points so far, with the
                // fourth CreateMesh argument false, whereas touch end passes true.
                _input_points.Add(new AUPathMesh.VertexData(new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hair_half_width));
                
                if(_cur_hair_go != null)
                {
                    GameObject.Destroy(_cur_hair_go);
                }
                
                List<AUPathMesh.VertexData> tmp_hair_points;
                _cur_hair_go = AUPathMesh.CreateMesh(_input_points, 1.0f, _hair_material, false, out tmp_hair_points);
                
                if(_cur_hair_go != null)
                {
                    _cur_hair_go.transform.parent = _hair_root.transform;
                    _cur_hair_go.transform.localPosition = new Vector3(0.0f, 0.0f, _hair_root.transform.childCount * -0.001f);
                    // Named after the index the strand will get when touch end adds it to the
                    // lists.
                    _cur_hair_go.name = "hair" + _hair_gos.Count.ToString();
                }
            }
            else if(_cur_hair_style == "Cut")
            {
                // Cuts along the segment from the previous position to this one, then moves start
                // forward so the next cut begins here.
                _cur_end_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                DoHairCut();
                _cur_start_pt = _cur_end_pt;
            }
            else if(_cur_hair_style == "Drier")
            {
                // The dryer works on the whole strand list without hit tests, using the current
                // list as input and replacing it through the out parameter.
                AUPathMesh.ApplyDrierHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hair_meshes, out _hair_meshes, ref _hair_gos);
            }
            else if(_cur_hair_style == "Comb")
            {
                _cur_end_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                
                _hit_meshes = GetAllHitHairs(20.0f);
                
                // Delta of this move, for example from (100,200) to (110,195) gives (10,-5);
                // ApplyCombHair receives both endpoints.
                _cur_offset_pt = _cur_end_pt - _cur_start_pt;

                AUPathMesh.ApplyCombHair(1.0f, _hair_material, _cur_end_pt, _cur_start_pt, _hit_meshes, ref _hair_meshes, ref _hair_gos);
                
                _cur_start_pt = _cur_end_pt;
            }
            else if(_cur_hair_style == "Water")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
                
                AUPathMesh.ApplyWaterHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hit_meshes, ref _hair_meshes, ref _hair_gos);
            }
            else if(_cur_hair_style == "Curler")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
                
                // Curler, straightener and band each pass their own texture: the curl texture, the
                // original hair texture and the spike texture.
                AUPathMesh.ApplyCurlerHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _curl_hair_texture, _hit_meshes, ref _hair_meshes, ref _hair_gos);
            }
            else if(_cur_hair_style == "Straightener")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
                
                AUPathMesh.ApplyStraightenerHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _original_hair_texture, _hit_meshes, ref _hair_meshes, ref _hair_gos);
            } 
            else if(_cur_hair_style == "Band")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
                
                AUPathMesh.ApplyBandHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _spike_hair_texture , _hit_meshes, ref _hair_meshes, ref _hair_gos);
            }
            else if(_cur_hair_style == "Color")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
                
                // After coloring the hit strands, spawns a 10-particle burst in the current color
                // at the touch point, 200 units nearer the camera in z, and removes it after one
                // second. A new particle object is created on every move event.
                AUPathMesh.ApplyColorHair(1.0f, _hair_material, _hair_color, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hit_meshes, ref _hair_meshes, ref _hair_gos);

                GameObject color_particle = (GameObject)Instantiate(_hair_color_particle_effect_prefab);
                color_particle.particleSystem.startColor = _hair_color;
                color_particle.particleSystem.Emit(10);
                color_particle.transform.parent = _hair_root.transform;
                color_particle.transform.localPosition = new Vector3(evt.pos.x, evt.pos.y, -200);
                StartCoroutine(DestroyColorParticle(color_particle));
            }
            else if(_cur_hair_style == "Grow")
            {
                _hit_meshes = GetAllHitHairs(20.0f);
                
                AUPathMesh.ApplyGrowHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hit_meshes, ref _hair_meshes, ref _hair_gos);
            }
            else if(_cur_hair_style == "Trim")
            {
                // The trimmer returns new cut-off pieces, which are parented to the root, named
                // "haircutN" by their position in this batch, and tracked so they are destroyed
                // once off screen.
                _hit_meshes = GetAllHitHairs(20.0f);
                
                List<GameObject> new_cut_gos;
                AUPathMesh.ApplyTrimHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hit_meshes, ref _hair_meshes, ref _hair_gos, out new_cut_gos);
                
                for(int i = 0; i < new_cut_gos.Count; ++i)
                {
                    if(new_cut_gos[i] != null)
                    {
                        new_cut_gos[i].transform.parent = _hair_root.transform;
                        new_cut_gos[i].transform.localPosition = new Vector3(0.0f, 0.0f, _hair_root.transform.childCount * -0.001f);
                        new_cut_gos[i].name = "haircut" + i.ToString();
                        _cut_hair_gos.Add(new_cut_gos[i]);
                    }
                }
            }
            else if(_cur_hair_style == "Comb2")
            {
                // Unlike "Comb", start is moved forward before the call, and ApplyCombHair
                // receives only the current point.
                _cur_end_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                
                _hit_meshes = GetAllHitHairs(20.0f);
                
                _cur_offset_pt = _cur_end_pt - _cur_start_pt;
                
                _cur_start_pt = _cur_end_pt;
                                
                AUPathMesh.ApplyCombHair(1.0f, _hair_material, new Vector3(evt.pos.x, evt.pos.y, 0.0f), _hit_meshes, ref _hair_meshes, ref _hair_gos);
            }
            else if(_cur_hair_style == "Bend")
            {
                // Makes sure angle lists exist, then passes the angles by reference with the move
                // segment so the bend function can update them.
                ReloadInitAngle();
                
                _cur_end_pt = new Vector3(evt.pos.x, evt.pos.y, 0.0f);
                
                _hit_meshes = GetAllHitHairs(20.0f);
                
                _cur_offset_pt = _cur_end_pt - _cur_start_pt;
                
                AUPathMesh.ApplyBendHair(1.0f, _hair_material, _cur_end_pt, _cur_start_pt, _hit_meshes, ref _hair_meshes, ref _hair_gos, ref _bend_angles);

                _cur_start_pt = _cur_end_pt;
            }
            return false;
        }

        /// <summary>
        /// Plays the dryer start clip once and waits frame by frame until it stops. It then loads
        /// the looping clip unless the stroke ended during playback.
        /// </summary>
        IEnumerator playDrierAudio()
        {
            _dryerAudioStopLoop = false;
            
            _dryerAudioSource.loop = false;
            _dryerAudioSource.Play();
            
            // isPlaying also turns false when touch end calls Stop, which ends this wait early;
            // the stop flag set at that time then skips the loop clip.
            while(_dryerAudioSource.isPlaying)
            {
                yield return null;
            }
            
            // The loop clip loads asynchronously, so the callback checks the stop flag again.
            if(_dryerAudioStopLoop == false)
            {
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_hair_dryer_looping", delegate(Object val) {
                    if(_dryerAudioStopLoop == true)
                    {
                        return;
                    }
                    AudioClip clip = val as AudioClip;
                    _dryerAudioSource.clip = clip;
                    _dryerAudioSource.loop = true;
                    _dryerAudioSource.Play();
                });
            }
        }
        
        /// <summary>
        /// Gives the one-second burst spawned in "Color" mode time to show before its object is
        /// destroyed.
        /// </summary>
        IEnumerator DestroyColorParticle(GameObject particle_go)
        {
            yield return new WaitForSeconds(1.0f);
            GameObject.Destroy(particle_go);
        }
        
        /// <summary>
        /// Buttons are re-enabled before the block check, so they come back even when the touch is
        /// ignored. The touch then ends the stroke for the current mode, and the method returns
        /// false on every path.
        /// </summary>
        public bool OnLayerTouchEnded( AULayer layer, AUTouchEvent evt )
        {
            enableAllButtons();
            
            if(_gui_button_clicked == true)
            {
                return false;
            }
            
            if(_cur_hair_style == "Add")
            {
               if(_cur_hair_go != null)
                {
                    GameObject.Destroy(_cur_hair_go);
                }
                
                List<AUPathMesh.VertexData> tmp_hair_points;
                // Builds the final mesh with the fourth argument true and adds its points and
                // object at the same new index in both lists, which keeps them aligned and matches
                // the "hairN" name.
                _cur_hair_go = AUPathMesh.CreateMesh(_input_points, 1.0f, _hair_material, true, out tmp_hair_points);
                
                if(_cur_hair_go != null)
                {
                    _cur_hair_go.transform.parent = _hair_root.transform;
                    _cur_hair_go.transform.localPosition = new Vector3(0.0f, 0.0f, _hair_root.transform.childCount * -0.001f);

                    _cur_hair_go.name = "hair" + _hair_gos.Count.ToString();

                    _hair_meshes.Add(tmp_hair_points);
                    _hair_gos.Add(_cur_hair_go);
                }
                
                _cur_hair_go = null;
            }
            else if(_cur_hair_style == "Bend")
            {
                // Runs one post-process step at once and schedules the repeating coroutine, which
                // continues every 0.1 seconds while steps return true.
                StartCoroutine(UpdateBendHair());
                AUPathMesh.BendHairPostProcess(1.0f, _hair_material, ref _hair_meshes, ref _hair_gos, ref _bend_angles);
            }
            else if(_cur_hair_style == "Trim")
            {
                // Stops the looping trimmer clip, then loads and plays the one-shot stop clip on
                // the same source.
                GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Stop();

                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_trimmer_stop", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().clip = clip;
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().loop = false;
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Play();
                });
            }
            else if(_cur_hair_style == "Cut" || _cur_hair_style == "Band" || _cur_hair_style == "Color")
            {
                // Stops the common source used by the scissors, band and spray sounds if it is
                // still playing.
                if(GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().isPlaying)
                {
                    GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Stop();
                }
            }
            else if(_cur_hair_style == "Drier")
            {
                // Stops the current dryer clip and raises the stop flag before loading the end
                // clip. Pending start-clip or loop-clip callbacks then do nothing, and the end
                // clip plays once.
                _dryerAudioSource.Stop();
                
                _dryerAudioStopLoop = true;

                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_hair_dryer_end", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    _dryerAudioSource.clip = clip;
                    _dryerAudioSource.loop = false;
                    _dryerAudioSource.Play();
                });
            }

            return false;
        }
        
        /// <summary>
        /// Does the same audio cleanup and button re-enabling as touch end. It does not check the
        /// touch block and does not finish "Add" or "Bend" strokes.
        /// </summary>
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            enableAllButtons();
            
            if(_cur_hair_style == "Trim")
            {
                GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Stop();

                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_trimmer_stop", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().clip = clip;
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().loop = false;
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Play();
                });
            }
            else if(_cur_hair_style == "Cut" || _cur_hair_style == "Band" || _cur_hair_style == "Color")
            {
                if(GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().isPlaying)
                {
                    GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Stop();
                }
            }
            else if(_cur_hair_style == "Drier")
            {
                _dryerAudioSource.Stop();
                
                _dryerAudioStopLoop = true;

                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_sfx_hair_dryer_end", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    _dryerAudioSource.clip = clip;
                    _dryerAudioSource.loop = false;
                    _dryerAudioSource.Play();
                });
            }
        }
        
        public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
        {
        }
        
        /// <summary>
        /// For each strand, finds where the swipe segment crosses its path and splits the strand
        /// there with the strand's own material. The left piece replaces the strand at the same
        /// index in both lists, and the right piece becomes a tracked cut piece. If no left piece
        /// is returned, the original strand stays as it was.
        /// </summary>
        void DoHairCut()
        {
            for(int i = 0; i < _hair_meshes.Count; ++i)
            {
                AUPathMesh.VertexData hit_point = new AUPathMesh.VertexData();
                // Returns -1 when the segment crosses none of the strand's segments; otherwise
                // gives the hit segment index and the crossing point through hit_point.
                int hit_index = AUPathMesh.IntersectsExistingLines(_hair_meshes[i], _cur_start_pt, _cur_end_pt, out hit_point);
                if(hit_index != -1)
                {
                    List<AUPathMesh.VertexData> left_points;
                    GameObject left_go, right_go;
                    GameObject hair_go = _hair_gos[i];
                    AUPathMesh.CutPathMesh(_hair_meshes[i], 1.0f, _hair_gos[i].GetComponent<MeshRenderer>().material, hit_index, hit_point, _cur_start_pt, _cur_end_pt, out left_points, out left_go, out right_go, hair_go);
                    
                    if(left_go != null)
                    {
                        // The old object is destroyed before the new left piece takes its slot, so
                        // _hair_gos never holds both.
                        GameObject.Destroy(_hair_gos[i]);
                        left_go.transform.parent = _hair_root.transform;
                        left_go.transform.localPosition = new Vector3(0.0f, 0.0f, _hair_root.transform.childCount * -0.001f);
                        left_go.name = "hair" + i.ToString();
                        _hair_meshes[i] = left_points;
                        _hair_gos[i] = left_go;
                    }
                    
                    if(right_go != null)
                    {
                        right_go.transform.parent = _hair_root.transform;
                        right_go.transform.localPosition = new Vector3(0.0f, 0.0f, _hair_root.transform.childCount * -0.001f);
                        right_go.name = "haircut" + i.ToString();
                        _cut_hair_gos.Add(right_go);
                    }
                }
            }
        }
        
        /// <summary>
        /// Destroys a cut piece once its world y falls below minus its own bounds height minus 768.
        /// A piece 120 units tall is removed when y drops below -888.
        /// </summary>
        void DestroyOffScreenHairs()
        {
            for(int i = 0; i < _cut_hair_gos.Count; ++i)
            {
                if(_cut_hair_gos[i].transform.position.y < -(_cut_hair_gos[i].renderer.bounds.max.y - _cut_hair_gos[i].renderer.bounds.min.y) -  768.0f)
                {
                    GameObject hair_go = _cut_hair_gos[i];
                    _cut_hair_gos.RemoveAt(i);
                    
                    GameObject.Destroy(hair_go);
                    
                    // Stepping back after RemoveAt makes the next pass check the element that
                    // shifted into slot i.
                    i--;
                }
            }
        }
        
        /// <summary>
        /// Casts a sphere of the given radius from the main camera through the current mouse
        /// position, with the ray origin pulled to radius units in front of the hair root in z.
        /// Each collider that is a strand yields its index and a strength of 1 minus distance over
        /// radius; a hit 5 units away with radius 20 gives 0.75. Strands without colliders, as in
        /// "Cut" and "Drier" modes, are never found.
        /// </summary>
        List<AUPathMesh.HitInfo> GetAllHitHairs(float radius)
        {
            List<AUPathMesh.HitInfo> hits = new List<AUPathMesh.HitInfo>();
            
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            ray.origin = new Vector3(ray.origin.x, ray.origin.y, _hair_root.transform.position.z - radius);

            RaycastHit[] all_hits = Physics.SphereCastAll(ray, radius);
            foreach(RaycastHit hit_info in all_hits)
            {
                for(int i = 0; i < _hair_gos.Count; ++i)
                {
                    if(hit_info.collider.gameObject == _hair_gos[i])
                    {
                        hits.Add(new AUPathMesh.HitInfo(i, 1.0f - (hit_info.distance / radius)));
                        // Stops the search once the matching strand is found, so each raycast hit
                        // is reported once.
                        break;
                    }
                }
            }
            
            return hits;
        }

        public void OnAnimationEnded(AUAnimations anim)
        {
        }

        public void OnButtonDown(AUButton button)
        {
        }
        
        /// <summary>
        /// Tool and color can buttons go to HighLightButton. The reset button restores the default
        /// hair, stops all three audio sources and lowers the raised tool, but does nothing while a
        /// tool is still rising. The next button stops the audio and fades to the next page.
        /// </summary>
        public void OnButtonUp(AUButton button)
        {
            if(_hair_tool_buttons.Contains(button))
            {
                HighLightButton(button);
            }
            else if(button.name == "30_hairgame_reset_button")
            {
                if( _current_tool_show_anim.isPlaying == false ){
                    
                    LoadDefaultHair();
                
                    GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Stop();
                    GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Stop();
                    GameObject.Find("34_AudioDryer").GetComponent<AudioSource>().Stop();
                    
                    // Lowers the raised tool and returns the mode to "None" only when no lowering
                    // animation is already running and a tool is raised.
                    if(_previous_tool_hide_anim.isPlaying == false && _previous_select_tool != false)
                    {
                        _previous_tool_hide_anim.RemoveListener(this);
                        _previous_tool_hide_anim.AddListener(this);
    
                        _previous_tool_hide_anim.fromValue = new Vector3(_previous_select_tool.transform.localPosition.x, _previous_select_tool.transform.localPosition.y, _previous_select_tool.transform.localPosition.z);
                        // Moves the button back down by the same 50 units HighLightButton raised
                        // it, over 0.3 seconds.
                        _previous_tool_hide_anim.toValue = new Vector3(_previous_select_tool.transform.localPosition.x, _previous_select_tool.transform.localPosition.y - 50.0f, _previous_select_tool.transform.localPosition.z);
                        _previous_tool_hide_anim.duration = 0.3f;
                        _previous_tool_hide_anim.AddTarget(delegate(Vector3 val) {
                            _previous_select_tool.transform.localPosition = val;
                        });
                        _previous_tool_hide_anim.Play(true);
    
                        _cur_hair_style = "None";
                        _current_select_tool = null;
                    }
                }
            }
            else if(button.name == "31_hairgame_next_button")
            {
                GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().Stop();
                GameObject.Find("33_AudioTrimmer").GetComponent<AudioSource>().Stop();
                GameObject.Find("34_AudioDryer").GetComponent<AudioSource>().Stop();
                
                AUScene.ChangeScene("DalviZaCrazyHairDay_Page05", AUSceneTransition.TransitionType.Fade);
            }
        }
        
        /// <summary>
        /// Ignored while either button animation runs or when the tapped tool is already current.
        /// If a tool is already raised it is lowered, and OnBasicAnimEnded later records the new
        /// tool as raised. On the very first choice the tapped tool is recorded at once. Either
        /// way, the tapped tool rises 50 units over 0.3 seconds and its mode is set.
        /// </summary>
        void HighLightButton(AUButton button)
        {
            if (_previous_tool_hide_anim.isPlaying || _current_tool_show_anim.isPlaying || button == _current_select_tool)
            {
                return;
            }
            
            if (_previous_select_tool)
            {
                _previous_tool_hide_anim.RemoveListener(this);
                _previous_tool_hide_anim.AddListener(this);
                
                _previous_tool_hide_anim.fromValue = new Vector3(_previous_select_tool.transform.localPosition.x, _previous_select_tool.transform.localPosition.y, _previous_select_tool.transform.localPosition.z);
                _previous_tool_hide_anim.toValue = new Vector3(_previous_select_tool.transform.localPosition.x, _previous_select_tool.transform.localPosition.y - 50.0f, _previous_select_tool.transform.localPosition.z);
                _previous_tool_hide_anim.duration = 0.3f;
                _previous_tool_hide_anim.AddTarget(delegate(Vector3 val) {
                    _previous_select_tool.transform.localPosition = val;
                });
                _previous_tool_hide_anim.Play(true);
            }
            else
            {
                // First selection: choosing comb with nothing raised records comb here. Choosing
                // scissors next lowers comb, raises scissors, and once the lowering ends
                // OnBasicAnimEnded records scissors.
                _previous_select_tool = button;
            }
            
            _current_select_tool = button;
            
            _current_tool_show_anim.RemoveListener(this);
            _current_tool_show_anim.AddListener(this);
            
            _current_tool_show_anim.fromValue = new Vector3(_current_select_tool.transform.localPosition.x, _current_select_tool.transform.localPosition.y, _current_select_tool.transform.localPosition.z);
            _current_tool_show_anim.toValue = new Vector3(_current_select_tool.transform.localPosition.x, _current_select_tool.transform.localPosition.y + 50.0f, _current_select_tool.transform.localPosition.z);
            _current_tool_show_anim.duration = 0.3f;
            _current_tool_show_anim.AddTarget(delegate(Vector3 val) {
                _current_select_tool.transform.localPosition = val;
            });
            _current_tool_show_anim.Play(true);
            
            // Modes that hit-test strands add colliders. Scissors and dryer remove them, because
            // cutting uses line intersection and the dryer works on the whole strand list. Clip
            // loads only assign the clip; touch handlers play it.
            if(_current_select_tool == _hair_tool_buttons[0])
            {
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_crazy_sfx_rubber_band", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().clip = clip;
                });
                
                _cur_hair_style = "Band";
                AUPathMesh.AddMeshCollider(ref _hair_gos);
            }
            else if(_current_select_tool == _hair_tool_buttons[1])
            {
                _cur_hair_style = "Comb";
                AUPathMesh.AddMeshCollider(ref _hair_gos);                
            }
            else if(_current_select_tool == _hair_tool_buttons[2])
            {
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_crazy_sfx_scissor", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().clip = clip;
                });
                
                _cur_hair_style = "Cut";
                AUPathMesh.RemoveMeshCollider(ref _hair_gos);
            }
            else if(_current_select_tool == _hair_tool_buttons[3])
            {
                _cur_hair_style = "Trim";
                AUPathMesh.AddMeshCollider(ref _hair_gos);
            }
            else if(_current_select_tool == _hair_tool_buttons[4])
            {
                _cur_hair_style = "Grow";
                AUPathMesh.AddMeshCollider(ref _hair_gos);
            }
            else if(_current_select_tool == _hair_tool_buttons[5])
            {
                _cur_hair_style = "Curler";
                AUPathMesh.AddMeshCollider(ref _hair_gos);
            }
            else if(_current_select_tool == _hair_tool_buttons[6])
            {
                _cur_hair_style = "Straightener";
                AUPathMesh.AddMeshCollider(ref _hair_gos);
            }
            else if(_current_select_tool == _hair_tool_buttons[7])
            {
                _cur_hair_style = "Drier";                
                AUPathMesh.RemoveMeshCollider(ref _hair_gos);
            }
            else
            {
                // Any other listed button is a color can, which uses the looping spray clip.
                // Button 8+i reads Sprite_i's _CanColor, which Awake set from personalization
                // color i.
                AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg04_crazy_sfx_spray_looping", delegate(Object val) {
                    
                    AudioClip clip = val as AudioClip;
                    
                    GameObject.Find("32_AudioCommon").GetComponent<AudioSource>().clip = clip;
                });
                
                if(_current_select_tool == _hair_tool_buttons[8])
                {
                    _cur_hair_style = "Color";
                    
                    AUPathMesh.AddMeshCollider(ref _hair_gos);
                    
                    GameObject color_go = GameObject.Find("Sprite_0");
                    _hair_color = color_go.renderer.material.GetColor("_CanColor");
                }
                else if(_current_select_tool == _hair_tool_buttons[9])
                {
                    _cur_hair_style = "Color";
                    AUPathMesh.AddMeshCollider(ref _hair_gos);
                    
                    GameObject color_go = GameObject.Find("Sprite_1");
                    _hair_color = color_go.renderer.material.GetColor("_CanColor");
                }
                else if(_current_select_tool == _hair_tool_buttons[10])
                {
                    _cur_hair_style = "Color";
                    AUPathMesh.AddMeshCollider(ref _hair_gos);
                    
                    GameObject color_go = GameObject.Find("Sprite_2");
                    _hair_color = color_go.renderer.material.GetColor("_CanColor");
                }
                else if(_current_select_tool == _hair_tool_buttons[11])
                {
                    _cur_hair_style = "Color";
                    AUPathMesh.AddMeshCollider(ref _hair_gos);
                    
                    GameObject color_go = GameObject.Find("Sprite_3");
                    _hair_color = color_go.renderer.material.GetColor("_CanColor");
                }
                else if(_current_select_tool == _hair_tool_buttons[12])
                {
                    _cur_hair_style = "Color";
                    AUPathMesh.AddMeshCollider(ref _hair_gos);
                    
                    GameObject color_go = GameObject.Find("Sprite_4");
                    _hair_color = color_go.renderer.material.GetColor("_CanColor");
                }
                else if(_current_select_tool == _hair_tool_buttons[13])
                {
                    _cur_hair_style = "Color";
                    AUPathMesh.AddMeshCollider(ref _hair_gos);
                    
                    GameObject color_go = GameObject.Find("Sprite_5");
                    _hair_color = color_go.renderer.material.GetColor("_CanColor");
                }
            }
        }
        
        /// <summary>
        /// Fires when a tool finishes lowering; the tool that was rising becomes the one the next
        /// selection will lower.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if(anim == _previous_tool_hide_anim)
            {
                _previous_select_tool = _current_select_tool;
            }
        }
        
        /// <summary>
        /// Moves the capture objects and their direct children to TransparentFX and renders them
        /// through a temporary orthographic camera that copies the main camera's view and culls
        /// every other layer. It reads the result back into a texture and saves it as a PNG under
        /// the user data directory. Deeper descendants keep their layer and are left out unless
        /// already on TransparentFX.
        /// </summary>
        IEnumerator ScreenCapture()
        {
            int layer_num = LayerMask.NameToLayer("TransparentFX");
            for(int i = 0; i < _screen_capture_gos.Count; ++i)
            {
                _screen_capture_gos[i].layer = layer_num;
                foreach(Transform child in _screen_capture_gos[i].transform)
                {
                    child.gameObject.layer = layer_num;
                }
            }
            // We should only read the screen buffer after rendering is complete
            yield return new WaitForEndOfFrame();
            
            RenderTexture render_texture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.RGB565);
            GameObject tempCamObject = new GameObject();
            Camera tempCam = tempCamObject.AddComponent<Camera>();
            tempCam.name = "Temporary Camera";
            tempCam.clearFlags = CameraClearFlags.SolidColor;
            tempCam.backgroundColor = new Color (0.0f, 0.0f, 0.0f, 1.0f);
            tempCam.transform.position = Camera.main.transform.position;
            tempCam.targetTexture = render_texture;
            tempCam.orthographic = true;
            tempCam.orthographicSize = Camera.main.orthographicSize;
            tempCam.aspect = Camera.main.aspect;
            tempCam.near = Camera.main.near;
            tempCam.far = Camera.main.far;
            tempCam.enabled = false;
            // Layer index n becomes the mask bit 1 << n, so only TransparentFX objects render.
            tempCam.cullingMask = (1 << LayerMask.NameToLayer("TransparentFX"));
            tempCam.Render();
            // The camera is disabled and is only needed for this one manual Render, so it is
            // removed right away.
            GameObject.DestroyImmediate(tempCamObject);
            
            // ReadPixels copies from the active render target, so the capture is made active for
            // the read and the previous target is restored after.
            RenderTexture m_oldRT = RenderTexture.active;
            RenderTexture.active = render_texture;
            Texture2D out_texture = new Texture2D(render_texture.width,render_texture.height,TextureFormat.RGB24,false);
            out_texture.ReadPixels(new Rect(0f,0f,render_texture.width, render_texture.height),0,0);
            out_texture.Apply();
            RenderTexture.active = m_oldRT;
            render_texture.Release();
            GameObject.Destroy(render_texture);
            
            yield return 0;
            
            // Puts the objects back on the Default layer, whatever layer they had before the
            // capture.
            layer_num = LayerMask.NameToLayer("Default");
            for(int i = 0; i < _screen_capture_gos.Count; ++i)
            {
                _screen_capture_gos[i].layer = layer_num;
                foreach(Transform child in _screen_capture_gos[i].transform)
                {
                    child.gameObject.layer = layer_num;
                }
            }
            
            byte[] bytes = out_texture.EncodeToPNG();
            string save_file_path = PageManager.Instance.userDataDir + "/DalviZaCrazyHairDay_HairGame_result.png";
            // WriteAllBytes replaces any earlier result file at this path.
            System.IO.File.WriteAllBytes(save_file_path, bytes);
            
            GameObject.Destroy(out_texture);
        }
        
        /// <summary>
        /// Destroys the strand and cut-piece objects this component created and drops its
        /// references to loaded assets, lists and scene objects.
        /// </summary>
        void OnDestroy()
        {
            _hair_root = null;
            
            for(int i = 0; i < _hair_material.Count; ++i)
            {
                _hair_material[i] = null;
            }
            _hair_material = null;
            
            _input_points = null;
            _cur_hair_go = null;
            
            for(int i = 0; i < _hair_meshes.Count; ++i)
            {
                _hair_meshes[i] = null;
            }
            _hair_meshes = null;
            
            for(int i = 0; i < _hair_gos.Count; ++i)
            {
                GameObject.Destroy(_hair_gos[i]);
            }
            _hair_gos = null;
            
            _hit_meshes = null;
            
            for(int i = 0; i < _cut_hair_gos.Count; ++i)
            {
                GameObject.Destroy(_cut_hair_gos[i]);
            }
            _cut_hair_gos = null;
            
            for(int i = 0; i < _bend_angles.Count; ++i)
            {
                _bend_angles[i] = null;
            }
            _bend_angles = null;

            _character_hair_go = null;

            _hair_color_particle_effect_prefab = null;

            for(int i = 0; i < _hair_tool_buttons.Count; ++i)
            {
                _hair_tool_buttons[i] = null;
            }
            _hair_tool_buttons = null;
            _previous_select_tool = null;
            _current_select_tool = null;
            
            _previous_tool_hide_anim = null;
            _current_tool_show_anim = null;
            
            for(int i = 0; i < _all_color_tools_go.Count; ++i)
            {
                _all_color_tools_go[i] = null;
            }
            _all_color_tools_go = null;
            
            for(int i = 0; i < _available_color_tools_go.Count; ++i)
            {
                _available_color_tools_go[i] = null;
            }
            _available_color_tools_go = null;
            
            for(int i = 0; i < _screen_capture_gos.Count; ++i)
            {
                _screen_capture_gos[i] = null;
            }
            _screen_capture_gos = null;
            
            _coroutine_manager = null;
    
            _spike_hair_texture = null;
            _curl_hair_texture = null;
            _original_hair_texture = null;
            
            _dryerAudioSource = null;
        }
    }
}
