// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (engine): lifecycle state kept for the frame loop
// (Engine calls Awake/OnEnable/Start/Update/... by name), enabled → OnEnable/OnDisable, coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Lifecycle flags are kept for the engine's frame loop; a Behaviour's enabled setter passes
	/// each real change to Engine.SyncComponent once attached, and destroying a Transform only logs
	/// an error, as Unity does.
	/// </summary>
	public class Component : Object
	{
		internal GameObject _gameObject;
		internal bool awoken, enabledState, started;

		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;
		public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
		internal virtual bool IsEnabled => true;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (this is Transform) { Debug.LogError("Can't destroy Transform component; destroy the GameObject instead."); return; }
			Engine.DestroyComponent(this);
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set { if (_enabled == value) return; _enabled = value; if (_gameObject != null) Engine.SyncComponent(this); }
		}
		internal override bool IsEnabled => _enabled;
		internal bool enabledRaw { set => _enabled = value; }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}
		public void StopAllCoroutines() => Coroutines.StopAll(this);
	}
}
