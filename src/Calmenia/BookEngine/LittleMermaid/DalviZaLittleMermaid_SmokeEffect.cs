/*
 * Renders the right-page camera into a 768x1024 render texture and shows it through a smoke
 * simulation parented under a root object. Update steps the simulation every frame. Touch begin
 * and move disturb it, together with mask pixels read once at setup, while touch end and cancel do
 * nothing. OnDestroy releases and destroys the render texture and tears down the effect.
 */
using UnityEngine;
using System.IO;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_SmokeEffect : MonoBehaviour,AUTouchListener
	{
		CoroutineManager		_coroutine_manager;
		
		
		public Material			_smoke_effect_material;					// set by unity3d

		public Texture2D		_smoke_effect_init_map;
		public Texture2D		_smoke_effect_mask_texture;
		
		RenderTexture			_right_page_rendertexture;
		GameObject				_right_page_camera;
		
		Color[]					_mask_data;
		
		AUSmokeEffect				_smoke_effect;
		
		#region unity functions
		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
			
			InitSmokeEffect();
			
		}

		private void InitSmokeEffect()
		{
			// 16-bit ARGB1555 colour with no depth buffer (depth argument 0), matching the
			// 768x1024 effect size.
			_right_page_rendertexture = new RenderTexture(768,1024,0,RenderTextureFormat.ARGB1555);
			_right_page_rendertexture.Create();

			_right_page_camera = GameObject.Find("_13_pg11_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			
			GameObject	go_root = GameObject.Find("_1_smoke_effect_root");
			
			_smoke_effect = new AUSmokeEffect(1.0f,0.5f,1);
			_smoke_effect.effectMaterial = _smoke_effect_material;
			_smoke_effect.initParameters(new Vector2(768,1024),0.75f,_smoke_effect_init_map,-1);
			GameObject	go = _smoke_effect.effectGameObject;
			go.transform.parent = go_root.transform;
			go.transform.localPosition = Vector3.zero;
			
			// The effect shows the live camera output as its main texture, so the smoke distorts
			// whatever that camera draws.
			go.renderer.material.mainTexture = _right_page_rendertexture;
			
			if(_smoke_effect_mask_texture != null)
			{
				go.renderer.material.SetTexture("_MaskTex",_smoke_effect_mask_texture);
			}
			
			go.transform.localPosition = new Vector3(go.transform.localPosition.x,go.transform.localPosition.y,0);
			
			// The mask pixels are cached once so touches don't re-read the texture; GetPixels
			// needs the texture to be readable.
			_mask_data = _smoke_effect_mask_texture.GetPixels();
			

			_smoke_effect.update(Time.deltaTime);
		}
		
		void Start()
		{
		}
		
		void Update()
		{
			_smoke_effect.update(Time.deltaTime);
		}
		
		void OnDestroy()
		{
			// Release frees the GPU surface, then DestroyImmediate removes the texture object
			// itself.
			if(_right_page_rendertexture)
			{
				_right_page_rendertexture.Release();	
			}		
			DestroyImmediate(_right_page_rendertexture);

			_smoke_effect.tearDown();
			_smoke_effect = null;
			
			_mask_data = null;
		}
		#endregion
		
		#region disturb
		/// <summary>
		/// Passes the mask pixels with the mask's width and height so the effect can index the flat
		/// array.
		/// </summary>
		private void DisturbSmoke(Vector2 pos)
		{
			_smoke_effect.disturb(pos,_mask_data,
				_smoke_effect_mask_texture.width,_smoke_effect_mask_texture.height);

		}
		#endregion
		
		#region touch
		public bool OnLayerTouchBegan(AULayer layer,AUTouchEvent evt)
		{
			DisturbSmoke(evt.pos);
			
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer,AUTouchEvent evt)
		{
			DisturbSmoke(evt.pos);
			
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
