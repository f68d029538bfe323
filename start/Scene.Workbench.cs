// The boot scene's part for the workbench's dialogs.
using System.Collections.Generic;
using CP.ProChart;
using LapinerTools.Steam.Data;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro;

public static partial class Boot
{
	static void WorkbenchScene()
	{
		ModelHanger(s_UI.modelHanger);
		GameObject componentItem = ComponentItemPrefab();
		ComponentChange(s_UI.componentChange, componentItem);
		ComponentConfig(s_UI.componentConfig);
		ComponentSelector(s_UI.componentSelector, componentItem);
		QuickTuning();
		AirFoil(s_UI.airFoilPanel);
		ModelEditor(s_UI.modelEditor);
		WorkbenchCamera();
		// The dialogs that the code shows by another name than their field's (UpdateUnityDialogList lists them by it).
		Register("quick_flybarless", s_UI.quickSettings);
		Register("quick_fixedwing", s_UI.quickFixedWing);
		Register("modelsettings", s_UI.modelSettings);
	}

	static void Register(string name, Component dialog)
	{
		dialog.GetComponent<UnityDialog>().dialogReference = name;
	}

	// The model hangar: the shipped models, My Models and the workshop, one panel each, picked by a group of three
	// toggle buttons (in that order); the model name field that the pick hands on; the type filters and close.
	static void ModelHanger(ModelHangerDialog hangar)
	{
		GameObject d = hangar.gameObject;
		InputField name = TextField(d, "ModelName");
		GameObject icon = Child(s_Prefabs, "ModelIcon", typeof(RectTransform));
		ModelIcon modelIcon = icon.AddComponent<ModelIcon>();
		modelIcon.thumb = Child<Image>(icon, "Thumb");
		Set(modelIcon, "m_HighlightImage", icon.AddComponent<Image>());
		modelIcon.sceneNameText = Child<Text>(icon, "Name");
		// The icon is a button: a click picks its model.
		UnityEventTools.AddPersistentListener(icon.AddComponent<Button>().onClick, modelIcon.ClickIcon);
		ModelHangerPanel models = HangerPanel<ModelSelectPanel>(hangar, "ModelSelectPanel", icon, name);
		MyModelsPanel myModels = HangerPanel<MyModelsPanel>(hangar, "MyModelsPanel", icon, name);
		// Workbench and Fly: a shipped model's pick is taken on by the dialog, one of My Models' by its panel.
		HangerButtons(models, hangar.ClickSelectModelWB, hangar.ClickSelectModel);
		HangerButtons(myModels, myModels.ClickSelectModelWB, myModels.ClickSelectModel);
		Button delete = Child<Button>(myModels.gameObject, "Delete");
		delete.onClick.AddListener(myModels.ClickDelete);
		Set(myModels, "m_DeleteButton", delete);
		Child<Button>(myModels.gameObject, "Import").onClick.AddListener(myModels.ClickImport);
		Child<Button>(myModels.gameObject, "Export").onClick.AddListener(myModels.ClickExport);
		myModels.gameObject.SetActive(false);
		ModelHangerPanel online = Child<OnlineModelsPanel>(d, "OnlineModelsPanel");
		online.gameObject.SetActive(false);
		ToggleButtonGroup group = Child<ToggleButtonGroup>(d, "Panels");
		group.toggleButtons = new[] { CameraButton(group, "Models"), CameraButton(group, "MyModels"), CameraButton(group, "Online") };
		group.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
		Set(hangar, "m_ModelSelectPanel", models);
		Set(hangar, "m_MyModelsPanel", myModels);
		Set(hangar, "m_OnlineModelsPanel", online);
		Set(hangar, "m_SteamWorkshopBrowser", Child<SteamWorkshopBrowser>(online.gameObject, "Workshop"));
		Set(hangar, "m_PanelToggleGroup", group);
		Set(hangar, "m_ModelNameText", name);
		// The filters of both lists (all models, or one type) and the close button.
		Child<Button>(d, "All").onClick.AddListener(hangar.ClickAllModels);
		Child<Button>(d, "Helicopters").onClick.AddListener(hangar.ClickHelicopters);
		Child<Button>(d, "Planes").onClick.AddListener(hangar.ClickPlanes);
		Child<Button>(d, "Drones").onClick.AddListener(hangar.ClickDrones);
		Child<Button>(d, "Cars").onClick.AddListener(hangar.ClickCars);
		Child<Button>(d, "Close").onClick.AddListener(hangar.ClickClose);
	}

