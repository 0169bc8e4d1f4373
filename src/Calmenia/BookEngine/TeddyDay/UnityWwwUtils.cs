/*
 * Builds WWW requests for local paths through a file-system URL and treats a null error as
 * success.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public static class UnityWwwUtils
	{
		public static WWW CreateLocalPathWww(string localPath)
		{
			return new WWW(FileSystemUtils.GetLocalFileSystemUrl(localPath));
		}

		public static bool WwwSucceeded(WWW www)
		{
			return (www.error == null);
		}
	}
}
