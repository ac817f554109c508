// Stand-in for UnityEngine.PlayerPrefs (engine): values kept in memory and written to
// persistentDataPath/playerprefs.txt (one "type<TAB>key<TAB>value" a line), read on first use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> _values;
		static string _file;

		static Dictionary<string, object> Values
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
				if (_values != null && file == _file) return _values;
				_file = file;
				_values = new Dictionary<string, object>();
				if (File.Exists(file))
					foreach (var line in File.ReadAllLines(file))
					{
						var p = line.Split('\t', 3);
						if (p.Length < 3) continue;
						_values[Unescape(p[1])] = p[0] == "i" ? int.Parse(p[2], CultureInfo.InvariantCulture)
							: p[0] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)Unescape(p[2]);
					}
				return _values;
			}
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
		static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

		internal static void Reload() => _values = null;  // Engine.Reset: read the file again on next use

		/// <summary>
		/// Every set writes the whole file at once, whereas Unity keeps changes in memory until
		/// Save or application quit.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

		public static void Save()
		{
			var values = Values;
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllLines(_file, values.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t"
				+ (kv.Value is string s ? Escape(s) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
		}
	}
}
