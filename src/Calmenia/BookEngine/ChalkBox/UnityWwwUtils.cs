/*
 * Builds WWW requests for local paths through a file-system URL conversion, and counts a request
 * as successful only when its error is null.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public static class UnityWwwUtils {

		#region Public Static Methods

		public static WWW CreateLocalPathWww(string localPath) {
			return new WWW(FileSystemUtils.GetLocalFileSystemUrl(localPath));
		}

		public static bool WwwSucceeded(WWW www) {
			return (www.error == null);
		}

		#endregion

	}
}
