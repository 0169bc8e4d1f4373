/*
 * Animates the camera's local x/y position and z rotation between a tilted cover pose and a level
 * page pose, each move lasting 1.2 s with ease-in-out. Awake derives both target positions from
 * the screen aspect ratio and wires the two animations to write into the transform, keeping z.
 * Update then advances both animations every frame. Each move starts from the camera's current
 * pose, so a call made mid-move continues from where the camera is.
 */
using UnityEngine;

using Calmenia;

namespace Calmenia.BookEngine.Abc
{
	public class AbcMovingCam : MonoBehaviour
	{
		private const float CAMERA_DURATION = 1.2f;
		private const float coverAngle = -4.8f;
		private const float pageAngle = 0.0f;
		

		private Vector2 coverPos;
		private Vector2 pagePos;
		
		private AUBasicAnim<Vector2> posAnim = new AUBasicAnim<Vector2>();
		private AUBasicAnim<float> angleAnim = new AUBasicAnim<float>();
		
		public bool isCoverPos = true;
		
		public void MoveToCoverPos(){
			posAnim.fromValue = transform.localPosition;
			posAnim.toValue = coverPos;
			
			angleAnim.fromValue = transform.localEulerAngles.z;
			// localEulerAngles.z comes back in 0–360. Mapping 355.2 to −4.8 lets the tween to 0 or
			// −4.8 take the short way instead of spinning almost a full turn.
			if(angleAnim.fromValue > 180f)angleAnim.fromValue -= 360f;

			angleAnim.toValue = coverAngle;

			posAnim.Play(true);
			angleAnim.Play(true);
			
			isCoverPos = true;
		}
		
		public void MoveToPagePos(){
			posAnim.fromValue = transform.localPosition;
			posAnim.toValue = pagePos;
			
			angleAnim.fromValue = transform.localEulerAngles.z;
			if(angleAnim.fromValue > 180f)angleAnim.fromValue -= 360f;
			angleAnim.toValue = pageAngle;

			posAnim.Play(true);
			angleAnim.Play(true);
			
			isCoverPos = false;
			
// GameObject.Find returns null when no object has this name, so the next line would throw.
GameObject aboutPage = GameObject.Find("_9_about_fendedex");
Vector3 p = aboutPage.transform.localPosition;
p.z = -1230f;
aboutPage.transform.localPosition = p;
		}
		
		/// <summary>
		/// Awake must run before either Move method, because the target positions and the animation
		/// targets are only set up here.
		/// </summary>
		void Awake(){
			// ratio is always the long screen side over the short side, so it is at least 1 in
			// either orientation.
			float ratio = (Screen.width>Screen.height)?(float)Screen.width/(float)Screen.height:(float)Screen.height/(float)Screen.width;
			float height = 768 * ratio;			
			// The x offset is zero at 4:3. At 1024×768, height is 1024 and coverPos is (158, 305).
			// At 1136×640, ratio is 1.775 and height is 1363.2, so x shifts by 169.6 to −11.6.
			coverPos = new Vector2(158 - (height/2 - 512), 305);
			pagePos = new Vector2(500 - (height/2 - 512), 250);
			
			posAnim.AddTarget((val) => {
				transform.localPosition = new Vector3(val.x, val.y, transform.localPosition.z);
			});
			posAnim.duration = CAMERA_DURATION;
			posAnim.easingFunc = AUBasicAnim.EaseInOut;
			
			angleAnim.AddTarget((val) => {
				transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, val);
			});
			angleAnim.duration = CAMERA_DURATION;
			angleAnim.easingFunc = AUBasicAnim.EaseInOut;
		}
		
		void Update(){
			posAnim.Update();
			angleAnim.Update();
		}
	}
}
