// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Toggle, legacy InputField): values kept, selection
// goes to the EventSystem, events fire their listeners. No pointer or keyboard input of its own: a press is an
// onClick.Invoke() by whoever drives the UI.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white };
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

		public virtual void Select()
		{
			var es = EventSystem.current;
			if (es == null || es.alreadySelecting) return;
			es.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => m_IsOn;
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable
	{
		[SerializeField] protected string m_Text = "";
		public string text { get => m_Text; set => m_Text = value ?? ""; }
	}
}
