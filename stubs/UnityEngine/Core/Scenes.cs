// Stand-in for UnityEngine.SceneManagement (engine): scenes are text files GAME_DATA_PATH/Scenes/<Name>.scene (see
// DataLoader; a name with '/' matches its last segment), build indices from Scenes/BuildSettings.txt (one name a
// line). LoadScene takes effect at the end of the frame and destroys every root object not marked DontDestroyOnLoad.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static readonly List<object> pending = new List<object>();

		public static void LoadScene(string sceneName) => pending.Add(sceneName);
		public static void LoadScene(int sceneBuildIndex) => pending.Add(sceneBuildIndex);

		internal static void Reset() => pending.Clear();

		// End of frame: the loads asked for during it.
		internal static void ProcessPending()
		{
			while (pending.Count > 0)
			{
				var scene = pending[0];
				pending.RemoveAt(0);
				LoadNow(scene);
			}
		}

		static string ScenesDir => Path.Combine(Application.gameDataPath, "Scenes");
		static string LastSegment(string s) => s.Replace('\\', '/').Split('/').Last().Replace(".scene", "").Replace(".unity", "");

		internal static void LoadNow(object scene)
		{
			var buildFile = Path.Combine(ScenesDir, "BuildSettings.txt");
			var build = File.Exists(buildFile) ? File.ReadAllLines(buildFile).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList() : new List<string>();
			string name = scene is int index ? (index >= 0 && index < build.Count ? LastSegment(build[index]) : null) : LastSegment((string)scene);
			if (name == null) { Debug.LogError($"Scene with build index {scene} couldn't be loaded: not in BuildSettings.txt"); return; }
			var file = Path.Combine(ScenesDir, name + ".scene");
			if (!File.Exists(file) && Directory.Exists(ScenesDir))
				file = Directory.GetFiles(ScenesDir, name + ".scene", SearchOption.AllDirectories).FirstOrDefault() ?? file;
			if (!File.Exists(file)) { Debug.LogError($"Scene '{scene}' couldn't be loaded: no file {file}"); return; }

			Engine.DestroySceneObjects();
			Engine.ActiveScene = name;
			DataLoader.Load(file, false);
		}
	}
}
