// Stand-in for UnityEngine.AssetBundle and Resources (engine): a bundle's bytes are the text of DataLoader's format,
// each root object a prefab (kept outside the scene); Resources.Load reads GAME_DATA_PATH/Resources/<path>.prefab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly List<GameObject> _prefabs;
		AssetBundle(List<GameObject> prefabs) { _prefabs = prefabs; }

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null || binary.Length == 0) { Debug.LogError("AssetBundle.LoadFromMemory: no data"); return null; }
			return new AssetBundle(DataLoader.LoadText(Encoding.UTF8.GetString(binary), "AssetBundle", true));
		}

		public Object LoadAsset(string name)
			=> _prefabs.FirstOrDefault(p => string.Equals(p.name, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (var p in _prefabs) p.DestroyNow();
			destroyed = true;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();
		internal static void Reset() => cache.Clear();

		public static T Load<T>(string path) where T : Object
		{
			if (!cache.TryGetValue(path, out var prefab) || prefab == null)
			{
				var file = Path.Combine(Application.gameDataPath, "Resources", path + ".prefab");
				if (!File.Exists(file)) return null;
				prefab = cache[path] = DataLoader.Load(file, true).FirstOrDefault();
			}
			if (prefab is T asset) return asset;
			return typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(object)prefab.GetComponent(typeof(T)) : null;
		}

		// Built-in resources are blank assets of the type asked for (e.g. the Arial font).
		public static Object GetBuiltinResource(Type type, string path)
		{
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = Path.GetFileNameWithoutExtension(path);
			return asset;
		}
	}
}
