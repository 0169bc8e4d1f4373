/*
 * Plain holder for a single string id.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class ID
	{
		public string id;
	}
}
