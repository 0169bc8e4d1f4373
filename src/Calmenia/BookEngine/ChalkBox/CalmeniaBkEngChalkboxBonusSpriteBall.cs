/*
 * Drives a draggable ball on the bonus page. A touch claims the page's shared sprite lock, puts a
 * ball mask texture on "Mask_Layer" and shows the ball's first animation frame. While the ball is
 * dragged, the mask pixel under the finger decides between that frame and a grey cross image.
 * Releasing over an opaque mask pixel loads a left or right sound and plays the sprite animation;
 * otherwise the ball jumps back to its start. OnAnimationEnded restores the start position, the
 * idle image and dragging.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkboxBonusSpriteBall : MonoBehaviour, AUAnimationsListener, AUTouchListener {
		
		bool m_is_animating;
		Vector3 m_initial_pos;
		string m_imagename;
		string m_first_imagename;
		string m_cross_image;
		bool m_to_animate;
		bool m_is_picked;
		bool m_layer_touch_began;
		CalmeniaBkEngChalkboxBonusPhase m_scene_script;

		// Use this for initialization
		void Start () {
			m_initial_pos = transform.localPosition;
			m_imagename = GetComponent<AUSprite>().imageName;
			AUAnimations.AUImageAnim anim = gameObject.GetComponent<AUAnimations>().GetImageAnimAt(0);
			int anim_atlas_idx = anim.GetAtlasIndexAt(0);
			exAtlas.Element element = GetComponent<AUSprite>().GetAtlas().elements[anim_atlas_idx];
			// The first frame of image animation 0 serves as the valid-drop look during drags.
			m_first_imagename = element.name;
			m_cross_image = "Phase11_ball_grey";

			m_scene_script = GameObject.Find ("Scene").GetComponent <CalmeniaBkEngChalkboxBonusPhase>();
			// Half a second after start, the scalar animation is stopped, its scales are zeroed
			// and the component is disabled.
			StartCoroutine( StopAllAnimations(0.5f) );
		}
		
		// Update is called once per frame
		void Update () {
		
		}

		void UpdatePosition () {

			Touch[] touches = Input.touches;
			// Multi-touch gestures are ignored, and the ray below is built from
			// Input.mousePosition rather than from the touch itself.
			if ( touches.Length != 1 ) return;

			// m_is_picked only turns true once the mask texture callback has run, so moves made
			// before that do nothing.
			if(m_is_picked && !m_is_animating && m_layer_touch_began){
				
				Ray touchScreenRay = Camera.mainCamera.ScreenPointToRay( Input.mousePosition );
				RaycastHit hit;
				if( !Physics.Raycast( touchScreenRay, out hit ) ){ return; };

                GameObject go = hit.collider.gameObject;
                if ( go.name == "Mask_Layer" ){
                    Texture2D maskTexture = GameObject.Find("Mask_Layer").renderer.material.mainTexture as Texture2D;
                    Vector2 xy = hit.textureCoord;
                    // Texture coordinates run from 0 to 1, so scaling turns them into a pixel: a
                    // hit at (0.5, 0.25) on a 256 by 256 mask reads pixel (128, 64).
                    xy.x *= maskTexture.width;
                    xy.y *= maskTexture.height; 
                    Color col = maskTexture.GetPixel((int)xy.x, (int)xy.y);
                    // Only alpha is tested, and any non-zero alpha marks the spot as a valid drop.
                    if((((Vector4)(255f*col)).w != 0f)){
                        GetComponent<AUSprite>().SetImage(m_first_imagename);
                        m_to_animate = true;
                    }else{
                        GetComponent<AUSprite>().SetImage(m_cross_image);
                        m_to_animate = false;
                    }
                }
        }
}
		void AnimateObjectFromPosition (Vector2 xy)
		{
			// An x above 512 picks the right-side sound and animation index 0; otherwise the left
			// sound and index 1 are used. A ball at x 600 gets "Audio/ball_R".
			if(xy.x > 512){
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "Audio/ball_R", delegate(Object val) 
				{ 	     	
						GetComponent<AudioSource>().clip		   = val as AudioClip;
						gameObject.GetComponent<AUAnimations>().defaultImageAnimIndex = 0;
						gameObject.GetComponent<AUAnimations>().defaultTransformAnimIndex = 0;
						gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Play();
				});

			}else{
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "Audio/ball_L", delegate(Object val) 
				{ 	     	
						GetComponent<AudioSource>().clip		   = val as AudioClip;
						gameObject.GetComponent<AUAnimations>().defaultImageAnimIndex = 1;
						gameObject.GetComponent<AUAnimations>().defaultTransformAnimIndex = 1;
						gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Play();
				});
			}
		}
		IEnumerator StopAllAnimations(float time){
			
			yield return new WaitForSeconds(time);
			m_is_animating = false;
			gameObject.GetComponent<AUScalarAnimations>().stop();
			gameObject.GetComponent<AUScalarAnimations>().start_scale = new Vector3();
			gameObject.GetComponent<AUScalarAnimations>().end_scale = new Vector3();
			gameObject.GetComponent<AUScalarAnimations>().resetToDefault = true;
			gameObject.GetComponent<AUScalarAnimations>().enabled =false;
			
		}
		
		
		void Animate () {
			if(!m_layer_touch_began){return;}
			
			// This is cleared on every release, so UpdatePosition stops sampling until the next
			// touch loads the mask again.
			m_is_picked =false;
			if(m_to_animate){
				m_is_animating = true;
				GetComponent<AUMovable>().enabled = false;
				AnimateObjectFromPosition(transform.localPosition);
				
			}else{
				m_is_animating = false;
				GetComponent<AUMovable>().enabled = true;
				transform.localPosition = m_initial_pos;
				gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
			}
			m_layer_touch_began =false;
			// The shared lock is released whichever branch ran.
			m_scene_script.setSpriteTouched(false);
		}
		
		// AUTouchListener
		public virtual bool OnLayerTouchBegan ( AULayer layer, AUTouchEvent evt ){ 
		
			// A touch is refused while the ball animates or while another sprite holds the page
			// lock.
			if ( m_is_animating  || m_scene_script.getSpriteTouched()) return false;
			
			m_scene_script.setSpriteTouched(true);
			m_layer_touch_began = true;
			m_to_animate = false;
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pngs/Phase11_ballMask", delegate(Object val) 
			{ 			   		
					GameObject.Find ("Mask_Layer").renderer.material.mainTexture   = val as Texture2D;
					m_is_picked = true;
			});

			gameObject.GetComponent<AUSprite>().SetImage(m_first_imagename);

			return false;
		}
		public virtual bool OnLayerTouchMoved ( AULayer layer, AUTouchEvent evt ) {UpdatePosition(); return false;}
		public virtual bool OnLayerTouchEnded ( AULayer layer, AUTouchEvent evt ) {Animate(); return false;}
		public virtual void OnLayerTouchCanceled ( AULayer layer, AUTouchEvent evt ) {Animate();}

		public virtual void OnAnimationEnded(AUAnimations anim)
		{
			m_is_animating = false;
			GetComponent<AUMovable>().enabled = true;
			gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Stop();
			transform.localPosition = m_initial_pos;
			gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
		}
    
	}
}
