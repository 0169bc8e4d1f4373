/*
 * Drives a draggable plane sprite with a fan sprite in the bonus scene. Dropping it above y 150
 * sends it flying sideways at a fixed speed, and a timed coroutine ends the flight and puts
 * everything back. Start reads the left and right image names for the plane and the fan, then
 * schedules an initial reset. The touch callbacks share m_layer_touch_begin and m_is_animating,
 * and StopAllAnimations is the only place that clears m_is_animating and re-enables dragging.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.ChalkBox
{
		public class CalmeniaBkEngChalkboxBonusSpritePlane: MonoBehaviour, AUTouchListener
		{
				// Plane sprite script class

				bool m_is_animating;
				Vector3	m_initial_pos;
				/// <summary>
				/// Found by the name Fan anywhere in the scene; shown while the plane is dragged or
				/// flying, and hidden at rest.
				/// </summary>
				GameObject m_child_sprite;
				bool m_is_flipped;
				string m_imagename;
				string m_left_imagename;
				string m_right_imagename;
				string m_left_imagename_child;
				string m_right_imagename_child;

				bool m_layer_touch_begin = false;
				CalmeniaBkEngChalkboxBonusPhase m_scene_script;
				
				/// <summary>
				/// Flight speed in units per second; the flight time is the distance divided by
				/// this.
				/// </summary>
				float m_speed = 120;
				/// <summary>
				/// The flight height is clamped to this range.
				/// </summary>
				float m_min_height = 500;
				float m_max_height = 700;
				float m_z_anim_pos = -4;

				// Use this for initialization
				void Start ()
				{
						m_child_sprite = GameObject.Find ("Fan");
						m_initial_pos = transform.localPosition;

						// store default sprite names

						m_imagename = GetComponent<AUSprite> ().imageName;

						// Unlike the fish, image animation 0 gives the right-facing name here and
						// animation 1 the left-facing one.
						AUAnimations.AUImageAnim m_im_animation = gameObject.GetComponent<AUAnimations> ().GetImageAnimAt (0);
						int m_ID = m_im_animation.GetAtlasIndexAt (0);
						exAtlas.Element m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];
						m_right_imagename = m_el.name;

						m_im_animation = gameObject.GetComponent<AUAnimations> ().GetImageAnimAt (1);
						m_ID = m_im_animation.GetAtlasIndexAt (0);
						m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];
						m_left_imagename = m_el.name;

						// Fan names come from the fan's image animations but are resolved through
						// the plane's own atlas.
						m_im_animation = m_child_sprite.GetComponent<AUAnimations> ().GetImageAnimAt (1);
						m_ID = m_im_animation.GetAtlasIndexAt (0);
						m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];
						m_left_imagename_child = m_el.name;

						m_im_animation = m_child_sprite.GetComponent<AUAnimations> ().GetImageAnimAt (0);
						m_ID = m_im_animation.GetAtlasIndexAt (0);
						m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];
						m_right_imagename_child = m_el.name;

						m_scene_script = GameObject.Find ("Scene").GetComponent<CalmeniaBkEngChalkboxBonusPhase> ();

						StartCoroutine (StopAllAnimations (0.5f));
				}
		
				// Update is called once per frame
				void Update ()
				{
						// While the fan animates, it is pinned at the plane's origin each frame.
						if (m_child_sprite.GetComponent<AUAnimations> ().isPlayingAnim) {

								m_child_sprite.transform.localPosition = new Vector3 (0, 0, 0);
						}
				}

				void AnimateObjectFromPosition (Vector2 xy)
				{
						m_is_animating = true;
						gameObject.GetComponent<AUMovable> ().enabled = false;

						AUScalarAnimations m_scalar_animations = gameObject.GetComponent<AUScalarAnimations> ();

						if (m_scalar_animations == null) {
								m_scalar_animations = gameObject.AddComponent<AUScalarAnimations> ();
						}

						m_scalar_animations.enabled = true;

						// max and min height
						if (xy.y < m_min_height) {

								xy = new Vector2 (xy.x, m_min_height); // fix at 500 height (canvas height = 768)
						} else if (xy.y > m_max_height) {

								xy = new Vector2 (xy.x, m_max_height); // fix at 700 height (canvas height = 768)
						}

						// Start and end positions are given as offsets from the initial position,
						// with z moved by m_z_anim_pos.
						m_scalar_animations.start_pos = new Vector3 (xy.x - m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);

						// Right of x 512 the plane flies to x 0, so a drop at x 800 takes 800 /
						// 120 ≈ 6.7 s; otherwise it flies to x 924, so x 300 takes 624 / 120 = 5.2
						// s. StopAllAnimations receives the same time and ends the flight.
						if (xy.x > 512) {

								m_is_flipped = false;
								m_scalar_animations.end_pos = new Vector3 (-m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
								m_scalar_animations.duration = (xy.x) / m_speed;

								gameObject.GetComponent<AUAnimations> ().defaultImageAnimIndex = 0;
								m_child_sprite.GetComponent<AUAnimations> ().defaultImageAnimIndex = 0;
								StartCoroutine (StopAllAnimations ((xy.x) / m_speed));

						} else {

								m_is_flipped = true;
								m_scalar_animations.end_pos = new Vector3 (1024 - 100 - m_initial_pos.x, xy.y - m_initial_pos.y, -m_initial_pos.z + m_z_anim_pos);
								m_scalar_animations.duration = (1024 - 100 - xy.x) / m_speed;

								gameObject.GetComponent<AUAnimations> ().defaultImageAnimIndex = 1;
								m_child_sprite.GetComponent<AUAnimations> ().defaultImageAnimIndex = 1;
								StartCoroutine (StopAllAnimations ((1024 - 100 - xy.x) / m_speed));
						}

						// Keeps the end state until StopAllAnimations resets it.
						gameObject.GetComponent<AUScalarAnimations> ().resetToDefault = false;

						m_scalar_animations.play ();

						// Audio and fan loop during the flight, and both are stopped in
						// StopAllAnimations.
						gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation> ().Loop ();
						m_child_sprite.GetComponent<AUAnimations> ().PlayDefault (AUAnimations.AnimationType.Loop, 0, -1);
				}

				/// <summary>
				/// Ends a flight or the initial setup: re-enables dragging, stops the audio, fan
				/// and scalar animation, returns the plane to rest, hides the fan and restores the
				/// resting image.
				/// </summary>
				IEnumerator StopAllAnimations (float time)
				{
						yield return new WaitForSeconds (time);
			
						m_is_animating = false;

						gameObject.GetComponent<AUMovable> ().enabled = true;

						gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation> ().Stop ();
						m_child_sprite.GetComponent<AUAnimations> ().StopAllAnims ();

						gameObject.GetComponent<AUScalarAnimations> ().stop ();
						gameObject.GetComponent<AUScalarAnimations> ().start_scale = new Vector3 ();
						gameObject.GetComponent<AUScalarAnimations> ().end_scale = new Vector3 ();
						gameObject.GetComponent<AUScalarAnimations> ().resetToDefault = true;

						gameObject.GetComponent<AUScalarAnimations> ().enabled = false;


						transform.localPosition = m_initial_pos;

						m_child_sprite.renderer.enabled = false;

						gameObject.GetComponent<AUSprite> ().SetImage (m_imagename);
				}

				public virtual bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
				{
						// Touches during a flight are ignored.
						if (m_is_animating) {
								return false;
						}
			
						m_layer_touch_begin = true;

						m_scene_script.setSpriteTouched (true);

						m_child_sprite.renderer.enabled = true;

						gameObject.GetComponent<AUSprite> ().SetImage (m_right_imagename);

						return false;
				}

				public virtual bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
				{
						if (!m_layer_touch_begin)
								return false;
			
						// Plane and fan images follow which half the plane is over, split at x
						// 512.
						if (transform.localPosition.x > 512.0f) {

								gameObject.GetComponent<AUSprite> ().SetImage (m_right_imagename);
								m_child_sprite.GetComponent<AUSprite> ().SetImage (m_right_imagename_child);

						} else {

								gameObject.GetComponent<AUSprite> ().SetImage (m_left_imagename);
								m_child_sprite.GetComponent<AUSprite> ().SetImage (m_left_imagename_child);
						}

						return false;
				}

				void OnTouchDragEnded ()
				{
						if (!m_layer_touch_begin)
								return;

						// A drop above 150 starts a flight, and a lower one puts the plane back at
						// rest with the fan hidden.
						if (transform.localPosition.y > 150.0f) {

								AnimateObjectFromPosition (transform.localPosition);

						} else {

								transform.localPosition = m_initial_pos;

								m_child_sprite.renderer.enabled = false;

								gameObject.GetComponent<AUSprite> ().SetImage (m_imagename);
						}

						m_scene_script.setSpriteTouched (false);

						m_layer_touch_begin = false;
				}

				/// <summary>
				/// Ending and cancelling a touch are handled the same way.
				/// </summary>
				public virtual bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
				{
						OnTouchDragEnded ();
			
						return false;
				}

				public virtual void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
				{
						OnTouchDragEnded ();
				}
		}
}
