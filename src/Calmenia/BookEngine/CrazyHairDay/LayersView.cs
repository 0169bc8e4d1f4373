/*
 * Keeps a scrollbar handle in step with a scrolling content layer that holds audio layers, and
 * tracks one current AudioLayer so recording or playback can be stopped. Start finds the clip,
 * content and scrollbar layers by name and measures how far the handle can travel. Each Update
 * maps the content's vertical position onto that range. Other code sets CurrentAudioLayer, which
 * the stop methods act on and then clear, and every touch handler consumes its event.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class LayersView : MonoBehaviour, AUTouchListener
	{
		
	    AUClippingLayer _clipLayer = null;
	    AULayer _contentLayer = null;
	    private string _audiosDirPath = null;

		private AudioLayer _current_audio_layer = null;
		
		AULayer _scrollBgLayer     = null;
        AULayer _scrollHandleLayer = null;
		float _scroller_ratio;
		float _scrollSizeY;


        CoroutineManager _coroutine_manager;
        private UnityEngine.Object _audio_layer_prefab;
        void Awake()
        {
            _coroutine_manager = new CoroutineManager(this);
        }
        
        // Use this for initialization
		void Start ()
		{
			// Each named object must exist in the scene: GameObject.Find returns null otherwise,
			// and the GetComponent call then throws.
			_contentLayer = GameObject.Find("Content Layer").GetComponent<AULayer>();
			_clipLayer = GameObject.Find("Audio Layers View").GetComponent<AUClippingLayer>();
			_scrollBgLayer = GameObject.Find("Scroll BG").GetComponent<AULayer>();
			_scrollHandleLayer = GameObject.Find("Scroll Handle").GetComponent<AULayer>();
			_scrollBgLayer = GameObject.Find("Scroll BG").GetComponent<AULayer>();
			_scrollHandleLayer = GameObject.Find("Scroll Handle").GetComponent<AULayer>();

			// This is the handle's travel range, measured once here; size changes made later are
			// not picked up.
			_scrollSizeY = _scrollBgLayer.size.y - _scrollHandleLayer.size.y;
		}

		// Update is called once per frame
		void Update()
		{
			// calculates the scroller box ratio.
			_scroller_ratio = _scrollSizeY / (_clipLayer.size.y - _contentLayer.size.y);
			// For example, a 200-high background and a 40-high handle give a travel of 160; with a
			// 300-high clip and 700-high content the ratio is 160 / -400 = -0.4, so a content y of
			// -200 puts the handle at 80.
			float contentY  = _contentLayer.position.y;
			float handleY   = contentY * _scroller_ratio;
			float handleMaxY = _scrollBgLayer.size.y - _scrollHandleLayer.size.y;
			
			// The handle is clamped to [0, handleMaxY], so scrolling past either end pins it at
			// that end.
			handleY = (handleY < 0 ? 0 : (handleY > handleMaxY ? handleMaxY : handleY));
			_scrollHandleLayer.position = new Vector2(0, handleY);
		}
		
		public void ResetLayers(){
			// Every transform whose name contains "Audio Layer" must carry an AudioLayer
			// component, because ResetAudio is called on each of them without a check.
			Transform[] transformsInChildren = GameObject.Find("Content Layer").GetComponentsInChildren<Transform>();
			foreach (Transform transform in transformsInChildren){
				if(transform.name.Contains("Audio Layer")){
					AudioLayer layer = (AudioLayer) transform.GetComponent(typeof(AudioLayer));
					layer.ResetAudio();
				}
			}
		}
		
		public void StopCurrentRecording(){
			// The reference is cleared after stopping, so a second call does nothing; both stop
			// methods clear the same field.
			if(_current_audio_layer != null){
				_current_audio_layer.StopRecording();
				_current_audio_layer = null;
			}
		}
		
		public void StopCurrentPlayback(){
			if(_current_audio_layer != null){
				_current_audio_layer.StopPlayback();
				_current_audio_layer = null;
			}
		}


#region AUTouchListener
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			return true; // Consume events so that the page background is not touchable 
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return true;  // Consume events so that the page background is not touchable 
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return true;  // Consume events so that the page background is not touchable 
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
        #endregion
        /// <summary>
        /// Drops references to the scene objects and helpers when the view is destroyed.
        /// </summary>
        void OnDestroy()
        {
            _clipLayer = null;
            _contentLayer = null;
            _current_audio_layer = null;
            _scrollBgLayer = null;
            _scrollHandleLayer = null;
            _coroutine_manager = null;
            _audio_layer_prefab = null;
        }

		public string AudiosDirPath {
			get {
				return _audiosDirPath;
			}
		}
		
		/// <summary>
		/// Other code assigns this when a layer starts recording or playing, so
		/// StopCurrentRecording and StopCurrentPlayback know which layer to stop.
		/// </summary>
		public AudioLayer CurrentAudioLayer {
			get {
				return _current_audio_layer;
			}
			set {
				_current_audio_layer = value;
			}
		}
	}
}