	static T HangerPanel<T>(ModelHangerDialog hangar, string name, GameObject icon, InputField modelName) where T : ModelHangerPanel
	{
		T panel = Child<T>(hangar.gameObject, name);
		GameObject go = panel.gameObject;
		Set(panel, "m_ItemPrefab", icon);
		Set(panel, "m_ScrollContent", Child(go, "Content", typeof(RectTransform)));
		Set(panel, "m_ModelNameText", modelName);
		Set(panel, "m_WorkbenchButton", Child<Button>(go, "Workbench"));
		Set(panel, "m_FlyButton", Child<Button>(go, "Fly"));
		Set(panel, "m_FlyText", Child<Text>(go, "FlyText"));
		Set(panel, "m_DriveText", Child<Text>(go, "DriveText"));
		return panel;
	}

	static void HangerButtons(ModelHangerPanel panel, UnityAction workbench, UnityAction fly)
	{
		panel.transform.Find("Workbench").GetComponent<Button>().onClick.AddListener(workbench);
		panel.transform.Find("Fly").GetComponent<Button>().onClick.AddListener(fly);
	}

	// A part in the component selector's and the part change's lists: its thumbnail and its name; the item is a
	// button that picks its part.
	static GameObject ComponentItemPrefab()
	{
		GameObject item = Child(s_Prefabs, "ComponentItem", typeof(RectTransform));
		ModelComponentItem component = item.AddComponent<ModelComponentItem>();
		UnityEventTools.AddPersistentListener(item.AddComponent<Button>().onClick, component.ClickComponentItem);
		component.thumb = Child<Image>(item, "Thumb");
		component.text = Child<Text>(item, "Text");
		return item;
	}

	// The part's properties, one coloured row each.
	static ComponentInfo ComponentInfo(GameObject dialog)
	{
		ComponentInfo info = Child<ComponentInfo>(dialog, "ComponentInfo");
		GameObject row = Child(s_Prefabs, "ComponentInfoItem", typeof(RectTransform));
		ComponentInfoItem item = row.AddComponent<ComponentInfoItem>();
		item.titleText = Child<Text>(row, "Title");
		item.valueText = Child<Text>(row, "Value");
		item.bgPanel = row.AddComponent<Image>();
		Set(info, "m_ComponentItemPrefab", row);
		Set(info, "m_ScrollContent", Child(info.gameObject, "Content", typeof(RectTransform)));
		Set(info, "m_Colors", new List<Color> { Color.white, Color.grey });
		return info;
	}

	// The part change: the parts that can take the selected part's place, the chosen one's properties, apply and cancel.
	static void ComponentChange(ComponentChange change, GameObject item)
	{
		Set(change, "m_ScrollContent", Child(change.gameObject, "Content", typeof(RectTransform)));
		Set(change, "m_ComponentItemPrefab", item);
		Set(change, "m_ComponentInfo", ComponentInfo(change.gameObject));
		Child<Button>(change.gameObject, "Apply").onClick.AddListener(change.ClickApply);
		Child<Button>(change.gameObject, "Cancel").onClick.AddListener(change.ClickCancel);
	}

