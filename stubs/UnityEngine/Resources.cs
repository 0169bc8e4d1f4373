// Part of the stand-in of the Unity engine: Resources and asset bundles (no assets are built in: loads give blank placeholders, bundles hold nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		/// <summary>A load without a type: the kind of asset is judged from the words of its path
		/// (fonts, prefabs/sprites, sounds, skins), else an image.</summary>
		public static Object Load(string path) { return Load(path, KindFromPath(path)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		/// <summary>The same blank placeholder of the asked type for each path.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string key = systemTypeInstance.FullName + ":" + path;
			Object found;
			if (s_loaded.TryGetValue(key, out found) && found != null) return found;
			Object made = Placeholder(path.Substring(path.LastIndexOf('/') + 1), systemTypeInstance);
			if (made != null) s_loaded[key] = made;
			return made;
		}

		static Type KindFromPath(string path)
		{
			string p = (path ?? "").ToLowerInvariant();
			if (p.Contains("font") || p.Contains("fnt")) return typeof(Font);
			if (p.Contains("prefab") || p.Contains("sprite")) return typeof(GameObject);
			if (p.Contains("skin")) return typeof(GUISkin);
			if (p.Contains("audio") || p.Contains("sound") || p.Contains("sfx")) return typeof(AudioClip);
			return typeof(Texture2D);
		}

		static Object Placeholder(string name, Type type)
		{
			Object made;
			if (type == typeof(Object) || type == typeof(Texture) || type == typeof(Texture2D)) made = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			else if (type == typeof(AudioClip)) made = AudioClip.Create(name, 0, 1, 44100, false, false);
			else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				// A template kept out of the scene, as a prefab is: not found, not run, its copies come out active.
				var go = new GameObject(name);
				Host.Unregister(go);
				made = type == typeof(GameObject) ? (Object)go : go.GetComponent(type) ?? go.AddComponent(type);
			}
			else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) made = (Object)Activator.CreateInstance(type);
			else return null;
			made.name = name;
			return made;
		}

		/// <summary>The Resources folders the code loads whole, with the assets each holds.</summary>
		static readonly Dictionary<string, string[]> s_folders = new Dictionary<string, string[]>
		{
			{ "HeaderImages", Enumerable.Range(0, 8).Select(i => "header_" + i).ToArray() },
			{ "Icons", Enumerable.Range(0, 5).Select(i => "details_popover_age_tag_" + i).ToArray() },
		};

		/// <summary>A blank placeholder of each asset of a known folder; other folders hold nothing.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string[] names;
			if (!s_folders.TryGetValue(path, out names)) return new Object[0];
			return names.Select(n => Load(path + "/" + n, systemTypeInstance)).ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var done = new AsyncOperation();
			done.Complete();
			return done;
		}

		/// <summary>Every object of the type: those of the scene (active or not) and the loaded placeholders.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Host.AllGameObjects())
			{
				if (type.IsInstanceOfType(go)) found.Add(go);
				found.AddRange(go.m_components.Where(c => type.IsInstanceOfType(c) && c != null));
			}
			found.AddRange(s_loaded.Values.Where(o => type.IsInstanceOfType(o) && o != null && !found.Contains(o)));
			return found.ToArray();
		}
	}

	/// <summary>A bundle holds nothing here: every load finds no asset.</summary>
	public sealed class AssetBundle : Object
	{
		/// <summary>The bundle read from downloaded bytes (none when nothing came).</summary>
		internal static AssetBundle FromData(byte[] data) { return data == null || data.Length == 0 ? null : new AssetBundle(); }

		public Object mainAsset { get { return null; } }
		public bool Contains(string name) { return false; }
		public Object Load(string name) { return null; }
		public Object Load(string name, Type type) { return null; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public struct LayerMask
	{
		static readonly string[] s_builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water" };

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_builtIn, layerName); }
	}
}
