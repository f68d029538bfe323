// The boot scene's part for scenery, weather, scene editor, training, race, replay.
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using colorpicker;
using weldetro;

public static partial class Boot
{
	static void SceneryScene()
	{
		SceneryManager scenery = BootManager<SceneryManager>();
		// The shipped sceneries (src/Data/reference.sql: refdb.scenery and refdb.resourcemap), as the selector lists them:
		// a photo scenery and a 3-D race track.
		SceneSetup field = ShippedScenery(17, "Field", false);
		field.sceneType = Scenery.ESceneType.ESCENE_TYPE_PHOTO;
		scenery.sceneries.AddRange(new[] { field, ShippedScenery(18, "Circuit", true) });
		// The scene editor's scene, which the selector's new custom scene button opens (as scenery 35).
		SceneSetup editorScene = ShippedScenery(35, "SceneEditor", false);
		editorScene.isSceneEditor = true;
		scenery.sceneries.Add(editorScene);
		Cones(scenery);
		ScenerySelectorDialog(s_UI.scenerySelector);
		// The weather and scenery colour dialogs, opened by their buttons in the flight's quick settings.
		GameObject quickSettings = ((Component)Field(s_UI, "m_QuickSettings").GetValue(s_UI)).gameObject;
		Weather(quickSettings);
		SceneryColourDialog(quickSettings);
		SceneEditor(BootManager<SceneEditorManager>());
		Training(BootManager<TrainingManager>());
		Race();
	}

	// A race track's scene holds its waypoint circuit (start/Scene.Art.cs makes it with the scene's content): a
	// square circuit of 20 m sides whose last waypoint, the start and finish line, is at the model start.
	static void RaceCircuit()
	{
		WaypointCircuit circuit = new GameObject("Circuit").AddComponent<WaypointCircuit>();
		Vector3[] points = { new Vector3(20, 0, 0), new Vector3(20, 0, 20), new Vector3(0, 0, 20), Vector3.zero };
		circuit.waypointList.items = System.Array.ConvertAll(points, p =>
		{
			Transform waypoint = Child(circuit.gameObject, "Waypoint").transform;
			waypoint.position = p;
			return waypoint;
		});
	}

	static SceneSetup ShippedScenery(int id, string name, bool raceTrack)
	{
		SceneSetup setup = ScriptableObject.CreateInstance<SceneSetup>();
		setup.name = name;
		setup.sceneId = id;
		setup.label = setup.sceneName = setup.thumbnailName = name;
		setup.sceneType = Scenery.ESceneType.ESCENE_TYPE_3D;
		setup.isRaceTrack = raceTrack;
		return setup;
	}

