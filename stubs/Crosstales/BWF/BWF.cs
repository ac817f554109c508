// Stand-in for Crosstales Bad Word Filter (plug-in): BWFManager and its BadWordManager. A word list is text with one
// regular-expression fragment a line ('#' starts a comment), each matched as a whole word in any case; a match is
// replaced by as many '*'. Until the game resets the list, the lists shipped as data (StreamingAssets/BadWords/*.txt)
// are all in force, as the plug-in starts with all of its own sources.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.BWF.Model.Enum;
using UnityEngine;

namespace Crosstales.BWF.Model.Enum
{
	[System.Flags]
	public enum ManagerMask { None = 0, BadWord = 1, All = 0xFF }
}

namespace Crosstales.BWF.Manager
{
	public class BadWordManager : Common.Util.Singleton<BadWordManager>
	{
		Regex regex;

		Regex Filter
		{
			get
			{
				if (regex != null) return regex;
				string dir = Path.Combine(Application.streamingAssetsPath, "BadWords");
				ResetBadWordText(Directory.Exists(dir) ? string.Join("\n", Directory.GetFiles(dir, "*.txt").OrderBy(f => f).Select(File.ReadAllText)) : "");
				return regex;
			}
		}

		/// <summary>Replaces the bad word list with the words of this text.</summary>
		public void ResetBadWordText(string text)
		{
			var words = (text ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Distinct().ToList();
			regex = new Regex(words.Count == 0 ? "(?!)" : @"\b(?:" + string.Join("|", words) + @")\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		internal List<string> GetAll(string text) => string.IsNullOrEmpty(text) ? new List<string>() : Filter.Matches(text).Select(m => m.Value).Distinct().ToList();
		internal string ReplaceAll(string text) => string.IsNullOrEmpty(text) ? text : Filter.Replace(text, m => new string('*', m.Length));
	}
}

namespace Crosstales.BWF
{
	public class BWFManager : Common.Util.Singleton<BWFManager>
	{
		public List<string> GetAll(string text, ManagerMask mask = ManagerMask.All)
			=> (mask & ManagerMask.BadWord) != 0 ? Manager.BadWordManager.Instance.GetAll(text) : new List<string>();

		public string ReplaceAll(string text, ManagerMask mask = ManagerMask.All)
			=> (mask & ManagerMask.BadWord) != 0 ? Manager.BadWordManager.Instance.ReplaceAll(text) : text;
	}
}
