// Stand-in for Rewired's ReInput (Rewired input system not in this repository). No controller exists until one is added here.
using System;
using System.Collections.Generic;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2,
		Custom = 20
	}

	public class ControllerStatusChangedEventArgs : EventArgs
	{
		public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
		{
			this.name = name;
			this.controllerId = controllerId;
			this.controllerType = controllerType;
		}

		public string name { get; private set; }

		public int controllerId { get; private set; }

		public ControllerType controllerType { get; private set; }
	}

	/// <summary>
	/// The input system: its players and controllers. Joysticks come only from ReInput.controllers.AddJoystick
	/// (the stand-in's way to plug one in) and go with RemoveJoystick.
	/// </summary>
	public static class ReInput
	{
		public const int SystemPlayerId = 9999999;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		static readonly PlayerHelper s_Players = new PlayerHelper();
		static readonly ControllerHelper s_Controllers = new ControllerHelper();
		static readonly ConfigHelper s_Configuration = new ConfigHelper();

		public static bool isReady
		{
			get { return true; }
		}

		public static PlayerHelper players
		{
			get { return s_Players; }
		}

		public static ControllerHelper controllers
		{
			get { return s_Controllers; }
		}

		public static ConfigHelper configuration
		{
			get { return s_Configuration; }
		}

		/// <summary>Starts the input system over: calibrations go back to their defaults and joysticks are assigned again.</summary>
		public static void Reset()
		{
			foreach (Player p in s_Players.AllPlayers)
				p.controllers.ClearAllControllers();
			foreach (Joystick j in s_Controllers.Joysticks)
			{
				j.calibrationMap.Reset();
				s_Controllers.AutoAssign(j);
			}
		}

		public sealed class PlayerHelper
		{
			readonly List<Player> players = new List<Player>();
			readonly List<Player> allPlayers = new List<Player>();

			internal PlayerHelper()
			{
				Player player = new Player(0, "Player0");
				players.Add(player);
				allPlayers.Add(player);
				SystemPlayer = new Player(SystemPlayerId, "SYSTEM");
				allPlayers.Add(SystemPlayer);
			}

			public Player SystemPlayer { get; private set; }

			public IList<Player> Players
			{
				get { return players.AsReadOnly(); }
			}

			public IList<Player> AllPlayers
			{
				get { return allPlayers.AsReadOnly(); }
			}

			public Player GetPlayer(int playerId)
			{
				foreach (Player p in allPlayers)
					if (p.id == playerId)
						return p;
				return null;
			}
		}

		public sealed class ControllerHelper
		{
			readonly List<Joystick> joysticks = new List<Joystick>();
			int nextJoystickId;

			internal ControllerHelper()
			{
			}

			public IList<Joystick> Joysticks
			{
				get { return joysticks.AsReadOnly(); }
			}

			/// <summary>Plugs in a joystick: it is given to the first player without one, then ControllerConnectedEvent is raised.</summary>
			public Joystick AddJoystick(string name, int axisCount, int buttonCount)
			{
				Joystick joystick = new Joystick(nextJoystickId++, name, axisCount, buttonCount);
				joysticks.Add(joystick);
				AutoAssign(joystick);
				if (ControllerConnectedEvent != null)
					ControllerConnectedEvent(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
				return joystick;
			}

			/// <summary>Unplugs the joystick: ControllerPreDisconnectEvent while it is still there, then ControllerDisconnectedEvent.</summary>
			public void RemoveJoystick(Joystick joystick)
			{
				if (joystick == null || !joysticks.Contains(joystick))
					return;
				ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick);
				if (ControllerPreDisconnectEvent != null)
					ControllerPreDisconnectEvent(args);
				foreach (Player p in s_Players.AllPlayers)
					p.controllers.RemoveController(joystick);
				joysticks.Remove(joystick);
				if (ControllerDisconnectedEvent != null)
					ControllerDisconnectedEvent(args);
			}

			internal void AutoAssign(Joystick joystick)
			{
				foreach (Player p in s_Players.Players)
				{
					if (p.controllers.joystickCount == 0)
					{
						p.controllers.AddController(joystick, true);
						return;
					}
				}
			}
		}

		public sealed class ConfigHelper
		{
			internal ConfigHelper()
			{
			}

			public Platforms.WindowsStandalonePrimaryInputSource windowsStandalonePrimaryInputSource { get; set; }
		}
	}
}

namespace Rewired.Platforms
{
	public enum WindowsStandalonePrimaryInputSource
	{
		RawInput = 0,
		DirectInput = 1,
		XInput = 2
	}
}

namespace Rewired.Dev
{
	/// <summary>Marks a generated action id constant with its category and name.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ActionIdFieldInfoAttribute : Attribute
	{
		public string categoryName { get; set; }

		public string friendlyName { get; set; }
	}
}
