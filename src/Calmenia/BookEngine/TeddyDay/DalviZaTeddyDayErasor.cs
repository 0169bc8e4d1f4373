/*
 * Covers a picture with an opaque layer that the user rubs away. Eraser stamps, spaced 16 units
 * along each touch movement, are rendered by _brushcamera into a render texture that the cover's
 * material reads as _PaintTex. OnRenderObject destroys the stamps after one frame. After 1500
 * stamps in total, the cover's _Opacity fades from 1 to 0, and the cover is deactivated when the
 * fade ends. Init, which Awake calls last and others may call again, clears the texture and resets
 * the count and opacity.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay
{
    public class DalviZaTeddyDayErasor : MonoBehaviour, AUBasicAnimListener, AUSceneListener
    {

        private Vector3 _current_pt;
        private Vector3 _prev_pt;

        private RenderTexture _renderTexture = null;

        private List<GameObject> _brushlist = null;

        private Vector2 _design_dim;

        public Camera _brushcamera;

        private AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();

        /// <summary>
        /// Stamps drawn since the last Init or fade; 1500 triggers the fade, which at 16 units per
        /// stamp is about 24000 units of finger movement.
        /// </summary>
        private int _stroke_count = 0;



        private GameObject _cover_go;
        private Object _brush_prefab;

        private Texture2D m_out_texture;
        
        public DalviZaTeddyDayErasor()
        {
        }

        private void Awake()
        {
            AUAssetLoader.LoadResources(
                new CoroutineManager(this),
                PageManager.Instance.ResourceAssetBundleURL,
                1,
                "DalviZaTeddyDay_EraseBrush_Prefab",
                delegate(Object val)
                {
                    _brush_prefab = val;        
                }
            );
            // The texture size comes from the BrushCameraLayer. _brushcamera is used here, so it
            // must be assigned before Awake.
            GameObject brushCameraLayer = GameObject.Find("BrushCameraLayer");
            _design_dim = brushCameraLayer.GetComponent<AULayer>().size;

            _renderTexture = new RenderTexture((int)_design_dim.x, (int)_design_dim.y, 24, RenderTextureFormat.ARGB32);
            _renderTexture.Create();

            _brushcamera.targetTexture = _renderTexture;
            _brushcamera.aspect = _design_dim.x / _design_dim.y;

            _brushlist = new List<GameObject>();

            //set temporary texture and partially transparent brush stroke
            _cover_go = GameObject.Find("7_pg3_Cover");
            _cover_go.renderer.material.SetTexture("_PaintTex", _renderTexture);
            _brushlist = new List<GameObject>();
            // Init runs last because it uses _renderTexture and _cover_go, both assigned above.
            Init();
        }

        private void Start()
        {

        }

        public void Init()
        {
            RenderTexture cur_rt = RenderTexture.active;
            RenderTexture.active = _renderTexture;
            // Opaque black is the starting content of the texture the cover reads as _PaintTex.
            GL.Clear(true, true, new Color(0.0f, 0.0f, 0.0f, 1.0f));
            RenderTexture.active = cur_rt;

            _stroke_count = 0;
            _cover_go.renderer.material.SetFloat("_Opacity", 1.0f);
        }

        // Update is called once per frame
        void Update()
        {
            // The fade keeps advancing after the cover is hidden, so it updates before the early
            // return.
            _fadeAnim.Update();

            if (!_cover_go.activeInHierarchy)
                return;
            foreach (Touch touch in Input.touches)
            {

                if (touch.phase == TouchPhase.Began)
                {
                    _current_pt = Camera.main.ScreenToWorldPoint(touch.position);
                    _prev_pt = _current_pt;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    _current_pt = Camera.main.ScreenToWorldPoint(touch.position);
                }
            }

            float mag = Vector3.Magnitude(_current_pt - _prev_pt);
            Vector3 normal = Vector3.Normalize(_current_pt - _prev_pt);
            // Stamps are 16 units apart, half as dense as the crayon page, and there is no Ended
            // handling here. No stamps are made until the brush prefab has loaded.
            int amount = _brush_prefab == null ? 0 : (int)Mathf.Ceil(mag / 16.0f);
            float unit = mag / amount;

            for (int a = 0; a < amount; a++)
            {
                GameObject brush_go = (GameObject)Instantiate(_brush_prefab);
                Vector3 newPosition = _prev_pt + unit * a * normal;
                brush_go.transform.position = newPosition;

                _brushlist.Add(brush_go);
            }

            _prev_pt = _current_pt;
            // Stamps drawn during the fade are not counted, so the threshold cannot fire again
            // mid-fade.
            if (!_fadeAnim.isPlaying)
                _stroke_count += amount;

            if (_stroke_count >= 1500)
            {
                _stroke_count = 0;
                DismissEraser();
            }
        }

        private void OnRenderObject()
        {
            foreach (GameObject go in _brushlist)
            {
                Destroy(go);
            }
            _brushlist.Clear();
        }



        /// <summary>
        /// Clears the paint texture back to opaque black once the incoming transition ends.
        /// </summary>
        public void OnSceneTransitionEnded(AUScene scene)
        {
            Debug.Log("call OnSceneTransitionEnded");
            RenderTexture cur_rt = RenderTexture.active;
            RenderTexture.active = _renderTexture;
            GL.Clear(true, true, new Color(0.0f, 0.0f, 0.0f, 1.0f));
            RenderTexture.active = cur_rt;
        }

        /// <summary>
        /// Snapshots the paint texture, frees the render texture at once, and gives the cover the
        /// snapshot, so the cover keeps its look while the scene changes; OnDestroy destroys the
        /// snapshot.
        /// </summary>
        public void OnSceneWillChange(AUScene scene)
        {

            RenderTexture cur_rt = RenderTexture.active;
            RenderTexture.active = _renderTexture;
            m_out_texture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
            m_out_texture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
            m_out_texture.Apply();
            RenderTexture.active = cur_rt;

            if ((bool)_renderTexture)
            {

                _renderTexture.Release();

            }
            DestroyImmediate(_renderTexture);
            _renderTexture = null;



            _cover_go.renderer.material.SetTexture("_PaintTex", m_out_texture);
        }

        /// <summary>
        /// Sets up a fade of duration 3.0 from 1 to 0 that writes each value to the cover's
        /// _Opacity, then plays it; OnBasicAnimEnded hides the cover.
        /// </summary>
        private void DismissEraser()
        {
            _fadeAnim.RemoveListener(this);

            _fadeAnim.duration = 3.0f;
            _fadeAnim.fromValue = 1.0f;
            _fadeAnim.toValue = 0.0f;
            _fadeAnim.AddTarget(delegate(float val)
            {
                _cover_go.renderer.material.SetFloat("_Opacity", val);
            });
            _fadeAnim.Play(true);
            _fadeAnim.AddListener(this);
        }

        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == _fadeAnim)
            {
                // Deactivating the cover makes Update return early, so erasing stops.
                _cover_go.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            Destroy(m_out_texture);
            m_out_texture = null;
            _cover_go = null;
            _brush_prefab = null;
            _brushlist.Clear();
            _brushlist = null;
            _brushcamera = null;
            _fadeAnim = null;
        }

    }
}
