// Stand-in for UnityEngine.Mathf and UnityEngine.Random (engine): float math as Unity defines it; one System.Random.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static readonly float Epsilon = float.Epsilon;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int v) => Math.Abs(v);
		public static float Log10(float f) => MathF.Log10(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
	}

	public static class Random
	{
		/// <summary>
		/// Unity's Random has InitState and state for reseeding and repeating a sequence. This stub
		/// makes one System.Random with no way to reseed it, so its sequences cannot be replayed.
		/// </summary>
		static System.Random _rng = new System.Random();
		// [0, 1], both ends included.
		public static float value => (float)(_rng.Next(0, 16777217) / 16777216.0);
		// Min included, max included.
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
		// Min included, max excluded; equal bounds give min; reversed bounds give (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			return minInclusive < maxExclusive ? _rng.Next(minInclusive, maxExclusive) : _rng.Next(maxExclusive + 1, minInclusive + 1);
		}
	}
}
