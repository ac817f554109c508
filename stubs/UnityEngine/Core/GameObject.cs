// Stand-in for UnityEngine.GameObject (engine): component list, active flags (lifecycle calls through Engine),
// GetComponent(s)(InChildren/InParent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool dontDestroyOnLoad;
		internal readonly bool isAsset = Engine.creatingAssets > 0;  // a prefab: outside the scene, never awake
		internal Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_transform = new RectTransform(); // every object here may carry UI, so each gets a RectTransform
			_transform._gameObject = this;
			this.components.Add(_transform);
			Engine.Register(this);
			foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy => !destroyed && activeSelfFlag && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			// A destroyed object is silently ignored here, whereas Unity throws
			// MissingReferenceException when a destroyed GameObject is used.
			if (destroyed || activeSelfFlag == value) return;
			activeSelfFlag = value;
			Engine.Sync(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError($"AddComponent: {type} is not a concrete Component"); return null; }
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(_transform is RectTransform)) return ReplaceTransform();
				return type.IsInstanceOfType(_transform) ? _transform : null;
			}
			var c = Engine.NewComponent(type, this);
			Serializer.ApplyDefaults(c);
			Engine.SyncComponent(c);
			return c;
		}

		RectTransform ReplaceTransform()
		{
			var old = _transform;
			var rt = new RectTransform { _gameObject = this };
			rt.TakeOver(old);
			_transform = rt;
			components[components.IndexOf(old)] = rt;
			old.destroyed = true;
			Engine.UpdateRoot(rt, old);
			return rt;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var result = new List<T>();
			CollectInChildren(this, includeInactive, result, true);
			return result.ToArray();
		}
		// As Unity: the object it is called on is always searched; includeInactive decides which children are.
		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result, bool root = false)
		{
			if (go.destroyed || !includeInactive && !root && !go.activeSelf) return;
			result.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
			foreach (var child in go._transform.children.ToArray()) CollectInChildren(child.gameObject, includeInactive, result);
		}
		public T GetComponentInParent<T>()
		{
			for (var t = _transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.components) if (!c.destroyed && c is T found) return found;
			return default;
		}

		// Destroying a GameObject destroys its children and components (OnDisable/OnDestroy first, as Unity does).
		internal override void DestroyNow()
		{
			if (destroyed) return;
			Engine.DestroyTree(this);
		}
	}
}
