// Stand-in for UnityEngine.Transform and RectTransform (engine): hierarchy (parent, children, sibling order) and the
// local values kept; world positions follow parents' positions and scales (rotation ignored: nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		[System.NonSerialized] Transform _parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Transform parent { get => _parent; set => SetParent(value, true); }
		internal Transform root => _parent == null ? this : _parent.root;

		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : Div(value - _parent.position, _parent.lossyScale);
		}
		internal Vector3 lossyScale => _parent == null ? localScale : Mul(_parent.lossyScale, localScale);
		internal Vector3 TransformPoint(Vector3 p) => position + Mul(lossyScale, p);
		static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent || destroyed) return;
			for (var t = p; t != null; t = t._parent) if (t == this) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
			Vector3 pos = position, scale = lossyScale;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			Engine.UpdateRoot(this);
			if (worldPositionStays) { position = pos; localScale = Div(scale, p == null ? Vector3.one : p.lossyScale); }
			Engine.Sync(gameObject);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		/// <summary>
		/// This is private in this stub, unlike Unity, where SetSiblingIndex is public. Roots are
		/// reordered through Engine.SetRootIndex. A child's index is clamped to its parent's child
		/// count.
		/// </summary>
		void SetSiblingIndex(int index)
		{
			if (_parent == null) { Engine.SetRootIndex(this, index); return; }
			_parent.children.Remove(this);
			_parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
		}

		// Used when a Transform is replaced by a RectTransform (AddComponent<RectTransform>, UI components).
		internal void TakeOver(Transform old)
		{
			localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
			_parent = old._parent;
			if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (var c in children) c._parent = this;
			old.children.Clear();
			old._parent = null;
		}

		// Used by the cloner and the data loader: attach without keeping world values or running lifecycle.
		internal void AttachRaw(Transform p) { _parent = p; p?.children.Add(this); Engine.UpdateRoot(this); }
		internal void DetachRaw() { _parent?.children.Remove(this); _parent = null; }
	}

	// anchoredPosition is the local position; the rect is sizeDelta around the pivot at the centre.
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchoredPosition
		{
			get => new Vector2(localPosition.x, localPosition.y);
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		/// <summary>
		/// An array with fewer than four elements throws IndexOutOfRangeException in this stub,
		/// while Unity logs an error and fills nothing.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
			corners[0] = TransformPoint(new Vector3(-w, -h, 0));
			corners[1] = TransformPoint(new Vector3(-w, h, 0));
			corners[2] = TransformPoint(new Vector3(w, h, 0));
			corners[3] = TransformPoint(new Vector3(w, -h, 0));
		}
	}
}
