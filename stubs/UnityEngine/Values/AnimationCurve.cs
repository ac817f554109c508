// Stand-in for UnityEngine.AnimationCurve/Keyframe (engine): keys with tangents, Hermite evaluation as Unity does,
// clamped outside the keys; a curve without keys evaluates to 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{ this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		readonly List<Keyframe> _keys = new List<Keyframe>();
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get => _keys.ToArray();
			set { _keys.Clear(); if (value != null) _keys.AddRange(value); _keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}
		public int length => _keys.Count;

		public float Evaluate(float time)
		{
			int n = _keys.Count;
			if (n == 0) return 0f;
			// Outside the keys the end values are held, like Unity's default clamp wrap mode. This
			// stub has no preWrapMode or postWrapMode to change that.
			if (n == 1 || time <= _keys[0].time) return _keys[0].value;
			if (time >= _keys[n - 1].time) return _keys[n - 1].value;
			int i = 1;
			while (_keys[i].time < time) i++;
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * k0.outTangent * dt
				+ (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
		}
	}
}
