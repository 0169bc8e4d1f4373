using System;
using System.Collections;
using System.Globalization;
using System.Net;
using LitJson;
using UnityEngine;


////
//// CLASS ReaderMain
////

public class ReaderMain : MonoBehaviour
{
    private const int      BaseModalPopupWindowId = 10000;

    public CoroutineManager       coroutineManager          = null;

    /// <summary>
    /// Each flag only ever goes from false to true and is polled once per frame by the matching
    /// wait method below.
    /// </summary>
    private bool                            initialized              = false;
    private bool                          readerDataLoaded         = false;
    private bool                          startCompleted           = false;

    public ReaderData                     readerData               = null;
    public ReaderDownloadManager          readerDownloadManager    = null;
    public PurchaseManager                purchaseManager          = null;
    public ReaderUserManager              readerUserManager        = null;
    public ModalPopupManager              modalPopupManager        = null;
    public ReaderUiExceptionHandler       readerUiExceptionHandler = null;
    public ReadStatisticsManager          readStatisticsManager    = null;
    public ReaderAnalytics                readerAnalytics          = null;
    public BookEngineManager              bookEngineManager        = null;
    public BookLauncher                   bookLauncher             = null;


    // Initialize static members.
    static ReaderMain()
    {
        // Register importer and exporter functions with jsonparser for serializing/deserializing C# DateTime objects.
        JsonMapper.RegisterImporter<string, System.DateTime>( ( string dateTimeStr ) => { return ReaderServerApiCallSerializationHelpers.ParseTimestampString( dateTimeStr ); } );
        // These registrations are global to JsonMapper. This static constructor runs once before
        // ReaderMain is first used, so DateTime fields such as ReadStatisticsRecord.startTime are
        // read and written with these converters from then on.
        JsonMapper.RegisterExporter<System.DateTime>( ( System.DateTime dateTime, JsonWriter writer ) => { writer.Write( ReaderServerApiCallSerializationHelpers.GenerateTimestampString( dateTime ) ); } );

        // Register Importer and Exporter functions with jsoparser for serializing/deserializing C# decimal objects.
        JsonMapper.RegisterImporter<string, decimal>( ( string decimalStr ) => { return decimal.Parse( decimalStr, System.Globalization.CultureInfo.InvariantCulture ); } );
        // Both directions use the invariant culture, so 12.5 is written as "12.5", never "12,5",
        // on devices with a comma decimal locale, and parsing expects the same form.
        JsonMapper.RegisterExporter<decimal>( ( decimal decimalVal, JsonWriter writer ) => { writer.Write( decimalVal.ToString( System.Globalization.CultureInfo.InvariantCulture ) ); } );

        // Register functions will allow us to translate native interop exceptions
        RegisterNativeInteropExceptionTranslatorFuncs();
    }


    // Awake() will be called when this game object gets activated.  It's called before any Start() functions in any components.  Each game object's Awake() will get called in arbitrary order so do not reference other game objects or components in Awake():
    void Awake()
    {
        // Prevent this game object from getting destroyed when the current scene unloads:
        UnityEngine.Object.DontDestroyOnLoad( this.gameObject );

        // Instantiate various components and classes:
        coroutineManager = new CoroutineManager( this );

        string           persistentDataPath         = UnityEngine.Application.persistentDataPath + "/";
        readerData               = new ReaderData( coroutineManager, persistentDataPath );
        readerDownloadManager    = new ReaderDownloadManager( coroutineManager );

        modalPopupManager        = new ModalPopupManager( coroutineManager, BaseModalPopupWindowId );

        readerUserManager        = new ReaderUserManager( this, coroutineManager, readerData, modalPopupManager );


        readerUiExceptionHandler = new ReaderUiExceptionHandler( coroutineManager, modalPopupManager );
        purchaseManager          = new PurchaseManager( coroutineManager, readerData, readerUserManager, readerDownloadManager, readerUiExceptionHandler );

        // Receives the device ID that ReaderData holds at construction. Start() re-sends it with
        // setDeviceId() after readDataFromFile().
        readStatisticsManager    = new ReadStatisticsManager( readerData.deviceId, readerData.fileDirectory, coroutineManager, readerData.ServerApiCallManager );
        readerAnalytics          = new ReaderAnalytics( readerData );
        // ReaderAnalytics is built from readerData and then stored back on it, so each holds the
        // other.
        readerData.readerAnalytics = readerAnalytics;

        bookEngineManager        = new BookEngineManager();
        // Built last because it takes the managers created above.
        bookLauncher             = new BookLauncher( readerData, readerDownloadManager, readStatisticsManager, readerAnalytics, bookEngineManager );
    }


