namespace Calmenia.BookEngine.QuickBook {
	/// <summary>
	/// Where scene changes look for the book's level bundle: inside the book data folder of the
	/// running book.
	/// </summary>
	public static class PageManager
	{
		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";

		public static string LevelAssetBundleURL
		{
			get { return PageFlipScript.path + LEVEL_ASSET_BUNDLE_FILE_NAME; }
		}
	}
}
