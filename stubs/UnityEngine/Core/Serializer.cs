// Part of the stand-in engine (no Unity counterpart): which fields Unity serializes, the values its serializer gives
// (null arrays/lists → empty, null string → "", [Serializable] classes → new), and Instantiate's deep copy
// (Cloner: the object tree and every component's field values, references into the tree remapped to the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serializer
	{
		internal static readonly Assembly StubAssembly = typeof(Object).Assembly;
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> copied = new Dictionary<Type, FieldInfo[]>();

		static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
		internal static bool IsGameType(Type t) => t.Assembly != StubAssembly && !IsSystem(t);
		static bool IsSystem(Type t) => t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace.StartsWith("Microsoft."));

		/// The element type of an array or List<>; null for any other type.
		internal static Type ElementType(Type t)
			=> t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		/// An array or List<> of collection type t holding the items in order.
		internal static object NewCollection(Type t, IList items)
		{
			var elem = ElementType(t);
			if (t.IsArray) { var arr = Array.CreateInstance(elem, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); return arr; }
			var list = (IList)Activator.CreateInstance(t);
			foreach (var item in items) list.Add(item);
			return list;
		}

		/// Types Unity's serializer handles (collections one level deep).
		internal static bool IsSerializableType(Type t, bool allowCollection = true)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			if (IsSystem(t) || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.ContainsGenericParameters) return false;
			return t.IsSerializable || t.Assembly == StubAssembly && t.IsValueType;
		}

		/// Unity-serialized fields of a game type (public or [SerializeField], not static/readonly/[NonSerialized]).
		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (serialized.TryGetValue(type, out var result)) return result;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && IsGameType(t) && !IsEngineBase(t); t = t.BaseType)
				foreach (var f in t.GetFields(Flags))
					if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType))
						list.Add(f);
			return serialized[type] = list.ToArray();
		}

		/// Fields Instantiate copies: the serialized ones of game types; of stand-in types every field but [NonSerialized] and delegates.
		static FieldInfo[] CopiedFields(Type type)
		{
			if (copied.TryGetValue(type, out var result)) return result;
			var list = new List<FieldInfo>(SerializedFields(type));
			for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
				if (t.Assembly == StubAssembly)
					foreach (var f in t.GetFields(Flags))
						if (!f.IsLiteral && !f.IsNotSerialized && !IsDelegateish(f.FieldType)) list.Add(f);
			return copied[type] = list.ToArray();
		}
		static bool IsDelegateish(Type t)
			=> typeof(Delegate).IsAssignableFrom(t) || t.IsArray && IsDelegateish(t.GetElementType())
			|| t.IsGenericType && t.GetGenericArguments().Any(a => typeof(Delegate).IsAssignableFrom(a));

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return RuntimeHelpers.GetUninitializedObject(t);
			return Activator.CreateInstance(t, true);
		}

		/// What Unity's serializer gives a fresh object: empty arrays/lists, "" strings, new [Serializable] classes.
		internal static void ApplyDefaults(object obj, int depth = 0)
		{
			if (obj == null || depth > 7) return;
			foreach (var f in SerializedFields(obj.GetType()))
			{
				var t = f.FieldType; var v = f.GetValue(obj);
				if (v != null && !t.IsValueType)
				{
					if (!typeof(Object).IsAssignableFrom(t) && !t.IsArray && !(v is IList) && t != typeof(string)) ApplyDefaults(v, depth + 1);
					continue;
				}
				if (t == typeof(string)) f.SetValue(obj, "");
				else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
				else if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum) continue;
				else if (t.IsValueType) { if (IsGameType(t)) { var boxed = f.GetValue(obj); ApplyDefaults(boxed, depth + 1); f.SetValue(obj, boxed); } }
				else { var inst = NewInstance(t); ApplyDefaults(inst, depth + 1); f.SetValue(obj, inst); }
			}
		}

		// ---- Instantiate ----
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in CopiedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				// A null plain-class value stays null in the copy; Unity's serializer cannot hold
				// null for a custom serializable class (without [SerializeReference]), so a null
				// field like this one comes back as a new instance there.
				case null: return null;
				case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
				case string _: return v;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
					return arr;
			}
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth));
				return list;
			}
			if (depth > 10 || IsSystem(t) || !(t.IsSerializable || t.Assembly == StubAssembly)) return v;
			// The copy keeps the value's runtime type, so a derived instance in a field of base
			// type stays derived. Unity's serializer, without [SerializeReference], stores such a
			// field as its declared type.
			var result = t.IsValueType ? v : NewInstance(t);  // v is a boxed copy already for structs
			CopyFields(v, result, map, depth + 1);
			return result;
		}
	}

	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var copy = (Object)Serializer.NewInstance(original.GetType());
				Serializer.CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			Engine.suspend++;
			GameObject root;
			try
			{
				root = CopyTree(go, map);
				foreach (var pair in map.ToList())
					if (pair.Key is Component c) Serializer.CopyFields(c, pair.Value, map);
				root.name = go.name + "(Clone)";
				root.transform.DetachRaw();
				root.transform.AttachRaw(parent);  // local values kept (instantiateInWorldSpace false)
			}
			finally { Engine.suspend--; }
			Engine.Sync(root);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			copy.activeSelfFlag = src.activeSelfFlag;
			map[src] = copy;
			foreach (var c in src.components)
			{
				if (c.destroyed) continue;
				var cc = c is Transform ? copy.transform : Engine.NewComponent(c.GetType(), copy);
				if (c is Behaviour b) ((Behaviour)cc).enabledRaw = b.enabled;
				map[c] = cc;
			}
			foreach (var child in src.transform.children.ToArray())
				CopyTree(child.gameObject, map).transform.AttachRaw(copy.transform);
			return copy;
		}
	}
}