    // This function should be called by other components to initialize this ReaderMain.  (Specifically, other components may not be awake at the time ReaderMain's Awake() function is called.)  The messagePopupFactory, yesNoConfirmationPopupFactory, and indeterminateProgressPopupFactory parameters are interface objects that will be used by ReaderMain to display UI to the user.
    public void Initialize( IMessagePopupFactory                messagePopupFactory,
                            IYesNoConfirmationPopupFactory      yesNoConfirmationPopupFactory,
                            IIndeterminateProgressPopupFactory  indeterminateProgressPopupFactory,
                            IPurchaseConfirmationPopupFactory   purchaseConfirmationPopupFactory,
                            ISubscriptionExpirationPopupFactory subscriptionExpirationPopupFactory,
                            IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager )
    {
        Log.D( "ReaderMain.Initialize() - Initializing ReaderMain..." );

        PurchasingPopupFactories purchasingPopupFactories = new PurchasingPopupFactories( messagePopupFactory,
                                                                                          yesNoConfirmationPopupFactory,
                                                                                          indeterminateProgressPopupFactory,
                                                                                          purchaseConfirmationPopupFactory,
                                                                                          subscriptionExpirationPopupFactory );

        purchaseManager.Initialize( purchasingPopupFactories, googlePlayStoreInAppPurchaseManager );

        // Set last so Start() proceeds only after purchaseManager is initialized. If that call
        // throws, Start() keeps waiting.
        this.initialized = true;

        Log.D( "ReaderMain.Initialize() - Done initializing ReaderMain." );
    }

    /// <summary>
    /// Waits for Initialize(), loads local data, starts a statistics upload without waiting, then
    /// validates the session. Failures in validation, data sync and purchasing startup are stored
    /// in error and rethrown at the end, so downloads still resume and subscriptions are still
    /// checked. Failures before validation propagate at once.
    /// </summary>
    private IEnumerator Start()
    {
        Log.D("ReaderMain.Start() - Waiting for initialization...");

        {
            ImprovedCoroutine waitForInitializationCoroutine = WaitForInitialization();
            yield return waitForInitializationCoroutine.UnityCoroutine;
            waitForInitializationCoroutine.CheckForException();
        }

        Log.D("ReaderMain.Start() - Initialization complete.");

        System.Exception error = null;
        try
        {
            // ServicePointManager is process-wide, so this policy applies to every later request
            // made through it.
            ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
            
            Log.D("ReaderMain.Start() - Loading reader data...");
            readerData.readDataFromFile();

            readStatisticsManager.setDeviceId(readerData.deviceId);

            // Note that we're ignoring errors from sendToServer().
            readStatisticsManager.sendToServer();

            // Set before any server work, so waitForReaderDataToLoad returns as soon as local data
            // is read.
            this.readerDataLoaded = true;

            Log.D("ReaderMain.Start() - Reader data loaded.");

            // Clean up purchases (this locally applies changes that may have occurred while the user was not logged in):
            purchaseManager.CleanUpPurchases();

            // Validate user session with server:
            ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession();
            yield return validateUserSessionCoroutine.UnityCoroutine;
            
            // Starts true so that a validation exception still runs the block below, with sync and
            // purchasing startup skipped. Only an explicit false result skips downloads and the
            // subscription check.
            bool userValidated = true;

            try
            {
                userValidated = validateUserSessionCoroutine.GetReturnValue();
            }
            catch ( Exception e )
            {
                error = e;
            }

            if ( userValidated )
            {
                if ( error == null )
                {
                    // This step could be a performance bottleneck since we may push down full files, but it
                    // is necessary since reader data cannot be validated until the user is validated.
                    ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData();
                    yield return syncAndUpdateDataCoroutine.UnityCoroutine;
                    try
                    {
                       syncAndUpdateDataCoroutine.CheckForException();
                    }
                    catch ( Exception e )
                    {
                        error = e;
                    }

                    if ( error == null )
                    {
                        ImprovedCoroutine purchasingStartupOpsCoroutine = purchaseManager.PerformStartupOperations();
                        yield return purchasingStartupOpsCoroutine.UnityCoroutine;
                        try
                        {
                            purchasingStartupOpsCoroutine.CheckForException();
                        }
                        catch ( Exception e )
                        {
                            error = e;
                        }
                    }
                }

                // Start up background download and Android purchase watcher thread.
                readerDownloadManager.resumeAllDownload();
                purchaseManager.WatchVerifyingPurchases();

                // True only when validation, sync and purchasing startup all succeeded.
                bool doSyncAndUpdateDuringSubExpirUpdateAndCheck = ( error == null );
                ImprovedCoroutine updateAndCheckSubscriptionExpirationsCoroutine
                    = purchaseManager.UpdateAndCheckSubscriptionExpirations( () => new AppState(),
                                                                             doSyncAndUpdateDuringSubExpirUpdateAndCheck );

                yield return updateAndCheckSubscriptionExpirationsCoroutine.UnityCoroutine;
                updateAndCheckSubscriptionExpirationsCoroutine.CheckForException();
            }
        }
        finally
        {
            // Set in finally so WaitForStartupCompletion releases its waiters, and
            // OnApplicationPause starts doing work, even when startup failed.
            this.startCompleted = true;
        }

        // Rethrown only after startCompleted is set. An exception from the subscription check
        // above leaves Start directly, and a stored error is then not rethrown.
        if ( error != null )
        {
            throw error;
        }
    }

