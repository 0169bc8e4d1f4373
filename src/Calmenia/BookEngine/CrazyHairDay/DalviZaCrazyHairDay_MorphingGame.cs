/*
 * Lets the player load a photo from the gallery or front camera, place it on a photo layer, and
 * turn the part under a capture box into a warped face image shown on the KidFace sprite.
 * OnButtonUp opens the picker, and ImagePickerDidFinishPicking loads the chosen file, caps it at
 * 1024 pixels, fades the popup out and calls GenerateMorphedTexture. That method renders the
 * TransparentFX layer with a throwaway camera and copies the capture box region to the CPU.
 * StartMorphing then blits it through a displace shader over two frames and reads it back into
 * _outputTexture, which Accept writes as a PNG before returning to the book page.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Calmenia;
using Calmenia.Util;
namespace Calmenia.BookEngine.CrazyHairDay
{
    public class DalviZaCrazyHairDay_MorphingGame : MonoBehaviour, AUBasicAnimListener, AUButtonListener, AUTouchListener
	{
		private AUButton _albumButton;
		private AUButton _cameraButton;
		private AUButton _cancelButton;
		private AUButton _acceptButton;
		private AUButton _exitButton;
		
		private AUBasicAnim<float> _fadeoutAnim;
		/// <summary>
		/// Sent to the shader as _ratio in ApplyDisplaceMap on every morph.
		/// </summary>
		private float _DISTORT_RATIO = 1.0f;
		private float _FADE_DURATION = 0.5f;
		/// <summary>
		/// Face-mask opacity while a finger is down on the photo layer; touch end sets it back to
		/// 1.
		/// </summary>
		private float _MASK_FADE_OPACITY = 0.8f;
		/// <summary>
		/// Folder name under userDataDir handed to the picker for both camera and gallery.
		/// </summary>
		private string _IMAGE_FOLDER = "morphedImage";
		/// <summary>
		/// Index into the book's pages list used by GoBackToPage; cancel, accept and exit all lead
		/// to this page.
		/// </summary>
		private int _TARGET_PAGE_IDX = 23;
		private int _WEBCAM_WIDTH = 800;
		private int _WEBCAM_HEIGHT = 600;

		/// <summary>
		/// Set by any recognised button so later presses are ignored. It is cleared only when the
		/// popup fade ends or the picker reports a cancel, so after accept, cancel or exit it stays
		/// set until the scene changes.
		/// </summary>
		private bool _buttonPressed;
		
		private AUImagePicker _ImagePicker;
		private AULayer _facemaskLayer;
		private AULayer _photoLayer;
		private AULayer _captureBox;
		private AULayer _webcamLayer;
		
		private RenderTexture _captureRenderTexture;
		private Texture2D _capturedTexture;
		private WebCamTexture _webcamTexture;
		
		/// <summary>
		/// Bound to the shader's _displaceTex and _maskTex each time CreateMaterial runs; OnDestroy
		/// only clears these two references and does not destroy them.
		/// </summary>
		public Texture2D _displaceTexture;
		public Texture2D _kidFaceMaskTexture;
		private Texture2D _outputTexture;
		private Material _displaceMaterail;
		private RenderTexture _morphingRenderTexture;
		private Texture2D _scale_tex;

		void Start ()
		{
			_albumButton = GameObject.Find ("ButtonAlbum").GetComponent<AUButton> ();
			_cameraButton = GameObject.Find ("ButtonCamera").GetComponent<AUButton> ();
			_cancelButton = GameObject.Find ("ButtonCancel").GetComponent<AUButton> ();
			_acceptButton = GameObject.Find ("ButtonAccept").GetComponent<AUButton> ();
			_exitButton = GameObject.Find ("ButtonExit").GetComponent<AUButton> ();
			_webcamLayer = GameObject.Find ("05_WebcamSprite").GetComponent<AULayer> ();
			var popupLayer = GameObject.Find ("04_PopupBg").GetComponent<AULayer> ();
			
			// Fades the popup layer's opacity from 1 to 0 over _FADE_DURATION seconds; registering
			// this object as listener lets OnBasicAnimEnded unlock the buttons when it finishes.
			_fadeoutAnim = new AUBasicAnim<float> ();
			_fadeoutAnim.AddTarget (val => {
				popupLayer.opacity = val;
                    });
			_fadeoutAnim.fromValue = 1.0f;
			_fadeoutAnim.toValue = 0.0f;
			_fadeoutAnim.duration = _FADE_DURATION;
			_fadeoutAnim.AddListener (this);
			
			_photoLayer = GameObject.Find ("PhotoLayer").GetComponent<AULayer> ();
			_captureBox = GameObject.Find ("CaptureBox").GetComponent<AULayer> ();
			_facemaskLayer = GameObject.Find ("02_Facemask").GetComponent<AULayer> ();
			_ImagePicker = new AUImagePicker ();
		}
		
		void Update ()
		{
			// The animation is advanced only here, so without this tick the fade would never
			// finish and _buttonPressed would never be cleared.
			_fadeoutAnim.Update ();
		}


	   public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if(layer == _photoLayer)
			{
				_facemaskLayer.opacity = _MASK_FADE_OPACITY;
			}
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			Debug.Log ("TouchEnded");
			if(layer == _photoLayer)
			{
				_facemaskLayer.opacity = 1.0f;
				// The morph is rebuilt from whatever now lies under the capture box each time a
				// touch on the photo ends.
				GenerateMorphedTexture();
			}
			else if(layer == _webcamLayer)
			{
				// Runs the picker-finished handler directly; "Webcam" does not contain
				// "Cancelled", so it takes the loading branch and reads the picker's current image
				// path.
				StartCoroutine(ImagePickerDidFinishPicking("Webcam"));
			}
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
		}
		
		public void OnButtonDown (AUButton button)
		{
		}
		
		public void OnButtonUp (AUButton button)
		{
			// One action at a time: while a previous one is pending every button is ignored.
			if (_buttonPressed) {
				return;
			}
	
			if (button == _albumButton) {
				_buttonPressed = true;
				OpenGallery ();
			} else if (button == _cameraButton) {
				_buttonPressed = true;
				OpenCamera ();
			} else if (button == _cancelButton) {
				_buttonPressed = true;
				GoBackToPage ();
			} else if (button == _acceptButton) {
				_buttonPressed = true;
				// SaveOutputTexture does nothing if no morph has been made yet, so accepting
				// without a photo just leaves the page.
				SaveOutputTexture();
				GoBackToPage ();
			} else if (button == _exitButton) {
				_buttonPressed = true;
				GoBackToPage ();
			}
		}
		
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			if (anim == _fadeoutAnim) {
				_buttonPressed = false;
			}
		}
		
		///////////////////////////////////////
		// private utility
		/////////////////////////////////////// 
		private void GenerateMorphedTexture()
		{
			Debug.Log ("call GenerateMorphedTexture()");
			//prepare render texture if necessary
			if(_captureRenderTexture == null)
			{
				GameObject scene = GameObject.Find ("Scene");
				Vector2 frontLayerSize = scene.GetComponent<AULayer> ().size;
				// Sized from the Scene layer in 16-bit ARGB1555 format; it is created only when
				// the field is null.
				_captureRenderTexture = new RenderTexture((int)frontLayerSize.x,(int)frontLayerSize.y,0,RenderTextureFormat.ARGB1555);
				_captureRenderTexture.Create();
			}

			GameObject tempCamObject = new GameObject();
			Camera tempCam = tempCamObject.AddComponent<Camera>();
			tempCam.name = "Temporary Camera";
			tempCam.clearFlags = CameraClearFlags.Color;
			// Only objects on the TransparentFX layer are drawn, over an opaque black background.
			tempCam.cullingMask = 1 << LayerMask.NameToLayer("TransparentFX");
			tempCam.backgroundColor = new Color(0,0,0,1);
			tempCam.transform.position = Camera.main.transform.position;
			tempCam.targetTexture = _captureRenderTexture;
			tempCam.orthographic = true;
			
			tempCam.orthographicSize = Camera.main.orthographicSize;
			// The aspect is a fixed constant rather than copied from the main camera, while
			// position and orthographic size are copied from it.
			tempCam.aspect = 1.7786459f;
			tempCam.near = 0.1f;
			tempCam.far = 1000f;
			// Disabled so it draws only through the explicit Render call below, not every frame;
			// it is destroyed right after that one render.
			tempCam.enabled = false;
			tempCam.Render();
			GameObject.DestroyImmediate(tempCamObject);
			// Copy the RenderTexture from the GPU to the CPU
			RenderTexture m_oldRT = RenderTexture.active;
			// ReadPixels reads from the active render texture, so it is switched here and the
			// previous one is restored after the copy.
			RenderTexture.active  = _captureRenderTexture;
			if(_capturedTexture!=null)
			{
				// The CPU texture is reused across morphs and only resized to the current capture
				// box size.
				_capturedTexture.Resize((int)_captureBox.size.x,(int)_captureBox.size.y);
			}
			else
			{
				_capturedTexture = new Texture2D( (int)_captureBox.size.x, (int)_captureBox.size.y, TextureFormat.ARGB32, false );
			}
			// The capture box position is used as pixel coordinates in the render texture: a box
			// at (100, 50) of size 300x400 copies pixels 100–399 across and 50–449 up into the
			// texture's origin.
			_capturedTexture.ReadPixels( new Rect(_captureBox.position.x,_captureBox.position.y,_captureBox.size.x,_captureBox.size.y ), 0, 0);
			_capturedTexture.Apply();
			RenderTexture.active = m_oldRT;
			_captureRenderTexture.Release();
			
			// Released and destroyed once the copy is on the CPU.
			GameObject.DestroyImmediate(_captureRenderTexture);
			// The shader pass runs as a coroutine so its steps are spread over frames.
			StartCoroutine(StartMorphing());
		}

		private IEnumerator StartMorphing()
		{
			Debug.Log ("StartMorphing");

			// bind all material, result goes to RenderTexture u1
			CreateMaterial ();
			RenderTexture oldRT = RenderTexture.active;
			if(_morphingRenderTexture == null)
			{
				// create render texture
				_morphingRenderTexture = new RenderTexture(_capturedTexture.width, _capturedTexture.height, 0,RenderTextureFormat.ARGB32);
				_morphingRenderTexture.Create();
			}
			
			RenderTexture.active = _morphingRenderTexture;
			// Cleared to transparent black before the blit.
			GL.Clear(true, true, new Color(0,0,0,0));
			RenderTexture.active = oldRT;
			
			// Each yield waits one frame, so the clear, the blit and the read-back happen on three
			// separate frames.
			yield return null;

			// display to RenderTexture u1
			ApplyDisplaceMap ();


			yield return null;
			// save
			GenerateOutputTexture ();
		}

		private void CreateMaterial()
		{
			Debug.Log ("CreateMaterial");
			// create displace material if necessary
			if(_displaceMaterail == null)
			{
				// Created once and reused; Shader.Find looks the shader up by name.
				_displaceMaterail = new Material(Shader.Find("DalviZaCrazyHairDay/Displace"));
			}
			// assign the parameter and texture
			_displaceMaterail.SetTexture ("_displaceTex", _displaceTexture);
			_displaceMaterail.SetTexture ("_maskTex", _kidFaceMaskTexture);
			// Texel size of the captured image: a 300-pixel-wide capture gives 1/300, about
			// 0.00333.
			_displaceMaterail.SetFloat ("_one_over_width", 1.0f/(float)_capturedTexture.width);
			_displaceMaterail.SetFloat ("_one_over_height", 1.0f/(float)_capturedTexture.height);
		}
		
		private void ApplyDisplaceMap()
		{
			Debug.Log ("ApplyDisplaceMap");
			// set the displace ratio
			_displaceMaterail.SetFloat ("_ratio", _DISTORT_RATIO);
			// Draws the captured texture through the displace material into the morphing render
			// texture.
			Graphics.Blit(_capturedTexture,_morphingRenderTexture,_displaceMaterail);
		}
		
		private void GenerateOutputTexture()
		{
			// Copy the RenderTexture from the GPU to the CPU
			Debug.Log ("GenerateOutputTexture");
			RenderTexture m_oldRT = RenderTexture.active;
			RenderTexture.active  = _morphingRenderTexture;
			if(_outputTexture!=null)
			{
				_outputTexture.Resize(_morphingRenderTexture.width,_morphingRenderTexture.height);
			}
			else
			{
				// Same size as the morphing render texture; reused and resized on later runs.
				_outputTexture = new Texture2D( _morphingRenderTexture.width, _morphingRenderTexture.height, TextureFormat.ARGB32, false );
			}
			_outputTexture.ReadPixels( new Rect(0,0,_morphingRenderTexture.width,_morphingRenderTexture.height ), 0, 0);
			_outputTexture.Apply();
			// The active render texture is set to null here rather than to the saved one.
			RenderTexture.active = null;
			// destory temporary render texture
			_morphingRenderTexture.Release();
			GameObject.DestroyImmediate(_morphingRenderTexture);
			
			// get the kid face sprite
			AUSprite renderSprite = GameObject.Find ("KidFace").GetComponent<AUSprite> ();
			AULayer dstLayer = renderSprite.GetComponent<AULayer> ();
			// scale texture;
			AUTextureScaleHelper.Bilinear(_outputTexture,(int)dstLayer.size.x,(int)dstLayer.size.y);
			renderSprite.texture = _outputTexture;
		}
		
		private void SaveOutputTexture()
		{
			// Nothing is written until a morph has produced a texture.
			if (_outputTexture == null) {
				return;
			}
			byte[] bytes = _outputTexture.EncodeToPNG();
			// Fixed file name in the user data folder, so each accept overwrites the previous
			// image.
			var fileName = PageManager.Instance.userDataDir + "/morphed_image.png";
			Debug.Log ("onExit:" + fileName);
			File.WriteAllBytes(fileName, bytes);
		}

		private void GoBackToPage ()
		{
			Debug.Log ("GoBackToPage: " + PageManager.Instance.bookConfig.book.pages[_TARGET_PAGE_IDX].id);
			// Takes the target page's id from the book config and switches scene with both pages
			// moving up.
			AUScene.ChangeScene (PageManager.Instance.bookConfig.book.pages[_TARGET_PAGE_IDX].id, AUSceneTransition.TransitionType.BothMoveUp);
		}
		
		private void OpenCamera ()
		{
			Debug.Log ("OpenCamera()");
			// The picker is torn down and rebuilt on every open; camera and gallery differ only in
			// picker type.
			_ImagePicker.DeleteImagePicker ();
			_ImagePicker.CreateImagePicker ("Scene");
			_ImagePicker.SetMediaType (AUImagePicker.ImagePickerMediaType.MediaTypeImage);
			_ImagePicker.SetPickerType (AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront);
			_ImagePicker.ShowImagePicker (PageManager.Instance.userDataDir, _IMAGE_FOLDER);
		}
		
		private void OpenGallery ()
		{
			Debug.Log ("OpenGallery()");
			_ImagePicker.DeleteImagePicker ();
			_ImagePicker.CreateImagePicker ("Scene");
			_ImagePicker.SetMediaType (AUImagePicker.ImagePickerMediaType.MediaTypeImage);
			_ImagePicker.SetPickerType (AUImagePicker.ImagePickerType.ImagePickerTypeCameraRoll);            
			_ImagePicker.ShowImagePicker (PageManager.Instance.userDataDir, _IMAGE_FOLDER);
		}
		
		public IEnumerator ImagePickerDidFinishPicking (string msg)
		{
			Debug.Log ("Image picker finished capturing image with msg: \n" + msg);
			
			// Handle Cancel
			if(msg.Contains("Cancelled"))
			{
				// A cancel only unlocks the buttons; the photo, fade and morph are left as they
				// were.
				_buttonPressed = false;
				yield return null;
			} else {
				
				// Resize the sprite so that the scale is 1:1
				_photoLayer.GetComponent<Transform>().localScale = new Vector3(1.0f,1.0f,1.0f);
				
				// Release previously cached image
				if (_scale_tex != null) {
					// The previous photo texture is destroyed before a new one replaces it.
					Destroy (_scale_tex);
				}
				
				// Load from memory
				string path = null;
				path = _ImagePicker.GetImagePath();
				// The picked image is read from its local path through a file URL.
				WWW www = new WWW ("file://" + path);
				yield return www;
				
				if (www.error != null) {
					// An error is only logged; the code still goes on to load into the texture.
					Debug.LogError ("Found error with loading iamge " + www.error);
				}
				
				// A 1x1 placeholder that LoadImageIntoTexture resizes to the loaded image's size.
				_scale_tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
				www.LoadImageIntoTexture (_scale_tex);
				
				www.Dispose ();
				www = null;
				
				Resources.UnloadUnusedAssets ();
				
				float scale_x = 1024.0f / _scale_tex.width;
				float scale_y = 1024.0f / _scale_tex.height;
				// The smaller factor keeps the aspect ratio: a 2048x1536 photo gives 0.5 and
				// 0.667, so it becomes 1024x768; photos within 1024 on both sides are left as they
				// are.
				float scale = scale_x < scale_y ? scale_x : scale_y;
				
				if(_scale_tex.width > 1024 || _scale_tex.height > 1024)
				{
					AUTextureScaleHelper.Bilinear(_scale_tex,(int)(_scale_tex.width*scale),(int)(_scale_tex.height*scale));
				}
				
				AUSprite photpSprite = _photoLayer.GetComponent<AUSprite>();
				photpSprite.texture = _scale_tex;
				// reset the scale after selecting
				_photoLayer.scale = new Vector2(1.0f,1.0f);
				_photoLayer.rotation = 0.0f;
				
				// The end of this fade is what clears _buttonPressed after a successful pick.
				_fadeoutAnim.Play (true);
				// The morph is built at once from the capture box over the new photo.
				GenerateMorphedTexture();
			}
		}
		
		
		///////////////////////////////////////
		// destructor
		/////////////////////////////////////// 
		private void OnDestroy ()
		{
			_albumButton = null;
			_cameraButton = null;
			_cancelButton = null;
			_acceptButton = null;
			_exitButton = null;
			
			_fadeoutAnim = null;
			
			// The native picker is removed, and the textures and material this object created are
			// destroyed; other references are just cleared.
			_ImagePicker.DeleteImagePicker ();
			_ImagePicker = null;
			
			_facemaskLayer = null;
			_photoLayer = null;
			_captureBox = null;
			_webcamLayer = null;
			
			_captureRenderTexture = null;
			Destroy (_capturedTexture);
			Destroy (_webcamTexture);
			
			_displaceTexture = null;
			_kidFaceMaskTexture = null;
			Destroy (_outputTexture);
			
			Destroy(_scale_tex);
			Destroy (_displaceMaterail);
			_morphingRenderTexture = null;
		}
    }
}
