// Stand-in for Rewired's Player, controllers, calibration and controller maps (Rewired not in this repository).
using System;
using System.Collections.Generic;

namespace Rewired
{
	/// <summary>A player of the input system with the controllers assigned to it and their maps.</summary>
	public class Player
	{
		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper(this);
		}

		public int id { get; private set; }

		public string name { get; private set; }

		public ControllerHelper controllers { get; private set; }

		public sealed class ControllerHelper
		{
			readonly Player player;
			readonly List<Joystick> joysticks = new List<Joystick>();

			internal ControllerHelper(Player player)
			{
				this.player = player;
				maps = new MapHelper();
			}

			public MapHelper maps { get; private set; }

			public int joystickCount
			{
				get { return joysticks.Count; }
			}

			public IList<Joystick> Joysticks
			{
				get { return joysticks.AsReadOnly(); }
			}

			/// <summary>Assigns the controller; with removeFromOtherPlayers it is taken away from every other player first.</summary>
			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				// Only a Joystick is assigned and any other Controller is silently ignored,
				// whereas Rewired also assigns keyboards, mice and custom controllers to players.
				Joystick joystick = controller as Joystick;
				if (joystick == null || joysticks.Contains(joystick))
					return;
				if (removeFromOtherPlayers)
					foreach (Player p in ReInput.players.AllPlayers)
						if (p != player)
							p.controllers.RemoveController(joystick);
				joysticks.Add(joystick);
			}

			public void RemoveController(Controller controller)
			{
				Joystick joystick = controller as Joystick;
				if (joystick == null)
					return;
				joysticks.Remove(joystick);
				maps.RemoveMaps(ControllerType.Joystick, joystick.id);
			}

			public void ClearAllControllers()
			{
				foreach (Joystick j in joysticks)
					maps.RemoveMaps(ControllerType.Joystick, j.id);
				joysticks.Clear();
			}

			public sealed class MapHelper
			{
				readonly List<ControllerMap> maps = new List<ControllerMap>();
				int nextMapId;

				internal MapHelper()
				{
				}

				public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId)
				{
					foreach (ControllerMap m in maps)
						if (m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId)
							return m;
					return null;
				}

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
				{
					foreach (ControllerMap m in maps)
						if (m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId)
							return m;
					return null;
				}

				/// <summary>Adds a map with no bindings, unless one of that category and layout is already there.</summary>
				public bool AddEmptyMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
				{
					if (GetMap(controllerType, controllerId, categoryId, layoutId) != null)
						return false;
					maps.Add(new ControllerMap(nextMapId++, controllerType, controllerId, categoryId, layoutId));
					return true;
				}