	// The part set-up: one panel per part type (hidden until its part is selected), the part's properties, the
	// button that changes the part, the apply and cancel panel (its Apply and Cancel) or the close panel (its Close).
	static void ComponentConfig(ComponentConfig config)
	{
		GameObject d = config.gameObject;
		Set(config, "m_ComponentInfo", ComponentInfo(d));
		Child<Button>(d, "Change").onClick.AddListener(s_UI.ClickChangeComponent);
		ComponentConfigButtons buttons = Child<ComponentConfigButtons>(d, "Buttons");
		GameObject applyAndCancel = Child(buttons.gameObject, "ApplyAndCancel", typeof(RectTransform));
		Child<Button>(applyAndCancel, "Apply").onClick.AddListener(config.ClickApply);
		Child<Button>(applyAndCancel, "Cancel").onClick.AddListener(config.ClickCancel);
		Set(buttons, "m_ApplyAndCancelPanel", applyAndCancel);
		// The close panel shows instead of apply and cancel for a panel that writes as it goes (the flybarless gyro's).
		GameObject close = Child(buttons.gameObject, "Close", typeof(RectTransform));
		Child<Button>(close, "Close").onClick.AddListener(config.ClickConfigClose);
		close.SetActive(false);
		Set(buttons, "m_ClosePanel", close);
		config.componentConfigButtons = buttons;

		var battery = ConfigPanel<ComponentConfigBattery>(d, "wbbattery");
		Set(battery, "m_EmulationEnabledSwitch", Switch(battery.gameObject, "Emulate", battery.OnEmulationEnabledValueChanged));

		var fuel = ConfigPanel<ComponentConfigFuel>(d, "wbfuel");
		Drop(fuel, "FuelNitro", fuel.OnFuelNitroDropdownChanged, (string[])Field(fuel, "m_FuelNitroStringValues").GetValue(fuel));
		// Its smoke colours, as the panel names them (in the order of the smoke templates it stores).
		Drop(fuel, "SmokeColour", fuel.OnSmokeColourDropdownChanged, ((List<string>)Field(fuel, "m_FuelValues").GetValue(fuel)).ToArray());

		var servo = ConfigPanel<ComponentConfigServo>(d, "wbservo");
		Drop(servo, "Voltage", servo.OnClickServoVoltage);
		var horn = ConfigPanel<ComponentConfigServoHorn>(d, "wbservohorn");
		Drop(horn, "ServoHornBall", horn.OnServoHornBallDropdownChange, "Inner Hole", "Middle Hole", "Outer Hole");

		var mount = ConfigPanel<ComponentConfigMotorMount>(d, "wbmotormount");
		Set(mount, "m_SideThrustSlider", Slider(mount.gameObject, "SideThrust", -10, 10, s => s.OnSliderChanged, stepped: true));
		Set(mount, "m_DownThrustSlider", Slider(mount.gameObject, "DownThrust", -10, 10, s => s.OnSliderChanged, stepped: true));

		var governor = ConfigPanel<ComponentConfigGovernor>(d, "wbgovernor");
		Drop(governor, "GovernorMode", governor.OnGovernorModeChanged, "Off", "On", "Sensitivity");
		Set(governor, "m_NormalSwitch", Switch(governor.gameObject, "Normal", governor.OnNormalSwitchChanged));
		Set(governor, "m_RpmPanel", Child(governor.gameObject, "RpmPanel", typeof(RectTransform)));
		Set(governor, "m_NormalPanel", Child(governor.gameObject, "NormalPanel", typeof(RectTransform)));
		foreach (string n in new[] { "", "0", "1", "2" })
		{
			SettingsSlider rpm = Slider(governor.gameObject, "Rpm" + n, 0, 1000, s => s.OnSliderChanged, stepped: true);
			rpm.slider.onValueChanged.AddListener(v => governor.OnGovernorRpmChanged());
			Set(governor, "m_GovernorRpmSlider" + n, rpm);
		}

		var pinion = ConfigPanel<ComponentConfigPinion>(d, "wbpinion");
		Drop(pinion, "PinionTeeth", pinion.OnPinionTeethChanged);

		// The flybarless gyro: its sliders and switches by the attribs they edit (data); each slider group of
		// the code is there, the decay time (first of the main group) and the gyro sense switch hold controls.
		var flybarless = ConfigPanel<ComponentConfigFlybarless>(d, "wbflybarless");
		flybarless.gameObject.AddComponent<FlEqHelperService>();
		SettingsSlider decay = Slider(flybarless.gameObject, "Decay", 0, 100, s => s.OnSliderChanged, stepped: true);
		decay.data = "FlEqVBarDecayTime";
		foreach (string group in new[] { "M2", "M3", "M4", "M5", "M6", "T1", "T2", "T3", "T4" })
			Set(flybarless, "m_Sliders" + group, new SettingsSlider[0]);
		Set(flybarless, "m_SlidersM1", new[] { decay });
		Set(flybarless, "m_ReverseGyroSenseSwitch", Switch(flybarless.gameObject, "GyroSense", null, "FlEqGyroReverse"));
		// Its response mode (the panel lists the application's options) and its gyro mode (the panel's labels for off
		// and on).
		Dropdown responseMode = Child<Dropdown>(flybarless.gameObject, "FlybarlessMode");
		responseMode.captionText = Child<Text>(responseMode.gameObject, "Caption");
		responseMode.onValueChanged.AddListener(flybarless.OnFlybarlessModeValueChanged);
		Set(flybarless, "m_FlybarlessMode", responseMode);
		Dropdown gyroMode = Child<Dropdown>(flybarless.gameObject, "GyroMode");
		gyroMode.captionText = Child<Text>(gyroMode.gameObject, "Caption");
		foreach (string label in (List<string>)Field(flybarless, "m_GyroModeLabels").GetValue(flybarless))
			gyroMode.options.Add(new Dropdown.OptionData(label));
		gyroMode.onValueChanged.AddListener(flybarless.OnGyroModeValueChanged);
		Set(flybarless, "m_GyroMode", gyroMode);
		foreach (string side in new[] { "Left", "Right", "Centre" })
			Set(flybarless, "m_" + side + "ServoReverse", new SettingsSwitch[0]);

		var planeGyro = ConfigPanel<FixedWingGyroPanel>(d, "wbplanegyro");
		Set(planeGyro, "m_PropStabSwitch", Switch(planeGyro.gameObject, "PropStab", null, "FlEqPlaneGyroPropStab"));
		// Its rudder rate gain, as stored, 0 to 1 in steps of a tenth.
		SettingsSlider rudder = Tenths(Slider(planeGyro.gameObject, "Rudder", 0, 1, s => s.OnSliderChanged, stepped: true));
		rudder.data = "FlEqPlaneGyroRudderRateGain";
		Set(planeGyro, "m_Sliders", new List<SettingsSlider> { rudder });

		var canopy = ConfigPanel<ComponentConfigCanopy>(d, "wbcanopy");
		GameObject custom = Child(canopy.gameObject, "Custom", typeof(RectTransform));
		custom.SetActive(false);
		Set(canopy, "m_CustomPanel", custom);
		Set(canopy, "m_ScrollContent", Child(custom, "Content", typeof(RectTransform)));
		// The canopy's own change and show/hide buttons.
		Child<Button>(canopy.gameObject, "Change").onClick.AddListener(config.ClickCanopyChange);
		Child<Button>(canopy.gameObject, "Visibility").onClick.AddListener(config.ClickCanopyToggleVisibility);

		// The main blades' panel shows the pitch gauge, on the model or as text, each by its button.
		var blades = ConfigPanel<ComponentConfigMainBlades>(d, "wbmainblades");
		Set(blades, "m_EditPanel", Child(blades.gameObject, "Edit", typeof(RectTransform)));
		UnityEventTools.AddPersistentListener(Child<Button>(blades.gameObject, "PitchGauge").onClick, blades.OnClickShowPitchGauge);
		UnityEventTools.AddPersistentListener(Child<Button>(blades.gameObject, "TextPitchGauge").onClick, blades.OnClickShowTextPitchGauge);
		// The pitch gauge's reading as text on the screen, which the component selector's pitch gauge switch shows.
		s_App.m_PitchGaugeText = Child<Text>(s_Canvas, "PitchGaugeText");
		s_App.m_PitchGaugeText.gameObject.SetActive(false);

		var weight = ConfigPanel<WeightPanel>(d, "wbweight");
		Set(weight, "m_WeightSlider", Slider(weight.gameObject, "Weight", 0, 200, s => s.OnSliderChanged, stepped: true));

		config.panels = d.GetComponentsInChildren<ComponentConfigPanel>(true);
		config.defaultPanel = Child<ComponentConfigPanel>(d, "Default");
		config.defaultPanel.gameObject.SetActive(false);
	}

