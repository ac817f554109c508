// The stand-in engine's frame loop (no Unity counterpart): world registry, lifecycle calls by name (Lifecycle),
// simulated time with a fixed step, deferred destruction and scene changes. Driven by player/ and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameTime = 1f / 30f;
		public static bool QuitRequested { get; set; }
		/// Name of the scene loaded last (its file name without .scene).
		public static string ActiveScene { get; internal set; }
		public static string LastOpenedURL { get; internal set; }

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Transform> roots = new List<Transform>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Object> destroyQueue = new List<Object>();
		internal static int suspend, creatingAssets;
		static bool quitCalled;

		// ---- driving ----
		public static void Reset()
		{
			foreach (var t in roots.ToArray()) if (!t.destroyed) t.gameObject.DestroyNow();  // OnDisable/OnDestroy run, as on quit
			foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			objects.Clear(); roots.Clear(); components.Clear(); destroyQueue.Clear();
			Coroutines.Reset(); Time.Reset(); SceneManager.Reset(); Resources.Reset(); PlayerPrefs.Reload(); ActiveScene = null;
			Input.EndFrame(); Rewired.ReInput.EndFrame(); Photon.Realtime.PhotonServer.Reset();  // other stand-ins' state
			suspend = 0; QuitRequested = false; quitCalled = false; LastOpenedURL = null;
		}

		/// Fresh world, then the scene (null = build index 0) loaded at once.
		public static void Start(string sceneOrNull)
		{
			Reset();
			if (sceneOrNull == null) SceneManager.LoadNow(0);
			else LoadScene(sceneOrNull);
		}

		/// Replaces the scene at once (objects not marked DontDestroyOnLoad go).
		public static void LoadScene(string nameOrPath) => SceneManager.LoadNow(nameOrPath);

		/// One frame: Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destruction, scene change.
		public static void Step()
		{
			DestroyDue();  // what was destroyed between frames (by the player or a test)
			Time.Tick(FrameTime);
			Coroutines.Tick(Coroutines.Phase.Fixed);
			foreach (var c in Snapshot("Start"))
				if (c.enabledState && !c.started) { c.started = true; Lifecycle.Start(c); }
			// Only components enabled when the pass begins get this frame's Update.
			foreach (var c in Snapshot("Update").Where(c => c.enabledState && c.started).ToList()) if (c.enabledState) Lifecycle.Call(c, "Update");
			Coroutines.Tick(Coroutines.Phase.Update);
			DestroyDue();
			foreach (var c in Snapshot("LateUpdate")) if (c.enabledState && c.started) Lifecycle.Call(c, "LateUpdate");
			Coroutines.Tick(Coroutines.Phase.EndOfFrame);
			DestroyDue();
			SceneManager.ProcessPending();
			Input.EndFrame(); Rewired.ReInput.EndFrame();  // presses last one frame
			components.RemoveAll(c => c.destroyed);
			if (QuitRequested) Quit();
		}

		/// OnApplicationQuit on every live component, once, as Unity does when the player quits.
		public static void Quit()
		{
			if (quitCalled) return;
			quitCalled = true;
			foreach (var c in components.ToArray()) if (!c.destroyed) Lifecycle.Call(c, "OnApplicationQuit");
		}

		// Start needs every enabled component not yet started (Update-less ones too); the others only those with the method.
		static List<Component> Snapshot(string method)
			=> components.Where(c => !c.destroyed && (method == "Start" ? !c.started : Lifecycle.Has(c.GetType(), method))).ToList();

		/// Frames until that much unscaled time has passed.
		public static void Advance(float seconds)
		{
			float end = Time.unscaledTime + seconds - FrameTime * 0.01f;
			do Step(); while (Time.unscaledTime < end);
		}

		/// Frames until cond() holds (checked before each frame) or maxSeconds of unscaled time pass; returns cond's last value.
		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!cond())
			{
				if (Time.unscaledTime >= end) return false;
				Step();
			}
			return true;
		}

		// ---- finding ----
		public static IEnumerable<GameObject> RootObjects => roots.Where(t => !t.destroyed).Select(t => t.gameObject).ToList();
		public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed).ToList();
		/// Live components of type T (interfaces too), inactive ones included unless told otherwise.
		public static List<T> FindAll<T>(bool includeInactive = true)
			=> components.Where(c => !c.destroyed && (includeInactive || c.gameObject.activeInHierarchy)).OfType<T>().ToList();
		public static GameObject Find(string name, bool includeInactive = true)
			=> objects.FirstOrDefault(o => !o.destroyed && o.name == name && (includeInactive || o.activeInHierarchy));

		internal static IEnumerable<Object> FindActive(Type type, bool includeInactive = false)
		{
			if (type == typeof(GameObject)) return objects.Where(o => !o.destroyed && (includeInactive || o.activeInHierarchy)).ToList();
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy)).ToList();
		}

		// ---- registry ----
		internal static void Register(GameObject go) { if (!go.isAsset) { objects.Add(go); roots.Add(go.transform); } }
		internal static void UpdateRoot(Transform t, Transform old = null)
		{
			if (t.gameObject.isAsset) return;
			if (old != null) { int i = roots.IndexOf(old); if (i >= 0) roots[i] = t; }
			if (t.parent == null && !t.destroyed) { if (!roots.Contains(t)) roots.Add(t); }
			else roots.Remove(t);
		}
		internal static void SetRootIndex(Transform t, int index)
		{
			roots.Remove(t);
			roots.Insert(Math.Clamp(index, 0, roots.Count), t);
		}

		internal static Component NewComponent(Type type, GameObject go)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = go;
			go.components.Add(c);
			if (!go.isAsset) components.Add(c);
			return c;
		}

		// ---- lifecycle ----
		/// Brings every component under go in line with its active/enabled state (Awake, OnEnable, OnDisable).
		internal static void Sync(GameObject go)
		{
			if (suspend > 0 || go.destroyed) return;
			foreach (var c in go.components.ToArray()) SyncComponent(c);
			foreach (var child in go.transform.children.ToArray()) Sync(child.gameObject);
		}

		internal static void SyncComponent(Component c)
		{
			if (suspend > 0 || c.destroyed || c.gameObject == null || c.gameObject.destroyed || c.gameObject.isAsset) return;
			if (c.gameObject.activeInHierarchy)
			{
				if (!c.awoken)
				{
					c.awoken = true;
					Lifecycle.Call(c, "Awake");
					if (c.destroyed || !c.gameObject.activeInHierarchy) return;
				}
				if (c.IsEnabled && !c.enabledState) { c.enabledState = true; Lifecycle.Call(c, "OnEnable"); }
				else if (!c.IsEnabled && c.enabledState) { c.enabledState = false; Lifecycle.Call(c, "OnDisable"); }
			}
			else
			{
				if (c.enabledState) { c.enabledState = false; Lifecycle.Call(c, "OnDisable"); }
				if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
			}
		}

		// ---- destruction ----
		internal static void QueueDestroy(Object obj) => destroyQueue.Add(obj);

		static void DestroyDue()
		{
			while (destroyQueue.Count > 0)
			{
				var obj = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				if (obj) obj.DestroyNow();
			}
		}

		internal static void DestroyTree(GameObject go)
		{
			var all = new List<GameObject>();
			Collect(go, all);
			foreach (var o in all) o.destroyed = true;  // further Destroy calls on them are no-ops ...
			foreach (var o in all) foreach (var c in o.components.ToArray()) c.destroyed = true;
			foreach (var o in all) foreach (var c in o.components.ToArray())
			{
				c.destroyed = false; o.destroyed = false;  // ... but during OnDisable/OnDestroy they still look alive, as in Unity
				if (c.enabledState) { c.enabledState = false; Lifecycle.Call(c, "OnDisable"); }
				if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
				if (c.awoken) Lifecycle.Call(c, "OnDestroy");
				c.destroyed = true; o.destroyed = true;
			}
			go.transform.DetachRaw();
			foreach (var o in all) { objects.Remove(o); roots.Remove(o.transform); }
		}
		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var child in go.transform.children) Collect(child.gameObject, all);
		}

		internal static void DestroyComponent(Component c)
		{
			c.destroyed = true;
			c.destroyed = false;
			if (c.enabledState) { c.enabledState = false; Lifecycle.Call(c, "OnDisable"); }
			if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
			if (c.awoken) Lifecycle.Call(c, "OnDestroy");
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		/// Scene change: every root not marked DontDestroyOnLoad goes.
		internal static void DestroySceneObjects()
		{
			foreach (var t in roots.ToArray())
				if (!t.destroyed && !t.gameObject.dontDestroyOnLoad) t.gameObject.DestroyNow();
			destroyQueue.RemoveAll(d => !d);
		}
	}
}
