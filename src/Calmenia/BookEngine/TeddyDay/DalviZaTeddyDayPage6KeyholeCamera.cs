/*
 * Clears colour and depth to opaque black before its camera renders.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayPage6KeyholeCamera : MonoBehaviour 
	{	
		void OnPreRender()
		{
			GL.Clear(true, true, new Color(0.0f, 0.0f, 0, 1));	
		}
	}
}
