// Stand-in for UnityEngine.JsonUtility (engine): fields like Unity's serializer (public or [SerializeField], not
// properties, not [NonSerialized]); nested [Serializable] classes, arrays, lists; enums as ints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static readonly JsonSerializerOptions StringOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static FieldInfo[] Fields(Type type)
		{
			if (fields.TryGetValue(type, out var result)) return result;
			var list = new List<FieldInfo>();
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
			foreach (var t in chain)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializer.IsSerializableType(f.FieldType))
						list.Add(f);
			return fields[type] = list.ToArray();
		}

		// ---- writing ----
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sb = new StringBuilder();
			WriteObject(sb, obj, prettyPrint, 0, 0);
			return sb.ToString();
		}

		static void WriteObject(StringBuilder sb, object obj, bool pretty, int indent, int depth)
		{
			var fs = obj == null || depth > 10 ? Array.Empty<FieldInfo>() : Fields(obj.GetType());
			sb.Append('{');
			for (int i = 0; i < fs.Length; i++)
			{
				if (i > 0) sb.Append(',');
				NewLine(sb, pretty, indent + 1);
				sb.Append('"').Append(fs[i].Name).Append("\":");
				if (pretty) sb.Append(' ');
				WriteValue(sb, fs[i].GetValue(obj), fs[i].FieldType, pretty, indent + 1, depth);
			}
			if (fs.Length > 0) NewLine(sb, pretty, indent);
			sb.Append('}');
		}
		static void NewLine(StringBuilder sb, bool pretty, int indent) { if (pretty) sb.Append('\n').Append(' ', indent * 4); }

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int indent, int depth)
		{
			if (t == typeof(string)) { sb.Append(JsonSerializer.Serialize((string)v ?? "", StringOptions)); return; }
			if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
			if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
			if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
			if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":").Append(v is Object o && o != null ? o.GetInstanceID() : 0).Append('}'); return; }
			if (Serializer.ElementType(t) is Type elem)
			{
				var items = (IList)v ?? Array.Empty<object>();
				sb.Append('[');
				for (int i = 0; i < items.Count; i++)
				{
					if (i > 0) sb.Append(',');
					NewLine(sb, pretty, indent + 1);
					WriteValue(sb, items[i], elem, pretty, indent + 1, depth + 1);
				}
				if (items.Count > 0) NewLine(sb, pretty, indent);
				sb.Append(']');
				return;
			}
			WriteObject(sb, v ?? (depth < 10 ? Serializer.NewInstance(t) : null), pretty, indent, depth + 1);
		}

		// ---- reading ----
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				var obj = Serializer.NewInstance(type);
				return ReadObject(doc.RootElement, obj);
			}
		}

		static object ReadObject(JsonElement e, object obj)
		{
			foreach (var f in Fields(obj.GetType()))
				if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, ReadValue(p, f.FieldType, f.GetValue(obj)));
			return obj;
		}

		static object ReadValue(JsonElement e, Type t, object current)
		{
			try
			{
				if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
				if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
				// Enums are also read here from their names, ignoring case. Unity's JsonUtility
				// reads enums only from their integer values.
				if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
				if (t.IsPrimitive) return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(), t, CultureInfo.InvariantCulture);
				if (typeof(Object).IsAssignableFrom(t)) return current;
				if (Serializer.ElementType(t) is Type elem)
				{
					if (e.ValueKind != JsonValueKind.Array) return current;
					return Serializer.NewCollection(t, e.EnumerateArray().Select(x => ReadValue(x, elem, null)).ToList());
				}
				if (e.ValueKind != JsonValueKind.Object) return current;
				return ReadObject(e, current ?? Serializer.NewInstance(t));
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException || ex is ArgumentException) { return current; }
		}
	}
}
