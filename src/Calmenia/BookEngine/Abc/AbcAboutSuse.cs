using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// An about panel. Nothing in the book opens or animates it, so it counts as shown while its
	/// layer is visible.
	/// </summary>
	public class AbcAboutSuse : MonoBehaviour
	{
		public bool isShown
		{
			get { return GetComponent<AULayer>().opacity > 0; }
		}

		public bool isPlayingAnim
		{
			get { return false; }
		}
	}
}