    // This function can be used to wait for the initialization that occurs in Initialize() to complete:
    public ImprovedCoroutine WaitForInitialization()
    {
        return coroutineManager.StartImprovedCoroutine( WaitForInitializationEnumerator() );
    }
    private IEnumerator WaitForInitializationEnumerator()
    {
        // Never completes if Initialize() is not called.
        while ( !this.initialized )
        {
            yield return null;
        }
    }

    // This function can be used to wait for reader data to be loaded from disk:
    public Coroutine waitForReaderDataToLoad()
    {
        return coroutineManager.StartCoroutine( waitForReaderDataToLoadEnumerator() );
    }
    private IEnumerator waitForReaderDataToLoadEnumerator()
    {
        // Never completes if Start() fails before reader data is read.
        while ( !this.readerDataLoaded )
        {
            yield return null;
        }
    }
    
    // This function can be used to wait for the loading and verification of reader data that occurs in Start() to complete:
    public ImprovedCoroutine WaitForStartupCompletion()
    {
        return coroutineManager.StartImprovedCoroutine( WaitForStartupCompletionEnumerator() );
    }
    private IEnumerator WaitForStartupCompletionEnumerator()
    {
        // Completes even after a failed startup, so callers cannot take completion as success.
        while ( !this.startCompleted )
        {
            yield return null;
        }
    }

    public ImprovedCoroutine factoryReset()
    {
        return coroutineManager.StartImprovedCoroutine( factoryResetEnumerator() );
    }

    /// <summary>
    /// Downloads are stopped before their directories are removed. The steps run as data reset,
    /// user reset, then sync. Each awaited step rethrows into the returned coroutine, so a failure
    /// skips the steps after it.
    /// </summary>
    private IEnumerator factoryResetEnumerator()
    {
        this.readerDownloadManager.stopAllDownload();

        if ( System.IO.Directory.Exists( readerData.fileDirectory + "zipfile/" ) )
        {
            System.IO.Directory.Delete( readerData.fileDirectory + "zipfile/", true );
        }

        if ( System.IO.Directory.Exists( readerData.fileDirectory + "book/" ) )
        {
            System.IO.Directory.Delete( readerData.fileDirectory + "book/", true );
        }

        if ( System.IO.Directory.Exists( readerData.fileDirectory + "personalization/" ) )
        {
            System.IO.Directory.Delete( readerData.fileDirectory + "personalization/", true );
        }

        // Same name as ReadStatisticsManager.ReadStatisticsDirectoryName. The manager does not
        // recreate it, but its upload pass checks that the directory exists, so a later pass does
        // not fail on its absence.
        if ( System.IO.Directory.Exists( readerData.fileDirectory + "ReaderStatistics" ) )
        {
            System.IO.Directory.Delete( readerData.fileDirectory + "ReaderStatistics", true );
        }

        Caching.CleanCache();

        {
            ImprovedCoroutine resetDataCoroutine = readerData.resetData();

            yield return resetDataCoroutine.UnityCoroutine;
            resetDataCoroutine.CheckForException();
        }

        // Set after resetData() has finished, so the value applies on top of the reset data.
        this.readerData.ShouldAutoUpdate = true;//Set auto update allow default
        {
            ImprovedCoroutine renewUserCoroutine = readerUserManager.resetUser();

            yield return renewUserCoroutine.UnityCoroutine;
            renewUserCoroutine.CheckForException();
        }

        {
            ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData();

            yield return syncAndUpdateDataCoroutine.UnityCoroutine;
            syncAndUpdateDataCoroutine.CheckForException();
        }
    }

    public ImprovedCoroutine ReaderDataReset()
    {
        return coroutineManager.StartImprovedCoroutine( ReaderDataResetEnumerator() );
    }

