/*
 * Extends the non-generic IDictionary with position-based access, so entries can be read, set,
 * inserted or removed by index as well as by key.
 */
using System.Collections;

namespace Calmenia.BookEngine.Born.LitJson
{
	public interface IJsonWrapperOrderedDictionary : IDictionary, ICollection, IEnumerable
	{
		object this [int idx] { get; set; }

		void Insert (int idx,
                             object key,
                             object value);
		void RemoveAt (int idx);

		new IDictionaryEnumerator GetEnumerator ();
	}
}
