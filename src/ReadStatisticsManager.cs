/*
 * Records per-book reading statistics through an Android Java recorder and uploads the stored
 * records to the server. The constructor creates the statistics directory and passes its path and
 * the device ID to the Java side. Calls must follow the order start, then any number of
 * addUserInteraction, then stop, and the recorder field marks whether a session is open. stop runs
 * sendToServer, which reads each "*.sta" file line by line, decrypts and parses each line into a
 * ReadStatisticsRecord, and uploads one list per file. A file is deleted only after its upload
 * returns true, and dataSendLock makes overlapping sends run one after another.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ReadStatisticsManager
{
    /// <summary>
    /// Subfolder of the directoryPath given to the constructor; ReaderMain's factoryReset deletes a
    /// folder with this same name under readerData.fileDirectory.
    /// </summary>
    public const string ReadStatisticsDirectoryName = "ReaderStatistics";

    private string readStatisticsDirectoryPath;
    private CoroutineManager coroutineManager;
    private ReaderServerApiCallManager serverApiCallManager;
    private string deviceId;

    /// <summary>
    /// Non-null exactly while a session is open; only start sets it and only stop clears it.
    /// </summary>
    private AndroidJavaObject androidReadStatisticsRecorder = null;

    /// <summary>
    /// Held for a whole send pass so two overlapping sendToServer calls never read, upload or
    /// delete the same files at the same time.
    /// </summary>
    private object dataSendLock = new object();

    /// <summary>
    /// Creates the directory before the Java call, so the path handed to setReaderStatisticsInfo
    /// exists.
    /// </summary>
    public ReadStatisticsManager( string deviceId, 
                                  string directoryPath,
                                  CoroutineManager coroutineManager,
                                  ReaderServerApiCallManager serverApiCallManager )
    {
        this.readStatisticsDirectoryPath = Path.Combine( directoryPath, ReadStatisticsDirectoryName );
        if ( !Directory.Exists( this.readStatisticsDirectoryPath ) )
        {
            Directory.CreateDirectory( this.readStatisticsDirectoryPath );
        }

        this.deviceId = deviceId;
        this.coroutineManager = coroutineManager;
        this.serverApiCallManager = serverApiCallManager;

        // Each Java call sits inside using blocks, so the guard and the class handle are disposed
        // when the block exits, even on an exception.
        using ( var callScopeGuard = new AndroidJniLocalFrameScopeGuard( 1 ) )
        {
            using ( var readerBookPlayerClass
                        = new AndroidJavaClass( "com.calmenia.reader.storeui.common.SVReaderBookPlayer" ) )
            {
                readerBookPlayerClass.CallStatic( "setReaderStatisticsInfo",
                                                  this.deviceId,
                                                  this.readStatisticsDirectoryPath );
            }
        }
    }

    public string DeviceId
    {
        get { return this.deviceId; }
    }

    public string ReadStatisticsDirectoryPath
    {
        get { return this.readStatisticsDirectoryPath; }
    }

    /// <summary>
    /// Sends the new device ID to the Java side together with the unchanged directory path.
    /// ReaderMain calls this after readDataFromFile because the ID passed at construction was read
    /// before the data was loaded.
    /// </summary>
    public void setDeviceId( string deviceId )
    {
        this.deviceId = deviceId;

        using ( var callScopeGuard = new AndroidJniLocalFrameScopeGuard( 1 ) )
        {
            using ( var readerBookPlayerClass
                        = new AndroidJavaClass( "com.calmenia.reader.storeui.common.SVReaderBookPlayer" ) )
            {
                readerBookPlayerClass.CallStatic( "setReaderStatisticsInfo",
                                                  this.deviceId,
                                                  this.readStatisticsDirectoryPath );
            }
        }
    }

    /// <summary>
    /// Rejects a second start while a session is open. The recorder is stored before the Java start
    /// call, so if that call throws, the manager still counts as started and stop must be called.
    /// </summary>
    public void start( string bookId, BookRevisionType bookVariant, bool isBookFree, string subscriptionId )
    {
        if ( null != this.androidReadStatisticsRecorder )
        {
            throw new System.Exception( "ReadStatisticsManager: Already started" );
        }

        this.androidReadStatisticsRecorder = createAndroidReadStatisticsRecorder( bookId,
                                                                                  bookVariant,
                                                                                  isBookFree,
                                                                                  subscriptionId );
        startAndroidReadStatisticsRecorder( this.androidReadStatisticsRecorder );
    }

    public void stop()
    {
        if ( null == this.androidReadStatisticsRecorder )
        {
            throw new System.Exception( "ReadStatisticsManager: Not started" );
        }

        // If the Java stop throws, the method exits before Dispose and before the field is
        // cleared, so the manager stays in the started state.
        stopAndroidReadStatisticsRecorder( this.androidReadStatisticsRecorder );

        this.androidReadStatisticsRecorder.Dispose();
        // Clearing the field lets start be called again for the next book.
        this.androidReadStatisticsRecorder = null;

        // Send read statistics to server (best-effort).
        sendToServer();
    }

    /// <summary>
    /// Only allowed during a session; otherwise it throws like stop does.
    /// </summary>
    public void addUserInteraction()
    {
        if ( null == this.androidReadStatisticsRecorder )
        {
            throw new System.Exception( "ReadStatisticsManager: Not started" );
        }

        recordUserInteractionWithAndroidReadStatisticsRecorder( this.androidReadStatisticsRecorder );
    }

    /// <summary>
    /// Returns at once with the coroutine handle. Callers may ignore it or detach it; the send
    /// itself happens in sendToServerBackgroundThreadMain.
    /// </summary>
    public ImprovedCoroutine sendToServer()
    {
        return this.coroutineManager.StartImprovedCoroutine( sendToServerEnumerator() );
    }

    private IEnumerator sendToServerEnumerator()
    {
        AsyncCoroutine sendToServerAsyncCoroutine
            = new AsyncCoroutine( this.coroutineManager, sendToServerBackgroundThreadMain );
        // Waits for the AsyncCoroutine to finish running sendToServerBackgroundThreadMain before
        // ending it.
        yield return sendToServerAsyncCoroutine.StartAsyncCoroutine();

        sendToServerAsyncCoroutine.EndAsyncCoroutine();
    }

    private void sendToServerBackgroundThreadMain()
    {
        lock ( dataSendLock )
        {
            // The directory can be missing, for example after ReaderMain's factoryReset deletes
            // it; in that case nothing is sent.
            if ( Directory.Exists( this.readStatisticsDirectoryPath ) )
            {
                // Only files with the ".sta" extension are read, and each file results in one
                // upload call.
                string[] fileList = Directory.GetFiles( this.readStatisticsDirectoryPath, "*.sta" );

                foreach ( string filePath in fileList )
                {
                    // A fresh list for each file means every upload carries the records of exactly
                    // one file, and a file is deleted only after its own records were sent.
                    List<ReadStatisticsRecord> readStatisticsRecordList = new List<ReadStatisticsRecord>();

                    using ( StreamReader fileStreamReader = new StreamReader( filePath ) )
                    {
                        if ( null == fileStreamReader )
                        {
                            Debug.LogError( "ReadStatisticsManager::SendToServer() opening file for reading failed: "
                                            + filePath );
                        }

                        string encryptedJsonStr;
                        // Each line holds one encrypted record, and ReadLine returns null at end
                        // of file.
                        while ( null != ( encryptedJsonStr = fileStreamReader.ReadLine() ) )
                        {
                            // An unreadable line is logged and skipped while the rest still
                            // upload. For example, in a three-line file whose second line fails,
                            // two records are sent and the file is then deleted, so that line is
                            // dropped.
                            try
                            {
                                string decryptedJsonStr = Crypto.Decrypt( encryptedJsonStr );
                                // LitJson fills the public fields of ReadStatisticsRecord by name,
                                // using the parameterless constructor.
                                ReadStatisticsRecord readStatisticsRecordObj
                                    = JsonMapper.ToObject<ReadStatisticsRecord>( decryptedJsonStr );
                                readStatisticsRecordList.Add( readStatisticsRecordObj );
                            }
                            catch ( Exception e )
                            {
                                Debug.LogError( "ReadStatisticsManager::SendToServer() skipping unreadable record in "
                                                + filePath + ": " + e.Message );
                            }
                        }

                        // Even an empty file, or one where every line failed, still makes an
                        // upload call with an empty list.
                        bool shouldDeleteReadStatisticsRecord = uploadBookReadStatistics( readStatisticsRecordList );
                        if ( true == shouldDeleteReadStatisticsRecord )
                        {
                            File.Delete( filePath );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the server call synchronously on the calling thread. It returns true unless
    /// LaunchSynchronously throws, and the result tells the caller whether the file may be deleted.
    /// </summary>
    public bool uploadBookReadStatistics( List<ReadStatisticsRecord> recordList )
    {
       
        ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiUploadBookReadStatisticsReturnValue> 
            uploadBookReadStatisticsApiCall = this.serverApiCallManager.UploadBookReadStatistics( recordList );

        bool shouldDeleteReadStatisticsRecord = true;

        try
        {
            uploadBookReadStatisticsApiCall.LaunchSynchronously();
        }
        catch ( Exception e )
        {
            // Best-effort - log (but otherwise ignore) any error.
            Debug.Log( "ReadStatisticsManager::uploadBookReadStatisticsEnumerator() failed to send to server: " + e.Message );
            // Returning false keeps the file on disk, so the next sendToServer tries those records
            // again.
            shouldDeleteReadStatisticsRecord = false;
        }
        

        return shouldDeleteReadStatisticsRecord;
    }

    private AndroidJavaObject createAndroidReadStatisticsRecorder( string bookId,
                                                                   BookRevisionType bookVariant,
                                                                   bool isBookFree,
                                                                   string subscriptionId )
    {
        // Any variant other than FULL_REVISION, not just a sample, is sent as "SAMPLE".
        string bookVariantStr = ( BookRevisionType.FULL_REVISION == bookVariant ) ? "FULL" : "SAMPLE";

        using ( var frameScopeGuard = new AndroidJniLocalFrameScopeGuard( 1 ) )
        {
            using ( var unityInteropReadStatisticsRecorderClass
                        = new AndroidJavaClass( "com.calmenia.reader.storeui.common.UnityInteropReadStatisticsRecorder" ) )
            {
                // A null subscriptionId sends false as the flag and the literal "_NOT_SUBSCRIBED_"
                // as the last argument. For example, "S1" sends true and "S1".
                using ( var returnValue
                            = unityInteropReadStatisticsRecorderClass.CallStatic<AndroidJavaObject>( "createReadStatisticsRecorder",
                                                                                                  this.readStatisticsDirectoryPath,
                                                                                                  this.deviceId,
                                                                                                  bookId,
                                                                                                  bookVariantStr,
                                                                                                  isBookFree,
                                                                                                  ( null != subscriptionId ),
                                                                                                  ( null != subscriptionId ) ? subscriptionId : "_NOT_SUBSCRIBED_" ) )
                {
                    // The Java call returns a result object with succeeded, errorMessage and value
                    // fields. On failure, the thrown message includes every input so the failing
                    // call can be identified.
                    bool opSucceeded = returnValue.Get<bool>( "succeeded" );
                    if ( !opSucceeded )
                    {
                        string errorMessage = returnValue.Get<string>( "errorMessage" );

                        throw new System.Exception( String.Format( "Failed to create Android Java ReadStatisticsRecorder (read statistics directory path = \"{0}\", device ID = \"{1}\", book ID = \"{2}\", book variant = \"{3}\", is book free = {4}, subscription ID = \"{5}\").  Error message from Java:  {6}",
                                                                   this.readStatisticsDirectoryPath,
                                                                   this.deviceId,
                                                                   bookId,
                                                                   bookVariantStr,
                                                                   isBookFree,
                                                                   subscriptionId,
                                                                   errorMessage ) );
                    }

                    // The returned recorder is not disposed here; start stores it and stop
                    // disposes it.
                    return returnValue.Get<AndroidJavaObject>( "value" );
                }
            }
        }
    }

    private void startAndroidReadStatisticsRecorder( AndroidJavaObject androidRecorder )
    {
        using ( var frameScopeGuard = new AndroidJniLocalFrameScopeGuard( 1 ) )
        {
            // The Java result object is disposed at the end of the using block, after its
            // succeeded and errorMessage fields have been read.
            using ( var returnValue = androidRecorder.Call<AndroidJavaObject>( "start" ) )
            {
                bool opSucceeded = returnValue.Get<bool>( "succeeded" );
                if ( !opSucceeded )
                {
                    string errorMessage = returnValue.Get<string>( "errorMessage" );

                    throw new System.Exception( String.Format( "Failed to start Android Java ReadStatisticsRecorder.  Error message from Java:  {0}",
                                                               errorMessage ) );
                }
            }
        }
    }

    private void stopAndroidReadStatisticsRecorder( AndroidJavaObject androidRecorder )
    {
        using ( var frameScopeGuard = new AndroidJniLocalFrameScopeGuard( 1 ) )
        {
            using ( var returnValue = androidRecorder.Call<AndroidJavaObject>( "stop" ) )
            {
                bool opSucceeded = returnValue.Get<bool>( "succeeded" );
                if ( !opSucceeded )
                {
                    string errorMessage = returnValue.Get<string>( "errorMessage" );

                    throw new System.Exception( String.Format( "Failed to stop Android Java ReadStatisticsRecorder.  Error message from Java:  {0}",
                                                               errorMessage ) );
                }
            }
        }
    }

    /// <summary>
    /// Uses the same result check as start and stop, so a Java-side failure becomes a C# exception
    /// in addUserInteraction.
    /// </summary>
    private void recordUserInteractionWithAndroidReadStatisticsRecorder( AndroidJavaObject androidRecorder )
    {
        using ( var frameScopeGuard = new AndroidJniLocalFrameScopeGuard( 1 ) )
        {
            using ( var returnValue = androidRecorder.Call<AndroidJavaObject>( "recordUserInteraction" ) )
            {
                bool opSucceeded = returnValue.Get<bool>( "succeeded" );
                if ( !opSucceeded )
                {
                    string errorMessage = returnValue.Get<string>( "errorMessage" );

                    throw new System.Exception( String.Format( "Failed to record user interaction with Android Java ReadStatisticsRecorder.  Error message from Java:  {0}",
                                                               errorMessage ) );
                }
            }
        }
    }
}


////
//// CLASS ReadStatisticsRecord
////

public class ReadStatisticsRecord
{
    // This default constructor is needed by the JsonMapper.
    public ReadStatisticsRecord()
    {
        // Nothing to do
    }

    /// <summary>
    /// Stamps startTime with local DateTime.Now. numTicks and confirmed keep their defaults of 0
    /// and false.
    /// </summary>
    public ReadStatisticsRecord( int        version, 
                                 string     deviceId,
                                 string     bookId, 
                                 BookRevisionType   bookVariant,
                                 bool       isBookFree,
                                 string     subscriptionId,
                                 int        maxTicks, 
                                 int        tickInterval )
    {
        this.version        = version;
        this.deviceId       = deviceId;
        this.bookId         = bookId;
        this.bookVariant    = bookVariant;
        // The parameter isBookFree is stored in the field isFreeBook, and LitJson reads and writes
        // this field under that name.
        this.isFreeBook     = isBookFree;
        this.subscriptionId = subscriptionId;
        this.maxTicks       = maxTicks;
        this.tickInterval   = tickInterval;
        this.startTime      = DateTime.Now;
    }


    /// <summary>
    /// Public fields let JsonMapper set them directly while parsing each decrypted line.
    /// </summary>
    public int          version;
    public string       deviceId;
    public string       bookId;
    public BookRevisionType   bookVariant;
    public bool         isFreeBook;
    public string       subscriptionId;
    public int          maxTicks;
    public int          tickInterval;
    /// <summary>
    /// Parsed from JSON through the string-to-DateTime importer registered in ReaderMain's static
    /// constructor.
    /// </summary>
    public DateTime     startTime;
    public int          numTicks;
    public bool         confirmed;
}
