// Stand-in for UnityEngine.Input/KeyCode (engine): no devices; keys are fed from outside.
// Input.Press(key) / Input.PressButton(name) make the key / virtual button down until the end of the next frame
// (GetKeyDown and GetButtonDown/GetButton true during exactly one frame);
// the engine loop calls Input.EndFrame() after LateUpdate. mousePosition is set from outside.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
		static readonly HashSet<string> _buttons = new HashSet<string>();
		public static Vector3 mousePosition { get; set; }
		public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
		public static bool GetButtonDown(string buttonName) => _buttons.Contains(buttonName);
		public static bool GetButton(string buttonName) => _buttons.Contains(buttonName);
		public static void Press(KeyCode key) { _down.Add(key); }
		public static void PressButton(string buttonName) { _buttons.Add(buttonName); }
		public static void EndFrame() { _down.Clear(); _buttons.Clear(); }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
		JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
	}
}
