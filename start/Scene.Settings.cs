// The boot scene's part for online, settings, language, quality, cameras, music, stats.
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro;

public static partial class Boot
{
	static void SettingsScene()
	{
		OnlineMenuContents(s_UI.onlineMenu);
		MultiplayControls();
		Add<SceneryManagerView>(s_Scene);
		SystemSettingsPanels(s_UI.systemSettings);
		LanguageTranslator();
		QualityAutoConfiguration();
		ConfirmBox();
		CameraControllers();
		MusicPlayer(s_UI.mp3PlayerDialog);
		StatsTexts(s_UI.statsMenu);
		SwitchIndicatorsBattery(s_UI.switchIndicators);
	}

	// The online menu: its create (free flight and race) and join panels, one shown at a time by its FreeFly and Race
	// buttons (shown in the lobby) and its Join button, the join panel first; in them the name fields, the players and
	// racers sliders, the region lists, the session list with its row prefab (its button joined to it), the create
	// (session and race) and join buttons; and the close button.
	static void OnlineMenuContents(OnlineMenu menu)
	{
		GameObject d = menu.gameObject;
		GameObject free = menu.m_CreateFreePanel = Child(d, "CreateFreePanel", typeof(RectTransform));
		GameObject race = menu.m_CreateRacePanel = Child(d, "CreateRacePanel", typeof(RectTransform));
		GameObject join = menu.m_JoinPanel = Child(d, "JoinPanel", typeof(RectTransform));
		// The session and player name fields, each holding the keyboard while typed in; an edit of a player's name is taken
		// as the player's name.
		foreach (var (pair, panel, changed) in new (string, GameObject, UnityAction<string>)[] { ("m_SessionNameText", free, null), ("m_PlayerNameText", free, menu.OnPlayerNameTextChanged),
			("m_RaceSessionNameText", race, null), ("m_RacePlayerNameText", race, menu.OnRacePlayerNameTextChanged), ("m_JoinPlayerNameText", join, menu.OnJoinPlayerNameTextChanged) })
		{
			NameInputPair input = Child<NameInputPair>(panel, pair);
			input.m_Label = Child<Text>(input.gameObject, "Label");
			input.m_InputField = TextField(input.gameObject, "Input");
			if (changed != null)
				UnityEventTools.AddPersistentListener(input.m_InputField.onEndEdit, changed);
			Set(menu, pair, input);
		}
		menu.m_NumberOfPlayersSlider = Slider(free, "NumberOfPlayers", 2, 16, null, labelled: true);
		menu.m_NumberOfRacersSlider = Slider(race, "NumberOfRacers", 2, 16, null, labelled: true);
		menu.m_FreeFlyButton = Child<Button>(d, "FreeFly");
		menu.m_FreeFlyButton.onClick.AddListener(menu.ClickCreateFreePanel);
		menu.m_RaceButton = Child<Button>(d, "Race");
		menu.m_RaceButton.onClick.AddListener(menu.ClickCreateRacePanel);
		Child<Button>(d, "Join").onClick.AddListener(menu.ClickJoinPanel);
		Set(menu, "m_RegionDropDown", SettingsControls.Drop(join, "m_RegionDropDown", menu.OnRegionDropDown));
		Set(menu, "m_SessionRegionDropDown", SettingsControls.Drop(free, "m_SessionRegionDropDown", menu.OnSessionRegionDropDown));
		Set(menu, "m_RaceSessionRegionDropDown", SettingsControls.Drop(race, "m_RaceSessionRegionDropDown", menu.OnRaceSessionRegionDropDown));
		menu.m_Content = Child(join, "Content", typeof(RectTransform));
		Child<Button>(free, "CreateSession").onClick.AddListener(menu.ClickCreateSession);
		Child<Button>(race, "CreateRace").onClick.AddListener(menu.ClickCreateRace);
		Child<Button>(join, "JoinSession").onClick.AddListener(menu.ClickJoinSession);
		Child<Button>(d, "Close").onClick.AddListener(menu.ClickClose);
		free.SetActive(false);
		race.SetActive(false);
		OnlineMenuSessionItem row = Child<OnlineMenuSessionItem>(s_Prefabs, "SessionItem");
		foreach (string text in new[] { "m_NameText", "m_SceneryText", "m_PlayersText", "m_LatencyText" })
			Set(row, text, Child<Text>(row.gameObject, text));
		row.m_Button = row.gameObject.AddComponent<Button>();
		UnityEventTools.AddPersistentListener(row.m_Button.onClick, row.ClickSession);
		menu.m_SessionPrefab = row.gameObject;
	}

