/*
 * Models a browsable file system as File and Directory items behind IFsItem, with existence
 * checks, listings and parent lookup returned as ImprovedCoroutineWithReturn values run on a
 * CoroutineManager. Each enumerator yields its result once, so the coroutine ends on its first
 * step and System.IO exceptions are held until GetReturnValue. A Directory with a null path is the
 * Windows top level that lists drives, "/" is the root elsewhere, and GetParentDirectory climbs
 * toward these roots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class FileSystemUtils {
	/// <summary>
	/// Resolves the path against the current directory, then renders it as a file URL.
	/// </summary>
	public static string GetLocalFileSystemUrl(string localPath) {
		return new Uri(System.IO.Path.GetFullPath(localPath)).AbsoluteUri;
	}

	public enum FsItemType {
		FILE,
		DIRECTORY,
		OTHER
	}

	public interface IFsItem {
		string Name { get; }
		string Path { get; }
		FsItemType Type { get; }
	}

	public class File : IFsItem {
		private string filePath;

		public File(string filePath) {
			filePath = filePath.Trim();
			filePath = System.IO.Path.GetFullPath(filePath);
			this.filePath = filePath;
		}

		public static ImprovedCoroutineWithReturn<bool> Exists(CoroutineManager coroutineManager, string filePath) {
			return new ImprovedCoroutineWithReturn<bool>(coroutineManager, ExistsEnumerator(filePath));
		}
		
		private static IEnumerator ExistsEnumerator(string filePath) {
			yield return System.IO.File.Exists(filePath);
		}

		public string Name {
			get { return System.IO.Path.GetFileName(filePath); }
		}
		public string Path {
			get { return filePath; }
		}
		public FsItemType Type {
			get { return FsItemType.FILE; }
		}
	}

	public class Directory : IFsItem {
		private string dirPath;

		public Directory() {
			switch (Application.platform) {
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					// Null stands for the Windows top level, whose items are the drives.
					dirPath = null;
					break;
				default:
					dirPath = "/";
					break;
			}
		}

		public Directory(string dirPath) {
			dirPath = dirPath.Trim();
			dirPath = System.IO.Path.GetFullPath(dirPath);
			char lastDirPathChar = dirPath[dirPath.Length-1];
			// Drops one trailing separator except on a root, so C:\data\ becomes C:\data, whose
			// file name is data, while C:\ and / stay whole.
			if (lastDirPathChar == System.IO.Path.DirectorySeparatorChar || lastDirPathChar == System.IO.Path.AltDirectorySeparatorChar) {
				if (System.IO.Path.GetPathRoot(dirPath) != dirPath) {
					dirPath = dirPath.Substring(0, dirPath.Length-1);
				}
			}
			this.dirPath = dirPath;
		}

		private static string WINDOWS_DRIVE_LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		public static ImprovedCoroutineWithReturn<bool> Exists(CoroutineManager coroutineManager, string filePath) {
			return new ImprovedCoroutineWithReturn<bool>(coroutineManager, ExistsEnumerator(filePath));
		}
		
		private static IEnumerator ExistsEnumerator(string filePath) {
			yield return System.IO.Directory.Exists(filePath);
		}
		
		public string Name {
			get {
				if (IsFileSystemRoot()) {
					return dirPath;
				} else if (System.IO.Path.GetPathRoot(dirPath) == dirPath) {
					return dirPath;
				} else {
					return System.IO.Path.GetFileName(dirPath);
				}
			}
		}
		public string Path {
			get { return dirPath; }
		}
		public FsItemType Type {
			get { return FsItemType.DIRECTORY; }
		}

		public ImprovedCoroutineWithReturn<IFsItem[]> GetItems(CoroutineManager coroutineManager) {
			return new ImprovedCoroutineWithReturn<IFsItem[]>(coroutineManager, GetItemsEnumerator(coroutineManager));
		}

		private IEnumerator GetItemsEnumerator(CoroutineManager coroutineManager) {
			if (dirPath == null) {
				// for Windows, we say that if we don't have a path, we're currently at the root level, because we're
				// looking at Windows Explorer like directories.  in that case, the directories we want to return are
				// all the drives on the file system.
				List<string> validDrivePaths = new List<string>();
				// Probes each letter from A to Z and keeps the drives that exist.
				foreach (char driveLetter in WINDOWS_DRIVE_LETTERS) {
					string drivePath = driveLetter + ":\\";
					if (System.IO.Directory.Exists(drivePath)) {
						validDrivePaths.Add(drivePath);
					}
				}
				IFsItem[] dirItems = new IFsItem[validDrivePaths.Count];
				for (int i = 0; i < validDrivePaths.Count; i++) {
					dirItems[i] = new Directory(validDrivePaths[i]);
				}
				yield return dirItems;
			} else {
				string[] dirItemNames = System.IO.Directory.GetFileSystemEntries(dirPath);
				IFsItem[] dirItems = new IFsItem[dirItemNames.Length];
				for (int i = 0; i < dirItemNames.Length; i++) {
					string curDirItemName = dirItemNames[i];
					// Entries are already absolute because dirPath is, and Path.Combine returns a
					// rooted second part unchanged, so this is the entry itself.
					string curDirItemPath = System.IO.Path.Combine(dirPath, curDirItemName);
					System.IO.FileAttributes itemAttrs = System.IO.File.GetAttributes(curDirItemPath);
					// Anything without the Directory flag becomes a File, so no OtherFsItem is
					// produced here.
					if ((itemAttrs & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory) {
						dirItems[i] = new Directory(curDirItemPath);
					} else {
						dirItems[i] = new File(curDirItemPath);
					}
				}
				yield return dirItems;
			}
		}

		public ImprovedCoroutineWithReturn<Directory> GetParentDirectory(CoroutineManager coroutineManager) {
			return new ImprovedCoroutineWithReturn<Directory>(coroutineManager, GetParentDirectoryEnumerator(coroutineManager));
		}

		private IEnumerator GetParentDirectoryEnumerator(CoroutineManager coroutineManager) {
			if (IsFileSystemRoot()) {
				// Thrown inside the enumerator, so the caller sees it through GetReturnValue.
				throw new Exception("Cannot get parent directory of file system root");
			}
			
			string parentDirPath = System.IO.Path.GetDirectoryName(dirPath);

			// GetDirectoryName gives null for a drive root and / for a top-level Unix folder, and
			// both map to the platform root: C:\data goes to C:\, and C:\ goes to the drive list.
			if (parentDirPath == null || parentDirPath == "/") {
				yield return new Directory();
			} else {
				yield return new Directory(parentDirPath);
			}
		}
		
		private bool IsFileSystemRoot() {
			return dirPath == null || dirPath == "/";
		}
	}

	public class OtherFsItem : IFsItem {
		public OtherFsItem() { }
		public string Name { get { return null; } }
		public string Path { get { return null; } }
		public FsItemType Type { get { return FsItemType.OTHER; } }
	}
}
