/*
 * Runs a small popup that holds a music on/off switch. Clicking the popup's own button scales its
 * layer from 0 to 1 or back. A touch on touchDetectLayer closes it. OnButtonUp flips a static
 * music flag, swaps which of two indicator layers is visible, and stops or plays the AudioSource
 * on "Cameras". Start must run before any click, because _layer and the listeners are set up
 * there.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	#pragma warning disable 0414
	public class AbcMusicSetting : MonoBehaviour, AUButtonListener, AUTouchListener
	{
		private const float SCALE_UP_DURATION = 0.3f;
		private const float SCALE_DOWN_DURATION = 0.2f;
		
		public AbcFlipPage flipPage;
		public AULayer touchDetectLayer;
		public AULayer onLayer;
		public AULayer offLayer;
		
		/// <summary>
		/// Static, so every instance of the popup shares one on/off state and shows it the next
		/// time Show runs.
		/// </summary>
		private static bool _musicOn = true;
		
		private AULayer _layer;
		
		private AUBasicAnim<float> _scaleAnim = new AUBasicAnim<float>();
		
		public void OnButtonClicked(){
			// Clicks are ignored while a scale animation is running, so a fast double click cannot
			// reverse an open or close halfway through.
			if(_scaleAnim.isPlaying)return;
			
			if(_layer.scale.x != 0f){
				Hide();
			}
			else
			{
				if(name == "_16_music_setting_1"){
					if(flipPage.curPageIndex == -1){
						// 355.2° is the same rotation as −4.8°, which is the cover angle
						// AbcMovingCam tilts the camera to.
						_layer.rotation = 360f - 4.8f; //dirty work
					}
					else
					{
						_layer.rotation = 0;
					}
				}
				Show();
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt){
			if(layer == touchDetectLayer){
				TouchOutsidePopup();
			}
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt){
			if(layer == touchDetectLayer){
				TouchOutsidePopup();
			}
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt){
			if(layer == touchDetectLayer){
				TouchOutsidePopup();
			}
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt){
		}
		
		public void OnButtonDown(AUButton button){
		}
		
		public void OnButtonUp(AUButton button){
			if(_musicOn){
				_musicOn = false;
				onLayer.opacity = 0f;
				offLayer.opacity = 1f;
				GameObject.Find("Cameras").GetComponent<AudioSource>().Stop();
			}
			else
			{
				_musicOn = true;
				onLayer.opacity = 1f;
				offLayer.opacity = 0f;
				GameObject.Find("Cameras").GetComponent<AudioSource>().Play();
			}
		}
		
		void Start(){
			_layer = GetComponent<AULayer>();
			GetComponent<AUButton>().AddListener(this);
			
			touchDetectLayer.AddListener(this);
			
			_scaleAnim.AddTarget((val) => {
				_layer.scale = new Vector2(val, val);
			});
			_scaleAnim.easingFunc = AUBasicAnim.EaseInOut;
		}
		
		void Update(){
			_scaleAnim.Update();
		}
		
		private void TouchOutsidePopup(){
			// The playing check also covers the first frame of an opening, when scale may still be
			// 0.
			if(_layer.scale.x != 0f || _scaleAnim.isPlaying){
				Hide();
			}
		}
		
		private void Show(){
			_scaleAnim.fromValue = 0f;
			_scaleAnim.toValue = 1f;
			_scaleAnim.duration = SCALE_UP_DURATION;
			_scaleAnim.Play(true);
			
			// Only these two object names move the indicators; any other instance keeps their
			// current positions.
			if(name == "_16_music_setting_1"){
				onLayer.position = new Vector2(29, 68);
				offLayer.position = new Vector2(-5, 68);
			}
			else if(name == "_17_music_setting_2"){
				onLayer.position = new Vector2(29, -88);
				offLayer.position = new Vector2(-5, -88);
			}
			
			if(_musicOn)
			{
				onLayer.opacity = 1f;
				offLayer.opacity = 0f;
			}
			else
			{
				onLayer.opacity = 0f;
				offLayer.opacity = 1f;
			}
		}
		
		public void Hide(){
			// Touch began, moved and ended each call TouchOutsidePopup, so this guard keeps
			// repeated events from restarting a close that is already shrinking.
			if(_scaleAnim.fromValue > _scaleAnim.toValue && _scaleAnim.isPlaying)return;
			
			// Starting from the current scale means a close during an opening shrinks from, say,
			// 0.6 rather than jumping back to 1.
			_scaleAnim.fromValue = _layer.scale.x;
			_scaleAnim.toValue = 0f;
			_scaleAnim.duration = SCALE_DOWN_DURATION;
			_scaleAnim.Play(true);
		}
	}
	#pragma warning restore 0414
}