	// The in-flight multiplayer controls, shown while online: the host's and the client's panels (fly, spectate,
	// leave) and the count of players; and the spectator's panel.
	static void MultiplayControls()
	{
		UIStateManager states = BootManager<UIStateManager>();
		MultiplayControl control = Child<MultiplayControl>(s_Canvas, "MultiplayControls");
		control.m_HostSessionPanel = Child(control.gameObject, "HostSession", typeof(RectTransform));
		control.m_ClientSessionPanel = Child(control.gameObject, "ClientSession", typeof(RectTransform));
		control.m_NumPlayersText = Child<Text>(control.m_HostSessionPanel, "NumPlayers");
		foreach (GameObject panel in new[] { control.m_HostSessionPanel, control.m_ClientSessionPanel })
		{
			Child<Button>(panel, "Fly").onClick.AddListener(control.JoinSession);
			Child<Button>(panel, "Spectate").onClick.AddListener(control.SpectateSession);
			Child<Button>(panel, "Leave").onClick.AddListener(control.LeaveSession);
		}
		control.gameObject.SetActive(false);
		states.m_MultiplayControlsMenu = control.gameObject;
		// The spectator's panel, which spectating in a session shows.
		GameObject spectator = Child(s_Canvas, "SpectatorUI", typeof(RectTransform));
		spectator.SetActive(false);
		s_UI.spectatorUI = spectator;
		states.m_SpectatorUI = spectator;
	}

