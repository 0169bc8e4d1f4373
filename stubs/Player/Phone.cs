// Stand-in of the phone's side: the Java objects the reader asks for by class name, as plain C# objects.
// The reader server the activity offers is a setting (READER_SERVER_HOST, default localhost:8443).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Phone
{
    public static void Register()
    {
        AndroidJavaObject.Register("com.unity3d.player.UnityPlayer", new UnityPlayer());
        AndroidJavaObject.Register("android.util.DisplayMetrics", typeof(DisplayMetrics));
        AndroidJavaObject.Register("android.net.Uri", typeof(Uri));
        AndroidJavaObject.Register("android.content.Intent", typeof(Intent));
        AndroidJavaObject.Register("com.calmenia.reader.storeui.common.UnityInteropCallbackManagerSingleton", typeof(CallbackManager));
        AndroidJavaObject.Register("com.calmenia.reader.storeui.common.SVReaderBookPlayer", typeof(BookPlayer));
        AndroidJavaObject.Register("com.calmenia.reader.storeui.common.UnityInteropReadStatisticsRecorder", typeof(ReadStatisticsRecorder));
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
        public void getMetrics(DisplayMetrics m) { m.widthPixels = Screen.width; m.heightPixels = Screen.height; m.xdpi = m.ydpi = Screen.dpi > 0 ? Screen.dpi : 160; }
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
        public Intent(string action, Uri data) { this.data = data; }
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
            return "{\"s\":1,\"v\":{}}";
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
