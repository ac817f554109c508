// Stand-in for the Rewired input plug-in (ReInput, Player, Controller, templates): a device fed by the host's typed
// commands. ReInput.Press(actionId) holds that action down for exactly the next frame; the engine loop calls
// ReInput.EndFrame() after each frame to release it.
using System.Collections.Generic;

namespace Rewired
{
	public static class ReInput
	{
		static readonly Dictionary<int, HashSet<int>> down = new Dictionary<int, HashSet<int>>();

		public static readonly PlayerHelper players = new PlayerHelper();

		/// <summary>Presses an action (an id of RewiredConsts.Action) on a player's device for the coming frame.</summary>
		public static void Press(int actionId, int playerId = 0)
		{
			if (!down.TryGetValue(playerId, out var set)) down[playerId] = set = new HashSet<int>();
			set.Add(actionId);
		}

		/// <summary>Called by the engine loop once each frame has run: the actions pressed for it are released.</summary>
		public static void EndFrame() => down.Clear();

		internal static bool IsDown(int playerId, int actionId) => down.TryGetValue(playerId, out var set) && set.Contains(actionId);
		internal static bool AnyDown(int playerId) => down.TryGetValue(playerId, out var set) && set.Count > 0;

		public class PlayerHelper
		{
			readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

			public Player GetPlayer(int playerId)
			{
				if (!byId.TryGetValue(playerId, out var p)) byId[playerId] = p = new Player(playerId);
				return p;
			}
		}
	}

	public class Player
	{
		readonly int id;
		public readonly ControllerHelper controllers;

		internal Player(int id)
		{
			this.id = id;
			controllers = new ControllerHelper(new Controller(id));
		}

		// A press lasts one frame: it is down, held and (as the device lets go at once) not yet up during that frame.
		public bool GetButtonDown(int actionId) => ReInput.IsDown(id, actionId);
		public bool GetButton(int actionId) => ReInput.IsDown(id, actionId);

		public class ControllerHelper
		{
			readonly List<Controller> list;
			internal ControllerHelper(Controller device) { list = new List<Controller> { device }; }
			public IEnumerable<Controller> Controllers => list;
		}
	}

	public class Controller
	{
		readonly int playerId;
		internal Controller(int playerId) { this.playerId = playerId; }
		public bool GetAnyButton() => ReInput.AnyDown(playerId);
	}

	public interface IControllerTemplate { }
	public interface IControllerTemplateAxis { }
}

namespace Rewired.Dev
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class ActionIdFieldInfoAttribute : System.Attribute
	{
		public string categoryName;
		public string friendlyName;
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class PlayerIdFieldInfoAttribute : System.Attribute
	{
		public string friendlyName;
	}
}