	// The system settings dialog's panels, each with its controls wired to its handlers; all shown with the dialog, and its close button.
	static void SystemSettingsPanels(SystemSettings dialog)
	{
		GameObject d = dialog.gameObject;
		SystemSettingsGraphics graphics = Child<SystemSettingsGraphics>(d, "Graphics");
		GameObject g = graphics.gameObject;
		Set(graphics, "m_RenderQualityDropdown", SettingsControls.Drop(g, "RenderQuality", graphics.OnRenderQualityChanged));
		Set(graphics, "m_ResolutionDropdown", SettingsControls.Drop(g, "Resolution", graphics.OnResolutionChanged));
		Set(graphics, "m_AntiAliasingDropdown", SettingsControls.Drop(g, "AntiAliasing", graphics.OnAntiAliasingChanged));
		Set(graphics, "m_TargetFrameRateDropdown", SettingsControls.Drop(g, "TargetFrameRate", graphics.OnTargetFrameRateChanged));
		Set(graphics, "m_WorkbenchDropdown", SettingsControls.Drop(g, "Workbench", graphics.OnWorkbenchChanged, "Room", "Hangar", "Heliween"));
		Set(graphics, "m_FullscreenSwitch", Switch(g, "Fullscreen", graphics.OnFullscreenToggled, labelled: true));
		Set(graphics, "m_VsyncSwitch", Switch(g, "Vsync", graphics.OnVsyncToggled, labelled: true));
		Set(graphics, "m_AaSwitch", Switch(g, "Aa", graphics.OnAaSwitch, labelled: true));
		Set(graphics, "m_SimpleLightingSwitch", Switch(g, "SimpleLighting", graphics.OnSimpleLightingSwitch, labelled: true));
		Set(graphics, "m_ShadowsSwitch", Switch(g, "Shadows", graphics.OnShadowsSwitch, labelled: true));
		Set(graphics, "m_GpuOptimisationsSwitch", Switch(g, "GpuOptimisations", graphics.OnGpuOptimisationsSwitch, labelled: true));
		Set(graphics, "m_RotorDiscBlurSwitch", Switch(g, "RotorDiscBlur", graphics.OnRotorDiscBlur, labelled: true));
		Set(graphics, "m_EnableVRSwitch", Switch(g, "EnableVR", graphics.OnEnableVR, labelled: true));
		Set(graphics, "m_AutoSelectWBSwitch", Switch(g, "AutoSelectWB", graphics.OnAutoWorkbench, labelled: true));
		Set(graphics, "m_ResolitionScale", Slider(g, "ResolutionScale", 50, 100, null, labelled: true));

		SystemSettingsAudio audio = Child<SystemSettingsAudio>(d, "Audio");
		foreach (string volume in new[] { "Master", "Ambient", "MainBlades", "TailBlades", "Motor" })
			Set(audio, "m_" + volume + "VolumeSlider", Slider(audio.gameObject, volume + "Volume", 0, 100, _ => audio.VolumeSliderChanged, labelled: true));

		SystemSettingsSimulation simulation = Child<SystemSettingsSimulation>(d, "Simulation");
		GameObject s = simulation.gameObject;
		Set(simulation, "m_FullControlModeSwitch", Switch(s, "FullControlMode", simulation.OnControlSystemSwitch, labelled: true));
		Set(simulation, "m_AggressiveCpuUtilisationSwitch", Switch(s, "AggressiveCpuUtilisation", simulation.OnAggressiveCpuUtilisationSwitch, labelled: true));
		Set(simulation, "m_SimulationSpeedSlider", Slider(s, "SimulationSpeed", 10, 100, _ => simulation.OnSimspeed, labelled: true));
		Set(simulation, "m_BladeOpacitySlider", Slider(s, "BladeOpacity", 0, 100, _ => simulation.OnBladediskopacity, labelled: true));
		Set(simulation, "m_BladeSlapSlider", Slider(s, "BladeSlap", 0, 100, _ => simulation.OnBladeslapfrequency, labelled: true));
		Set(simulation, "m_CrashResetTimeSlider", Slider(s, "CrashResetTime", 0, 10, _ => simulation.OnCrashresettime, labelled: true));
		Set(simulation, "m_CrashToleranceSlider", Slider(s, "CrashTolerance", 0, 100, null, labelled: true));
		Dropdown responseMode = Child<Dropdown>(s, "DefaultFlybarless");
		responseMode.captionText = Child<Text>(responseMode.gameObject, "Caption");
		foreach (string mode in s_App.m_FlybarlessOptions)
			responseMode.options.Add(new Dropdown.OptionData(mode));
		responseMode.onValueChanged.AddListener(simulation.OnDefaultresponsemode);
		Set(simulation, "m_DefaultFlybarlessDropdown", responseMode);

		SystemSettingsRegional regional = Child<SystemSettingsRegional>(d, "Regional");
		GameObject r = regional.gameObject;
		Set(regional, "m_LanguageDropdown", SettingsControls.Drop(r, "Language", regional.OnSelectLanguage));
		Set(regional, "m_KeyboardLayoutDropdown", SettingsControls.Drop(r, "Keyboard", regional.OnSelectKeyboardLayout, "QWERTY", "AZERTY"));
		Set(regional, "m_SpeedUnitsDropdown", SettingsControls.Drop(r, "Speed units", regional.OnUnitsSpeed, "mph", "km/h"));

		SystemSettingsGeneral general = Child<SystemSettingsGeneral>(d, "General");
		Set(general, "m_Text", Child<Text>(general.gameObject, "DeviceRating"));
		Set(general, "m_AutoConfigSwitch", Switch(general.gameObject, "AutoConfig", general.ToggleAutoConfigSwitch, labelled: true));
		Button setup = Child<Button>(general.gameObject, "SetupSettings");
		setup.onClick.AddListener(general.OnClickSetupSettings);

		SystemSettingsData data = Child<SystemSettingsData>(d, "Data");
		Button reset = Child<Button>(data.gameObject, "ResetUserData");
		reset.onClick.AddListener(data.ResetAllUserData);
		Set(data, "m_ResetUserData", reset);
		Button verify = Child<Button>(data.gameObject, "VerifyData");
		verify.onClick.AddListener(data.VerifyData);
		Child<Button>(d, "Close").onClick.AddListener(dialog.ClickClose);
	}

