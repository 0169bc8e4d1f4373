// Part of the stand-in of the Unity engine: GameObject, a named, tagged node holding components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		Transform m_transform;
		bool m_activeSelf = true;
		internal bool m_keepOnLoad;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			m_transform = (Transform)Attach(typeof(Transform));
			Host.Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Only the strings are compared here, so a tag missing from the tag list just gives false;
		/// Unity reports an error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		// ---- active state ----
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf) return false;
				Transform p = m_transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			ChangeHierarchy(() => m_activeSelf = value);
		}
		public void SetActiveRecursively(bool state)
		{
			ChangeHierarchy(() => { foreach (GameObject go in SelfAndDescendants()) go.m_activeSelf = state; });
		}

		/// <summary>Runs a change that may alter which objects under this one are active, and sends
		/// Awake/OnEnable/OnDisable to the behaviours whose active state changed.</summary>
		internal void ChangeHierarchy(Action change)
		{
			var before = SelfAndDescendants().Select(g => new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy)).ToList();
			change();
			foreach (var pair in before)
			{
				GameObject go = pair.Key;
				bool now = go.activeInHierarchy;
				if (now == pair.Value) continue;
				foreach (Behaviour b in go.m_components.OfType<Behaviour>().ToList())
				{
					if (now) { if (b.enabled) Host.Activate(b); else Host.Awaken(b); }
					else { Host.Deactivate(b); Host.StopCoroutines(b); }
				}
			}
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in m_transform.m_children.ToList())
				foreach (GameObject go in child.gameObject.SelfAndDescendants())
					yield return go;
		}

		// ---- components ----
		/// <summary>Creates a component of the type on this object, with gameObject already set in its constructor.</summary>
		internal Component Attach(Type type)
		{
			Component.s_attachingTo = this;
			try
			{
				var c = (Component)Activator.CreateInstance(type, true);
				c.m_gameObject = this;
				m_components.Add(c);
				return c;
			}
			catch (TargetInvocationException e) { throw e.InnerException; }
			finally { Component.s_attachingTo = null; }
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform)) return m_transform;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			Component c = Attach(componentType);
			if (c is Behaviour b && activeInHierarchy)
			{
				if (b.enabled) Host.Activate(b); else Host.Awaken(b);
			}
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			Type t = Host.FindComponentClass(className);
			if (t == null) { Debug.LogError("AddComponent: script class '" + className + "' couldn't be found."); return null; }
			return AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !IsNull(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in m_components) if (c.GetType().Name == type && !IsNull(c)) return c;
			return null;
		}
		public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !IsNull(c)).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		IEnumerable<GameObject> SelfAndAncestors()
		{
			for (Transform t = m_transform; t != null; t = t.parent) yield return t.gameObject;
		}
		public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			return SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Deliver(new[] { this }, methodName, value, options);
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Deliver(SelfAndDescendants().ToList(), methodName, parameter, options);
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			Deliver(SelfAndAncestors().ToList(), methodName, value, options);
		}

		static void Deliver(IList<GameObject> targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets)
			{
				if (!go.activeInHierarchy) continue;
				foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToList())
					if (!IsNull(mb) && Host.Message(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver && targets.Count > 0)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- find ----
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				bool rooted = name.StartsWith("/");
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject go in Host.AllGameObjects())
				{
					if (go.name != parts[0] || !go.activeInHierarchy) continue;
					if (rooted && go.transform.parent != null) continue;
					Transform t = go.transform.Find(string.Join("/", parts.Skip(1).ToArray()));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Host.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that no active object carries, defined or not, gives an empty array here; Unity
		/// throws a UnityException when the tag is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Host.AllGameObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		// ---- destroy / clone ----
		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			foreach (Transform child in m_transform.m_children.ToList()) child.gameObject.DestroyNow();
			foreach (Component c in m_components.ToList()) Host.TearDown(c);
			foreach (Component c in m_components) c.m_destroyed = true;
			m_transform.DetachFromParent();
			Host.Unregister(this);
			m_destroyed = true;
		}

		/// <summary>Instantiate: copies this hierarchy (components' fields shallow-copied, references into the
		/// copied hierarchy redirected to the copies), then wakes the copy. Returns the copy of <paramref name="wanted"/>.</summary>
		internal Object CloneHierarchy(Component wanted)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(map, null);
			copy.name = name + "(Clone)";
			copy.m_keepOnLoad = false;
			foreach (Object o in map.Values)
			{
				if (!(o is Component c) || c is Transform) continue;
				// Every instance field of the script classes is walked, private and non-serialized
				// ones too, and its Object references, arrays and List<> fields are remapped;
				// Unity's Instantiate copies and remaps only serialized fields, so other fields
				// there keep their initializer values.
				for (Type t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (typeof(Object).IsAssignableFrom(f.FieldType))
						{
							var v = f.GetValue(c) as Object;
							if (!ReferenceEquals(v, null) && map.TryGetValue(v, out Object nv)) f.SetValue(c, nv);
						}
						else if (f.GetValue(c) is Array arr)
						{
							// Arrays and lists get their own copy, as the engine's serialized copy gives.
							var copyArr = (Array)arr.Clone();
							for (int i = 0; i < copyArr.Length; i++)
								if (copyArr.GetValue(i) is Object e && map.TryGetValue(e, out Object ne)) copyArr.SetValue(ne, i);
							f.SetValue(c, copyArr);
						}
						else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) is IList list)
						{
							var copyList = (IList)Activator.CreateInstance(f.FieldType);
							foreach (object e in list) copyList.Add(e is Object eo && map.TryGetValue(eo, out Object ne) ? ne : e);
							f.SetValue(c, copyList);
						}
			}
			if (copy.activeInHierarchy)
				foreach (GameObject go in copy.SelfAndDescendants().ToList())
					foreach (Behaviour b in go.m_components.OfType<Behaviour>().ToList())
						if (go.activeInHierarchy) { if (b.enabled) Host.Activate(b); else Host.Awaken(b); }
			return wanted == null ? copy : map[wanted];
		}

		GameObject CopyTree(Dictionary<Object, Object> map, Transform parent)
		{
			var copy = new GameObject(name) { tag = tag, layer = layer };
			copy.m_activeSelf = m_activeSelf;
			map[this] = copy;
			map[m_transform] = copy.m_transform;
			copy.m_transform.CopyLocal(m_transform);
			if (parent != null) copy.m_transform.AttachTo(parent);
			foreach (Component c in m_components)
			{
				if (c is Transform || IsNull(c)) continue;
				var cc = (Component)c.CloneShallow();
				cc.m_gameObject = copy;
				copy.m_components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in m_transform.m_children)
				child.gameObject.CopyTree(map, copy.m_transform);
			return copy;
		}
	}
}
