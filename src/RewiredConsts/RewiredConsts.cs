/*
 * Holds integer ids for input actions, for their one category and for players, so code can pass a
 * named constant wherever an action, category or player id is expected instead of a bare number.
 * Each action and player constant carries a Rewired attribute with a friendly name, plus the
 * category name for actions. Since each value is a plain const int, renumbering one changes the id
 * that every caller passes.
 */
namespace RewiredConsts {
	/// <summary>
	/// The action ids run from 0 to 11 with no gaps, and every one is tagged with the Default
	/// category.
	/// </summary>
	public static class Action {
		// Default
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuBack")]
		public const int MenuBack = 0;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuConfirm")]
		public const int MenuConfirm = 1;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuUp")]
		public const int MenuUp = 2;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuDown")]
		public const int MenuDown = 3;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuLeft")]
		public const int MenuLeft = 4;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuRight")]
		public const int MenuRight = 5;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Pause")]
		public const int Pause = 6;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ChangeUser")]
		public const int ChangeUser = 7;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ToggleHideRoomCode")]
		public const int ToggleHideRoomCode = 8;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ShowDebugConsole")]
		public const int ShowDebugConsole = 9;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ClearDebugConsole")]
		public const int ClearDebugConsole = 10;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Skip")]
		public const int Skip = 11;
	}
	/// <summary>
	/// Only one category exists, and id 0 is the Default name used on each action above.
	/// </summary>
	public static class Category {
		// Default
		public const int Default = 0;
	}
	/// <summary>
	/// Player ids 0 to 7 are sequential, and System is set far apart at 9999999 so it cannot
	/// collide with them.
	/// </summary>
	public static class Player {
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
		public const int System = 9999999;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
		public const int Player0 = 0;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player1")]
		public const int Player1 = 1;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player2")]
		public const int Player2 = 2;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player3")]
		public const int Player3 = 3;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player4")]
		public const int Player4 = 4;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player5")]
		public const int Player5 = 5;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player6")]
		public const int Player6 = 6;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player7")]
		public const int Player7 = 7;
	}
}
