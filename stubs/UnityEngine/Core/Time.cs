// Stand-in for UnityEngine.Time (engine): simulated time driven by Engine.Step with a fixed frame step.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// This is simulated time like the rest, unlike Unity's, which reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static int frameCount { get; internal set; }
		static float _timeScale = 1f;
		public static float timeScale { get => _timeScale; set => _timeScale = value < 0 ? 0 : value; }

		internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; frameCount = 0; _timeScale = 1f; }
		internal static void Tick(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * _timeScale;
			unscaledTime += step;
			time += deltaTime;
		}
	}
}
