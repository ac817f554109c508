// Stand-in for UnityEngine.Camera (engine): values kept, nothing rendered; main = the first enabled active camera
// (no tags here); WorldToScreenPoint as an orthographic projection onto Screen.
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed class Camera : Behaviour
	{
		public float depth { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public static Camera main => Engine.FindAll<Camera>(false).FirstOrDefault(c => c.enabled);

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float w = Screen.width * rect.width, h = Screen.height * rect.height;
			var local = position - transform.position;
			float half = orthographicSize <= 0 ? 1 : orthographicSize;
			return new Vector3(Screen.width * rect.x + w / 2 + local.x / half * h / 2, Screen.height * rect.y + h / 2 + local.y / half * h / 2, local.z);
		}
	}
}
