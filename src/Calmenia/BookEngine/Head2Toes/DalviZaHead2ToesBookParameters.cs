using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// This launch's book data folder, user data folder (both URLs) and engine client, kept on an
	/// object that survives scene loads.
	/// </summary>
	public class DalviZaHead2ToesBookParameters : MonoBehaviour
	{
		public string bookDataDir { get; set; }
		public string userDataDir { get; set; }
		public IBookEngineClient bookEngineClient { get; set; }
	}
}
