/*
 * Tracks one book revision through download and install. Transfer callbacks record progress,
 * outcome and timing under a shared lock. installEnumerator, a Unity coroutine, unpacks the
 * downloaded zip on a worker through AsyncCoroutine and checks the result with the revision's book
 * engine. It then moves the downloader state and the revision's mediaState either to installed or
 * back to partially downloaded. detachDownload and attachDownload split a running transfer into
 * separate analytics sessions by sending a stop event and later a new start event, each measured
 * from the partial file size on disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Linq;

/// <summary>
/// This class is responsible of downloading a zip file from a URL and reporting its progress.
/// </summary>
public partial class ReaderBookDownloader
{


		/// <summary>
		/// Active zip transfer; the methods here read it only while state is DOWNLOADING, using its
		/// startTime and location (the partial file on disk).
		/// </summary>
		private ZipFileDownloader downloader = null; 
		private ReaderServerApiCallManager serverApiCallManager = null;
		private CoroutineManager coroutineManager = null;
		/// <summary>
		/// Root for the book/, zipfile/ and personalization/ subfolders; paths are joined by plain
		/// string concatenation, so it has to end with a directory separator.
		/// </summary>
		private String fileDirectory = string.Empty;
		private String filePath;
		/// <summary>
		/// Name of the downloaded zip; if it is still null at install time, it is taken from
		/// revision.zippedFileLocation.
		/// </summary>
		private String fileName;
		private ReaderDownloadFinish downloadFinishsCallback;
		private AllowInstall allowInstallCallback;
		/// <summary>
		/// Guards the fields written by the transfer callbacks (progress, start and stop metrics,
		/// state, downloadError).
		/// </summary>
		private object progressLock = new object();
		private int progress;
		/// <summary>
		/// Set only when a transfer ends with an error and was not cancelled; its message and
		/// translated form go into the stop event.
		/// </summary>
		private Exception downloadError = null;
		// These members are used to populate Download Transfer Start event.
		private bool shouldSendDownloadStartCallback = false;
		/// <summary>
		/// Response header data from DownloadStarted; while it is null,
		/// sendBookDownloadTransferStopEvent sends nothing.
		/// </summary>
		private Dictionary<string, object> headerField = null;
		private string startReason = null;
		/// <summary>
		/// Bytes already on disk when the current transfer session began; divided by totalSize for
		/// the start fraction.
		/// </summary>
		private int startSize = 0;
		public RDBook book = null;
		public RDRevision revision = null;
		public string bookId;
		private ReaderMain readerMain = null;
		public BookRevisionType type;
		// These members are used to populate Download Transfer Stop event.
		private int totalSize = 0;
		private int elapsedTime = 0;
		private string stopReason = null;
		private int stopSize = 0;
		/// <summary>
		/// Cleared by detachDownload after it sends its own stop event, and set again by
		/// attachDownload.
		/// </summary>
		private bool shouldSendDownloadStopCallback = true;
		private ReaderDownloadManager.BookDownloadTransferStartCallbackDelegate bookDownloadTransferStartCallbackDelegate = null;
		private ReaderDownloadManager.BookDownloadTransferStopCallbackDelegate bookDownloadTransferStopCallbackDelegate = null;
		private string remoteUrl = string.Empty;
		/// <summary>
		/// stopDownload, detach/attach and installEnumerator branch on this, and DownloadCompleted
		/// and installEnumerator write it.
		/// </summary>
		public DownloaderState state; 
		/// <summary>
		/// Only stores its dependencies; no download or install begins here.
		/// </summary>
		public ReaderBookDownloader(ReaderServerApiCallManager serverApiCallManager, CoroutineManager coroutineManager, String fileDirectory, RDBook book, RDRevision revision, String bookId, BookRevisionType type, ReaderDownloadFinish downloadFinishsCallback, AllowInstall allowInstallCallbac, ReaderMain readerMain,
	            ReaderDownloadManager.BookDownloadTransferStartCallbackDelegate bookDownloadTransferStartCallbackDelegate, ReaderDownloadManager.BookDownloadTransferStopCallbackDelegate bookDownloadTransferStopCallbackDelegate)
		{
				Debug.Log("create new ReaderBookDownloader");	
				this.serverApiCallManager = serverApiCallManager;
				this.coroutineManager = coroutineManager;
				this.book = book;
				this.revision = revision;
				this.fileDirectory = fileDirectory;
				this.bookId = bookId;
				this.type = type;
				this.downloadFinishsCallback = downloadFinishsCallback;
				this.allowInstallCallback = allowInstallCallbac;
				this.readerMain = readerMain;
				this.bookDownloadTransferStartCallbackDelegate = bookDownloadTransferStartCallbackDelegate;
				this.bookDownloadTransferStopCallbackDelegate = bookDownloadTransferStopCallbackDelegate;
		}

		/// <summary>
		/// While downloading, only downloader.stopDownload is called and state is not changed here.
		/// A running install cannot be stopped. Any other state, finished or failed ones included,
		/// is overwritten with CANCEL.
		/// </summary>
		public void stopDownload() {
				Debug.Log("stop download");
				if (this.state == DownloaderState.DOWNLOADING)
				{
						downloader.stopDownload();
				}
				else if (this.state != DownloaderState.INSTALLING)
				{
						this.state = DownloaderState.CANCEL;
				}
		}

		/// <summary>
		/// Ends the current analytics session without stopping the transfer. For example, a session
		/// started at 200 bytes with 700 bytes now on disk reports 500 bytes transferred. If the
		/// file does not exist, stopSize keeps its earlier value.
		/// </summary>
		public void detachDownload() {
			if (this.state == DownloaderState.DOWNLOADING)
			{
				// calculate elapsed
				System.TimeSpan time = DateTime.Now - downloader.startTime;
				this.elapsedTime = (int)time.TotalMilliseconds;
				this.stopReason = "Detached";
				// calculate stopsize
				if (File.Exists(downloader.location)) {
					FileInfo info = new FileInfo(downloader.location);
	                long size = info.Length;
					// Convert.ToInt32 throws OverflowException for a file larger than int.MaxValue
					// bytes.
					this.stopSize = Convert.ToInt32 (size);
				}
				this.sendBookDownloadTransferStopEvent();
				this.shouldSendDownloadStopCallback = false;
			}
		}

		/// <summary>
		/// Opens a fresh session for the same transfer. Resetting downloader.startTime makes the
		/// next stop event's elapsed time count from here. startSize becomes the bytes already on
		/// disk, so the start fraction reflects resumed progress.
		/// </summary>
		public void attachDownload() {
			if (this.state == DownloaderState.DOWNLOADING)
			{
				this.downloader.startTime = DateTime.Now;
				this.startReason = "Detached";
				// calculate startsize
				if (File.Exists(downloader.location)) {
					Debug.Log("cal stop size");
					FileInfo info = new FileInfo(downloader.location);
	                long size = info.Length;
					this.startSize = Convert.ToInt32 (size);
				}

				this.sendBookDownloadTransferStartEvent();
				shouldSendDownloadStopCallback = true;
			}
		}

		/// <summary>
		/// Must run after the transfer has set revision.zippedFileLocation. Each failure path sets
		/// state FAILED, marks the revision PARTIALLY_DOWNLOADED with downloadProgress 0, and
		/// throws DownloadFailedToUnzipException out of the coroutine.
		/// </summary>
		private IEnumerator installEnumerator()
        {
			// If installing is not allowed now, the downloader parks in PAUSED with the zip left
			// in place.
			if (!this.allowInstallCallback()) {
				this.state = DownloaderState.PAUSED;
				yield break;
			}

            Debug.Log("Install Book");

            if (revision.zippedFileLocation != null)
            {
                if (File.Exists(this.revision.zippedFileLocation) == true)
                {
	                // clear unzipped file location, so we don't mimsatkenly show book opened
					// if unzip fails
					this.revision.unzippedFileLocation = null;
					this.revision.mediaState = MediaState.INSTALLING;
				    this.state = DownloaderState.INSTALLING;

					// This local, found by GameObject name, is also the instance used for the book
					// engine lookup below, not the readerMain field.
					GameObject readerMainGameObject = GameObject.Find("ReaderMain");
					ReaderMain readerMain = readerMainGameObject.GetComponent<ReaderMain>();
					readerMain.readerData.readerDataChangedNotification.sendBookChangedNotification(readerMain.readerData.bookCollection[bookId]);

					//  Extract ZipFile in a thread
					AsyncCoroutine extractZipFileeCoroutine = new AsyncCoroutine(coroutineManager,
				           new AsyncCoroutine.WorkDelegate(() => {
							this.ExtractZipFile(this.revision.zippedFileLocation,
					                     this.fileDirectory + "book/" + this.revision.revisionId + "/");
				   	}));

					yield return extractZipFileeCoroutine.StartAsyncCoroutine();	

					Exception error = null;
					try {
						extractZipFileeCoroutine.EndAsyncCoroutine();
					} 
					catch(Exception e) {
						error = e;
					}

					if (fileName == null) {
						fileName = Path.GetFileName(this.revision.zippedFileLocation);
					}
                    // The folder name is the zip name up to its first dot. For example,
                    // "abc.v2.zip" with fileDirectory "/data/" and revisionId "r1" gives
                    // "/data/book/r1/abc/". A name without a dot makes IndexOf return -1, and
                    // Substring then throws ArgumentOutOfRangeException.
                    string folderName = fileName.Substring(0, fileName.IndexOf("."));
                  	this.revision.unzippedFileLocation = this.fileDirectory + "book/" + this.revision.revisionId + "/" + folderName + "/";
				
					// Personalization is kept per book and variant, not per revision; for example,
					// bookId "b7" gives personalization/b7_full/ or personalization/b7_sample/.
					if (this.type == BookRevisionType.FULL_REVISION) {
						this.revision.personalizationFileLocation = this.fileDirectory + "personalization/" + this.bookId + "_full/";
					} else {
						this.revision.personalizationFileLocation = this.fileDirectory + "personalization/" + this.bookId + "_sample/";
					}
					// get the book engine from revision book engine string.
					IBookEngine bookEngine = readerMain.bookEngineManager.getBookEngineByName(this.revision.bookVariantBookEngineString);
					// Validation that the unzipped file is at least available or not errored in the process.
					if (bookEngine.CanLaunchBook("file://" + this.revision.unzippedFileLocation)
	                   	&& error == null)
	                {
	                    this.state = DownloaderState.COMPLETE;
	                    this.revision.mediaState = MediaState.INSTALLED;
						this.revision.downloadProgress = 0;
	                    Debug.Log("Success install");
	                }
	                else
	                {
						// Both the partially unzipped book and the downloaded zip folder are
						// removed, so a later attempt must download again.
						if(Directory.Exists(this.revision.unzippedFileLocation))
						{
							Directory.Delete(this.revision.unzippedFileLocation, true);
						}
						if(Directory.Exists(this.fileDirectory + "zipfile/"+ this.revision.revisionId + "/"))
						{
							Directory.Delete(this.fileDirectory + "zipfile/"+ this.revision.revisionId + "/", true);
						}

						this.state = DownloaderState.FAILED;

						Debug.Log("book revision file not found at this location: " + this.revision.unzippedFileLocation);
						this.revision.unzippedFileLocation = null;
						this.revision.zippedFileLocation = null;
	                    this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
						this.revision.downloadProgress = 0;
	                    
	                    Debug.Log("Failed to install");
						// An extraction exception, if any, becomes the inner exception; otherwise
						// only the engine check failed.
						if (error != null) {
							throw new DownloadFailedToUnzipException ("Download error while performing unzip operation:",
					                                          bookId, type, error);
						} else {
							throw new DownloadFailedToUnzipException ("Download error while performing unzip operation:",
				                                          	bookId, type);
						}
	                }
                }
                else
                {
                    // The recorded zip path points at no file.
                    this.state = DownloaderState.FAILED;
                    this.revision.zippedFileLocation = null;
                    this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
					this.revision.downloadProgress = 0;

                    Debug.Log("Failed to install");
					throw new DownloadFailedToUnzipException ("Download error while performing unzip operation:",
				                                          bookId, type);
                }
            }
            else
            {
                // No zip path was recorded for the revision.
                this.state = DownloaderState.FAILED;
                this.revision.zippedFileLocation = null;
                this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
				this.revision.downloadProgress = 0;

                Debug.Log("Failed to install");
				throw new DownloadFailedToUnzipException ("Download error while performing unzip operation:",
				                                          bookId, type);
            }
            // Only the success path reaches this line.
            Debug.Log("Finish install");            
        }

		/// <summary>
		/// Stores the metadata that is later copied into the start and stop events, and flags that
		/// a start event is due.
		/// </summary>
		private void DownloadStarted(
				Dictionary<string, object> headerField, 
		        string startReason, 
		        int startSize,
		        string remoteUrl,
		        int totalSize)
		{
			lock (progressLock) {
				Debug.Log("DownloadStarted");
				this.headerField = headerField;
				this.startReason = startReason;
				this.startSize = startSize;
				this.remoteUrl = remoteUrl;
				this.totalSize = totalSize;
				this.shouldSendDownloadStartCallback = true;
			}
		}

		private void DownloadProgress(object sender, int e)
		{
			lock (progressLock) {
			progress = e;	
			}
		}
		
        /// <summary>
        /// Every outcome records elapsed time, reason and size for the stop event. A cancel wins
        /// over an error: with cancelled true the state is CANCEL even if error is set, and
        /// downloadError is stored only in the uncancelled error case.
        /// </summary>
        private void DownloadCompleted(object sender, bool cancelled, Exception error, int elapsedTime, string stopReason, int stopSize)
        {
            if (error == null && !cancelled)
            {
                Debug.Log("Download Completed");
                lock (progressLock) {
					this.elapsedTime = elapsedTime;
					this.stopReason = stopReason;
					this.stopSize = stopSize;		
                this.state = DownloaderState.DOWNLOAD_COMPLETE;
                }
            }
            else if (cancelled == true)
            {
                Debug.Log("Download Cancelled");
                lock (progressLock) {
					this.elapsedTime = elapsedTime;
					this.stopReason = stopReason;
					this.stopSize = stopSize;
                this.state = DownloaderState.CANCEL;
                }
            }
            else
            {
                Debug.Log("Download Error " + error.Message);
                lock (progressLock) {
					this.elapsedTime = elapsedTime;
					this.stopReason = stopReason;
					this.stopSize = stopSize;
                this.state = DownloaderState.FAILED;
                downloadError = error;
                Debug.Log("Download Error: " + error.ToString());
                }
            }            
        }

		/// <summary>
		/// Writes each file entry under outFolder at its relative path, creating parent folders as
		/// needed. Directory entries are skipped, and existing files are overwritten by
		/// File.Create.
		/// </summary>
		private void ExtractZipFile(string archiveFilenameIn, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fileStreamIn = File.OpenRead(archiveFilenameIn);
				zf = new ZipFile(fileStreamIn);

                // The trailing separator makes the prefix test below match only real children; for
                // example, "/data/book/r1/" is not a prefix of "/data/book/r10/x".
                string outFolderFullPath = Path.GetFullPath(outFolder);
                if (!outFolderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                    && !outFolderFullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    outFolderFullPath += Path.DirectorySeparatorChar;
                }

                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        // Ignore directories
                        continue;
                    }
                    String entryFileName = zipEntry.Name;
                    // Optionally match entrynames against a selection list here
                    // to skip as desired.
                    // The unpacked length is available in the zipEntry.Size property.

                    // Manipulate the output filename here as desired.
                    String fullZipToPath = Path.GetFullPath(Path.Combine(outFolderFullPath, entryFileName));
                    // An entry that resolves outside outFolder, for example through "../", aborts
                    // the extraction with an IOException; files written before it stay on disk.
                    if (!fullZipToPath.StartsWith(outFolderFullPath, StringComparison.Ordinal))
                    {
                        throw new IOException("Zip entry is outside of the target folder: " + entryFileName);
                    }

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks. This is just as fast as unpacking
                    // to a buffer the full size of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
                fileStreamIn.Close();
            }
            finally
            {
                if (zf != null)
                {
                    // Setting IsStreamOwner before Close also closes fileStreamIn when an
                    // exception skipped the explicit Close above.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }

			// The zip folder is removed only when extraction finished without an exception; on
			// failure, installEnumerator removes it.
			if(Directory.Exists(this.fileDirectory + "zipfile/"+ this.revision.revisionId + "/"))
			{
				Directory.Delete(this.fileDirectory + "zipfile/"+ this.revision.revisionId + "/", true);
			}
        }

		/// <summary>
		/// startFraction is the share already on disk; for example, startSize 250 of totalSize 1000
		/// gives 0.25. It stays 0 unless totalSize is positive.
		/// </summary>
		private void sendBookDownloadTransferStartEvent() {
			bookDownloadTransferStartCallbackResult result = new bookDownloadTransferStartCallbackResult();
	
			result.bookId = this.bookId;
	
			result.bookVariant = "FULL";
			if (this.type == BookRevisionType.SAMPLE_REVISION) {
				result.bookVariant = "SAMPLE";
			}
	
			result.bookName = this.book.name;
			result.bookRevision = this.revision.revisionString;
			result.isFree = "Y";
			if (!this.book.isFreeBook) {
				result.isFree = "N";
			}
			result.backgrounded = "N";
			result.headerField = this.headerField;
	
			result.startFraction = 0.0;
			if (totalSize > 0) {
				result.startFraction = (double)this.startSize / (double)(this.totalSize);
			}
	
			result.startReason = this.startReason;
			result.startSize = this.startSize;
			result.remoteUrl = this.remoteUrl;
			result.totalSize = this.totalSize;
	
			this.bookDownloadTransferStartCallbackDelegate(result);	
		}

		private void sendBookDownloadTransferStopEvent() {
			// headerField is assigned only in DownloadStarted, so null means no start metadata
			// with headers was recorded.
			if (this.headerField == null) {
				// Exit gracefully if Download Transfer Start event is not sent.
				return;
			}

			bookDownloadTransferStopCallbackResult result = new bookDownloadTransferStopCallbackResult();
	
			result.bookId = this.bookId;
	
			result.bookVariant = "FULL";
			if (this.type == BookRevisionType.SAMPLE_REVISION) {
				result.bookVariant = "SAMPLE";
			}
	
			result.bookName = this.book.name;
			result.bookRevision = this.revision.revisionString;
			result.isFree = "Y";
			if (!this.book.isFreeBook) {
				result.isFree = "N";
			}
			result.backgrounded = "N";
			result.elapsedTimeMilliseconds = this.elapsedTime;
			// Integer division gives whole seconds; for example, 2500 ms becomes 2.
			result.elapsedTime = this.elapsedTime / 1000;
			result.errorDetails = string.Empty;
			result.errorObject = null;
			if (downloadError != null) {
				result.errorDetails = this.downloadError.Message;
				result.errorObject = NativeInteropExceptionTranslator.TranslateException(this.downloadError);
			}
			result.headerField = this.headerField;
			result.remoteUrl = this.remoteUrl;
	
			result.startFraction = 0.0;
			result.stopFraction = 0.0;
			result.transferFraction = 0.0;
			// With startSize 250, stopSize 750 and totalSize 1000, the fractions are 0.25, 0.75
			// and 0.5.
			if (totalSize > 0) {
				result.startFraction = (double)this.startSize / (double)(this.totalSize);
				result.stopFraction = (double)this.stopSize / (double)(this.totalSize);
				result.transferFraction = (double)(this.stopSize - this.startSize) / (double)(this.totalSize);
			}
			result.startSize = this.startSize;
	
			result.stopSize = this.stopSize;
			result.stopReason = this.stopReason;
			result.totalSize = this.totalSize;
	
			result.transferRate = 0.0;
			// Computed in integer arithmetic before being stored as a double; for example, 500
			// bytes over 2500 ms gives 500 / 2 = 250. Under one second the rate stays 0.
			if ((this.elapsedTime / 1000) > 0) {
				result.transferRate = (this.stopSize - this.startSize) / (this.elapsedTime / 1000);
			}
			result.transferSize = this.stopSize - this.startSize;
			this.bookDownloadTransferStopCallbackDelegate(result);
		}

		/// <summary>
		/// Consulted at the start of installEnumerator; returning false pauses the install.
		/// </summary>
		public delegate bool AllowInstall();

		/// <summary>
		/// Type of downloadFinishsCallback, which receives this downloader.
		/// </summary>
		public delegate void ReaderDownloadFinish(ReaderBookDownloader record);
}
