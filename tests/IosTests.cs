/*
 * Drives the iOS start the way the Player does. Start resets the host, registers the phone and the
 * levels, loads level 0 and runs two frames. Each phone callback lands in answers under its
 * callback id. Launch sends launchBookWithEngine as JSON through Program.Deliver with fixed
 * callback ids 1 to 7, so a test reads a result by looking up one of those ids. Dispose strips the
 * iOS exception translators from the static translator list by reflection, so each test starts
 * without them, as a new Player process would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// The iOS path as the Player joins it (`--ios`): level 0 "ReaderNativeStoreUiBackEndIos" holding
	/// IosBookEngineIntializer, messages to IosBookEngineSendMessageListener as the native side's
	/// UnitySendMessage sends them, answers on the phone's callbacks.
	/// </summary>
	public class IosTests : IDisposable
	{
		/// <summary>
		/// The callback ids the tests read back. Launch passes these same constants, so the answer
		/// stored under key 3 is the one from the exit callback.
		/// </summary>
		const int OnCanDisplay = 2, OnCanExit = 3, OnDidTerminate = 7;
		/// <summary>
		/// Filled by Phone.Called. A repeated callback id overwrites the earlier answer, so only
		/// the last answer for each id is kept.
		/// </summary>
		readonly Dictionary<int, string> answers = new Dictionary<int, string>();

		/// <summary>Starts as the Player does; the native engines (READER_NATIVE_ENGINES) are read as the listener starts.</summary>
		void Start(string nativeEngines = null)
		{
			Host.Reset();
			Phone.Register();
			Phone.Called = (id, arg) => answers[id] = arg;
			Levels.Register(false, true);
			// Set before LoadLevel because the listener reads it as it starts. With the default
			// null argument, the variable is removed instead.
			Environment.SetEnvironmentVariable("READER_NATIVE_ENGINES", nativeEngines);
			Application.LoadLevel(0);
			Host.Frames(2);
			// Cleared after the start frames so that a later Start with no engines does not see
			// this test's value.
			Environment.SetEnvironmentVariable("READER_NATIVE_ENGINES", null);
		}

		/// <summary>The exception translator the iOS start registers stays for the process; each start of the Player is a new process.</summary>
		public void Dispose()
		{
			// translatorEntries is a non-public static field, so it is read by reflection; each
			// entry's translatorFunc delegate tells which translator type registered it.
			var entries = (System.Collections.IList)typeof(NativeInteropExceptionTranslator).GetField("translatorEntries", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Copied to an array first, because removing from the list while enumerating it
			// directly would throw.
			foreach (object entry in entries.Cast<object>().ToArray())
				if (((Delegate)entry.GetType().GetField("translatorFunc").GetValue(entry)).Method.DeclaringType == typeof(NativeInteropIosExceptionTraslatorFunc))
					entries.Remove(entry);
		}

		void Launch(string engineName, string bookPath)
		{
			// The user path is a fresh temp dir for each launch, written as a file URL ending in
			// "/". Deliver's result is asserted so that a listener that does not take the message
			// fails here.
			Assert.True(Program.Deliver("IosBookEngineSendMessageListener", "launchBookWithEngine", JsonMapper.ToJson(new launchBookWithEngineParameter {
				engineName = engineName, bookPath = bookPath, userPath = "file://" + BookTests.NewTempDir("ios-user") + "/",
				onCanAttachCallbackId = 1, onCanDisplayCallbackId = OnCanDisplay, onCanExitCallbackId = OnCanExit, onEngineIsActiveCallbackId = 4,
				onUserActivityCallbackId = 5, onAnalyticsEventCallbackId = 6, onDidTerminateCallbackId = OnDidTerminate })));
		}

		[Fact]
		public void LaunchedBookExitsAndTheHiddenEngineTerminatesBackInTheIosLevel()
		{
			Start();
			Launch("QUICK_BOOK_UNITY", "file://" + BookTests.SampleBookDir("quickbook_sample"));
			PageFlipScript reader = null;
			// The assignment inside the lambda keeps the reader once it is found. The wait ends
			// only when the display answer has come, a reader exists and Time.time is past its
			// totalCount.
			Assert.True(BookTests.FramesUntil(() => answers.ContainsKey(OnCanDisplay) && (reader = UnityEngine.Object.FindObjectOfType<PageFlipScript>()) != null
				&& Time.time > reader.totalCount));

			QuickBookFixture.Tap("Close_Plane");
			Assert.True(BookTests.FramesUntil(() => answers.ContainsKey(OnCanExit)));
			Assert.Equal("ExitBook", (string)JsonMapper.ToObject(answers[OnCanExit])["v"]["exitCode"]);
			// Sent as the native side would send it after hiding the engine; the terminate answer
			// is awaited only after this.
			Assert.True(Program.Deliver("IosBookEngineSendMessageListener", "didHideBookEngine", null));

			Assert.True(BookTests.FramesUntil(() => answers.ContainsKey(OnDidTerminate)));
			Assert.Equal("{\"s\":1,\"v\":null}", answers[OnDidTerminate]);
			Assert.Equal("ReaderNativeStoreUiBackEndIos", Application.loadedLevelName);
			Assert.Null(UnityEngine.Object.FindObjectOfType<PageFlipScript>());
		}

		[Fact]
		public void AnEngineThatReportsLaunchedWithinLaunchBookCanDisplay()
		{
			// NATIVE_SAMPLE is both listed as a native engine here and named as the engine in
			// Launch, so the launch goes to the native engine.
			Start("NATIVE_SAMPLE");
			Launch("NATIVE_SAMPLE", "file:///");
			// Two frames are enough because the engine reports launched within
			// launchBookWithEngine itself.
			Host.Frames(2);
			Assert.Equal("{\"s\":1,\"v\":{\"didDisplayMsg\":\"DUMMY\"}}", answers[OnCanDisplay]);
			Assert.False(answers.ContainsKey(OnDidTerminate));
		}
	}
}
