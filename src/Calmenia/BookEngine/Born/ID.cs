/*
 * Holds a single string identifier.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born {
public class ID
{
		public string id;

		public ID ()
		{
	
		}
	
}
}
