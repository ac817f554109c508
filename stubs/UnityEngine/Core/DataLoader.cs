// Part of the stand-in engine (no Unity counterpart): reads the plain text that stands in for scenes, bundle prefabs
// and Resources prefabs, and gives components created from it blank placeholders for the object references the
// missing data would set. Format (indent 2 spaces a level; '#' comments):
//   ObjectName | !InactiveObject
//     + TypeName field=value field="a string" listField=3 ref=null asset=StreamingAssets/x.txt   (full name if namespaced)
//       (an array/list of values, not of objects: field="a,b c,d" = its items, comma-separated)
//       (a Color: field=#RRGGBB or #RRGGBBAA; an array/list of objects: field=3 blanks, or field=A,B the objects so named; assets: blank ones so named)
//       (an AnimationCurve: field=0:0,1:1 its keys time:value, flat tangents; a Vector2: field=0,-80)
//     + Animator Open=0.5:OpenComplete Close=0.5:A,B          (trigger/state = clip seconds : animation events)
//     + UnityEngine.UI.Button onClick=OptionsMenu.ShowAudioMenu  (a UnityEvent's persistent call: that component of the prefab)
//     ChildName
// Placeholders (components created from data only; not for fields given on the line): a null serialized reference to
// a GameObject/Component gets, in order, the object of the data in the same tree (the prefab; the whole scene) named
// like the field (case, '_' and 'm_' ignored; never a placeholder made for another field), a component of that type on
// the same object, one of the game's own components of that type declared in the tree (never an engine or plug-in
// component such as a text, image or audio source), else a new child object named after the field with that component
// (filled the same way, up to 6 levels). Null asset references get a blank asset (AudioClip: 3 s of silence), empty
// asset arrays/lists 3 blank items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	internal static class DataLoader
	{
		sealed class Node
		{
			public string name; public bool active = true; public int line;
			public readonly List<(string type, List<KeyValuePair<string, string>> args, int line)> components = new List<(string, List<KeyValuePair<string, string>>, int)>();
			public readonly List<Node> children = new List<Node>();
		}

		sealed class Context
		{
			public string source;
			public List<Transform> roots = new List<Transform>();
			public HashSet<Component> declared = new HashSet<Component>();
			public HashSet<GameObject> blanks = new HashSet<GameObject>();
			public HashSet<(object, FieldInfo)> given = new HashSet<(object, FieldInfo)>();
			public List<(Component c, Events.UnityEventBase evt, string call)> calls = new List<(Component, Events.UnityEventBase, string)>();
			public List<(Component c, FieldInfo f, Type elem, string[] names)> refs = new List<(Component, FieldInfo, Type, string[])>();
		}

		const int MaxDepth = 6;
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// Builds every root object of the file; asset=true keeps them out of the scene (prefabs).
		internal static List<GameObject> Load(string path, bool asset) => LoadText(File.ReadAllText(path), path, asset);
		internal static List<GameObject> LoadText(string text, string source, bool asset) => Build(Parse(text, source), new Context { source = source }, asset);

		static List<GameObject> Build(List<Node> nodes, Context ctx, bool asset)
		{
			var result = new List<GameObject>();
			Engine.suspend++;
			if (asset) Engine.creatingAssets++;
			try
			{
				var created = new List<Component>();
				foreach (var n in nodes) { var go = Create(n, null, ctx, created); result.Add(go); ctx.roots.Add(go.transform); }
				foreach (var (c, f, elem, names) in ctx.refs)  // listField=A,B: the objects of the same prefab so named, in that order
				{
					var all = c.transform.root.GetComponentsInChildren<Transform>(true);
					var items = new List<object>();
					foreach (var name in names)
					{
						if (IsAsset(elem)) { items.Add(Blank(elem, name, c, ctx, 0)); continue; }  // assets: blank ones so named
						var go = all.FirstOrDefault(t => t.name == name)?.gameObject;
						if (go == null) Debug.LogError($"{ctx.source}: no object '{name}' for {f.Name}");
						items.Add(go == null ? null : elem == typeof(GameObject) ? go : go.GetComponent(elem));
					}
					f.SetValue(c, Serializer.NewCollection(f.FieldType, items));
				}
				if (asset)
					foreach (var go in result)  // each prefab is its own tree
					{
						var own = new Context { source = ctx.source, roots = { go.transform }, declared = ctx.declared, given = ctx.given, blanks = ctx.blanks };
						foreach (var c in created.Where(c => c.transform.root == go.transform)) Fill(c, c, own, 0);
					}
				else foreach (var c in created) Fill(c, c, ctx, 0);
				foreach (var (c, evt, call) in ctx.calls)  // a persistent call's target: the component of that type in the same prefab
				{
					var type = ResolveType(call.Substring(0, Math.Max(0, call.LastIndexOf('.'))));
					var target = type == null ? null : c.transform.root.gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
					if (target == null) Debug.LogError($"{ctx.source}: no target for the call '{call}'");
					else evt.AddPersistentCall(target, call.Substring(call.LastIndexOf('.') + 1));
				}
			}
			finally { Engine.suspend--; if (asset) Engine.creatingAssets--; }
			if (!asset) foreach (var go in result) Engine.Sync(go);
			return result;
		}

		// ---- parsing ----
		static List<Node> Parse(string text, string source)
		{
			var roots = new List<Node>();
			var stack = new List<Node>();
			var lines = text.Replace("\r", "").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				var raw = lines[i];
				var trimmed = raw.Trim();
				if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
				int indent = (raw.Length - raw.TrimStart(' ').Length) / 2;
				if (trimmed.StartsWith("+"))
				{
					if (indent == 0 || stack.Count < indent) { Debug.LogError($"{source}:{i + 1}: component line outside an object"); continue; }
					var tokens = Tokenize(trimmed.Substring(1));
					if (tokens.Count == 0) continue;
					var args = tokens.Skip(1).Select(t => { int eq = t.IndexOf('='); return eq < 0 ? new KeyValuePair<string, string>(t, "") : new KeyValuePair<string, string>(t.Substring(0, eq), t.Substring(eq + 1)); }).ToList();
					stack[indent - 1].components.Add((tokens[0], args, i + 1));
					continue;
				}
				if (indent > stack.Count) { Debug.LogError($"{source}:{i + 1}: indented too far"); indent = stack.Count; }
				var node = new Node { line = i + 1, active = !trimmed.StartsWith("!"), name = trimmed.TrimStart('!').Trim() };
				if (indent == 0) roots.Add(node); else stack[indent - 1].children.Add(node);
				stack.RemoveRange(indent, stack.Count - indent);
				stack.Add(node);
			}
			return roots;
		}

		static List<string> Tokenize(string s)
			=> Regex.Matches(s, "(?:\"[^\"]*\"|[^\\s\"])+").Select(m => m.Value).Select(v => v.Replace("\"", "")).ToList();

		// ---- building ----
		static GameObject Create(Node n, Transform parent, Context ctx, List<Component> created)
		{
			var go = new GameObject(n.name);
			go.activeSelfFlag = n.active;
			if (parent != null) go.transform.AttachRaw(parent);
			foreach (var (typeName, args, line) in n.components)
			{
				var type = ResolveType(typeName);
				if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError($"{ctx.source}:{line}: unknown component type '{typeName}'"); continue; }
				var c = go.AddComponent(type);
				if (c == null) continue;
				ctx.declared.Add(c);
				created.Add(c);
				if (c is Animator anim) { foreach (var a in args) AddClip(anim, a, ctx, line); continue; }
				foreach (var a in args) SetArg(c, a.Key, a.Value, ctx, line);
			}
			foreach (var child in n.children) Create(child, go.transform, ctx, created);
			return go;
		}

		static void AddClip(Animator anim, KeyValuePair<string, string> a, Context ctx, int line)
		{
			var parts = a.Value.Split(':', 2);
			if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) { Debug.LogError($"{ctx.source}:{line}: bad clip length in '{a.Key}={a.Value}'"); return; }
			var events = parts.Length > 1 ? parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : Array.Empty<string>();
			anim.AddClip(a.Key, seconds, events);
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal static Type ResolveType(string name)
		{
			if (types.TryGetValue(name, out var found) && found != null) return found;
			LoadReferencedAssemblies();
			var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });
			found = all.FirstOrDefault(t => t.FullName == name || t.FullName?.Replace('+', '.') == name)
				?? all.Where(t => t.Name == name && typeof(Object).IsAssignableFrom(t)).OrderBy(t => t.Assembly == Serializer.StubAssembly ? 1 : 0).FirstOrDefault();
			return types[name] = found;
		}

		// The game's assembly is loaded lazily by the runtime; load the program's own dlls before looking types up.
		static bool _assembliesLoaded;
		static void LoadReferencedAssemblies()
		{
			if (_assembliesLoaded) return;
			_assembliesLoaded = true;
			var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
			foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				var name = Path.GetFileNameWithoutExtension(file);
				if (loaded.Contains(name) || name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit") || name.StartsWith("testhost")) continue;
				try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (Exception) { }
			}
		}

		static void SetArg(Component c, string key, string value, Context ctx, int line)
		{
			var field = FindField(c.GetType(), key);
			var prop = field == null ? c.GetType().GetProperty(key, AnyInstance) : null;
			var type = field?.FieldType ?? prop?.PropertyType;
			if (type == null || prop != null && !prop.CanWrite) { Debug.LogError($"{ctx.source}:{line}: {c.GetType().Name} has no field '{key}'"); return; }
			if (typeof(Events.UnityEventBase).IsAssignableFrom(type))  // onClick=Type.Method: a persistent call, bound once the tree is built
			{ ctx.calls.Add((c, (Events.UnityEventBase)(field != null ? field.GetValue(c) : prop.GetValue(c)), value)); return; }
			object v;
			try
			{
				var elem = Serializer.ElementType(type);
				if (value == "null" && typeof(Object).IsAssignableFrom(type)) v = null;  // keep the reference empty (no placeholder)
				else if (IsAsset(type)) v = AssetFromFile(type, value);
				else if (elem != null && typeof(Object).IsAssignableFrom(elem) && field != null && !char.IsDigit(value[0])) { ctx.refs.Add((c, field, elem, value.Split(','))); v = null; }
				else if (elem != null && typeof(Object).IsAssignableFrom(elem)) v = Collection(type, elem, key, int.Parse(value, CultureInfo.InvariantCulture), c, ctx, 0);
				else if (type == typeof(string)) v = value;
				else if (elem != null) v = Serializer.NewCollection(type, value.Split(',').Select(a => elem == typeof(string) ? a : Convert.ChangeType(a, elem, CultureInfo.InvariantCulture)).ToList());
				else if (type == typeof(Color)) v = ColorUtility.TryParseHtmlString(value, out var color) ? color : throw new FormatException("not a #RRGGBB[AA] colour");
				else if (type == typeof(Vector2)) { var xy = value.Split(',').Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray(); v = new Vector2(xy[0], xy[1]); }
				else if (type == typeof(AnimationCurve)) v = new AnimationCurve(value.Split(',').Select(k => k.Split(':')).Select(k => new Keyframe(float.Parse(k[0], CultureInfo.InvariantCulture), float.Parse(k[1], CultureInfo.InvariantCulture))).ToArray());
				else if (type.IsEnum) v = Enum.Parse(type, value, true);
				else if (type == typeof(bool)) v = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
				else v = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			catch (Exception e) { Debug.LogError($"{ctx.source}:{line}: bad value '{value}' for {key}: {e.Message}"); return; }
			if (field != null) { field.SetValue(c, v); ctx.given.Add((c, field)); }
			else prop.SetValue(c, v);
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				var f = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			return null;
		}

		// ---- placeholders ----
		/// Fills null object references of the serialized fields of target (a component, or a [Serializable] value inside one).
		static void Fill(object target, Component owner, Context ctx, int depth)
		{
			if (depth > MaxDepth) return;
			foreach (var f in Serializer.SerializedFields(target.GetType()))
			{
				if (ctx.given.Contains((target, f))) continue;
				var t = f.FieldType;
				var v = f.GetValue(target);
				if (typeof(Object).IsAssignableFrom(t))
				{
					if (!(v is Object o) || o == null) f.SetValue(target, Placeholder(t, f.Name, owner, ctx, depth));
				}
				else if (Serializer.ElementType(t) is Type elem)
				{
					if (IsAsset(elem) && (v == null || ((ICollection)v).Count == 0)) f.SetValue(target, Collection(t, elem, f.Name, 3, owner, ctx, depth));
				}
				else if (v != null && Serializer.IsGameType(t) && !t.IsEnum && !t.IsPrimitive)
				{
					Fill(v, owner, ctx, depth + 1);
					if (t.IsValueType) f.SetValue(target, v);
				}
			}
		}

		// field=<path under GAME_DATA_PATH>: a TextAsset holds the file's text, an AudioClip a .wav file's sound, another asset
		// its serialized fields from a .json file (as JsonUtility reads them); else blank, named after the file.
		static Object AssetFromFile(Type type, string path)
		{
			var full = Path.Combine(Application.gameDataPath, path);
			if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllText(full)) { name = Path.GetFileNameWithoutExtension(path) };
			if (!File.Exists(full)) throw new FileNotFoundException(full);
			if (type == typeof(AudioClip) && full.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) return WavFile.Read(full);
			var asset = (Object)(full.EndsWith(".json") ? JsonUtility.FromJson(File.ReadAllText(full), type) : Serializer.NewInstance(type));
			if (full.EndsWith(".json")) Serializer.ApplyDefaults(asset);  // a .json file holds the asset's serialized fields
			asset.name = Path.GetFileNameWithoutExtension(path);
			return asset;
		}

		static bool IsAsset(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && t != typeof(Object);

		static object Collection(Type type, Type elem, string name, int count, Component owner, Context ctx, int depth)
		{
			return Serializer.NewCollection(type, Enumerable.Range(0, count).Select(i => Blank(elem, $"{name}{i}", owner, ctx, depth)).ToList());
		}

		static string Norm(string s) => Regex.Replace(s.StartsWith("m_") ? s.Substring(2) : s, "[^A-Za-z0-9]", "").ToLowerInvariant();

		static IEnumerable<GameObject> TreeObjects(Context ctx)
		{
			foreach (var r in ctx.roots) foreach (var t in r.gameObject.GetComponentsInChildren<Transform>(true)) yield return t.gameObject;
		}

		static Object Placeholder(Type t, string field, Component owner, Context ctx, int depth)
		{
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				string norm = Norm(field);
				foreach (var go in TreeObjects(ctx))  // an object named after the field
					if (Norm(go.name) == norm && go.transform != owner.transform && !ctx.blanks.Contains(go))
					{
						if (t == typeof(GameObject)) return go;
						if (go.GetComponent(t) is Component named) return named;
					}
				if (t != typeof(GameObject))
				{
					if (owner.gameObject.GetComponent(t) is Component own && own != owner) return own;
					var declared = Serializer.IsGameType(t) ? TreeObjects(ctx).SelectMany(go => go.components).FirstOrDefault(c => ctx.declared.Contains(c) && t.IsInstanceOfType(c)) : null;
					if (declared != null) return declared;
				}
			}
			return Blank(t, field, owner, ctx, depth);
		}

		// A new blank object: a child object (with the component) for GameObject/Component types, else a blank asset.
		static Object Blank(Type t, string name, Component owner, Context ctx, int depth)
		{
			if (t.IsAbstract || t.IsInterface || t == typeof(Object)) return null;
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				if (depth >= MaxDepth) return null;
				var go = new GameObject(name);
				ctx.blanks.Add(go);
				go.transform.AttachRaw(owner.transform);
				if (t == typeof(GameObject)) return go;
				var c = go.AddComponent(t);
				if (c != null && !(c is Transform)) Fill(c, c, ctx, depth + 1);
				return c;
			}
			if (t == typeof(AudioClip)) return AudioClip.Create(name, 3 * 44100, 1, 44100, false);
			if (typeof(ScriptableObject).IsAssignableFrom(t)) { var so = ScriptableObject.CreateInstance(t); so.name = name; return so; }
			var asset = (Object)Serializer.NewInstance(t);
			asset.name = name;
			return asset;
		}
	}
}
