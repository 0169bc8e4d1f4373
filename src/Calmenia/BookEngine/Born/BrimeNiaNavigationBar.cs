/*
 * Declares a plain class with only an empty constructor and no other members.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaNavigationBar
	{
		public BrimeNiaNavigationBar ()
		{

		}
	}
}