    /// <summary>
    /// Lighter than factoryReset: personalization, statistics files and the user are kept, and the
    /// session is revalidated before syncing. The validation result is discarded; only an exception
    /// stops the sync.
    /// </summary>
    private IEnumerator ReaderDataResetEnumerator()
    {
        this.readerDownloadManager.stopAllDownload();

        if ( System.IO.Directory.Exists( readerData.fileDirectory + "zipfile/" ) )
        {
            System.IO.Directory.Delete( readerData.fileDirectory + "zipfile/", true );
        }

        if ( System.IO.Directory.Exists( readerData.fileDirectory + "book/" ) )
        {
            System.IO.Directory.Delete( readerData.fileDirectory + "book/", true );
        }

        ImprovedCoroutine resetDataCoroutine = readerData.resetData();
        yield return resetDataCoroutine.UnityCoroutine;
        resetDataCoroutine.CheckForException();

        ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession();
        yield return validateUserSessionCoroutine.UnityCoroutine;
        validateUserSessionCoroutine.GetReturnValue();

        ImprovedCoroutine syncAndUpdatePromotionsCoroutine = readerData.synchronizeAndUpdateData();
        yield return syncAndUpdatePromotionsCoroutine.UnityCoroutine;
        syncAndUpdatePromotionsCoroutine.CheckForException();
    }

    /// <summary>
    /// Unity runs this as a coroutine because it returns IEnumerator. On resume, server work runs
    /// only after Start() has completed, so it never overlaps startup. The finally reattaches
    /// downloads even if a step throws or startup is still running.
    /// </summary>
    IEnumerator OnApplicationPause(bool pause)
    {
        if ( !pause )
        {
            try
            {
                if ( this.startCompleted )
                {
                    // Validate session with server and update data:
                    ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession();
                    yield return validateUserSessionCoroutine.UnityCoroutine;
                    // A false result is ignored here; only an exception ends the resume work.
                    validateUserSessionCoroutine.GetReturnValue();

                    ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData();
                    yield return syncAndUpdateDataCoroutine.UnityCoroutine;
                    syncAndUpdateDataCoroutine.CheckForException();

                    this.readerDownloadManager.cleanUpDownload();
                    this.readerDownloadManager.startAutoUpdate();

                    // Start up Android purchase watcher thread.
                    purchaseManager.WatchVerifyingPurchases();

                    // Check for expired subscriptions.
                    ImprovedCoroutine updateAndCheckSubscriptionExpirationsCoroutine
                        = purchaseManager.UpdateAndCheckSubscriptionExpirations( () => new AppState() );

                    yield return updateAndCheckSubscriptionExpirationsCoroutine.UnityCoroutine;
                    updateAndCheckSubscriptionExpirationsCoroutine.CheckForException();

                    // Fine to detatch here while we switch apps to fetch data
                    this.readStatisticsManager.sendToServer().Detach();
                }
            }
            finally
            {
                // Regardless of start being complete, we still want to resume download
                this.readerDownloadManager.attachDownload();
            }
        }
        else
        {
            // Perform a local write to file before pausing.
            this.readerData.writeDataToFile();

            this.readerDownloadManager.detachDownload();

            // Try to send read statistics to the server, but this is best-effort during pause.
            this.readStatisticsManager.sendToServer().Detach();
        }
    }

    // There is a script execution order setting for ReaderMain that forces it to execute this function first (before all other OnApplicationQuit() functions in other components):
    void OnApplicationQuit()
    {
        // Perform a final local save of Reader Data before application quits:
        this.readerData.writeDataToFile();

        //Clear unlogin personalization
        if ( System.IO.File.Exists( SplashScript.persistentData + "/" + GUITouchScroll.currentState ) )
        {
            System.IO.File.Delete( SplashScript.persistentData + "/" + GUITouchScroll.currentState );
        }

        this.readerDownloadManager.detachDownload();
    }

    /// <summary>
    /// Called from the static constructor, so translators are registered once, before any
    /// ReaderMain instance runs Awake().
    /// </summary>
    private static void RegisterNativeInteropExceptionTranslatorFuncs()
    {
        NativeInteropBaseExceptionTraslatorFunc.RegisterBaseExceptionTranslatorFunc();
        NativeInteropDownloadExceptionTraslatorFunc.RegisterDownloadExceptionTranslatorFunc();
        NativeInteropReaderApiCallExceptionTraslatorFunc.RegisterReaderApiCallExceptionTranslatorFunc();
        NativeInteropPurchaseExceptionTraslatorFunc.RegisterPurchaseExceptionTranslatorFunc();
        NativeInteropBookLaunchExceptionTranslatorFunc.RegisterBookLaunchExceptionTranslatorFunc();
    }

}
