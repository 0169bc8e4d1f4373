/*
 * Helpers for WWW: a local path is turned into a file-system URL before the request is made, and a
 * null error counts as success.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {

public static class UnityWwwUtils {
    public static WWW CreateLocalPathWww(string localPath) {
        return new WWW(FileSystemUtils.GetLocalFileSystemUrl(localPath));
    }
    
    public static bool WwwSucceeded(WWW www) {
        return www.error == null;
    }
}

}