	// The translator of the UI manager's tagged texts and the setter the regional settings call.
	static void LanguageTranslator()
	{
		i18n translator = s_UI.gameObject.AddComponent<i18n>();
		languageSetters setter = s_UI.gameObject.AddComponent<languageSetters>();
		Set(setter, "i18nObject", translator);
		s_UI.languageTextSetter = setter;
	}

	// Auto configuration: the device rating and the quality picker it switches on and off.
	static void QualityAutoConfiguration()
	{
		AutoConfiguration auto = Add<AutoConfiguration>(s_Scene);
		auto.autoQuality = Child<eageramoeba.DeviceRating.AutoQuality>(auto.gameObject, "AutoQuality");
		auto.deviceRating = Child<eageramoeba.DeviceRating.DeviceRating>(auto.gameObject, "DeviceRating");
	}

	// The confirm box the UI manager shows over the dialogs, hidden until asked.
	static void ConfirmBox()
	{
		MessageBoxConfirm box = Child<MessageBoxConfirm>(s_Canvas, "MessageBoxConfirm");
		Set(box, "m_MessageText", Child<Text>(box.gameObject, "Message"));
		foreach (string button in new[] { "Confirm", "Cancel" })
		{
			Button b = Child<Button>(box.gameObject, button);
			Set(box, "m_" + button + "Button", b);
			Set(box, "m_" + button + "Text", Child<Text>(b.gameObject, "Text"));
		}
		((Button)Field(box, "m_ConfirmButton").GetValue(box)).onClick.AddListener(box.OnComfirmButton);
		((Button)Field(box, "m_CancelButton").GetValue(box)).onClick.AddListener(box.OnCancelButton);
		box.gameObject.SetActive(false);
		s_UI.messageBoxConfirm = box;
	}

	// One camera controller per view the camera manager switches to, on the camera manager, which finds them there;
	// disabled until it switches to one.
	static void CameraControllers()
	{
		CameraManager cameras = BootManager<CameraManager>();
		CameraController[] controllers =
		{
			cameras.gameObject.AddComponent<PilotEye>(), cameras.gameObject.AddComponent<SmartViewCamera>(), cameras.gameObject.AddComponent<GroundInView>(),
			cameras.gameObject.AddComponent<CameraControllerFPV>(), cameras.gameObject.AddComponent<CameraControllerFPS>(), cameras.gameObject.AddComponent<WorkbenchCameraController>(),
			cameras.gameObject.AddComponent<SpectatorCamera>(), cameras.gameObject.AddComponent<SceneEditorCamera>()
		};
		WeldetroTypes.CameraControllerType[] types =
		{
			WeldetroTypes.CameraControllerType.CM_PILOT_EYE, WeldetroTypes.CameraControllerType.CM_SMART_VIEW, WeldetroTypes.CameraControllerType.CM_GROUND_IN_VIEW,
			WeldetroTypes.CameraControllerType.CM_FPV, WeldetroTypes.CameraControllerType.CM_FPS, WeldetroTypes.CameraControllerType.CM_WORK_BENCH,
			WeldetroTypes.CameraControllerType.CM_SPECTATOR, WeldetroTypes.CameraControllerType.CM_EDITOR
		};
		for (int i = 0; i < controllers.Length; i++)
		{
			controllers[i].cameraControllerType = types[i];
			controllers[i].enabled = false;
		}
	}

