/*
 * Lets the child drag a bird and, on a release high enough, fly it across the screen. Touch start
 * takes the page's shared sprite lock and shows the right-facing frame, and moves pick a facing
 * frame by screen half. Release or cancel either launches a flight or snaps the bird home, then
 * frees the lock. The flight is a scalar animation with a looping sound, ended by a timed
 * coroutine that resets the position and image.
 */
using System.Collections;
using System.Collections.Generic;
using Calmenia.BookEngine.ChalkBox;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkboxBonusSpriteBird : MonoBehaviour, AUTouchListener {
		
		bool m_is_animating;
		Vector3 m_initial_pos;
		string m_imagename;
		string m_left_imagename;
		string m_right_imagename;
		CalmeniaBkEngChalkboxBonusPhase m_scene_script;
		
		// Animation Parameters
		private float m_speed = 100f;
		private float m_min_height = 400f;
		private float m_max_height = 700f;
		private float m_z_anim_pos = -5f;
    
		
		// Use this for initialization
		void Start () {
			m_initial_pos = transform.localPosition;
			m_imagename = GetComponent<AUSprite>().imageName;
			
			// The first frames of image animation 0 and of image animation 1 give the two facing
			// images.
			AUAnimations.AUImageAnim anim = gameObject.GetComponent<AUAnimations>().GetImageAnimAt(0);
			int anim_atlas_idx = anim.GetAtlasIndexAt(0);
			exAtlas.Element element = GetComponent<AUSprite>().GetAtlas().elements[anim_atlas_idx];
			m_right_imagename = element.name;
			
			anim = gameObject.GetComponent<AUAnimations>().GetImageAnimAt(1);
			anim_atlas_idx = anim.GetAtlasIndexAt(0);
			element = GetComponent<AUSprite>().GetAtlas().elements[anim_atlas_idx];
			m_left_imagename = element.name;
			m_scene_script = GameObject.Find ("Scene").GetComponent <CalmeniaBkEngChalkboxBonusPhase>();
			StartCoroutine( StopAllAnimations(0.5f) );
		}
		
		// Update is called once per frame
		void Update () {
		
		}
		
		void AnimateObjectFromPosition (Vector2 xy) {
		
			AUScalarAnimations 	anim = gameObject.GetComponent<AUScalarAnimations>();
			if( anim == null ) anim = gameObject.AddComponent<AUScalarAnimations>();
			anim.enabled = true;
		
		
			
			// Flight height is clamped to 400–700, so a release at y 250 flies at 400.
			if(xy.y < m_min_height){
				xy = new Vector2( xy.x,  m_min_height);
			}else if(xy.y > m_max_height){
				xy = new Vector2( xy.x,  m_max_height);
			}
			
			// Positions are offsets from m_initial_pos, so the flight starts where the bird was
			// dropped and its z ends up at -5.
			anim.start_pos 	= new Vector3(  xy.x - m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
			// From the right half the bird flies to x 0 in x/100 seconds. From the left half it
			// flies to x 924, so a bird at x 300 takes (924-300)/100 = 6.24 seconds.
			if(xy.x > 512){
				anim.end_pos 	= new Vector3(  -m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
				anim.duration  = xy.x/m_speed;
				gameObject.GetComponent<AUAnimations>().defaultImageAnimIndex = 0;
				// The stop coroutine waits exactly the flight duration, then halts sound and
				// animation and puts the bird back home.
				StartCoroutine( StopAllAnimations(xy.x/m_speed) );
			}else{
				anim.end_pos 	= new Vector3(  924f - m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
				anim.duration  = (924f-xy.x)/m_speed;
				gameObject.GetComponent<AUAnimations>().defaultImageAnimIndex = 1;
				StartCoroutine( StopAllAnimations((924f-xy.x)/m_speed) );
			}
			gameObject.GetComponent<AUScalarAnimations>().resetToDefault = false;
			anim.play();
			gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Loop();
		}
		
		IEnumerator StopAllAnimations(float time){
			
			yield return new WaitForSeconds(time);
			m_is_animating = false;
			gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Stop();
			gameObject.GetComponent<AUScalarAnimations>().stop();
			gameObject.GetComponent<AUScalarAnimations>().start_scale = new Vector3();
			gameObject.GetComponent<AUScalarAnimations>().end_scale = new Vector3();
			gameObject.GetComponent<AUScalarAnimations>().resetToDefault = true;
			gameObject.GetComponent<AUScalarAnimations>().enabled =false;
			transform.localPosition = m_initial_pos;
			gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
		}
		
		// AUTouchListener
		public virtual bool OnLayerTouchBegan ( AULayer layer, AUTouchEvent evt ){ 

			// Only one sprite may be dragged at a time, and the lock is freed again in the end or
			// cancel handler.
			if (  m_scene_script.getSpriteTouched()) return false;
			m_scene_script.setSpriteTouched(true);
			gameObject.GetComponent<AUSprite>().SetImage(m_right_imagename);
			return false;
		}
		public virtual bool OnLayerTouchMoved ( AULayer layer, AUTouchEvent evt ) {

			if(transform.localPosition.x > 512)
				gameObject.GetComponent<AUSprite>().SetImage(m_right_imagename);
			else
				gameObject.GetComponent<AUSprite>().SetImage(m_left_imagename);

			return false;
		}
		public virtual bool OnLayerTouchEnded ( AULayer layer, AUTouchEvent evt ) {
			if(!m_is_animating){
				// A drop above y 150 starts a flight, and the second test then sees m_is_animating
				// set and skips the snap-back. A drop at exactly 150 matches neither test and
				// leaves the bird where it was released.
				if(transform.localPosition.y > 150){
					m_is_animating = true;
					AnimateObjectFromPosition(transform.localPosition);
				}
			}
			if(!m_is_animating){
				if(transform.localPosition.y < 150){
					transform.localPosition = m_initial_pos;
					gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
				}
			}
			m_scene_script.setSpriteTouched(false);				
			return false;
		}
		public virtual void OnLayerTouchCanceled ( AULayer layer, AUTouchEvent evt ) 
		{	
			if(!m_is_animating){
				if(transform.localPosition.y > 150){
					m_is_animating = true;
					AnimateObjectFromPosition(transform.localPosition);
				}
			}
			if(!m_is_animating){
				if(transform.localPosition.y < 150){
					transform.localPosition = m_initial_pos;
					gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
				}
			}
			m_scene_script.setSpriteTouched(false);
		}
    
	}
}
