using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// What the engine hands the book's scenes on the object "AbcBookEngineArgsHolder": the
	/// folders, the client and whether the book is a sample.
	/// </summary>
	public class AbcBookEngineArgs : MonoBehaviour
	{
		public string BookDataDir;
		public string UserDataDir;
		public IBookEngineClient BookEngineClient;
		public bool SampleMode;
	}
}
