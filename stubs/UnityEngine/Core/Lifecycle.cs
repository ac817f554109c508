// Part of the stand-in engine (no Unity counterpart): finds the messages Unity sends (Awake, Start, Update, ...) by
// name on a type and its bases, any visibility, cached; calls them and logs exceptions as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
				foreach (var candidate in t.GetMethods(Flags))
					if (candidate.Name == name && candidate.GetParameters().Length == 0 && !candidate.IsAbstract) { m = candidate; break; }
			return cache[(type, name)] = m;
		}
		internal static bool Has(Type type, string name) => Find(type, name) != null;

		internal static object Call(object target, string name)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		// Start may be a coroutine.
		internal static void Start(Component c)
		{
			if (Call(c, "Start") is IEnumerator routine && c is MonoBehaviour mb && !c.destroyed && c.gameObject.activeInHierarchy)
				mb.StartCoroutine(routine);
		}
	}
}
