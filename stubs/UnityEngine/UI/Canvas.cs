// Stand-in for UnityEngine.Canvas (engine UI): holds the camera it is bound to; enabled comes from Behaviour.
// Nothing is drawn.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}
}
