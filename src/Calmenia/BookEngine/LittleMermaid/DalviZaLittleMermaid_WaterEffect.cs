/*
 * Runs a water ripple simulation sized 768x1024 under a root object, steps it every frame in
 * Update and disturbs it at touch-begin and touch-move positions. Ending or cancelling a touch has
 * no effect, and OnDestroy tears the effect down.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_WaterEffect : MonoBehaviour,AUTouchListener
	{
		CoroutineManager		_coroutine_manager;
		
		
		public Material			_water_effect_material;					// set by unity3d
		
		public Texture2D		_water_effect_init_height_map;
		public Texture2D		_water_effect_mask_texture;

		private AUWaterEffect		_water_effect;

		#region unity functions
		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
			
			InitWaterEffect();
		}
		
		private void InitWaterEffect()
		{
			GameObject	go_root = GameObject.Find("_1_water_effect_root");
			
			_water_effect = new AUWaterEffect(0.15f,0.1f,0.5f);
			_water_effect.effectMaterial = _water_effect_material;
			_water_effect.initParameters(new Vector2(768,1024),
			                            1.0f,_water_effect_init_height_map,-1);

			GameObject	go = _water_effect.effectGameObject;
			go.transform.parent = go_root.transform;
			// Keeps the x,y the effect created and forces z to 0 under the root.
			go.transform.localPosition = new Vector3(go.transform.localPosition.x,go.transform.localPosition.y,0);
		}
		
		void Start()
		{
		}
		
		/// <summary>
		/// Stepped with the frame's delta time, so ripples advance even without touches.
		/// </summary>
		void Update()
		{
			_water_effect.update(Time.deltaTime);
		}
		
		void OnDestroy()
		{
			_water_effect.tearDown();
		}
		#endregion

		#region touch
		/// <summary>
		/// Touch begin and move pass their position with the matching touch type.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer,AUTouchEvent evt)
		{
			_water_effect.disturb(evt.pos,AUVisualEffect.TouchType.TOUCH_START);
			
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer,AUTouchEvent evt)
		{
			_water_effect.disturb(evt.pos,AUVisualEffect.TouchType.TOUCH_MOTION);
			
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer,AUTouchEvent evt)
		{
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer,AUTouchEvent evt)
		{
		}
		#endregion
	}
}
