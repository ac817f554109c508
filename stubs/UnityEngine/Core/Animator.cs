// Stand-in for UnityEngine.Animator (engine): no curves; each trigger/state listed in the data ("Name=seconds:Ev1,Ev2")
// plays a clip of that length on scaled time (times speed) while the Animator is enabled and active, then calls the
// clip's animation events by name on the object's components. A trigger the data doesn't list does nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		internal sealed class Clip { public float length; public string[] events; }

		internal Dictionary<string, Clip> clips = new Dictionary<string, Clip>();
		[NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		[NonSerialized] readonly HashSet<string> warned = new HashSet<string>();
		[NonSerialized] string pending;
		[NonSerialized] Clip playing;
		[NonSerialized] float elapsed;

		public float speed { get; set; } = 1f;

		internal void AddClip(string name, float length, string[] events) => clips[name] = new Clip { length = length, events = events };

		public void SetTrigger(string name)
		{
			if (clips.ContainsKey(name)) pending = name;
			else if (warned.Add(name)) Debug.Log($"Animator on '{this.name}': no clip for trigger '{name}', nothing plays");
		}

		public void SetBool(string name, bool value)
		{
			bools.TryGetValue(name, out var old);
			bools[name] = value;
			if (value && !old && clips.ContainsKey(name)) pending = name;
		}

		void Update()
		{
			if (pending != null) { playing = clips[pending]; elapsed = 0; pending = null; }
			if (playing == null) return;
			elapsed += Time.deltaTime * speed;
			if (elapsed + 1e-4f < playing.length) return;
			var clip = playing;
			playing = null;
			foreach (var ev in clip.events) FireEvent(ev);
		}

		// A disabled Animator goes back to its default state and parameters, as Unity's does.
		void OnDisable() { playing = null; pending = null; elapsed = 0; bools.Clear(); }

		void FireEvent(string method)
		{
			foreach (var c in gameObject.GetComponents<Component>())
			{
				if (c == this || c.destroyed) continue;
				for (var t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				{
					var m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
						x => x.Name == method && x.GetParameters().Length <= 1);
					if (m == null) continue;
					var ps = m.GetParameters();
					try { m.Invoke(c, ps.Length == 0 ? null : new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
					break;
				}
			}
		}
	}
}