	// The cone layouts (square, M, T) that a scenery reset places in front of the model start: each group a
	// prefab whose nodes hold one cone.
	static void Cones(SceneryManager scenery)
	{
		Set(scenery, "m_Cones", Child(scenery.gameObject, "Cones"));
		Cone cone = Child(s_Prefabs, "Cone").AddComponent<Cone>();
		Set(scenery, "m_ConeGroupSquare", ConeLayout(cone, "ConeGroupSquare", new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5)));
		Set(scenery, "m_ConeGroupM", ConeLayout(cone, "ConeGroupM", new Vector3(-6, 0, 0), new Vector3(-3, 0, 6), new Vector3(0, 0, 0), new Vector3(3, 0, 6), new Vector3(6, 0, 0)));
		Set(scenery, "m_ConeGroupT", ConeLayout(cone, "ConeGroupT", new Vector3(-5, 0, 6), new Vector3(0, 0, 6), new Vector3(5, 0, 6), new Vector3(0, 0, 0)));
	}

	static ConeGroup ConeLayout(Cone cone, string name, params Vector3[] places)
	{
		GameObject group = Child(s_Prefabs, name);
		var nodes = new List<GameObject>();
		foreach (Vector3 place in places)
		{
			GameObject node = Child(group, "Node");
			node.transform.localPosition = place;
			Object.Instantiate(cone.gameObject, node.transform, false).name = "Cone";
			nodes.Add(node);
		}
		ConeGroup coneGroup = group.AddComponent<ConeGroup>();
		Set(coneGroup, "m_ConePrefab", cone);
		Set(coneGroup, "m_ConeParents", nodes);
		return coneGroup;
	}

	// The scenery selector: its icon prefab (label, thumbnail, the highlight of the chosen scenery, its button joined to
	// it), the built-in grid, the custom and online panels, the scenery and race panels, the scenery panel's filter
	// buttons, the custom panel's new and edit buttons, the select and close buttons.
	static void ScenerySelectorDialog(ScenerySelector selector)
	{
		GameObject d = selector.gameObject;
		GameObject icon = Child(s_Prefabs, "SceneIcon", typeof(RectTransform));
		SceneIcon sceneIcon = icon.AddComponent<SceneIcon>();
		sceneIcon.m_SceneNameText = Child<Text>(icon, "Label");
		sceneIcon.m_Thumb = Child<Image>(icon, "Thumb");
		Set(sceneIcon, "m_HighlightObject", Child(icon, "Highlight", typeof(RectTransform)));
		UnityEventTools.AddPersistentListener(icon.AddComponent<Button>().onClick, sceneIcon.ClickScenery);
		selector.m_ItemPrefab = icon;
		// The filter buttons of the sceneries, or in race mode of the race tracks, over the lists.
		selector.m_ScenerySelectPanel = Child(d, "ScenerySelect", typeof(RectTransform));
		selector.m_RaceSelectPanel = Child(d, "RaceSelect", typeof(RectTransform));
		GameObject builtIn = Child(d, "BuiltIn", typeof(RectTransform));
		Set(selector, "m_BuiltInSelectPanel", builtIn);
		selector.m_ScrollContent = Child(builtIn, "Content", typeof(RectTransform));
		GameObject custom = Child(d, "Custom", typeof(RectTransform));
		Set(selector, "m_CustomSelectPanel", custom);
		selector.m_CustomScrollContent = Child(custom, "Content", typeof(RectTransform));
		Set(selector, "m_OnlineScenesPanel", Child(d, "Online", typeof(RectTransform)));
		Child<Button>(selector.m_ScenerySelectPanel, "All").onClick.AddListener(selector.ClickAllScenery);
		Child<Button>(selector.m_ScenerySelectPanel, "Photo").onClick.AddListener(selector.ClickPhotoScenery);
		Child<Button>(selector.m_ScenerySelectPanel, "3D").onClick.AddListener(selector.Click3dScenery);
		Child<Button>(selector.m_ScenerySelectPanel, "Race").onClick.AddListener(selector.ClickRaceTrackScenery);
		Child<Button>(selector.m_ScenerySelectPanel, "Custom").onClick.AddListener(selector.ClickCustomScenery);
		Child<Button>(selector.m_ScenerySelectPanel, "Online").onClick.AddListener(selector.ClickOnlineScenes);
		Child<Button>(custom, "New").onClick.AddListener(selector.ClickNewCustomScene);
		Child<Button>(custom, "Edit").onClick.AddListener(selector.ClickEditCustomScene);
		Child<Button>(d, "Close").onClick.AddListener(selector.ClickClose);
		Button select = Child<Button>(d, "Select");
		select.onClick.AddListener(selector.ClickSelectScenery);
		Set(selector, "m_SelectButton", select);
	}

	// A dialog of the canvas that only the scene's buttons open: hidden, with its fade image and its reference.
	static T CanvasDialog<T>(string name, string reference) where T : Component
	{
		GameObject d = Child(s_Canvas, name, typeof(RectTransform));
		d.SetActive(false);
		T dialog = d.AddComponent<T>();
		UnityDialog unityDialog = d.AddComponent<UnityDialog>();
		Set(unityDialog, "m_FadeImage", Child<Image>(d, "Fade"));
		unityDialog.dialogReference = reference;
		return dialog;
	}

	static Button OpenButton(GameObject parent, string name, Component dialog)
	{
		Button button = Child<Button>(parent, name);
		button.onClick.AddListener(dialog.GetComponent<UnityDialog>().Show);
		return button;
	}

	// The weather dialog: wind direction (degrees), strength (mph), turbulence, temperature (C), pressure (mbar).
	static void Weather(GameObject opener)
	{
		WeatherDialog weather = CanvasDialog<WeatherDialog>("Weather", "weather");
		GameObject d = weather.gameObject;
		Set(weather, "m_WindDirectionSlider", Slider(d, "WindDirection", 0, 360, _ => weather.OnWeatherSliderChanged));
		Set(weather, "m_WindStrengthSlider", Slider(d, "WindStrength", 0, 50, _ => weather.OnWeatherSliderChanged));
		Set(weather, "m_WindTurbulenceSlider", Slider(d, "WindTurbulence", 0, 10, _ => weather.OnWeatherSliderChanged));
		Set(weather, "m_TemperatureSlider", Slider(d, "Temperature", -20, 50, _ => weather.OnWeatherSliderChanged));
		Set(weather, "m_AtmosphericPressureSlider", Slider(d, "AtmosphericPressure", 900, 1100, _ => weather.OnWeatherSliderChanged));
		Child<Button>(d, "Apply").onClick.AddListener(weather.OnClickApply);
		Child<Button>(d, "Close").onClick.AddListener(weather.ClickClose);
		OpenButton(opener, "Weather", weather);
	}

	// The scenery colour dialog: saturation, brightness and contrast in percent, applied as they change.
	static void SceneryColourDialog(GameObject opener)
	{
		SceneryColour colour = CanvasDialog<SceneryColour>("SceneryColour", "scenery_colour");
		GameObject d = colour.gameObject;
		colour.m_SaturationSlider = Slider(d, "Saturation", 0, 200, _ => colour.OnSaturationSliderChanged);
		colour.m_BrightnessSlider = Slider(d, "Brightness", 0, 200, _ => colour.OnBrightnessSliderChanged);
		colour.m_ContrastSlider = Slider(d, "Contrast", 0, 200, _ => colour.OnContrastSliderChanged);
		Child<Button>(d, "Close").onClick.AddListener(colour.ClickClose);
		OpenButton(opener, "SceneryColour", colour);
	}

	// The scene editor's prefabs (cursor, directional light, physics plane, terrain), its terrain manager and the objects
	// it places; its window's top bar (load, save, generate and destroy terrain), play and edit buttons, object panel and
	// selector (with its close).
	static void SceneEditor(SceneEditorManager editor)
	{
		Set(editor, "m_DefaultCursorPrefab", Child(s_Prefabs, "Cursor"));
		Child(s_Prefabs, "DirectionalLight").AddComponent<Light>();
		Set(editor, "m_DirectionalLightPrefab", s_Prefabs.transform.Find("DirectionalLight").gameObject);
		Set(editor, "m_DefaultPlanePrefab", Child(s_Prefabs, "PhysicsPlane", typeof(BoxCollider)));
		Terrain terrain = Child(s_Prefabs, "Terrain").AddComponent<Terrain>();
		terrain.terrainData = new TerrainData();
		terrain.terrainData.size = new Vector3(100, 20, 100);
		Set(editor, "m_TerrainPrefab", terrain.gameObject);
		SceneEditorTerrainManager terrainManager = Add<SceneEditorTerrainManager>(s_Scene);
		Set(terrainManager, "m_TerrainPrefab", terrain.gameObject);
		SceneEditorObjects(editor, terrain.gameObject);

		SceneEditorManagerGUI gui = s_UI.sceneEditorManagerGUI;
		GameObject d = gui.gameObject;
		foreach (string panel in new[] { "m_EditPanel", "m_PanelsGo", "m_SelectorPanel", "m_UploadPanel", "m_ObjectListContent" })
			Set(gui, panel, Child(d, panel.Substring(2), typeof(RectTransform)));
		GameObject panels = (GameObject)Field(gui, "m_PanelsGo").GetValue(gui);
		Set(gui, "m_ObjectTransformPanel", Child(panels, "ObjectTransform", typeof(RectTransform)));
		Set(gui, "m_SelectObjectRow", Child(panels, "SelectObject", typeof(RectTransform)));
		Set(gui, "m_SelectorContent", Child((GameObject)Field(gui, "m_SelectorPanel").GetValue(gui), "Content", typeof(RectTransform)));
		Child<Button>((GameObject)Field(gui, "m_SelectorPanel").GetValue(gui), "Close").onClick.AddListener(gui.OnCloseSelector);
		// Play leaves only the Edit button, which brings the editor back.
		Button edit = Child<Button>(d, "Edit");
		edit.onClick.AddListener(gui.OnClickEdit);
		Set(gui, "m_EditButton", edit);
		Child<Button>(d, "Play").onClick.AddListener(gui.OnClickPlay);
		Child<Button>(d, "Load").onClick.AddListener(gui.LoadScene);
		Child<Button>(d, "Save").onClick.AddListener(gui.SaveScene);
		Child<Button>(d, "GenerateTerrain").onClick.AddListener(gui.GenerateTerrain);
		Child<Button>(d, "DestroyTerrain").onClick.AddListener(gui.DestroyTerrain);

		// The icon prefab (thumbnail, name, highlight, its button joined to it) of the editor buttons and the selector.
		GameObject iconPrefab = Child(s_Prefabs, "SceneEditorIcon", typeof(RectTransform));
		SceneEditorIcon icon = iconPrefab.AddComponent<SceneEditorIcon>();
		icon.thumb = Child<Image>(iconPrefab, "Thumb");
		icon.sceneNameText = Child<Text>(iconPrefab, "Name");
		Set(icon, "m_HighlightObject", Child(iconPrefab, "Highlight", typeof(RectTransform)));
		UnityEventTools.AddPersistentListener(iconPrefab.AddComponent<Button>().onClick, icon.ClickIcon);
		Set(gui, "m_SceneEditorIconPrefab", iconPrefab);

		// The track objects' panel, opened by its edit button, whose select button opens the selector.
		SceneEditorPanel track = Child<SceneEditorPanel>(panels, "Track");
		track.panelName = "Track";
		track.type = SceneEditorObject.SceneEditorObjectType.Track;
		Child<Button>(track.gameObject, "Select").onClick.AddListener(gui.OnCLickSelectorButton);
		// The lighting and water panels: each colour button shows the colour picker dialog, whose picker the panel
		// opens for the colour (SceneEditorPanelLighting.Start), shown in the button's swatch.
		GameObject picker = ColourPicker(s_UI.colourPicker.gameObject);
		SceneEditorPanelLighting lighting = Child<SceneEditorPanelLighting>(panels, "Lighting");
		lighting.m_Button = ColourButton(lighting, SceneEditorObject.SceneEditorObjectType.Lighting, lighting.OnClickColorPicker);
		lighting.m_ColourImage = lighting.m_Button.GetComponent<Image>();
		lighting.PickerGameObject = picker;
		SceneEditorPanelWater water = Child<SceneEditorPanelWater>(panels, "Water");
		water.m_Button = ColourButton(water, SceneEditorObject.SceneEditorObjectType.Water, water.OnClickColorPicker);
		water.m_ColourImage = water.m_Button.GetComponent<Image>();
		water.PickerGameObject = picker;
		Set(gui, "m_Panels", new List<SceneEditorPanel> { track, lighting, water });
		foreach (SceneEditorPanel panel in new SceneEditorPanel[] { track, lighting, water })
			UnityEventTools.AddPersistentListener(Child<Button>(panel.gameObject, "Close").onClick, gui.OnCloseEditorPanel);
		GameObject editorButtons = Child((GameObject)Field(gui, "m_EditPanel").GetValue(gui), "EditorButtons", typeof(RectTransform));
		Set(gui, "m_EditorButtons", editorButtons);
		foreach (string panel in new[] { "Track", "Lighting", "Water" })
		{
			SceneEditorIcon button = Object.Instantiate(iconPrefab, editorButtons.transform, false).GetComponent<SceneEditorIcon>();
			button.name = panel;
			button.SetIconName(panel);
			button.userData = panel;
			button.isEditPanel = true;
		}
	}

	// A scene editor panel of that type named as its object, with its colour button (its image the swatch) that opens the picker.
	static Button ColourButton(SceneEditorPanel panel, SceneEditorObject.SceneEditorObjectType type, UnityAction open)
	{
		panel.panelName = panel.name;
		panel.type = type;
		Button button = Child<Button>(panel.gameObject, "Colour");
		button.gameObject.AddComponent<Image>();
		UnityEventTools.AddPersistentListener(button.onClick, open);
		return button;
	}

	// The colour picker dialog's picker, hidden until a pick shows it: its slider, field and alpha slider with their knobs (the alpha slider and
	// the alpha and hex values in their boxes, hidden as the picker shows no alpha, hex or range), the colour shown, the typed
	// values, the scale mode button and its text, OK and Cancel. A colour is picked by its typed values.
	static GameObject ColourPicker(GameObject dialog)
	{
		vc3ColorPicker picker = Child<vc3ColorPicker>(dialog, "Picker");
		GameObject p = picker.gameObject;
		picker.DefaultColor = Color.white;
		picker.ExtendedPanel = Child(p, "Extended", typeof(RectTransform));
		picker.Axis3Container = Child(p, "Axis3Box", typeof(RectTransform));
		picker.InputAlphaContainer = Child(picker.ExtendedPanel, "AlphaBox", typeof(RectTransform));
		picker.InputHexContainer = Child(picker.ExtendedPanel, "HexBox", typeof(RectTransform));
		foreach (string axis in new[] { "Axis1", "Axis2", "Axis3" })
		{
			GameObject a = Child<Image>(axis == "Axis3" ? picker.Axis3Container : p, axis).gameObject;
			Set(picker, axis, a);
			Set(picker, axis + "Knob", Child(a, "Knob", typeof(RectTransform)));
		}
		picker.CurrentColour = Child<Image>(p, "CurrentColour").gameObject;
		foreach (string input in new[] { "Red", "Green", "Blue", "Hue", "Saturation", "Value" })
			Set(picker, "Input" + input, TextField(p, input).gameObject);
		picker.InputAlpha = TextField(picker.InputAlphaContainer, "Alpha").gameObject;
		picker.InputHex = TextField(picker.InputHexContainer, "Hex").gameObject;
		Button mode = Child<Button>(p, "Mode");
		UnityEventTools.AddPersistentListener(mode.onClick, picker.SwitchMode);
		picker.ModeButton = mode.gameObject;
		picker.ModeText = Child<Text>(mode.gameObject, "Text").gameObject;
		picker.OkButton = Child<Button>(p, "Ok").gameObject;
		picker.CancelButton = Child<Button>(p, "Cancel").gameObject;
		return p;
	}

	// What the editor places, from its bundles (editor_data: each object's data; scene_data_<type>: its prefab):
	// a gate among the track objects, and the terrain. The bundles' assets are art; these are their placeholders.
	static void SceneEditorObjects(SceneEditorManager editor, GameObject terrain)
	{
		var prefabs = new Dictionary<string, GameObject> { { "Terrain", terrain }, { "Gate", Child(s_Prefabs, "Gate") } };
		foreach (var (name, type) in new[] { ("Gate", SceneEditorObject.SceneEditorObjectType.Track), ("Terrain", SceneEditorObject.SceneEditorObjectType.Terrain) })
		{
			SceneEditorObjectData objectData = ScriptableObject.CreateInstance<SceneEditorObjectData>();
			objectData.name = name;
			objectData.type = type;
			objectData.label = name;
			objectData.thumbnailName = name;
			objectData.resource = name;
			s_BundleAssets["editor_data/" + name] = objectData;
			s_BundleAssets[editor.GetBundleNameByType(type) + "/" + name] = prefabs[name];
		}
		editor.objectData = new Dictionary<SceneEditorObject.SceneEditorObjectType, List<string>> { { SceneEditorObject.SceneEditorObjectType.Track, new List<string> { "Gate" } } };
	}

	// Training: the exercises (each with its hover and model spot prefabs) that the manager instantiates, the
	// training menu's hover and follow panels (on tabs) with their mode buttons and start buttons, its close button, its
	// settings, the cone layout dialog (its dropdown and close button) and the HUD's progress pie chart.
	static void Training(TrainingManager training)
	{
		HoverSpot hoverSpot = Child(s_Prefabs, "HoverSpot").AddComponent<HoverSpot>();
		hoverSpot.material = new Material((Shader)null);
		ModelSpot modelSpot = Child(s_Prefabs, "ModelSpot").AddComponent<ModelSpot>();
		modelSpot.material = new Material((Shader)null);
		var games = new List<TrainingGame>();
		void Game<T>(TrainingGame.ETrainingGame type) where T : TrainingGame
		{
			T game = Child(s_Prefabs, type.ToString()).AddComponent<T>();
			game.trainingGame = type;
			// The ground plane that the follow spots are cast onto (TrainingGame.GetHitPosition), until the game finds the ground
			// below the start (SetupCollisionPlane; the stand-in's physics world has none): a metre below the model start, which a
			// scenery places above its ground (a cast down from a point on the plane finds nothing).
			game.collisionPlane = new Plane(Vector3.up, Vector3.down);
			game.hoverSpotPrefab = hoverSpot;
			game.modelSpotPrefab = modelSpot;
			games.Add(game);
		}
		Game<HoverTailInGame>(TrainingGame.ETrainingGame.HoverTailIn);
		Game<HoverNoseInGame>(TrainingGame.ETrainingGame.HoverNoseIn);
		Game<HoverSideInGame>(TrainingGame.ETrainingGame.HoverSideIn);
		Game<HoverInvertedGame>(TrainingGame.ETrainingGame.HoverInverted);
		Game<FollowSideToSide>(TrainingGame.ETrainingGame.FollowSideToSide);
		Game<FollowForwardAndBack>(TrainingGame.ETrainingGame.FollowForwardAndBack);
		Set(training, "m_TrainingGames", games);

		GameObject menu = s_UI.trainingMenu.gameObject;
		TrainingHoverPanel hover = Child<TrainingHoverPanel>(menu, "Hover");
		TrainingFollowPanel follow = Child<TrainingFollowPanel>(menu, "Follow");
		TrainingModes(hover, "TailIn", "NoseIn", "SideIn", "Inverted");
		TrainingModes(follow, "FigureEight", "SideToSide", "ForwardAndBack");
		// One panel shown at a time: each applies its own choice while shown and as it hides.
		TxTabs(menu, new[] { hover.gameObject, follow.gameObject });
		Child<Button>(menu, "Close").onClick.AddListener(s_UI.trainingMenu.OnClickClose);
		TrainingSettings settings = Child<TrainingSettings>(menu, "Settings");
		Set(settings, "m_TargetSizeSlider", Slider(settings.gameObject, "TargetSize", 0, 100, _ => settings.OnTargetSizeSlider));
		Set(settings, "m_TargetDistanceSlider", Slider(settings.gameObject, "TargetDistance", 0, 100, _ => settings.OnTargetDistanceSlider));
		Set(settings, "m_TargetSpeedSlider", Slider(settings.gameObject, "TargetSpeed", 0, 100, _ => settings.OnTargetSpeedSlider));

		ConeModes cones = (ConeModes)Field(s_UI, "m_ConeModes").GetValue(s_UI);
		OpenButton(menu, "ConeLayout", cones);
		Dropdown dropdown = Child<Dropdown>(cones.gameObject, "Cones");
		foreach (string option in new[] { "off", "square", "m shape", "t shape" })
			dropdown.options.Add(new Dropdown.OptionData(option));
		dropdown.onValueChanged.AddListener(cones.OnConeDropdownValueChanged);
		Set(cones, "m_ConeDropdown", dropdown);
		Child<Button>(cones.gameObject, "Close").onClick.AddListener(cones.ClickClose);

		TrainingHud hud = s_UI.trainingHud;
		ProgressPieChart pie = Child<ProgressPieChart>(hud.gameObject, "Progress");
		pie.fillImage = Child<Image>(pie.gameObject, "Fill");
		pie.text = Child<Text>(pie.gameObject, "Text");
		hud.progressPieChart = pie;
	}

	// A training panel's mode buttons, one toggled at a time, and its start button.
	static void TrainingModes(TrainingPanel panel, params string[] modes)
	{
		ToggleButtonGroup group = Child<ToggleButtonGroup>(panel.gameObject, "Modes");
		var buttons = new ToggleButton[modes.Length];
		for (int i = 0; i < modes.Length; i++)
			buttons[i] = CameraButton(group, modes[i]);
		group.toggleButtons = buttons;
		group.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
		Set(panel, "m_ToggleButtonGroup", group);
		Child<Button>(panel.gameObject, "Start").onClick.AddListener(panel.OnClickStart);
	}

	// The race: the race manager (kept across loads) with its rank manager and the replay recorder; the race
	// canvas with the race HUD and its panels; the race settings' controls; on the player's model controller
	// prefab the statistics, progress tracker and race view that ranking reads.
	static void Race()
	{
		RaceManager race = Add<RaceManager>(s_Scene);
		race.gameObject.AddComponent<RankManager>();
		ReplayManager replay = race.gameObject.AddComponent<ReplayManager>();
		// Its view in a room, a scene view (the master client's), which passes the host's race on to the others.
		PhotonView view = race.gameObject.AddComponent<PhotonView>();
		view.viewID = 1;
		Set(race, "m_RaceManagerView", race.gameObject.AddComponent<RaceManagerViewPUN>());
		view.ObservedComponents.Add(race.raceManagerView);

		// The networked pilot (a room's racer) holds them too, its race view observed by its PhotonView.
		GameObject controller = (GameObject)Field(s_App, "m_ModelControllerPrefab").GetValue(s_App);
		foreach (GameObject pilot in new[] { controller, PhotonNetwork.PrefabCache["prefabs/ModelControllerPlayer"] })
		{
			pilot.AddComponent<Statistics>();
			pilot.AddComponent<ProgressTracker>();
			RaceView raceView = pilot.AddComponent<RaceView>();
			if (pilot.GetComponent<PhotonView>())
				pilot.GetComponent<PhotonView>().ObservedComponents.Add(raceView);
		}

		GameObject canvas = Child(s_UI.gameObject, "RaceCanvas", typeof(RectTransform));
		s_UI.raceCanvas = canvas.AddComponent<Canvas>();
		RaceUI ui = canvas.AddComponent<RaceUI>();
		ui.racePanel = Child(canvas, "Race", typeof(RectTransform));
		ui.pausePanel = Child(canvas, "Pause", typeof(RectTransform));
		ui.race_ko_Panel = Child(canvas, "KnockedOut", typeof(RectTransform));
		ui.raceSessionStartPanel = Child(canvas, "SessionStart", typeof(RectTransform));
		Child<Button>(ui.raceSessionStartPanel, "Start").onClick.AddListener(s_App.ClickRaceSessionStart);
		foreach (string text in new[] { "rank", "lap", "currentLapTime", "previousLapTime", "bestLapTime", "totalTime", "currentSpeed", "currentGear", "countdown", "raceInfo", "wrongwayText" })
			Set(ui, text, Child<Text>(ui.racePanel, text));
		for (int i = 0; i < 3; i++)
		{
			GameObject row = Child(ui.racePanel, "Standing", typeof(RectTransform));
			ui.raceStandings.Add(new RaceUI.RaceStandings { pos = Child<Text>(row, "Pos"), name = Child<Text>(row, "Name"), time = Child<Text>(row, "Time") });
		}
		RaceCompletedUI results = Child<RaceCompletedUI>(canvas, "RaceCompleted");
		ui.race_completePanel = results.gameObject;
		results.m_Content = Child(ui.race_completePanel, "Content", typeof(RectTransform));
		results.m_HostButtons = Child(ui.race_completePanel, "Host", typeof(RectTransform));
		results.m_ClientButtons = Child(ui.race_completePanel, "Client", typeof(RectTransform));
		Child<Button>(results.m_HostButtons, "Replay").onClick.AddListener(replay.ViewReplay);
		Child<Button>(results.m_HostButtons, "ExitReplay").onClick.AddListener(replay.ExitReplay);
		Child<Button>(results.m_HostButtons, "PauseReplay").onClick.AddListener(replay.PauseReplay);
		Child<Button>(results.m_HostButtons, "Restart").onClick.AddListener(race.RestartRace);
		RaceStandingsUI result = Child<RaceStandingsUI>(s_Prefabs, "Result");
		foreach (string text in new[] { "m_Position", "m_RacerName", "m_VehicleName", "m_BestLapTime", "m_TotalTime" })
			Set(result, text, Child<Text>(result.gameObject, text));
		results.m_ResultPrefab = result.gameObject;

		Image fade = Child<Image>(s_Canvas, "ScreenFade");
		fade.gameObject.SetActive(false);
		Set(s_UI, "screenFade", fade);

		RaceSettings settings = s_UI.raceSettingsMenu;
		GameObject d = settings.gameObject;
		settings.m_LapsText = Child<Text>(d, "Laps");
		settings.m_OpponentsText = Child<Text>(d, "Opponents");
		settings.m_RaceTypeText = Child<Text>(d, "RaceType");
		settings.m_AiDifficultyText = Child<Text>(d, "AiDifficulty");
		settings.m_PlayerNameText = TextField(d, "PlayerName");
		settings.m_OfflineButtonPanel = Child(d, "Offline", typeof(RectTransform));
		settings.m_OnlineButtonPanel = Child(d, "Online", typeof(RectTransform));
		Child<Button>(d, "LessLaps").onClick.AddListener(() => settings.AddLaps(-1));
		Child<Button>(d, "MoreLaps").onClick.AddListener(() => settings.AddLaps(1));
		Child<Button>(d, "NextRaceType").onClick.AddListener(() => settings.AddRaceType(1));
		Child<Button>(d, "LessOpponents").onClick.AddListener(() => settings.AddOpponent(-1));
		Child<Button>(d, "MoreOpponents").onClick.AddListener(() => settings.AddOpponent(1));
		Child<Button>(d, "NextAiDifficulty").onClick.AddListener(() => settings.AddAiDifficulty(1));
		// Opened from the online menu, its back button returns there.
		Child<Button>(settings.m_OnlineButtonPanel, "Back").onClick.AddListener(settings.ClickBack);
		Child<Button>(settings.m_OfflineButtonPanel, "Start").onClick.AddListener(s_App.ClickRaceSettingsStart);
		// Its close button hides it and returns to the menu (the start or pause menu's Race opens it; the online menu's
		// create race shows it in place of that menu).
		Button close = Child<Button>(d, "Close");
		close.onClick.AddListener(settings.ClickClose);
		close.onClick.AddListener(BootManager<UIStateManager>().HideRaceSettings);
	}
}