	static T ConfigPanel<T>(GameObject config, string configType) where T : ComponentConfigPanel
	{
		T panel = Child<T>(config, typeof(T).Name);
		panel.configType = configType;
		panel.gameObject.SetActive(false);
		return panel;
	}

	// A dropdown m_<name>Dropdown of a panel, its change handled by the panel.
	static Dropdown Drop(Component panel, string name, UnityAction<int> changed, params string[] options)
	{
		Dropdown drop = Child<Dropdown>(panel.gameObject, name);
		drop.captionText = Child<Text>(drop.gameObject, "Caption");
		foreach (string o in options)
			drop.options.Add(new Dropdown.OptionData(o));
		drop.onValueChanged.AddListener(changed);
		Set(panel, "m_" + name + "Dropdown", drop);
		return drop;
	}

	// The component selector: the model's parts, its name, its model panels with their hue presets; its hide and
	// show buttons and the virtual transmitter's toggle.
	static void ComponentSelector(ComponentSelector selector, GameObject item)
	{
		GameObject d = selector.gameObject;
		GameObject main = Child(d, "MainPanel", typeof(RectTransform));
		Set(selector, "m_MainPanel", main);
		// Hide folds the main panel away to the show button, which unfolds it.
		Child<Button>(main, "Hide").onClick.AddListener(selector.OnHidePanel);
		Button show = Child<Button>(d, "Show");
		show.onClick.AddListener(selector.OnShowPanel);
		Set(selector, "m_ShowButton", show.gameObject);
		Set(selector, "m_UploadPanel", Child(d, "Upload", typeof(RectTransform)));
		selector.transform.Find("Upload").gameObject.SetActive(false);
		selector.transform.Find("Show").gameObject.SetActive(false);
		Set(selector, "m_ScrollContent", Child(main, "Content", typeof(RectTransform)));
		Set(selector, "m_ComponentItemPrefab", item);
		Set(selector, "m_ModelText", Child<Text>(main, "ModelName"));
		// The toggle that shows and hides the virtual transmitter.
		Toggle virtualTx = Child<Toggle>(main, "VirtualTx");
		UnityEventTools.AddVoidPersistentListener(virtualTx.onValueChanged, selector.ToggleShowVirtualTx);
		Set(selector, "m_VirtualTxToggles", new[] { virtualTx });
		// One model panel per shipped model type, of which the selector shows the current model's; each holds its
		// type's hue presets. The helicopter's also holds its canopy, pitch gauge and rotor switches and its weight.
		ComponentSelectorModelPanel heli = ModelPanel(selector, main, "Heli", Model.ModelType.E_MODEL_TYPE_HELICOPTER, "m_HelicopterToggleGroup");
		Set(heli, "m_CanopyToggleSwitch", Switch(heli.gameObject, "Canopy", heli.ToggleCanopy));
		Set(heli, "m_PitchGaugeSwitch", Switch(heli.gameObject, "PitchGauge", heli.TogglePitchGauge));
		ToggleButtonGroup rotor = Child<ToggleButtonGroup>(heli.gameObject, "Rotor");
		rotor.toggleButtons = new[] { CameraButton(rotor, "Aft"), CameraButton(rotor, "Left"), CameraButton(rotor, "Fore"), CameraButton(rotor, "Right"), CameraButton(rotor, "Spinning") };
		rotor.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
		NameTextPair weight = Child<NameTextPair>(heli.gameObject, "ModelWeight");
		weight.valueText = Child<Text>(weight.gameObject, "Value");
		Set(heli, "m_RotorToggle", rotor);
		Set(heli, "m_ModelWeightText", weight);
		ModelPanel(selector, main, "Plane", Model.ModelType.E_MODEL_TYPE_PLANE, "m_PlaneToggleGroup");
		ModelPanel(selector, main, "Car", Model.ModelType.E_MODEL_TYPE_CAR, "m_CarToggleGroup");
		ModelPanel(selector, main, "MultiRotor", Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR, "m_DroneToggleGroup");
	}

