// Stand-in for Unity's coroutine machinery (engine): YieldInstruction and its kinds, CustomYieldInstruction,
// Coroutine, AsyncOperation, and the scheduler the frame loop drives (nested IEnumerators run as one stack).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float waitTime;
		float _until = -1;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (_until < 0) _until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup + 1e-4f < _until) return true;
				_until = -1;
				return false;
			}
		}
	}
	// Subclasses (web requests) finish it with SetDone(); a coroutine yielding it waits until isDone.
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Only isDone exists here; Unity's AsyncOperation also has progress and a completed event.
		/// </summary>
		public bool isDone { get; private set; }
		internal void SetDone() => isDone = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal int readyFrame;
		internal Coroutines.Phase phase;
		internal float resumeAt;
		internal bool done;
	}

	internal static class Coroutines
	{
		internal enum Phase { Fixed, Update, EndOfFrame }
		static readonly List<Coroutine> running = new List<Coroutine>();
		static Phase current = Phase.Update;

		internal static void Reset() => running.Clear();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			var stopped = running.FindAll(c => ReferenceEquals(c.owner, owner));
			foreach (var c in stopped) { c.done = true; running.Remove(c); }
			foreach (var c in stopped) ResumeWaiters(c);
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			running.Remove(c);
			ResumeWaiters(c);
		}

		// Parents waiting on a finished coroutine go on in the same frame.
		static void ResumeWaiters(Coroutine c)
		{
			foreach (var w in running.ToArray())
				if (!w.done && w.waitFor == c)
				{
					if (w.owner == null || !w.owner.gameObject.activeInHierarchy) Finish(w);
					else Advance(w);
				}
		}

		static void Advance(Coroutine c)
		{
			c.waitFor = null;
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				if (y is Coroutine other && other.done) continue;
				if (y is AsyncOperation op && op.isDone) continue;
				c.waitFor = y;
				c.phase = y is WaitForEndOfFrame ? Phase.EndOfFrame : y is WaitForFixedUpdate ? Phase.Fixed : Phase.Update;
				c.readyFrame = Time.frameCount + (c.phase == Phase.EndOfFrame && current != Phase.EndOfFrame ? 0 : 1);
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			if (c.phase != phase || Time.frameCount < c.readyFrame) return false;
			switch (c.waitFor)
			{
				case WaitForSeconds _: return Time.time + 1e-4f >= c.resumeAt;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		internal static void Tick(Phase phase)
		{
			current = phase;
			foreach (var c in running.ToArray())
			{
				if (c.done) continue;
				if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (Ready(c, phase)) Advance(c);
			}
			current = Phase.Update;
		}
	}
}
