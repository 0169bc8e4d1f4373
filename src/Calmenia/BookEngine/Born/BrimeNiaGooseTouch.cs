/*
 * Each frame, casts a ray from the main camera through every current touch point and calls
 * StartTalking on any BrimeNiaGoose component on the nearest collider hit. It needs a 3D collider
 * on the goose object and returns early when there is no main camera.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// For detecting touches on goose
	/// </summary>
	public class BrimeNiaGooseTouch : MonoBehaviour
	{
		/// <summary>
		/// Start this instance.
		/// </summary>
		void
			Start ()
		{
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		void
			Update ()
		{
			DetectTouch ();
		}
		private void
			DetectTouch ()
		{
			DetectTouchMobile ();
		}
		private void
			DetectTouchMouse ()
		{
			if (!Camera.main) return;
			
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			if (Input.GetMouseButtonUp (0))
			{
				Debug.Log ("Mouse!!!!");
				RaycastHit hitInfo;
				if (Physics.Raycast (ray, out hitInfo))
				{
					Debug.Log ("Hit!!!");
					BrimeNiaGoose goose =
						hitInfo.collider.gameObject.GetComponent<BrimeNiaGoose> ();
					if (goose != null)
						goose.StartTalking ();
				}
			}
		}
		private void
			DetectTouchMobile ()
		{
			if (!Camera.main) return;
			
			// Every touch in any phase is tested on each frame it lasts, so a held finger calls
			// StartTalking repeatedly.
			foreach (Touch tc in Input.touches)
			{
				Ray ray = Camera.main.ScreenPointToRay (tc.position);
				RaycastHit hitInfo;
				if (Physics.Raycast (ray, out hitInfo))
				{
					Debug.Log ("Hit!!!");
					BrimeNiaGoose goose =
						hitInfo.collider.gameObject.GetComponent<BrimeNiaGoose> ();
					if (goose != null)
						goose.StartTalking ();
				}
			}
		}
	}
}
