/*
 * Converts a file URL back to a local path through Uri.LocalPath.
 */
using System;

public static class UrlUtils {
	public static string GetLocalPathFromLocalFileUrl(string localFileUrlStr) {
		Uri localFileUrl = new Uri(localFileUrlStr);
		return localFileUrl.LocalPath;
	}
}
