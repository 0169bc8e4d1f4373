/*
 * Extends IDictionary with access by position: an int indexer, Insert at an index with a key and
 * value, and RemoveAt; GetEnumerator is redeclared with new.
 */
using System.Collections;

namespace Calmenia.BookEngine.ChalkBox.LitJson {
    public interface IJsonWrapperOrderedDictionary : IDictionary {
	object this[int idx] { get; set; }
	new IDictionaryEnumerator GetEnumerator ();
	void Insert (int idx, object key, object value);
	void RemoveAt (int idx);
    }
}
