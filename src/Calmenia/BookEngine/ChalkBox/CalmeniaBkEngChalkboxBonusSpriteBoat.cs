/*
 * Lets the child drag a boat into one of five wave bands and release it to sail across the screen.
 * Moves compare the boat's height with layers WaveOne to WaveFive: the band sets scale, depth,
 * speed and sailing height, and the screen half sets the facing. Release or cancel either launches
 * a scalar animation with sound and a rocking coroutine, or returns the boat home, and then frees
 * the page's shared sprite lock. A timed coroutine undoes all of this once the sail ends.
 */
using System.Collections;
using System.Collections.Generic;
using Calmenia.BookEngine.ChalkBox;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkboxBonusSpriteBoat : MonoBehaviour, AUTouchListener {
		
		bool m_is_animating;
		Vector3 m_initial_pos;
		bool	m_layer_touch_began;
		string m_imagename;
		string m_left_imagename;
		string m_right_imagename;
		CalmeniaBkEngChalkboxBonusPhase m_scene_script;
		bool mWaveFourWasTouched;
		bool isFlipped;
		// Animation Parameters
		private float m_speed = 100f;
		private float m_z_anim_pos = -9f;
		/// <summary>
		/// This height is used in the band tests and in the WaveFive sailing height.
		/// </summary>
		private float m_size_y 		= 137;
		//rotation
		private float m_max_rotate = 2f;
		private float m_min_rotate = -2f;
		private float m_current_angle = 1.0f;
		private bool  Inc = true;
		private float m_step_angle = 0.15f;
		private float m_max_height = 550f;

		// Use this for initialization
		void Start () {
			isFlipped = false;
			m_initial_pos = transform.localPosition;
			m_imagename = GetComponent<AUSprite>().imageName;
			m_right_imagename = "Phase11_boat01";

			m_left_imagename = m_right_imagename;

			
			m_scene_script = GameObject.Find ("Scene").GetComponent <CalmeniaBkEngChalkboxBonusPhase>();
			// Passing false leaves AUMovable as it is during this startup reset.
			StartCoroutine( StopAllAnimations(0.5f, false) );
		}
		
		// Update is called once per frame
		void Update () {
		
		}
		
		void AnimateObjectFromPosition (Vector2 xy) {
		
						
			m_is_animating = true;
			GetComponent<AUMovable>().enabled = false;
			
			AUScalarAnimations 	anim = gameObject.GetComponent<AUScalarAnimations>();
			if( anim == null ) anim = gameObject.AddComponent<AUScalarAnimations>();
			anim.enabled = true;
		
		
			
			// The boat always sails at the height the last band chose, not at the height where it
			// was dropped.
			xy = new Vector2( xy.x,  m_max_height);

			anim.start_pos 	= new Vector3(  xy.x - m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
			// Scales are stored as offsets from 1, so a 0.7 boat gives -0.3. Start and end match,
			// so the size holds through the sail.
			anim.start_scale = new Vector3(  -1 +transform.localScale.x, -1+transform.localScale.y,0f);
			
			anim.end_scale = new Vector3(  -1+transform.localScale.x, -1+ transform.localScale.y,0f);
			// Facing right, the boat sails to x -137, so from x 700 at speed 70 the sail takes
			// (700+137)/70 ≈ 12 seconds. When flipped, it sails to x 1180 instead.
			if(!isFlipped){
				anim.end_pos 	= new Vector3(  -m_initial_pos.x - 137, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
				anim.duration  = (xy.x+137f)/m_speed;
				StartCoroutine( StopAllAnimations((xy.x+137)/m_speed, true) );
			}else{
				anim.end_pos 	= new Vector3(  1180f - m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
				anim.duration  = (1180f-xy.x)/m_speed;
				StartCoroutine( StopAllAnimations((1180f-xy.x)/m_speed, true) );
			}
			gameObject.GetComponent<AUScalarAnimations>().resetToDefault = false;
			anim.play();
			gameObject.GetComponent<AudioSource>().Play();
			
			// The angle is reset so that each sail's rocking starts level.
			m_current_angle = 0;
			StartCoroutine("moveBoatAlongAxis");
		}
		IEnumerator moveBoatAlongAxis()
		{
			// The angle moves by 0.15 at a time, bouncing between -2 and 2, every 0.03 seconds.
			// Each step restarts this coroutine by name so that StopCoroutine("moveBoatAlongAxis")
			// can end the chain.
			if(m_current_angle >= m_max_rotate)
				Inc = false;
			else if(m_current_angle <= m_min_rotate)
				Inc = true;
			
			if(Inc == true)
				m_current_angle += m_step_angle;
			else
				m_current_angle -= m_step_angle;
			
			AUScalarAnimations 	anim = gameObject.GetComponent<AUScalarAnimations>();
			anim.end_rotation = new Vector3(0f, 0f, m_current_angle);
			yield return new WaitForSeconds(0.03f);
			StartCoroutine("moveBoatAlongAxis");
		}
		IEnumerator StopAllAnimations(float time, bool enableMove){
			
			// The delay matches the sail duration passed in by AnimateObjectFromPosition.
			yield return new WaitForSeconds(time);
			m_is_animating = false;
			if(enableMove)
				GetComponent<AUMovable>().enabled = true;

			//RotateBoat
			m_current_angle = 0;
			StopCoroutine("moveBoatAlongAxis");


			gameObject.GetComponent<AudioSource>().Stop();
			gameObject.GetComponent<AUScalarAnimations>().stop();
			gameObject.GetComponent<AUScalarAnimations>().start_scale = new Vector3();
			gameObject.GetComponent<AUScalarAnimations>().end_scale = new Vector3();
			gameObject.GetComponent<AUScalarAnimations>().resetToDefault = true;
			gameObject.GetComponent<AUScalarAnimations>().enabled =false;
			transform.localPosition = m_initial_pos;
			// This undoes the band scale and any horizontal flip set while dragging.
			transform.localScale = new Vector3(1,1,1);
			gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
		}
		
		// AUTouchListener
		public virtual bool OnLayerTouchBegan ( AULayer layer, AUTouchEvent evt ){ 

			if(m_is_animating){
				// Clearing the flag makes the following move and end events of this touch do
				// nothing.
				m_layer_touch_began = false;
				return false;
			}

			isFlipped = false;
			m_layer_touch_began = true;
			m_scene_script.setSpriteTouched(true);
			gameObject.GetComponent<AUSprite>().SetImage(m_right_imagename);
			// evt.pos is added to the current position, which shifts the boat by the touch offset.
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x + evt.pos.x, gameObject.transform.localPosition.y + evt.pos.y, gameObject.transform.localPosition.z );
			return false;
		}
		public virtual bool OnLayerTouchMoved ( AULayer layer, AUTouchEvent evt ) {

			// The flag is reset on every move, so only the band of the last move counts at
			// release.
			mWaveFourWasTouched =false;
			if(!m_layer_touch_began){ return false;}

			// Bands are tested from WaveOne downward and the first match wins, and the margin
			// grows with band depth. For example, with the boat at y 500 and WaveOne at y 400, 500
			// - 82.2 = 417.8 > 400, so the boat gets scale 0.6 and speed 60.
			if(transform.localPosition.y- (0.6f)*m_size_y > GameObject.Find("WaveOne").transform.localPosition.y){

				m_max_height = GameObject.Find("WaveOne").transform.localPosition.y + (0.6f)*m_size_y -(GameObject.Find("WaveOne").GetComponent<AULayer>().size.y)/3f;		
				transform.localScale = new Vector3(0.6f,0.6f,1f);
				m_z_anim_pos = -1.5f;
				m_speed = 60f;
			}
			else if(transform.localPosition.y- (0.7f)*m_size_y > GameObject.Find("WaveTwo").transform.localPosition.y){
				
				m_max_height = GameObject.Find("WaveTwo").transform.localPosition.y + (0.7f)*m_size_y -(GameObject.Find("WaveTwo").GetComponent<AULayer>().size.y)/3f;
				transform.localScale = new Vector3(0.7f,0.7f,1f);
				m_z_anim_pos = -2.5f;
				m_speed = 70f;
			}
			else if(transform.localPosition.y- (0.8f)*m_size_y > GameObject.Find("WaveThree").transform.localPosition.y){
				
				m_max_height = GameObject.Find("WaveThree").transform.localPosition.y + (0.8f)*m_size_y -(GameObject.Find("WaveThree").GetComponent<AULayer>().size.y)/3f;
				transform.localScale = new Vector3(0.8f,0.8f,1f);
				m_z_anim_pos = -3.5f;
				m_speed = 80f;
			}
			else if(transform.localPosition.y- (0.9f)*m_size_y > GameObject.Find("WaveFour").transform.localPosition.y){
				
				m_max_height = GameObject.Find("WaveFour").transform.localPosition.y +(0.9f)*m_size_y -(GameObject.Find("WaveFour").GetComponent<AULayer>().size.y)/3f;
				transform.localScale = new Vector3(0.9f,0.9f,1f);
				m_z_anim_pos = -4.5f;
				m_speed = 90f;
				mWaveFourWasTouched  = true;
			}
			else{

				// The fallback band leaves m_speed at whatever the last band set.
				m_max_height = GameObject.Find("WaveFive").transform.localPosition.y + (m_size_y) -(GameObject.Find("WaveFive").GetComponent<AULayer>().size.y)/1.5f;	
				transform.localScale = new Vector3(1,1,1);
				m_z_anim_pos = -5.5f;
			}
			
			if(transform.localPosition.x > 512)
			{
				gameObject.GetComponent<AUSprite>().SetImage(m_right_imagename);
				isFlipped = false;
			}
			else
			{
				// The band above reassigns the scale on every move, so negating x here never flips
				// the boat twice.
				isFlipped = true;
				gameObject.GetComponent<AUSprite>().SetImage(m_left_imagename);
				Vector3 imageScale = gameObject.transform.localScale;
				gameObject.transform.localScale = new Vector3(-imageScale.x, imageScale.y, imageScale.z );
			}
			return false;
		}
		void OnTouchDragEnded()
		{
			if(!m_layer_touch_began) { return;}
			// Releases above y 150 sail, and lower ones return home with the idle image.
			if(transform.localPosition.y > 150){
				AnimateObjectFromPosition(transform.localPosition);
			}else{
				transform.localPosition = m_initial_pos;
				gameObject.GetComponent<AUSprite>().SetImage(m_imagename);
			}
			m_scene_script.setSpriteTouched(false);
			m_layer_touch_began = false;
			
		}
		public virtual bool OnLayerTouchEnded ( AULayer layer, AUTouchEvent evt ) {

			// A release in the WaveFour band sails with WaveThree's height, scale, depth and speed
			// instead.
			if(mWaveFourWasTouched){
				Debug.LogError ("Wave 4 touched : touch ended");

				m_max_height = GameObject.Find("WaveThree").transform.localPosition.y + (0.8f)*m_size_y -(GameObject.Find("WaveThree").GetComponent<AULayer>().size.y)/3f;
				
				transform.localScale = new Vector3(0.8f,0.8f,1f);
				m_z_anim_pos = -3.5f;
				m_speed = 80f;
			}
			OnTouchDragEnded();
			return false;
		}
		public virtual void OnLayerTouchCanceled ( AULayer layer, AUTouchEvent evt ) 
		{	
			OnTouchDragEnded();
		}
    
	}
}
