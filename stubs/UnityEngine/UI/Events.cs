// Stand-in for UnityEngine.Events (engine): UnityEvent / UnityAction. Listeners added in code are kept and invoked;
// the runtime listener list is not serialized (Instantiate gives the copy an empty one, as Unity does).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] List<Delegate> m_Calls;
		List<Delegate> Calls => m_Calls ??= new List<Delegate>();
		protected void Add(Delegate call) { if (call != null) Calls.Add(call); }
		protected void Remove(Delegate call) => Calls.RemoveAll(c => c.Equals(call));
		// A snapshot, so listeners added or removed while invoking take effect on the next Invoke.
		protected Delegate[] Snapshot() => Calls.ToArray();
		// Persistent calls, as scene/prefab data sets them (DataLoader: `onClick=Type.Method`): a target and its public
		// argument-less method; serialized, so Instantiate copies them with the target remapped. Invoked before the others.
		[SerializeField] List<Object> m_Targets = new List<Object>();
		[SerializeField] List<string> m_Methods = new List<string>();
		internal void AddPersistentCall(Object target, string method) { m_Targets.Add(target); m_Methods.Add(method); }
		protected void InvokePersistent() { for (int i = 0; i < m_Targets.Count; i++) if (m_Targets[i]) m_Targets[i].GetType().GetMethod(m_Methods[i], Type.EmptyTypes).Invoke(m_Targets[i], null); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { InvokePersistent(); foreach (UnityAction c in Snapshot()) c(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Snapshot()) c(arg0); }
	}
}