	// A model type's panel with the switches of every type (the transmitters, skeleton view, CG mode, night lights,
	// dual rates), each joined to its handler, and the type's hue presets (original colours first), listed by the
	// selector.
	static ComponentSelectorModelPanel ModelPanel(ComponentSelector selector, GameObject main, string name, Model.ModelType type, string hueGroup)
	{
		ComponentSelectorModelPanel panel = Child<ComponentSelectorModelPanel>(main, name + "Panel");
		GameObject p = panel.gameObject;
		panel.modelType = type;
		Set(panel, "m_ShowVtxSwitch", Switch(p, "VirtualTx", panel.ToggleShowVirtualTx));
		Set(panel, "m_ShowVisualTxSwitch", Switch(p, "VisualTx", panel.ToggleShowVisualTx));
		Set(panel, "m_SkeletonViewSwitch", Switch(p, "SkeletonView", panel.ToggleSkeletonView));
		Set(panel, "m_CGModeSwitch", Switch(p, "CGMode", panel.ToggleCGMode));
		Set(panel, "m_NightLightsSwitch", Switch(p, "NightLights", panel.ToggleNightLights));
		Set(panel, "m_DualRatesSwitch", Switch(p, "DualRates", panel.ToggleDualRates));
		ToggleButtonGroup hues = Child<ToggleButtonGroup>(p, name + "Hues");
		hues.toggleButtons = new[] { CameraButton(hues, "Original"), CameraButton(hues, "Hue1"), CameraButton(hues, "Hue2") };
		hues.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
		Set(selector, hueGroup, hues);
		selector.modelPanels.Add(panel);
		return panel;
	}