	// A camera view's settings panel (pilot eye, smart view, ground in view): its zoom and tracking sliders and its zoom
	// switches, each control joined to its own handler, which tells the panel; the FPV panel: its vertical angle (the
	// slider's own range) and field of view (-60..60) sliders, named by the settings the FPV camera handles and pushes
	// back; the free camera's none.
	static GameObject CameraViewPanel(GameObject panel, string view)
	{
		if (view == "fpv")
		{
			Slider(panel, "VerticalAngle", 0, 100, s => s.OnSliderChanged).settingName = "cameracontrollerfpv_verticalangle";
			Slider(panel, "FieldOfView", -60, 60, s => s.OnSliderChanged).settingName = "cameracontrollerfpv_fov";
		}
		System.Type type = view == "piloteye" ? typeof(PilotEyePanel) : view == "smartview" ? typeof(SmartViewPanel) : view == "groundinview" ? typeof(GroundInViewPanel) : null;
		if (type == null)
			return panel;
		Component settings = panel.AddComponent(type);
		foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			string name = f.Name.Substring(2);
			if (f.FieldType == typeof(SettingsSlider))
				f.SetValue(settings, Slider(panel, name, 0, 100, s => s.OnSliderChanged));
			else if (f.FieldType == typeof(SettingsSwitch))
				f.SetValue(settings, Switch(panel, name, null));
		}
		return panel;
	}

	// The music player: the player and its track list data, the dialog's timer (with its played and left times), volume,
	// play, pause, stop, back and forward buttons, and its list of folders and tracks with the row prefab (its button
	// joined to it) and its close button.
	static void MusicPlayer(Mp3PlayerDialog dialog)
	{
		Add<MP3Player>(s_Scene);
		Add<Mp3PlayerListData>(s_Scene);
		GameObject d = dialog.gameObject;
		Slider timer = Child<Slider>(d, "Timer");
		PlayerTimer times = timer.gameObject.AddComponent<PlayerTimer>();
		Set(times, "m_StartTimeText", Child<Text>(timer.gameObject, "StartTime"));
		Set(times, "m_EndTimeText", Child<Text>(timer.gameObject, "EndTime"));
		Slider volume = Child<Slider>(d, "Volume");
		volume.maxValue = 100;
		volume.onValueChanged.AddListener(v => dialog.OnVolumeSlider());
		Button play = Child<Button>(d, "Play");
		play.onClick.AddListener(dialog.OnClickPlay);
		Button pause = Child<Button>(d, "Pause");
		pause.onClick.AddListener(dialog.OnClickPause);
		pause.gameObject.SetActive(false);
		Child<Button>(d, "Stop").onClick.AddListener(dialog.OnClickStop);
		Child<Button>(d, "Backward").onClick.AddListener(dialog.OnShuttleBackward);
		Child<Button>(d, "Forward").onClick.AddListener(dialog.OnShuttleForward);
		Mp3Item item = Child<Mp3Item>(s_Prefabs, "Mp3Item");
		Set(item, "m_FilenameText", Child<Text>(item.gameObject, "Filename"));
		UnityEventTools.AddPersistentListener(item.gameObject.AddComponent<Button>().onClick, item.OnClick);
		Mp3PlayerList list = Child<Mp3PlayerList>(d, "List");
		Set(list, "m_Content", Child(list.gameObject, "Tracks", typeof(RectTransform)));
		Set(list, "m_PathsContent", Child(list.gameObject, "Folders", typeof(RectTransform)));
		Set(list, "m_Mp3ItemPrefab", item.gameObject);
		Set(dialog, "m_Timer", timer);
		Set(dialog, "m_Volume", volume);
		Set(dialog, "m_Mp3PlayerList", list);
		// The options: the folders and their tracks.
		Set(dialog, "m_OptionsPanel", list.gameObject);
		Child<Button>(d, "Options").onClick.AddListener(dialog.ClickLoadOptionsPanel);
		Child<Button>(list.gameObject, "Close").onClick.AddListener(dialog.ClickOptionsPanelClose);
		// Its folder button opens the file dialog for a folder, whose choice the list adds.
		Child<Button>(list.gameObject, "AddFolder").onClick.AddListener(BootManager<UIStateManager>().ShowFolderOpenDialog);
		// Its remove button removes the folder row last clicked.
		Child<Button>(list.gameObject, "RemoveFolder").onClick.AddListener(list.RemovePath);
		Set(dialog, "m_PlayButton", play);
		Set(dialog, "m_PauseButton", pause);
	}

	// The pilot's stats: name, crashes, current model, and the close button.
	static void StatsTexts(StatsMenu stats)
	{
		foreach (string text in new[] { "m_PlayerNameText", "m_NumCrashesText", "m_CurrentModelText" })
			Set(stats, text, Child<Text>(stats.gameObject, text));
		Child<Button>(stats.gameObject, "Close").onClick.AddListener(stats.OnClickClose);
	}

	// The switch indicators' battery: its charge text and bar.
	static void SwitchIndicatorsBattery(SwitchIndicators indicators)
	{
		BatteryPanel battery = Child<BatteryPanel>(indicators.gameObject, "Battery");
		battery.m_Text = Child<Text>(battery.gameObject, "Charge");
		battery.m_BatteryImage = Child<Image>(battery.gameObject, "Bar");
		battery.m_BatteryImage.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 20);
		indicators.m_BatteryPanel = battery;
	}

	// A labelled drop-down as the settings panels' prefabs hold it. The label is translated (tag i18n).
	static class SettingsControls
	{
		public static SettingsDropDown Drop(GameObject panel, string name, UnityAction<int> changed, params string[] options)
		{
			SettingsDropDown drop = Child<SettingsDropDown>(panel, name);
			drop.label = Label(drop.gameObject, name);
			drop.dropdown = Child<Dropdown>(drop.gameObject, "Dropdown");
			drop.dropdown.captionText = Child<Text>(drop.dropdown.gameObject, "Caption");
			foreach (string option in options)
				drop.dropdown.options.Add(new Dropdown.OptionData(option));
			if (changed != null)
				drop.dropdown.onValueChanged.AddListener(changed);
			return drop;
		}
	}

	// A settings slider as the panels' prefabs hold it: its child "Slider" over its range, joined to the handler that
	// changed gives for it (none where null; the slider's own OnSliderChanged tells its panel); where asked, its data,
	// its translated label and its step buttons (which it finds by their names).
	static SettingsSlider Slider(GameObject parent, string name, float min, float max, System.Func<SettingsSlider, UnityAction> changed, string data = "", bool labelled = false, bool stepped = false)
	{
		SettingsSlider slider = Child<SettingsSlider>(parent, name);
		if (labelled)
			Label(slider.gameObject, name);
		slider.slider = Child<Slider>(slider.gameObject, "Slider");
		slider.minValue = slider.slider.minValue = min;
		slider.maxValue = slider.slider.maxValue = max;
		slider.data = data;
		if (changed != null)
			UnityEventTools.AddVoidPersistentListener(slider.slider.onValueChanged, changed(slider));
		if (stepped)
		{
			slider.sliderButtonLeft = TxButton(slider.gameObject, "SliderButtonLeft", slider.LeftButtonClick);
			slider.sliderButtonRight = TxButton(slider.gameObject, "SliderButtonRight", slider.RightButtonClick);
		}
		return slider;
	}

	// A settings switch as the panels' prefabs hold it: its slider (0 off, 1 on) and the button that toggles it, its
	// change joined to changed (none where null); its data and, where asked, its translated label.
	static SettingsSwitch Switch(GameObject parent, string name, UnityAction changed, string data = "", bool labelled = false)
	{
		SettingsSwitch toggle = Child<SettingsSwitch>(parent, name);
		if (labelled)
			Set(toggle, "m_Label", Label(toggle.gameObject, name));
		Set(toggle, "m_Slider", Child<Slider>(toggle.gameObject, "Slider"));
		Set(toggle, "m_Button", TxButton(toggle.gameObject, "Button", toggle.ClickToggle));
		toggle.data = data;
		if (changed != null)
			UnityEventTools.AddPersistentListener(toggle.valueChangedEvent, changed);
		return toggle;
	}

	static Text Label(GameObject control, string text)
	{
		Text label = Child<Text>(control, "Label");
		label.text = text;
		label.gameObject.tag = "i18n";
		return label;
	}
}
