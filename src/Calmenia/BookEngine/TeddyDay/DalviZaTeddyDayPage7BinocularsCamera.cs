/*
 * Clears depth and colour to opaque black just before the attached camera renders each frame.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay {
	public class DalviZaTeddyDayPage7BinocularsCamera : MonoBehaviour {
		void OnPreRender()
		{
			GL.Clear( true, true, new Color(0, 0, 0, 1));
		}
	}
}
