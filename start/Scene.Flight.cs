// The boot scene's part for flight: functions, debug view, a car model's parts, the networked player, the quick menus.
using UnityEngine;
using UnityEngine.UI;
using weldetro;

public static partial class Boot
{
	static void FlightScene()
	{
		TransmitterFunctions();
		DebugView();
		NetworkedPlayer();
		QuickMenus();
	}

	// The quick menus that the UI state manager shows while the mouse moves, the flight's (in flight and playback) and the
	// workbench's: its buttons online, workbench or scenery, model settings (at the workbench the virtual transmitter),
	// sceneries, models, settings, the music player (shown or hidden) and home (the pause menu).
	static void QuickMenus()
	{
		UIStateManager states = BootManager<UIStateManager>();
		states.m_QuickMenu = QuickMenuButtons("QuickMenu", states);
		states.m_QuickMenu.AddComponent<QuickMenu>();
		states.m_QuickMenuWorkbench = QuickMenuButtons("QuickMenuWorkbench", states);
	}

	static GameObject QuickMenuButtons(string name, UIStateManager states)
	{
		GameObject menu = Child(s_Canvas, name, typeof(RectTransform));
		Child<Button>(menu, "Online").onClick.AddListener(states.QuickMenuClick1);
		Child<Button>(menu, "WorkbenchOrScenery").onClick.AddListener(states.QuickMenuClick2);
		Child<Button>(menu, "ModelSettings").onClick.AddListener(states.QuickMenuClick3);
		Child<Button>(menu, "Sceneries").onClick.AddListener(states.QuickMenuClick4);
		Child<Button>(menu, "Models").onClick.AddListener(states.QuickMenuClick5);
		Child<Button>(menu, "Settings").onClick.AddListener(states.QuickMenuClick6);
		Child<Button>(menu, "Mp3Player").onClick.AddListener(states.ClickToggleMp3Player);
		Child<Button>(menu, "Home").onClick.AddListener(states.QuickMenuHome);
		menu.SetActive(false);
		return menu;
	}

	// The transmitter's function rows (RPM 1 ... Arm), made from the function prefab by Transmitter.SetupFunctions as
	// in the scene. A row's first control is made from the control prefab: no channel, so a hotkey sets it, over the
	// whole range a control's data has by default (0 to 1); the rows are the transmitter's functions, sent to the core.
	static void TransmitterFunctions()
	{
		GameObject controlPrefab = Child(s_Prefabs, "TransmitterFunctionControl");
		controlPrefab.AddComponent<TransmitterFunctionControl>().maxValue = 1f;
		GameObject functionPrefab = Child(s_Prefabs, "TransmitterFunction");
		TransmitterFunction function = functionPrefab.AddComponent<TransmitterFunction>();
		Set(function, "m_ChannelAssignControls", Child(functionPrefab, "Controls"));
		Set(function, "m_ChannelAssignControlPrefab", controlPrefab);
		function.isTxFunction = true;
		Transmitter transmitter = BootManager<Transmitter>();
		Set(transmitter, "m_TransmitterFunctionPrefab", functionPrefab);
		typeof(Transmitter).GetMethod("SetupFunctions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(transmitter, null);
	}

	// The debug lines (GLDebug) and the debug menu that Ctrl+Shift+D shows and hides.
	static void DebugView()
	{
		Add<GLDebug>(s_Scene);
		GameObject menu = Child(s_Canvas, "DebugMenu", typeof(RectTransform), typeof(DebugMenu));
		menu.SetActive(false);
		BootManager<UIStateManager>().m_DebugMenu = menu;
	}

	// A car model's prefab (called by the art's ModelPrefab): its wheels, blank nodes named as FourWheeledVehicle finds
	// them, and its FourWheeledVehicle with the wheels it finds, as the editor's set-up of a car's prefab makes them.
	static void CarParts(Model car)
	{
		foreach (string wheel in new[] { "WheelLeftFront", "WheelLeftRear", "WheelRightFront", "WheelRightRear" })
			Child(car.gameObject, wheel, typeof(weldetro.Selectable));
		car.fourWheeledVehicle = new FourWheeledVehicle();
		car.fourWheeledVehicle.owner = car;
		car.fourWheeledVehicle.Setup();
		foreach (ModelWheel wheel in car.wheels)
		{
			wheel.owner = car;
			wheel.Setup();
		}
	}

	// The networked pilot that joining a room makes (PhotonNetwork.Instantiate("prefabs/ModelControllerPlayer")): the
	// model controller with its PhotonView observing the controller's view and its pose interpolation, and the label
	// that shows its player's name.
	static void NetworkedPlayer()
	{
		GameObject controllerPrefab = (GameObject)Field(s_App, "m_ModelControllerPrefab").GetValue(s_App);
		GameObject player = Object.Instantiate(controllerPrefab, s_Prefabs.transform, false);
		player.name = "ModelControllerPlayer";
		PhotonView view = player.AddComponent<PhotonView>();
		ModelController controller = player.GetComponent<ModelController>();
		controller.playerNameObject = Child(player, "PlayerName", typeof(RacerName));
		Child(controller.playerNameObject, "Label", typeof(TextMesh));
		controller.photonView = view;
		controller.modelControllerView = player.AddComponent<ModelControllerView>();
		controller.modelControllerView.modelController = controller;
		ModelInterpolation interpolation = player.AddComponent<ModelInterpolation>();
		interpolation.modelController = controller;
		view.ObservedComponents.Add(controller.modelControllerView);
		view.ObservedComponents.Add(interpolation);
		PhotonNetwork.PrefabCache["prefabs/ModelControllerPlayer"] = player;
	}
}
