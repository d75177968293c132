// Stand-in for Unity's Resources and its serialized assets: Resources.Load reads
// <Resources folder>/<path>.json (the folder beside the program, or GAME_RESOURCES_DIR). A prefab is
// {"name","active","tag","components":[{"type":..., field: value}],"children":[...]}; a ScriptableObject
// is {"type":..., field: value}. A field value is plain JSON, an asset path ("Folder/Asset"), a path
// inside the same prefab ("/" is its root, "/Child/Grandchild"), or an inline {"type":...} object.
// Art (Sprite, Texture2D, AudioClip, Font, Material...) with no file is a blank placeholder named after
// its path. Not Unity: the plain part the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void ClearCache() { cache.Clear(); Overlay = null; }

		/// <summary>A folder under Resources holding one flavour's own assets (in Unity each flavour is a project of its
		/// own, with its own Resources): an asset there stands before the shared one of the same path. Set by the player.</summary>
		public static string Overlay;

		public static string Folder
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
			}
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			path = path.Trim('/');
			if (!string.IsNullOrEmpty(Overlay) && File.Exists(Path.Combine(Folder, Overlay, path + ".json"))) path = Overlay + "/" + path;
			Object asset;
			if (!cache.TryGetValue(path, out asset) || asset == null)
			{
				asset = LoadFile(path, type);
				if (asset == null) return null;
				cache[path] = asset;
			}
			return Cast(asset, type);
		}

		static Object Cast(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject go && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
			if (type == typeof(TextAsset) && asset is JsonAsset ja) return new TextAsset(ja.text) { name = asset.name };
			return null;
		}

		static Object LoadFile(string path, Type type)
		{
			var file = Path.Combine(Folder, path + ".json");
			if (File.Exists(file))
			{
				var text = File.ReadAllText(file);
				if (type == typeof(TextAsset)) return new TextAsset(text) { name = Path.GetFileName(path) };
				var json = JToken.Parse(text);
				if (json is JObject o)
				{
					if (o["components"] != null || o["children"] != null) return Serializer.BuildPrefab(o, path);
					if (o["type"] != null) return Serializer.CreateAsset(o, path);
				}
				return new JsonAsset(text) { name = Path.GetFileName(path) };
			}
			var dir = Path.GetDirectoryName(file);
			if (Directory.Exists(dir))
			{
				var other = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
				if (other != null && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllText(other)) { name = Path.GetFileName(path) };
			}
			if (Serializer.IsArt(type)) return Serializer.Placeholder(type, path);
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			var dir = Path.Combine(Folder, path.Trim('/'));
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(path.Trim('/') + "/" + Path.GetFileNameWithoutExtension(f), type))
				.Where(a => a != null).ToArray();
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load<T>(path) }; }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type) }; }
		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
		/// <summary>Unity's built-in assets (Arial.ttf...): a placeholder of the type named after the path.</summary>
		public static T GetBuiltinResource<T>(string path) where T : Object { return (T)GetBuiltinResource(typeof(T), path); }
		public static Object GetBuiltinResource(Type type, string path) { return Serializer.Placeholder(type, path); }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static void UnloadAsset(Object asset) { }
	}

	public class ResourceRequest : AsyncOperation { public Object asset { get; internal set; } }

	public class TextAsset : Object
	{
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text ?? ""); } }
	}

	/// <summary>A JSON file that is neither a prefab nor a typed asset.</summary>
	internal class JsonAsset : Object { public string text; public JsonAsset(string text) { this.text = text; } }
}