	// Quick tuning: the flybarless and tail dialogs with their sliders by the attribs they edit and the flybarless
	// helper they read, the plane's quick dialog; the multirotor's PID and rate sliders under the model settings.
	static void QuickTuning()
	{
		GameObject quick = s_UI.quickSettings.gameObject;
		QuickFlybarless flybarless = quick.AddComponent<QuickFlybarless>();
		quick.AddComponent<FlEqHelperService>();
		Set(flybarless, "m_Sliders", TuningSliders(quick, flybarless.OnSliderChanged, "FlEqVBarAilGain", "FlEqVBarDecayTime"));
		Dropdown mode = Child<Dropdown>(quick, "Mode");
		mode.captionText = Child<Text>(mode.gameObject, "Caption");
		mode.onValueChanged.AddListener(flybarless.OnFlybarlessModeValueChanged);
		Set(flybarless, "m_FlybarlessMode", mode);
		Child<Button>(quick, "Apply").onClick.AddListener(flybarless.ClickApply);
		Child<Button>(quick, "Close").onClick.AddListener(flybarless.ClickClose);

		GameObject tail = s_UI.quickTail.gameObject;
		QuickTail quickTail = tail.AddComponent<QuickTail>();
		tail.AddComponent<FlEqHelperService>();
		SettingsSlider[] tailSliders = TuningSliders(tail, quickTail.OnSliderChanged, "FlEqGyroHLGain", "FlEqGyroServoOffset");
		// The heading lock gain is shown as stored (FlEqHelperService leaves it unconverted): its slider runs over the gain, 0 to 1,
		// in steps of a tenth.
		tailSliders[0].maxValue = tailSliders[0].slider.maxValue = 1;
		Tenths(tailSliders[0]);
		Set(quickTail, "m_Sliders", tailSliders);
		Child<Button>(tail, "Apply").onClick.AddListener(quickTail.ClickApply);

		// A plane's quick dialog: its Apply resets the model, its Close (as the flybarless dialog's and the model
		// settings') hides it.
		QuickFixedwing fixedWing = s_UI.quickFixedWing.gameObject.AddComponent<QuickFixedwing>();
		Child<Button>(fixedWing.gameObject, "Apply").onClick.AddListener(fixedWing.ClickApply);
		Child<Button>(fixedWing.gameObject, "Close").onClick.AddListener(fixedWing.ClickClose);

		Child<Button>(s_UI.modelSettings.gameObject, "Close").onClick.AddListener(s_UI.modelSettings.ClickClose);
		GameObject multi = Child(s_UI.modelSettings.gameObject, "MultiRotorSettings", typeof(RectTransform));
		MultiRotorSettings settings = multi.AddComponent<MultiRotorSettings>();
		// Unity's serializer makes the settings an empty one; a multirotor's own replace them.
		Set(settings, "m_Settings", new weldetro.json.drone_stab_settings());
		// The flight mode buttons, each loading the mode that the settings highlight it for (one at a time: a group).
		var modes = new Dictionary<string, UnityAction> { { "Acro", settings.MultiRotorModeRateClick },
			{ "Horizon", settings.MultiRotorModeRattitudeClick }, { "Angle", settings.MultiRotorModeAttitudeClick } };
		ToggleButtonGroup group = multi.AddComponent<ToggleButtonGroup>();
		group.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
		var toggles = new List<ToggleButton>();
		foreach (KeyValuePair<string, UnityAction> m in modes)
		{
			Button button = Child<Button>(multi, m.Key);
			ToggleButton toggle = button.gameObject.AddComponent<ToggleButton>();
			toggles.Add(toggle);
			button.onClick.AddListener(toggle.OnClick);
			button.onClick.AddListener(m.Value);
			Set(settings, "m_" + m.Key + "Btn", toggle);
		}
		group.toggleButtons = toggles.ToArray();
		Slider(multi, "RollP", 0, 100, s => s.OnSliderChanged, stepped: true).settingName = "Pid/Roll/P";
		Slider(multi, "RollRate", 0, 1000, s => s.OnSliderChanged, stepped: true).settingName = "Rates/Roll";
	}

