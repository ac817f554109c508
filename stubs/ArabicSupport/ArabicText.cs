// Stand-in for the ArabicSupport plug-in: its ArabicText component (global namespace) whose FixTextForUI puts its Text
// into the UI Text beside it, passed through as it is (no glyph shaping or right-to-left reordering); and the
// ArabicSupport.Other namespace, which the game imports without using anything from it.
public class ArabicText : UnityEngine.MonoBehaviour
{
	public string Text;

	public void FixTextForUI()
	{
		var label = GetComponent<UnityEngine.UI.Text>();
		if (label != null) label.text = Text;
	}
}

namespace ArabicSupport.Other
{
	internal static class Placeholder { }
}
