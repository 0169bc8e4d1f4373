// Part of the stand-in of the Unity engine: the player loop (frames, lifecycle callbacks, coroutines, invokes,
// deferred destroys, level loads) that the Player and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		sealed class Level { public int index; public string name; public Type[] roots; }
		sealed class Invocation { public MonoBehaviour owner; public string method; public float at; public float repeat; }
		sealed class LevelLoad { public Level level; public bool additive; public AsyncOperation op; }

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<Behaviour> s_startQueue = new List<Behaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<LevelLoad> s_levelLoads = new List<LevelLoad>();
		static readonly Dictionary<int, Level> s_levels = new Dictionary<int, Level>();
		static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();
		static float s_fixedAccumulator;

		/// <summary>Seconds of game time per frame: the setting READER_FRAME_TIME, else 1/30 s.</summary>
		public static float FrameSeconds = float.TryParse(Environment.GetEnvironmentVariable("READER_FRAME_TIME"),
			System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) && f > 0 ? f : 1f / 30f;

		/// <summary>Raised by Application.Quit; with no handler, Quit ends the process.</summary>
		public static event Action Quitting;

		// ================= the frame =================
		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Frame()
		{
			Time.Advance(FrameSeconds);
			Input.NextFrame();
			RunStarts();
			s_fixedAccumulator += Time.deltaTime;
			while (Time.fixedDeltaTime > 0 && s_fixedAccumulator >= Time.fixedDeltaTime)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.s_inFixedUpdate = true;
				Time.fixedTime += Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Time.s_inFixedUpdate = false;
				Resume(Coroutine.Wait.FixedUpdate);
			}
			Broadcast("Update");
			RunInvokes();
			Resume(Coroutine.Wait.NextFrame);
			Broadcast("LateUpdate");
			foreach (Camera camera in Object.FindObjectsOfType<Camera>())
				if (camera.enabled)
					foreach (Component c in camera.gameObject.m_components.ToArray())
						if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_started) Call(mb, "OnPostRender");
			GUI.BeginFrame();
			// OnGUI runs once per frame here, always under a Layout event; Unity calls it at least
			// twice a frame, for Layout and Repaint, and again for each input event.
			Broadcast("OnGUI");
			GUI.EndFrame();
			Resume(Coroutine.Wait.EndOfFrame);
			// Due destroys run only after OnGUI and the end-of-frame coroutines, so an object
			// destroyed during Update still gets LateUpdate, OnPostRender and OnGUI in this frame;
			// Unity removes it after the Update loop, before rendering.
			RunDestroys();
			RunLevelLoads();
		}

		/// <summary>Sends OnApplicationPause(paused) and OnApplicationFocus(!paused) as the phone does on leave/return.</summary>
		public static void Pause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
			Broadcast("OnApplicationFocus", !paused);
		}

		// ================= levels =================
		public static void RegisterLevel(int index, string name, params Type[] rootComponents)
		{
			s_levels[index] = new Level { index = index, name = name, roots = rootComponents };
		}

		internal static int LevelCount { get { return s_levels.Count == 0 ? 0 : s_levels.Keys.Max() + 1; } }

		internal static AsyncOperation RequestLevel(int index, bool additive)
		{
			if (!s_levels.TryGetValue(index, out Level level))
			{
				// Unity refuses a build index it does not have, with an error, and loads nothing;
				// here a warning is logged and an empty level still loads, which, when not
				// additive, destroys the current objects.
				Debug.LogWarning("Level " + index + " is not in the list of levels; it loads empty.");
				level = new Level { index = index, name = "", roots = new Type[0] };
			}
			return QueueLevel(level, additive);
		}

		internal static AsyncOperation RequestLevel(string name, bool additive)
		{
			Level level = s_levels.Values.FirstOrDefault(l => string.Equals(l.name, name, StringComparison.OrdinalIgnoreCase));
			if (level == null)
			{
				// A name that no registered level has falls back to a level whose only root is a
				// script class of that name, matched ignoring case, or else to an empty level;
				// Unity reports an error and loads nothing.
				Type t = FindComponentClass(name, true);
				level = new Level { index = -1, name = name, roots = t != null ? new[] { t } : new Type[0] };
			}
			return QueueLevel(level, additive);
		}

		static AsyncOperation QueueLevel(Level level, bool additive)
		{
			var op = new AsyncOperation();
			s_levelLoads.Add(new LevelLoad { level = level, additive = additive, op = op });
			return op;
		}

		static void RunLevelLoads()
		{
			while (s_levelLoads.Count > 0)
			{
				LevelLoad load = s_levelLoads[0];
				s_levelLoads.RemoveAt(0);
				if (!load.additive)
				{
					foreach (GameObject go in s_objects.Where(g => g.transform.parent == null && !g.m_keepOnLoad).ToList())
						go.DestroyNow();
					s_destroys.RemoveAll(d => Object.IsNull(d.Key));
					Application.s_loadedLevel = load.level.index;
					Application.s_loadedLevelName = load.level.name;
					Time.timeSinceLevelLoad = 0f;
				}
				foreach (Type t in load.level.roots) new GameObject(t.Name).AddComponent(t);
				// The operation completes at the end of the frame that asked for it, for async
				// loads too; Unity's asynchronous loads finish only on a later frame.
				load.op.Complete();
				Broadcast("OnLevelWasLoaded", load.level.index);
			}
		}

		// ================= quit, reset =================
		internal static void Quit()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
			Action handler = Quitting;
			if (handler != null) handler();
			else Environment.Exit(0);
		}

		/// <summary>Destroys every object (kept ones too) and clears coroutines, invokes, levels and time.</summary>
		public static void Reset()
		{
			// OnDestroy handlers may make new objects; a few passes clear those too.
			for (int pass = 0; pass < 3 && s_objects.Count > 0; pass++)
				foreach (GameObject go in s_objects.Where(g => g.transform.parent == null).ToList()) go.DestroyNow();
			foreach (GameObject go in s_objects) go.m_destroyed = true;
			s_objects.Clear();
			s_startQueue.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroys.Clear();
			s_levelLoads.Clear();
			s_levels.Clear();
			s_fixedAccumulator = 0f;
			Time.ResetAll();
			Application.s_loadedLevel = 0;
			Application.s_loadedLevelName = "";
			PlayerPrefs.Forget();
		}

		// ================= objects =================
		internal static void Register(GameObject go) { s_objects.Add(go); }
		internal static void Unregister(GameObject go) { s_objects.Remove(go); }
		internal static List<GameObject> AllGameObjects() { return s_objects.ToList(); }

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			var due = s_destroys.Where(d => d.Value <= Time.time).ToList();
			s_destroys.RemoveAll(d => d.Value <= Time.time);
			foreach (var d in due) if (!Object.IsNull(d.Key)) d.Key.DestroyNow();
		}

		/// <summary>Resolves a component class by name (any loaded assembly; optionally ignoring case).</summary>
		internal static Type FindComponentClass(string name, bool ignoreCase = false)
		{
			if (string.IsNullOrEmpty(name)) return null;
			StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
					if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.Name, name, cmp)) return t;
			}
			return null;
		}

		// ================= lifecycle =================
		internal static void Awaken(Behaviour b)
		{
			if (b.m_awoken || b.m_destroyed) return;
			b.m_awoken = true;
			Call(b, "Awake");
		}

		internal static void Activate(Behaviour b)
		{
			Awaken(b);
			if (b.m_destroyed || b.m_onEnableCalled || !b.enabled || !b.gameObject.activeInHierarchy) return;
			b.m_onEnableCalled = true;
			Call(b, "OnEnable");
			if (!b.m_started && !b.m_startQueued) { b.m_startQueued = true; s_startQueue.Add(b); }
		}

		internal static void Deactivate(Behaviour b)
		{
			if (!b.m_onEnableCalled) return;
			b.m_onEnableCalled = false;
			Call(b, "OnDisable");
		}

		/// <summary>OnDisable/OnDestroy of a component being destroyed, and the end of its coroutines and invokes.</summary>
		internal static void TearDown(Component c)
		{
			if (!(c is Behaviour b) || b.m_destroyed) return;
			Deactivate(b);
			if (b.m_awoken) Call(b, "OnDestroy");
			StopCoroutines(b);
			s_invokes.RemoveAll(i => i.owner == (object)b);
			s_startQueue.Remove(b);
		}

		static void RunStarts()
		{
			while (s_startQueue.Count > 0)
			{
				var batch = s_startQueue.ToList();
				s_startQueue.Clear();
				foreach (Behaviour b in batch)
				{
					b.m_startQueued = false;
					if (b.m_destroyed || b.m_started || !b.m_onEnableCalled) continue;
					b.m_started = true;
					Call(b, "Start");
				}
			}
		}

		/// <summary>Calls a callback on every started, enabled behaviour of active objects.</summary>
		static void Broadcast(string method, params object[] args)
		{
			bool afterStart = method == "Update" || method == "LateUpdate" || method == "FixedUpdate" || method == "OnGUI";
			foreach (GameObject go in s_objects.ToList())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_onEnableCalled && (mb.m_started || !afterStart))
						Call(mb, method, args);
			}
		}

		static void Call(Behaviour b, string method, params object[] args)
		{
			MethodInfo m = FindMethods(b.GetType(), method).FirstOrDefault(x => x.GetParameters().Length == args.Length);
			if (m == null) return;
			Invoke(b, m, args);
		}

		/// <summary>Invokes a script method; an exception is logged and the frame goes on; an IEnumerator result runs as a coroutine.</summary>
		static object Invoke(Behaviour b, MethodInfo m, object[] args)
		{
			object result;
			try { result = m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			// Any callback or message whose method returns IEnumerator runs as a coroutine here,
			// Update and Awake included; Unity does this only for Start and some other messages
			// and rejects a coroutine Update with an error.
			if (result is IEnumerator routine && b is MonoBehaviour mb && !mb.m_destroyed)
				StartCoroutine(mb, routine, m.Name);
			return result;
		}

		/// <summary>The methods of that name a script class declares (the most derived class declaring it wins).</summary>
		static MethodInfo[] FindMethods(Type type, string name)
		{
			var key = (type, name);
			if (s_methods.TryGetValue(key, out MethodInfo[] found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
				if (ms.Length > 0) { found = ms; break; }
			}
			s_methods[key] = found;
			return found;
		}

		static MethodInfo Pick(MonoBehaviour mb, string name, object value, out object[] args)
		{
			MethodInfo[] ms = FindMethods(mb.GetType(), name);
			args = new object[0];
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
				{
					args = new[] { value };
					return m;
				}
			}
			MethodInfo none = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
			if (none != null || ms.Length == 0) return none;
			Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name + ": the argument " +
				(value ?? "null") + " does not fit its parameters.");
			return null;
		}

		/// <summary>SendMessage delivery to one script; true when it has a method of that name.</summary>
		internal static bool Message(MonoBehaviour mb, string name, object value)
		{
			if (FindMethods(mb.GetType(), name).Length == 0) return false;
			MethodInfo m = Pick(mb, name, value, out object[] args);
			if (m != null) Invoke(mb, m, args);
			return true;
		}

		// ================= coroutines =================
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.m_destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine, methodName);
			c.Step();
			if (!c.m_done) s_coroutines.Add(c);
			return c;
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Pick(mb, name, value, out object[] args);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			try { return m.Invoke(mb, args) as IEnumerator; }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static void StopCoroutines(Behaviour owner, Func<Coroutine, bool> match = null)
		{
			foreach (Coroutine c in s_coroutines)
				if (c.m_owner == (object)owner && (match == null || match(c))) c.m_done = true;
			s_coroutines.RemoveAll(c => c.m_done);
		}

		static void Resume(Coroutine.Wait phase)
		{
			foreach (Coroutine c in s_coroutines.ToList())
			{
				if (c.m_done) continue;
				bool due;
				switch (c.m_wait)
				{
					case Coroutine.Wait.NextFrame: due = phase == Coroutine.Wait.NextFrame && c.m_yieldFrame < Time.frameCount; break;
					case Coroutine.Wait.Seconds: due = phase == Coroutine.Wait.NextFrame && c.m_yieldFrame < Time.frameCount && Time.time >= c.m_resumeAt; break;
					case Coroutine.Wait.Until: due = phase == Coroutine.Wait.NextFrame && c.m_until(); break;
					default: due = c.m_wait == phase; break;
				}
				if (due) c.Step();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		// ================= invokes =================
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_invokes.Where(x => x.at <= Time.time).ToList())
			{
				if (!s_invokes.Contains(i)) continue;
				if (i.repeat > 0f) i.at += i.repeat; else s_invokes.Remove(i);
				if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
				Call(i.owner, i.method);
			}
		}
	}
}
