/*
 * Public methods taking one string are message handlers invoked by name with JSON text. Each
 * handler maps the message onto a parameter class, looks up the reply callback by id with
 * NativeInteropCallbackManager, and sends back a NativeInteropCallbackResult as JSON. In that
 * result, s is 1 for success or 0 for failure, and v holds the result object or a translated
 * exception. Engine queries and launches go through a BookEngineManager and an IosBookLauncher
 * built in the constructor, and cache handlers use Unity's Caching API.
 */
using System;
using System.Collections.Generic;

using LitJson;

using UnityEngine;

/// <summary>
/// Parameter and result shapes for the messages; the lowercase class and field names match the JSON
/// keys that LitJson maps.
/// </summary>
public class queryAvailableEnginesParameter {
  public int resultCallbackId;
}

public class queryAvailableEnginesResult {
  public string[] engineNames;
}

public class testVersionWithEngineParameter {
              public string engineName;
              public int    versionNumber;
              public int    resultCallbackId;
}

public class testVersionWithEngineResult {
  public bool isSupported;
  /// <summary>
  /// Zero means supported; any other value is passed through unchanged from
  /// IsBookDataFormatVersionSupported.
  /// </summary>
  public int  reason;
}

public class launchBookWithEngineParameter {
              public string engineName;
              public string bookPath;
              public string userPath;
              public int    onCanAttachCallbackId;
              public int    onCanDisplayCallbackId;
              public int    onCanExitCallbackId;
              public int    onEngineIsActiveCallbackId;
              public int    onUserActivityCallbackId;
              public int    onAnalyticsEventCallbackId;
              public int    onDidTerminateCallbackId;
}

public class queryAssetCacheStateParameter {
  public int resultCallbackId;
}

public class queryAssetCacheStateResult {
  public bool enabled;

  /// <summary>
  /// Byte counts copied from Unity's Caching properties by queryAssetCacheState.
  /// </summary>
  public long spaceTotal;
  public long spaceFree;
  public long spaceOccupied;
}

public class clearAssetCacheParameter {
  public int resultCallbackId;
}

public class forceCancelBusyEngineParameter {
  public string reason;
}

public class onCanDisplayCallbackResult {
  public string didDisplayMsg;
}

public class onCanExitCallbackResult {
  public string exitCode;
  public string didHideMsg;
}

public class onEngineIsActiveCallbackResult {
  public bool isActive;
}

public class IosBookEngineSendMessageListener : MonoBehaviour {
  public delegate void OnDidTerminateCallbackDelegate();

  private OnDidTerminateCallbackDelegate   onDidTerminateCallbackDelegate;
  private BookEngineManager bookEngineManager;
  private IosBookLauncher bookLauncher;

  /// <summary>
  /// The launcher is given the same engine manager that the handlers query, so lookups and launches
  /// see the same set of engines.
  /// </summary>
  public IosBookEngineSendMessageListener() {
    this.bookEngineManager = new BookEngineManager();
    this.bookLauncher = new IosBookLauncher(this.bookEngineManager);

    RegisterNativeInteropExceptionTranslatorFuncs();
  }

  private void Awake() {
    // Keeps the listener alive across Application.LoadLevel, which didHideBookEngine calls on this
    // same object.
    DontDestroyOnLoad(this.gameObject);

    // Set maximum asset cache disk space
    Caching.maximumAvailableDiskSpace = 1073741824L; // 1GB
  }

