/*
 * Drives a draggable fish sprite in the bonus scene. While it is dragged, its height against five
 * wave objects picks a scale, a depth and a jump height. When it is released above y 150, it
 * replays its transform animation from the drop point, mirrored when it is on the right half.
 * Start rebases the transform frames and keeps a copy in m_def_frames, reads the left and right
 * image names from the two image animations, and schedules StopAllAnimations. The touch callbacks
 * share m_layer_touch_began and m_is_animating, so a touch during a jump is ignored;
 * OnAnimationEnded puts the frames, position, image and scale back and re-enables dragging.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.ChalkBox
{
		public class CalmeniaBkEngChalkboxBonusSpriteFish: MonoBehaviour, AUAnimationsListener, AUTouchListener
		{
				// Fish sprite script class

				bool m_is_animating;
				/// <summary>
				/// Resting local position; every drop below 150 and every finished jump returns
				/// here.
				/// </summary>
				Vector3	m_initial_pos;
				string m_imagename;
				string m_left_imagename;
				string m_right_imagename;

				bool m_layer_touch_began = false;
				/// <summary>
				/// Bonus scene controller, told through setSpriteTouched when a drag starts and
				/// when it ends.
				/// </summary>
				CalmeniaBkEngChalkboxBonusPhase m_scene_script;
				
				/// <summary>
				/// Height the jump is pinned to; OnLayerTouchMoved rewrites it for each wave band,
				/// so 550 applies only until a move has set it.
				/// </summary>
				float m_max_height = 550;
				float m_z_anim_pos = -9;
				/// <summary>
				/// Unscaled sprite height, used both in the wave-band tests and in the jump height.
				/// </summary>
				float m_size_y = 114;
				/// <summary>
				/// Copy of the current band's scale, applied to the jump frames.
				/// </summary>
				float m_anim_scale = 1;
				Vector2 m_offset = new Vector2 (0, 0);

				/// <summary>
				/// Rebased frames of transform animation 0, copied back after each jump because
				/// AnimateObjectFromPosition overwrites the frames in place.
				/// </summary>
				List<AUAnimations.AUTransformAnim.AUTransformFrame> m_def_frames = new List<AUAnimations.AUTransformAnim.AUTransformFrame> ();

				// Use this for initialization
				void Start ()
				{
						m_initial_pos = transform.localPosition;

						// store default animations

						AUAnimations.AUTransformAnim m_animation = gameObject.GetComponent<AUAnimations> ().GetTransformAnimAt (0);

						// Each frame is shifted by -512 in x and -384 in y, with its scale set to
						// m_anim_scale (1 here), and the same frame goes into both the animation
						// and m_def_frames; for example, a frame at (600, 400) becomes (88, 16).
						for (int i = 0; i < m_animation.frameCount; i++) {
								AUAnimations.AUTransformAnim.AUTransformFrame curr_trans = m_animation.GetTransformFrameAt (i);
								AUAnimations.AUTransformAnim.AUTransformFrame new_trans = new AUAnimations.AUTransformAnim.AUTransformFrame (curr_trans.x - 512f, curr_trans.y - 384f, 0f, m_anim_scale, m_anim_scale);
								m_animation.SetTransformFrameAt (i, new_trans);
								m_def_frames.Add (new_trans);
						}

						// store default sprite names

						m_imagename = GetComponent<AUSprite> ().imageName;

						// The first frame of image animation 1 gives the right-facing name, and
						// that of image animation 0 the left-facing one, both resolved through the
						// sprite's atlas.
						AUAnimations.AUImageAnim m_im_animation = gameObject.GetComponent<AUAnimations> ().GetImageAnimAt (1);
						int m_ID = m_im_animation.GetAtlasIndexAt (0);
						exAtlas.Element m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];
						m_right_imagename = m_el.name;

						m_im_animation = gameObject.GetComponent<AUAnimations> ().GetImageAnimAt (0);
						m_ID = m_im_animation.GetAtlasIndexAt (0);
						m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];
						m_left_imagename = m_el.name;

						m_scene_script = GameObject.Find ("Scene").GetComponent<CalmeniaBkEngChalkboxBonusPhase> ();

						// Started once here, half a second after setup.
						StartCoroutine (StopAllAnimations (0.5f));
				}
		
				// Update is called once per frame
				void Update ()
				{

				}

				void AnimateObjectFromPosition (Vector2 xy)
				{
						m_is_animating = true;
						gameObject.GetComponent<AUMovable> ().enabled = false;
			
						// Only the drop's x is kept; y becomes the band height chosen during the
						// drag.
						xy = new Vector2 (xy.x, m_max_height); // fix at max height (canvas height = 768)

						AUAnimations.AUTransformAnim m_animation = gameObject.GetComponent<AUAnimations> ().GetTransformAnimAt (0);

						// On the left half, image animation 0 plays with frames offset from the
						// drop point and y flipped against 768; with m_max_height 550 and scale 1,
						// a frame y of 20 becomes 20 + 768 - 550 = 238.
						if (xy.x < 512) {

								GetComponent<AULayer> ().anchor = AULayer.Anchor.TopLeft;
								gameObject.GetComponent<AUAnimations> ().defaultImageAnimIndex = 0;
				
								for (int i = 0; i < m_animation.frameCount; i++) {
										AUAnimations.AUTransformAnim.AUTransformFrame curr_trans = m_animation.GetTransformFrameAt (i);
										AUAnimations.AUTransformAnim.AUTransformFrame new_trans = new AUAnimations.AUTransformAnim.AUTransformFrame (curr_trans.x * m_anim_scale + xy.x, curr_trans.y * m_anim_scale + 768 - xy.y, 0f, m_anim_scale, m_anim_scale);
										m_animation.SetTransformFrameAt (i, new_trans);
								}
						} else {

								// On the right half, each frame is mirrored in x and the scaled
								// trimmed width of that frame's atlas image is subtracted; frame x
								// -100, drop x 700, width 80 and scale 1 give 720. Image animation
								// 1 must have at least as many frames as the transform animation.
								gameObject.GetComponent<AUAnimations> ().defaultImageAnimIndex = 1;

								AUAnimations.AUImageAnim m_im_animation = gameObject.GetComponent<AUAnimations> ().GetImageAnimAt (1);

								for (int i = 0; i < m_animation.frameCount; i++) {
										int m_ID = m_im_animation.GetAtlasIndexAt (i);
										exAtlas.Element m_el = GetComponent<AUSprite> ().GetAtlas ().elements [m_ID];

										AUAnimations.AUTransformAnim.AUTransformFrame curr_trans = m_animation.GetTransformFrameAt (i);
										AUAnimations.AUTransformAnim.AUTransformFrame new_trans = new AUAnimations.AUTransformAnim.AUTransformFrame (-curr_trans.x * m_anim_scale + xy.x - m_el.trimRect.width * m_anim_scale, curr_trans.y * m_anim_scale + 768 - xy.y, 0f, m_anim_scale, m_anim_scale);
										m_animation.SetTransformFrameAt (i, new_trans);
								}
						}
			
						// Moves the sprite to the band's depth for the jump.
						transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, m_z_anim_pos);

						m_offset = xy;

						// OnAnimationEnded later restores the frames, anchor, image, scale and
						// dragging changed here.
						gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation> ().Play ();
				}

				/// <summary>
				/// Stops the scalar animation component and switches it off, with zeroed start and
				/// end scale and resetToDefault set, then clears m_is_animating.
				/// </summary>
				IEnumerator StopAllAnimations (float time)
				{
						yield return new WaitForSeconds (time);
						m_is_animating = false;
			
						gameObject.GetComponent<AUScalarAnimations> ().stop ();
						gameObject.GetComponent<AUScalarAnimations> ().start_scale = new Vector3 ();
						gameObject.GetComponent<AUScalarAnimations> ().end_scale = new Vector3 ();
						gameObject.GetComponent<AUScalarAnimations> ().resetToDefault = true;

						gameObject.GetComponent<AUScalarAnimations> ().enabled = false;
				}

				public virtual bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
				{
						// During a jump the touch is dropped and the drag flag is cleared, so the
						// move and end events that follow do nothing.
						if (m_is_animating) {
								m_layer_touch_began = false;

								return false;
						}
			
						m_layer_touch_began = true;

						m_scene_script.setSpriteTouched (true);

						// Shows the right-facing image as soon as the fish is picked up.
						gameObject.GetComponent<AUSprite> ().SetImage (m_right_imagename);

						return false;
				}

				public virtual bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
				{
						if (!m_layer_touch_began)
								return false;
				
						// Bands are checked from WaveOne downwards and the first one the lowered
						// sprite clears wins; at y 400 with WaveOne at 300, 400 - 0.6 * 114 =
						// 331.6 > 300, which gives scale 0.6, depth -1.5 and m_max_height = 300 +
						// 68.4 - WaveOne height / 3.
						if (transform.localPosition.y - 0.6f * m_size_y > GameObject.Find ("WaveOne").transform.localPosition.y) {

								m_max_height = GameObject.Find ("WaveOne").transform.localPosition.y + 0.6f * m_size_y - (GameObject.Find ("WaveOne").GetComponent<AULayer> ().size.y) / 3f;
								transform.localScale = new Vector3 (0.6f, 0.6f, 1);
								m_z_anim_pos = -1.5f;

						} else if (transform.localPosition.y - 0.7f * m_size_y > GameObject.Find ("WaveTwo").transform.localPosition.y) {
								m_max_height = GameObject.Find ("WaveTwo").transform.localPosition.y + 0.7f * m_size_y - (GameObject.Find ("WaveTwo").GetComponent<AULayer> ().size.y) / 3f;
								transform.localScale = new Vector3 (0.7f, 0.7f, 1);
								m_z_anim_pos = -2.5f;

						} else if (transform.localPosition.y - 0.8f * m_size_y > GameObject.Find ("WaveThree").transform.localPosition.y) {
								m_max_height = GameObject.Find ("WaveThree").transform.localPosition.y + 0.8f * m_size_y - (GameObject.Find ("WaveThree").GetComponent<AULayer> ().size.y) / 3f;
								transform.localScale = new Vector3 (0.8f, 0.8f, 1);
								m_z_anim_pos = -3.5f;

						} else if (transform.localPosition.y - 0.9f * m_size_y > GameObject.Find ("WaveFour").transform.localPosition.y) {
								m_max_height = GameObject.Find ("WaveFour").transform.localPosition.y + 0.9f * m_size_y - (GameObject.Find ("WaveFour").GetComponent<AULayer> ().size.y) / 3f;
								transform.localScale = new Vector3 (0.9f, 0.9f, 1);
								m_z_anim_pos = -4.5f;

						} else {
								// Below all four bands the fish gets full scale, the deepest z,
								// and WaveFive's height divided by 1.5 instead of 3.
								m_max_height = GameObject.Find ("WaveFive").transform.localPosition.y + m_size_y - (GameObject.Find ("WaveFive").GetComponent<AULayer> ().size.y) / 1.5f;
								transform.localScale = new Vector3 (1, 1, 1);
								m_z_anim_pos = -5.5f;
						}
				
						// The jump frames use the band's scale.
						m_anim_scale = transform.localScale.x;
				
						// Facing and anchor follow which half the fish is over, split at x 512.
						if (transform.localPosition.x > 512.0f) {
				
								gameObject.GetComponent<AUSprite> ().SetImage (m_right_imagename);
								GetComponent<AULayer> ().anchor = AULayer.Anchor.TopRight;
				
						} else {
				
								gameObject.GetComponent<AUSprite> ().SetImage (m_left_imagename);
								GetComponent<AULayer> ().anchor = AULayer.Anchor.TopLeft;
						}
			
						return false;
				}

				void OnTouchDragEnded ()
				{
						if (!m_layer_touch_began)
								return;
					
						// A drop above 150 starts a jump, and a lower one returns the fish to rest
						// at full scale with its first image; the Vector3 position converts to
						// Vector2, which drops z.
						if (transform.localPosition.y > 150.0f) {

								AnimateObjectFromPosition (transform.localPosition);

						} else {

								GetComponent<AULayer> ().anchor = AULayer.Anchor.TopLeft;
								transform.localPosition = m_initial_pos;
								transform.localScale = new Vector3 (1, 1, 1);

								gameObject.GetComponent<AUSprite> ().SetImage (m_imagename);
						}
						
						// Both branches release the scene's touched state and end the drag.
						m_scene_script.setSpriteTouched (false);

						m_layer_touch_began = false;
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

				public virtual void OnAnimationEnded (AUAnimations anim)
				{
						gameObject.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation> ().Stop ();
						GetComponent<AULayer> ().anchor = AULayer.Anchor.TopLeft;
						transform.localPosition = m_initial_pos;
			
						// Restores the frames in place from m_def_frames, which holds one entry
						// per frame as recorded in Start.
						AUAnimations.AUTransformAnim m_trans_animation = anim.GetTransformAnimAt (0);

						// restore default animation
						for (int i = 0; i < m_trans_animation.frameCount; i++) {
								m_trans_animation.SetTransformFrameAt (i, m_def_frames [i]);
						}

						gameObject.GetComponent<AUSprite> ().SetImage (m_imagename);

						transform.localScale = new Vector3 (1, 1, 1);

						// Dragging, and with it new jumps, is allowed again only from here.
						gameObject.GetComponent<AUMovable> ().enabled = true;

						m_is_animating = false;
				}
		}
}