	// A 0-1 slider whose arrow buttons step by a tenth.
	static SettingsSlider Tenths(SettingsSlider slider)
	{
		Set(slider, "m_IncreamentValue", 0.1f);
		Set(slider, "m_DecreamentValue", 0.1f);
		return slider;
	}

	static SettingsSlider[] TuningSliders(GameObject dialog, UnityAction changed, params string[] data)
	{
		SettingsSlider[] sliders = new SettingsSlider[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			sliders[i] = Slider(dialog, data[i], 0, 100, s => s.OnSliderChanged, stepped: true);
			sliders[i].slider.onValueChanged.AddListener(v => changed());
			sliders[i].data = data[i];
		}
		return sliders;
	}

	// The airfoil panel's curve: a chart per curve (lift, drag, moment) picked by tabs, the value slider of the
	// chosen point, and the translate and scale arrow buttons with their step sliders.
	static void AirFoil(AirFoilPanel panel)
	{
		AirFoilCurve curve = Child<AirFoilCurve>(panel.gameObject, "Curve");
		var charts = new List<LineChart>();
		foreach (string c in new[] { "Lift", "Drag", "Moment" })
			charts.Add(Child<LineChart>(curve.gameObject, c));
		Set(curve, "m_Charts", charts);
		// The tabs: a toggle button per chart (the first one on), each showing its chart.
		Set(curve, "m_GraphTab", TxTabs(curve.gameObject, charts.ConvertAll(c => c.gameObject).ToArray()));
		Set(curve, "m_TranslateButtons", Arrows(curve.gameObject, "Translate"));
		Set(curve, "m_ScaleButtons", Arrows(curve.gameObject, "Scale"));
		// The value slider's change writes the chosen point (the handler reads the slider itself).
		SettingsSlider value = Slider(curve.gameObject, "Value", -100, 100, s => s.OnSliderChanged, stepped: true);
		value.slider.onValueChanged.AddListener(v => curve.OnValueSliderChanged(0));
		Set(curve, "m_ValueSlider", value);
		Set(curve, "m_TranslateSlider", Slider(curve.gameObject, "TranslateBy", 0, 10, s => s.OnSliderChanged, stepped: true));
		// The scale step is a share of the points' values (0.1 scales by 1.1 or 0.9), stepped by tenths.
		Set(curve, "m_ScaleSlider", Tenths(Slider(curve.gameObject, "ScaleBy", 0, 1, s => s.OnSliderChanged, stepped: true)));
		Set(panel, "m_Curve", curve);
		Child<Button>(panel.gameObject, "Open").onClick.AddListener(panel.ClickOpen);
		Child<Button>(panel.gameObject, "Save").onClick.AddListener(panel.ClickSave);
		Child<Button>(panel.gameObject, "Reset").onClick.AddListener(panel.ClickReset);
	}