  public void queryAvailableEngines(string message) {
    // Parsing happens before any callback is found, so a message that fails to map throws out of
    // the handler without sending a reply.
    var parameter = JsonMapper.ToObject<queryAvailableEnginesParameter>(message);
    
    // The using block disposes the callback after the reply is sent. The result starts as success
    // and switches to s = 0 with a translated exception if building the engine list throws.
    using (var callback = NativeInteropCallbackManager.GetCallbackById(parameter.resultCallbackId)) {
      var result = new NativeInteropCallbackResult(1, null);
      try {
        var resultObj = new queryAvailableEnginesResult();
        resultObj.engineNames = this.bookEngineManager.getAvailableBookEngine();

        result.v = resultObj;
      } catch (Exception ex) {
        result.s = 0;
        result.v = NativeInteropExceptionTranslator.TranslateException(ex);
      }
      // The reply is sent on both the success path and the exception path.
      callback.Call(JsonMapper.ToJson(result));
    }
  }

  
  public void testVersionWithEngine(string message) {
    var parameter = JsonMapper.ToObject<testVersionWithEngineParameter>(message);

    using (var callback = NativeInteropCallbackManager.GetCallbackById(parameter.resultCallbackId)) {
      var result = new NativeInteropCallbackResult(1, null);
      IBookEngine engine = null;
      // A lookup failure is wrapped in IosBookEngineUnrecognizedEngineNameException, with the
      // engine name in its message and the original exception passed along.
      try {      
                           engine = this.bookEngineManager.getBookEngineByName(parameter.engineName);
      } catch (Exception ex) {
        result.s = 0;
        result.v = NativeInteropExceptionTranslator.TranslateException(
            new IosBookEngineUnrecognizedEngineNameException(@"Book Engine name " + parameter.engineName + " is not found", ex));
      }

      // The version test runs only when the engine lookup did not throw.
      if (result.s == 1) {
        try {
          var resultObj = new testVersionWithEngineResult();
          
          // Example: a return of 0 gives isSupported true with reason 0; a return of 3 gives
          // isSupported false with reason 3.
          int reason = engine.IsBookDataFormatVersionSupported(parameter.versionNumber);
          if (reason == 0) {
            resultObj.isSupported = true;
            resultObj.reason = reason;
          } else {
            resultObj.isSupported = false;
            resultObj.reason = reason;
          }

          result.v = resultObj;
        } catch (Exception ex) {
          result.s = 0;
          result.v = NativeInteropExceptionTranslator.TranslateException(ex);
        }
      }

      callback.Call(JsonMapper.ToJson(result));
    }
  }

