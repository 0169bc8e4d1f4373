// Stand-in of the phone's side: the Java objects the reader asks for by class name, as plain C# objects.
// The reader server the activity offers is a setting (READER_SERVER_HOST, default localhost:8443).
// The native store UI answers its popups as a user would: message popups OK, yes/no and purchase
// confirmations as the setting READER_CONFIRM says (yes unless "no"); Google Play billing answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// Lets AndroidJavaObject lookups by Java class name resolve to plain C# objects: Register sets up
/// that mapping, resets the shared popup and billing state, and creates a NativeUi object that
/// survives level loads. Each native callback goes through Callback.call to NativeUi.Answer. Answer
/// looks up the callback id's role, learned from the initialization JSON, and queues JSON replies.
/// NativeUi.Update sends the queued replies on a later frame to the UnitySendMessageMethod object.
/// Billing answers purchases as canceled until Paid is set. ReadStatisticsRecorder appends one
/// Base64 JSON line per stopped session to a .sta file.
/// </summary>
public static class Phone
{
    /// <summary>Raised with each native callback's id and argument (for the tests).</summary>
    public static Action<int, string> Called;

    public static void Register()
    {
        AndroidJavaObject.Register("com.unity3d.player.UnityPlayer", new UnityPlayer());
        AndroidJavaObject.Register("android.util.DisplayMetrics", typeof(DisplayMetrics));
        AndroidJavaObject.Register("android.net.Uri", typeof(Uri));
        AndroidJavaObject.Register("android.content.Intent", typeof(Intent));
        AndroidJavaObject.Register("com.calmenia.reader.storeui.common.UnityInteropCallbackManagerSingleton", typeof(CallbackManager));
        AndroidJavaObject.Register("com.calmenia.reader.storeui.common.SVReaderBookPlayer", typeof(BookPlayer));
        AndroidJavaObject.Register("com.calmenia.reader.storeui.common.UnityInteropReadStatisticsRecorder", typeof(ReadStatisticsRecorder));
        AndroidJavaObject.Register("com.calmenia.bookengine.quickbook.ImagePicker", typeof(ImagePicker));
        NativeUi.roles.Clear();
        NativeUi.queue.Clear();
        Billing.Paid = false;
        Billing.held.Clear();
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("NativeUi", typeof(NativeUi)));
    }

    public class UnityPlayer { public Activity currentActivity { get; } = new Activity(); }

    public class Activity
    {
        Intent intent = new Intent("android.intent.action.MAIN", null);
        public void onUnityInitialized() { Console.WriteLine("activity: onUnityInitialized"); }
        public string getAlternateContentRepositoryUrl() { return Environment.GetEnvironmentVariable("READER_CONTENT_REPOSITORY_URL"); }
        public ServerDetail[] getAdditionalReaderServerDetails()
        {
            return new[] { new ServerDetail { serverHost = Environment.GetEnvironmentVariable("READER_SERVER_HOST") ?? "localhost:8443" } };
        }
        public Channel getAppDistributionChannel() { return new Channel(); }
        public WindowManager getWindowManager() { return new WindowManager(); }
        public Intent getIntent() { return intent; }
        public void setIntent(Intent intent) { this.intent = intent; }
    }

    public class ServerDetail
    {
        public string name = "local", displayName = "Local Server", serverHost, analyticsProjectId = "", analyticsWriteKey = "",
            hasOffersMobileAppTrackingAdvertiserId = "", hasOffersMobileAppTrackingConversionKey = "", hasOffersMobileAppTrackingAppId = "";
        public bool isProdServer = false;
    }

    public class Channel { public override string ToString() { return "GOOGLE_PLAY"; } }

    public class WindowManager { public Display getDefaultDisplay() { return new Display(); } }

    public class Display
    {
        /// <summary>
        /// In this stub the metrics are the screen size with a fixed 160 dpi on both axes, unlike
        /// Android, which reports the device's own display density.
        /// </summary>
        public void getMetrics(DisplayMetrics m) { m.widthPixels = Screen.width; m.heightPixels = Screen.height; m.xdpi = m.ydpi = 160; }
    }

    public class DisplayMetrics { public int widthPixels, heightPixels; public float xdpi, ydpi; }

    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri parse(string text) { return new Uri(text); }
        public override string ToString() { return text; }
    }

    public class Intent
    {
        readonly Uri data;
        /// <summary>
        /// The action is ignored in this stub, whereas Android's Intent keeps it.
        /// </summary>
        public Intent(string action, Uri data) { this.data = data; }
        /// <summary>
        /// In this stub toUri gives only the data URI, or an empty string when there is no data,
        /// and ignores the flags. Android instead appends the intent's action and other fields in
        /// an #Intent;...;end suffix.
        /// </summary>
        public string toUri(int flags) { return data == null ? "" : data.ToString(); }
    }

    /// <summary>The native UI's callbacks: each call prints its argument and answers success.</summary>
    public class CallbackManager
    {
        static readonly CallbackManager instance = new CallbackManager();
        public static CallbackManager getInstance() { return instance; }
        public Callback getCallbackByIdNoThrow(int id) { return new Callback(id); }
    }

    public class Callback
    {
        readonly int id;
        public Callback(int id) { this.id = id; }
        public string call(string arg)
        {
            Console.WriteLine("callback " + id + ": " + arg);
            if (Called != null) Called(id, arg);
            NativeUi.Answer(id, arg);
            return NativeUi.Ok;
        }
    }

    /// <summary>
    /// The native store UI's popups and billing: their callbacks' ids come from initializeReaderNativeStoreUiBackEnd's
    /// parameter; each answer goes back through UnitySendMessageMethod callUnityCallback on the next frame.
    /// </summary>
    public class NativeUi : MonoBehaviour
    {
        public const string Ok = "{\"s\":1,\"v\":{}}";
        internal static readonly Dictionary<int, string> roles = new Dictionary<int, string>();
        internal static readonly List<string> queue = new List<string>();
        static int nextId = 100000;

        /// <summary>Learns the callbacks' roles from the initialization message's JSON.</summary>
        public static void Learn(string initJson)
        {
            JsonData p = JsonMapper.ToObject(initJson);
            foreach (var role in new[] { "createMessagePopup", "createYesNoConfirmationPopup", "createIndeterminateProgressPopup", "createPurchaseConfirmationPopup",
                                         "googlePlayStoreInAppPurchaseManagerPerformPurchase", "googlePlayStoreInAppPurchaseManagerGetPurchaseDetails" })
                if (p.ContainsKey(role + "CallbackId") && p[role + "CallbackId"] != null) roles[(int)p[role + "CallbackId"]] = role;
        }

        static int NewId() { return nextId++; }

        static void Reply(JsonData arg, string key, string value)
        {
            queue.Add(JsonMapper.ToJson(new CallUnityCallbackParameter { callbackId = (int)arg[key], callbackArg = value, resultCallbackId = NewId() }));
        }

        internal static void Answer(int id, string json)
        {
            string role;
            if (!roles.TryGetValue(id, out role)) return;
            JsonData arg = JsonMapper.ToObject(json);
            bool yes = Environment.GetEnvironmentVariable("READER_CONFIRM") != "no";
            switch (role)
            {
                case "createMessagePopup":
                    Reply(arg, "resultCallbackId", Ok);
                    Reply(arg, "onDismissCallbackId", Ok);
                    break;
                case "createYesNoConfirmationPopup":
                    Reply(arg, "resultCallbackId", "{\"s\":1,\"v\":{\"disposePopupCallbackId\":" + NewId() + "}}");
                    Reply(arg, "onUserResponseCallbackId", "{\"s\":1,\"v\":{\"confirmationResult\":\"" + (yes ? "YES" : "NO") + "\"}}");
                    break;
                case "createIndeterminateProgressPopup":
                    int display = NewId();
                    roles[display] = "displayPopup";
                    Reply(arg, "resultCallbackId", "{\"s\":1,\"v\":{\"displayPopupCallbackId\":" + display + ",\"dismissPopupCallbackId\":" + NewId() +
                                                   ",\"disposePopupCallbackId\":" + NewId() + "}}");
                    break;
                case "displayPopup":
                    roles.Remove(id);
                    Reply(arg, "resultCallbackId", Ok);
                    break;
                case "createPurchaseConfirmationPopup":
                    Reply(arg, "resultCallbackId", Ok);
                    Reply(arg, "onDismissCallbackId", "{\"s\":1,\"v\":{\"confirmationResult\":\"" + (yes ? "PERFORM_PURCHASE" : "CANCEL_PURCHASE") + "\"}}");
                    break;
                case "googlePlayStoreInAppPurchaseManagerPerformPurchase":
                    Reply(arg, "resultCallbackId", Billing.Purchase((string)arg["productType"], (string)arg["productCode"], arg["developerPayload"]?.ToString()));
                    break;
                case "googlePlayStoreInAppPurchaseManagerGetPurchaseDetails":
                    Reply(arg, "resultCallbackId", "{\"s\":1,\"v\":{\"purchaseDetails\":[" + string.Join(",", Billing.held) + "]}}");
                    break;
            }
        }

        void Update()
        {
            if (queue.Count == 0) return;
            string[] due = queue.ToArray();
            queue.Clear();
            GameObject target = GameObject.Find("UnitySendMessageMethod");
            foreach (string message in due)
            {
                Console.WriteLine("native UI: UnitySendMessageMethod callUnityCallback " + message);
                if (target != null) target.SendMessage("callUnityCallback", message);
            }
        }
    }

    /// <summary>Google Play billing: unpaid, so a purchase comes back canceled and none is held. Only a test's own call sets Paid.</summary>
    public static class Billing
    {
        public static bool Paid;
        internal static readonly List<string> held = new List<string>();

        internal static string Purchase(string productType, string productCode, string developerPayload)
        {
            var v = new Dictionary<string, object> { { "purchaseCanceled", !Paid } };
            if (Paid)
            {
                v["purchaseDataJsonStr"] = JsonMapper.ToJson(new Dictionary<string, string> { { "productId", productCode }, { "developerPayload", developerPayload },
                                                                                                { "purchaseToken", Guid.NewGuid().ToString() } });
                v["purchaseDataSignature"] = "";
                held.Add(JsonMapper.ToJson(new Dictionary<string, object> { { "productType", productType }, { "productCode", productCode },
                                                                             { "purchaseDataJsonStr", v["purchaseDataJsonStr"] }, { "purchaseDataSignature", "" } }));
            }
            return JsonMapper.ToJson(new Dictionary<string, object> { { "s", 1 }, { "v", v } });
        }
    }

    public static class BookPlayer
    {
        public static void setReaderStatisticsInfo(string deviceId, string directory) { }
    }

    public class Result { public bool succeeded = true; public string errorMessage = ""; public object value; }

    /// <summary>Records a book's reading: one Base64 JSON line a session in a .sta file that ReadStatisticsManager sends.</summary>
    public class ReadStatisticsRecorder
    {
        readonly string directory;
        readonly ReadStatisticsRecord record;
        bool started;

        ReadStatisticsRecorder(string directory, ReadStatisticsRecord record) { this.directory = directory; this.record = record; }

        public static Result createReadStatisticsRecorder(string directory, string deviceId, string bookId, string variant,
                                                          bool isFree, bool isSubscribed, string subscriptionId)
        {
            var record = new ReadStatisticsRecord(1, deviceId, bookId, variant == "FULL" ? BookRevisionType.FULL_REVISION : BookRevisionType.SAMPLE_REVISION,
                                                  isFree, isSubscribed ? subscriptionId : null, 3600, 1);
            return new Result { value = new ReadStatisticsRecorder(directory, record) };
        }

        public Result start() { started = true; record.startTime = DateTime.Now; return new Result(); }

        public Result recordUserInteraction() { record.numTicks++; return new Result(); }

        public Result stop()
        {
            if (!started) return new Result { succeeded = false, errorMessage = "not started" };
            started = false;
            record.confirmed = true;
            string json = LitJson.JsonMapper.ToJson(record);
            File.AppendAllText(Path.Combine(directory, record.bookId + "-" + record.startTime.Ticks + ".sta"),
                               Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json)) + "\n");
            Console.WriteLine("read statistics recorded: " + record.bookId);
            return new Result();
        }
    }
}