				internal void RemoveMaps(ControllerType controllerType, int controllerId)
				{
					maps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId);
				}
			}
		}
	}

	/// <summary>The bindings of one controller for one category and layout.</summary>
	public class ControllerMap
	{
		internal ControllerMap(int id, ControllerType controllerType, int controllerId, int categoryId, int layoutId)
		{
			this.id = id;
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
		}

		public int id { get; private set; }

		public ControllerType controllerType { get; private set; }

		public int controllerId { get; private set; }

		public int categoryId { get; private set; }

		public int layoutId { get; private set; }
	}

	public abstract class Controller
	{
		readonly Button[] buttons;

		internal Controller(int id, string name, ControllerType type, int buttonCount)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			buttons = new Button[buttonCount];
			for (int i = 0; i < buttonCount; i++)
				buttons[i] = new Button("Button " + (i + 1));
		}

		public int id { get; private set; }

		public string name { get; private set; }

		/// <summary>
		/// Gives the name here, while in Rewired this is a separate string identifying the device
		/// hardware.
		/// </summary>
		public string hardwareIdentifier
		{
			get { return name; }
		}

		public ControllerType type { get; private set; }

		public int buttonCount
		{
			get { return buttons.Length; }
		}

		public IList<Button> Buttons
		{
			get { return Array.AsReadOnly(buttons); }
		}

		public bool GetButton(int index)
		{
			return buttons[index].value;
		}

		/// <summary>Stand-in: presses or releases a button of the device.</summary>
		public void SetButton(int index, bool pressed)
		{
			buttons[index].value = pressed;
		}

		public class Element
		{
			internal Element(string name)
			{
				this.name = name;
			}

			public string name { get; private set; }
		}

		public class Button : Element
		{
			internal Button(string name) : base(name)
			{
			}

			public bool value { get; internal set; }
		}

		public class Axis : Element
		{
			readonly AxisCalibration calibration;

			internal Axis(string name, AxisCalibration calibration) : base(name)
			{
				this.calibration = calibration;
			}

			public float valueRaw { get; internal set; }

			/// <summary>The raw value through the axis calibration.</summary>
			public float value
			{
				get { return calibration.Apply(valueRaw); }
			}
		}
	}

	public abstract class ControllerWithAxes : Controller
	{
		readonly Axis[] axes;

		internal ControllerWithAxes(int id, string name, ControllerType type, int axisCount, int buttonCount) : base(id, name, type, buttonCount)
		{
			calibrationMap = new CalibrationMap(axisCount);
			axes = new Axis[axisCount];
			for (int i = 0; i < axisCount; i++)
				axes[i] = new Axis("Axis " + (i + 1), calibrationMap.Axes[i]);
		}

		public CalibrationMap calibrationMap { get; private set; }

		public int axisCount
		{
			get { return axes.Length; }
		}

		public IList<Axis> Axes
		{
			get { return Array.AsReadOnly(axes); }
		}

		/// <summary>Stand-in: sets what the device reports on an axis (-1..1).</summary>
		public void SetAxisRaw(int index, float value)
		{
			axes[index].valueRaw = value;
		}
	}

	public sealed class Joystick : ControllerWithAxes
	{
		internal Joystick(int id, string name, int axisCount, int buttonCount) : base(id, name, ControllerType.Joystick, axisCount, buttonCount)
		{
		}
	}

	public sealed class CalibrationMap
	{
		readonly AxisCalibration[] axes;

		internal CalibrationMap(int axisCount)
		{
			axes = new AxisCalibration[axisCount];
			for (int i = 0; i < axisCount; i++)
				axes[i] = new AxisCalibration();
		}

		public IList<AxisCalibration> Axes
		{
			get { return Array.AsReadOnly(axes); }
		}

		internal void Reset()
		{
			foreach (AxisCalibration a in axes)
				a.Reset();
		}
	}

	/// <summary>Maps a raw axis value: min..zero..max to -1..0..1, then the dead zone, then inversion.</summary>
	public sealed class AxisCalibration
	{
		internal AxisCalibration()
		{
			Reset();
		}

		public float deadZone { get; set; }

		public float zero { get; set; }

		public float min { get; set; }

		public float max { get; set; }

		public bool invert { get; set; }

		internal void Reset()
		{
			deadZone = 0f;
			zero = 0f;
			min = -1f;
			max = 1f;
			invert = false;
		}

		/// <summary>
		/// Only range, dead zone and inversion apply here; Rewired's calibration also has
		/// sensitivity settings, which this stub lacks.
		/// </summary>
		internal float Apply(float raw)
		{
			float v;
			if (raw >= zero)
				v = max > zero ? (raw - zero) / (max - zero) : 0f;
			else
				v = zero > min ? (raw - zero) / (zero - min) : 0f;
			v = Math.Max(-1f, Math.Min(1f, v));
			float magnitude = Math.Abs(v);
			if (magnitude <= deadZone)
				v = 0f;
			else if (deadZone > 0f)
				v = Math.Sign(v) * (magnitude - deadZone) / (1f - deadZone);
			return invert ? -v : v;
		}
	}
}