  public void launchBookWithEngine(string message) {
    var parameter = JsonMapper.ToObject<launchBookWithEngineParameter>(message);

    // The terminate callback id is looked up twice: here, to report failures that happen before
    // launch, and again below for the delegate handed to the engine.
    using (var launchResultCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onDidTerminateCallbackId)) {
      var result = new NativeInteropCallbackResult(1, null);
      
      // Retrieve callbacks (from their Id's) before we invoke the book engine (so that any
      // premature exceptions caused by giving bad callback Id's to the callback manager
      // don't mean that the book engine already kicked off)
      NativeInteropCallbackManager.ICallback onCanAttachCallback = null;
      NativeInteropCallbackManager.ICallback onCanDisplayCallback = null;
      NativeInteropCallbackManager.ICallback onCanExitCallback = null;
      NativeInteropCallbackManager.ICallback onEngineIsActiveCallback = null;
      NativeInteropCallbackManager.ICallback onUserActivityCallback = null;
      NativeInteropCallbackManager.ICallback onAnalyticsEventCallback = null;
      NativeInteropCallbackManager.ICallback onDidTerminateCallback = null;
      
      // Construct C# managed callbacks to give to the book engine
      IosStoreBookEngineClient.OnCanAttachCallbackDelegate onCanAttachCallbackDelegate = null;
      IosStoreBookEngineClient.OnCanDisplayCallbackDelegate onCanDisplayCallbackDelegate = null;
      IosStoreBookEngineClient.OnCanExitCallbackDelegate onCanExitCallbackDelegate = null;
      IosStoreBookEngineClient.OnEngineIsActiveCallbackDelegate onEngineIsActiveCallbackDelegate = null;
      IosStoreBookEngineClient.OnUserActivityCallbackDelegate onUserActivityCallbackDelegate = null;
      IosStoreBookEngineClient.OnAnalyticsEventCallbackDelegate onAnalyticsEventCallbackDelegate = null;
      IosBookLauncher.OnDidTerminateCallbackDelegate    onDidTerminateCallbackDelegate = null;
      try {
                onCanAttachCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onCanAttachCallbackId);
                onCanDisplayCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onCanDisplayCallbackId);
                onCanExitCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onCanExitCallbackId);
                onEngineIsActiveCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onEngineIsActiveCallbackId);
                onUserActivityCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onUserActivityCallbackId);
                onAnalyticsEventCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onAnalyticsEventCallbackId);
                onDidTerminateCallback = NativeInteropCallbackManager.GetCallbackById(parameter.onDidTerminateCallbackId);
      } catch (Exception ex) {
        result.s = 0;
        result.v = NativeInteropExceptionTranslator.TranslateException(ex);
      }
      
      if (result.s == 1) {
        // Each delegate wraps one native callback and sends a success result whose v is null or a
        // small result object; the closures capture the callbacks fetched above.
        onCanAttachCallbackDelegate = delegate () {
          var onCanAttachCallbackMessage = new NativeInteropCallbackResult(1, null);
          
          onCanAttachCallback.Call(JsonMapper.ToJson(onCanAttachCallbackMessage));
        };

        onCanDisplayCallbackDelegate = delegate () {
           var v = new onCanDisplayCallbackResult();
           v.didDisplayMsg = "DUMMY";
           var onCanDisplayCallbackMessage = new NativeInteropCallbackResult(1, v);
          
          onCanDisplayCallback.Call(JsonMapper.ToJson(onCanDisplayCallbackMessage));
        };

        // The exit code from the engine is forwarded unchanged in the result object.
        onCanExitCallbackDelegate = delegate (string exitCode) {
           var v = new onCanExitCallbackResult();
           v.exitCode = exitCode;
           v.didHideMsg = "DUMMY";
           var onCanExitCallbackMessage = new NativeInteropCallbackResult(1, v);
          
          onCanExitCallback.Call(JsonMapper.ToJson(onCanExitCallbackMessage));
        };

        onEngineIsActiveCallbackDelegate = delegate (bool active) {
           var v = new onEngineIsActiveCallbackResult();
           v.isActive = active;
           var onEngineIsActiveCallbackMessage = new NativeInteropCallbackResult(1, v);
          
          onEngineIsActiveCallback.Call(JsonMapper.ToJson(onEngineIsActiveCallbackMessage));
        };

        onUserActivityCallbackDelegate = delegate () {
          var onUserActivityCallbackMessage = new NativeInteropCallbackResult(1, null);
          
          onUserActivityCallback.Call(JsonMapper.ToJson(onUserActivityCallbackMessage));
        };

        // The event name and detail dictionary are forwarded as given inside the result object.
        onAnalyticsEventCallbackDelegate = delegate (string eventName, Dictionary<string, string> detail) {
          var v = new analyticsCallbackResult();
          v.eventName = eventName;
          v.detail = detail;
          var onAnalyticsEventCallbackMessage = new NativeInteropCallbackResult(1, v);
          
          onAnalyticsEventCallback.Call(JsonMapper.ToJson(onAnalyticsEventCallbackMessage));
        };
        
        // A null exception reports normal termination with s = 1; otherwise s becomes 0 and v
        // holds the translated exception.
        onDidTerminateCallbackDelegate = delegate (Exception exception) {
          var onDidTerminateCallbackMessage = new NativeInteropCallbackResult(1, null);
          
          if (exception != null) {
            onDidTerminateCallbackMessage.s = 0;
            onDidTerminateCallbackMessage.v = NativeInteropExceptionTranslator.TranslateException(exception);
          }

          onDidTerminateCallback.Call(JsonMapper.ToJson(onDidTerminateCallbackMessage));
        };
        
        // Launch the book engine (later exceptions are reported asynchronously through the
        // terminate callback)
        try {
          // startBook receives all seven delegates; an exception it throws synchronously is
          // reported below through launchResultCallback instead.
          this.bookLauncher.startBook(
             parameter.engineName,
             parameter.bookPath,
             parameter.userPath,
             onCanAttachCallbackDelegate,
             onCanDisplayCallbackDelegate,
             onCanExitCallbackDelegate,
             onEngineIsActiveCallbackDelegate,
             onUserActivityCallbackDelegate,
             onAnalyticsEventCallbackDelegate,
             onDidTerminateCallbackDelegate);
        } catch (Exception ex) {
          result.s = 0;
          result.v = NativeInteropExceptionTranslator.TranslateException(ex);
        }  
      }

      // If there was an exception in launchBookWithEngine, though, we won't
      // be able to invoke the terminate callback (and we never gave that
      // callback to the book engine)
      if (result.s == 0) {
        launchResultCallback.Call(JsonMapper.ToJson(result));
      }
    }
  }
  
  /// <summary>
  /// Reads Unity's Caching state directly and replies with s = 1 in every case, since nothing here
  /// sets a failure.
  /// </summary>
  public void queryAssetCacheState(string message) {
    var parameter = JsonMapper.ToObject<queryAssetCacheStateParameter>(message);
    
    using (var callback = NativeInteropCallbackManager.GetCallbackById(parameter.resultCallbackId)) {
      var resultObj = new queryAssetCacheStateResult();
      resultObj.enabled = Caching.enabled;
      // spaceTotal reports the configured maximum, which Awake sets to 1 GB, not the device's
      // capacity.
      resultObj.spaceTotal = Caching.maximumAvailableDiskSpace;
      resultObj.spaceFree = Caching.spaceFree;
      resultObj.spaceOccupied = Caching.spaceOccupied;

      var result = new NativeInteropCallbackResult(1, resultObj);
      callback.Call(JsonMapper.ToJson(result));
    }
  }
  
  public void clearAssetCache(string message) {
    var parameter = JsonMapper.ToObject<clearAssetCacheParameter>(message);

    using (var callback = NativeInteropCallbackManager.GetCallbackById(parameter.resultCallbackId)) {
      // Clears Unity's cache, then replies with a success result that carries no value.
      Caching.CleanCache();

      var result = new NativeInteropCallbackResult(1, null);
      callback.Call(JsonMapper.ToJson(result));
    }
  }

  /// <summary>
  /// This message has no callback id. Cancellation runs as a coroutine on this component, with an
  /// operation-canceled exception whose message includes the given reason.
  /// </summary>
  public void forceCancelBusyEngine(string message) {
    var parameter = JsonMapper.ToObject<forceCancelBusyEngineParameter>(message);

    base.StartCoroutine(this.bookLauncher.forceCancelBusyEngine(new IosBookEngineEngineOperationCanceledException("Cancelled with reason: " + parameter.reason)));
  }

  public void didShowBookEngine(string message) {
    // Forwards the notification to the launcher; the message text is ignored.
    this.bookLauncher.didShowBookEngine();
  }

  public void didHideBookEngine(string message) {
    // Requests the ReaderNativeStoreUiBackEndIos scene before notifying the launcher; this object
    // survives the load because Awake called DontDestroyOnLoad.
    Application.LoadLevel("ReaderNativeStoreUiBackEndIos");
    this.bookLauncher.didHideBookEngine();
  }



  /// <summary>
  /// Called from the constructor, so translator functions are registered before any handler
  /// translates an exception.
  /// </summary>
  private static void RegisterNativeInteropExceptionTranslatorFuncs() {
    NativeInteropIosExceptionTraslatorFunc.RegisterIosExceptionTranslatorFunc();
  }
}
