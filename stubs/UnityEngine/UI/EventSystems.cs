// Stand-in for UnityEngine.EventSystems (engine UI): the selection kept by EventSystem, event data and the pointer
// handler interfaces. No pointer input is simulated. EventSystem.current is the last enabled EventSystem; when a
// scene holds none, one is made on first use (every Unity UI scene carries one).
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;
		GameObject m_CurrentSelected;
		bool m_SelectionGuard;

		public static EventSystem current
		{
			get
			{
				if (s_Current == null) s_Current = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>();
				return s_Current;
			}
			set => s_Current = value;
		}
		public GameObject currentSelectedGameObject => m_CurrentSelected;
		public bool alreadySelecting => m_SelectionGuard;

		public void SetSelectedGameObject(GameObject selected)
		{
			if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
			m_SelectionGuard = true;
			m_CurrentSelected = selected;
			m_SelectionGuard = false;
		}

		void OnEnable() => s_Current = this;
		void OnDisable() { if (s_Current == this) s_Current = null; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}
