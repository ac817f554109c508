// Stand-in for UnityEngine.ScriptableObject (engine): a data object; CreateInstance applies serializer defaults
// and calls Awake/OnEnable as Unity does.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.ApplyDefaults(so);
			Lifecycle.Call(so, "Awake");
			Lifecycle.Call(so, "OnEnable");
			return so;
		}
	}
}