	// Arrow buttons: up, down, left and right, each joined to its click.
	static ArrowButtons Arrows(GameObject parent, string name)
	{
		ArrowButtons arrows = Child<ArrowButtons>(parent, name);
		Set(arrows, "m_UpButton", TxButton(arrows.gameObject, "Up", arrows.ClickUp));
		Set(arrows, "m_DownButton", TxButton(arrows.gameObject, "Down", arrows.ClickDown));
		Set(arrows, "m_LeftButton", TxButton(arrows.gameObject, "Left", arrows.ClickLeft));
		Set(arrows, "m_RightButton", TxButton(arrows.gameObject, "Right", arrows.ClickRight));
		return arrows;
	}

	// The model editor: the object's name or id, its joint limits and its properties; Update shows the object's
	// limits and properties, Reload writes its limits and reloads it.
	static void ModelEditor(ModelEditor editor)
	{
		Set(editor, "m_SelectedObjectText", TextField(editor.gameObject, "Object"));
		// The joint limits are typed: the editor reads the text of their input field.
		InputField limits = TextField(editor.gameObject, "AngularLimits");
		limits.textComponent = Child<Text>(limits.gameObject, "Text");
		Set(editor, "m_AngularLimitsText", limits.textComponent);
		Set(editor, "m_PropertiesText", Child<Text>(editor.gameObject, "Properties"));
		Child<Button>(editor.gameObject, "Update").onClick.AddListener(editor.OnClickUpdate);
		Child<Button>(editor.gameObject, "Reload").onClick.AddListener(editor.OnClickReload);
	}

	// The workbench camera, with the selection buffer that picks a part under the mouse through a camera of its
	// own (kept inactive between picks).
	static void WorkbenchCamera()
	{
		GameObject camera = Child(s_Prefabs, "WorkbenchCamera");
		camera.AddComponent<Camera>();
		SelectionBuffer buffer = camera.AddComponent<SelectionBuffer>();
		buffer.m_SelectionCamera = Child(camera, "SelectionCamera", typeof(Camera)).GetComponent<Camera>();
		buffer.m_SelectionCamera.gameObject.SetActive(false);
		CameraManager cameras = BootManager<CameraManager>();
		cameras.m_WorkbenchCameraPrefabs = System.Array.ConvertAll(cameras.m_WorkbenchCameraPrefabs, c => camera);
	}
}
