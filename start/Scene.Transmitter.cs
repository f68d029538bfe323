// The boot scene's part for the transmitter's panels and wizards.
using System;
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using weldetro;

public static partial class Boot
{
	static void TransmitterScene()
	{
		Transmitter transmitter = BootManager<Transmitter>();
		transmitter.transmitterCalibration = Child<TransmitterCalibration>(transmitter.gameObject, "Calibration");

		s_UI.setupWizard = SetupWizard(s_Canvas);
		// The input configuration's tabs, in their order: profiles, device and deadband settings, stick channels,
		// switch functions, live axes and buttons.
		InputConfiguration config = s_UI.inputConfiguration;
		GameObject[] panels =
		{
			TxProfiles(config.gameObject),
			TxSettings(config.gameObject),
			StickRows(config.gameObject),
			FunctionRows(config.gameObject),
			AxisDisplays(config.gameObject),
		};
		TabButtonsUI tabs = TxTabs(config.gameObject, panels);
		Set(config, "m_TransmittersToggleButton", tabs.buttons[0]);
		// The label over the tabs that names the current profile (the dialog's Update writes it every frame).
		NameTextPair currentTx = Child<NameTextPair>(config.gameObject, "CurrentTx");
		currentTx.valueText = Child<Text>(currentTx.gameObject, "Value");
		Set(config, "m_CurrentTx", new List<NameTextPair> { currentTx });
		Set(config, "m_CalibrationWizard", CalibrationWizard(config));
		TxButton(config.gameObject, "Close", config.ClickClose);
		Set(config, "m_InputWizard", InputWizard(config));
		VirtualTxPanels(s_UI.virtualTransmitter);
		VisualTxWindows(s_UI.visualTransmitterDialog);
		IndicatorPanels(s_UI.switchIndicators);
		// The start menu's buttons for the input configuration and the set-up wizard (the UI state manager's handlers).
		UIStateManager states = BootManager<UIStateManager>();
		TxButton(s_UI.startMenu.gameObject, "Transmitter", states.ClickTransmitter);
		TxButton(s_UI.startMenu.gameObject, "SetupWizard", states.ClickSetupWizard);
	}

	// A row of tab buttons (highlighted toggle buttons in a group) over its panels, the first one chosen; a
	// click on a button toggles it, then its group, and the tabs show its panel in the next frame. The panels are
	// laid out shown: the first showing of the dialog sets them all up, then the tabs hide all but the chosen one.
	static TabButtonsUI TxTabs(GameObject parent, GameObject[] panels)
	{
		TabButtonsUI tabs = Child<TabButtonsUI>(parent, "Tabs");
		ToggleButtonGroup group = tabs.gameObject.AddComponent<ToggleButtonGroup>();
		ToggleButton[] buttons = new ToggleButton[panels.Length];
		for (int i = 0; i < panels.Length; i++)
		{
			Button button = Child<Button>(tabs.gameObject, panels[i].name);
			buttons[i] = button.gameObject.AddComponent<ToggleButton>();
			button.onClick.AddListener(buttons[i].OnClick);
			button.onClick.AddListener(group.OnClick);
		}
		buttons[0].isActivated = true;
		group.toggleButtons = buttons;
		group.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
		tabs.buttons = buttons;
		tabs.panels = panels;
		return tabs;
	}

	// The transmitters tab: the profile icons in a scrolled list (one TxIcon per profile, from its prefab: a button
	// that selects it, with its name's field and delete button), the add button, the custom transmitter wizard and
	// its own set-up wizard that adding a transmitter opens (in place of the list), the export and import buttons.
	static GameObject TxProfiles(GameObject config)
	{
		TransmittersPanel panel = Child<TransmittersPanel>(config, "Transmitters");
		GameObject list = Child(panel.gameObject, "List", typeof(RectTransform));
		GameObject content = Child(Child(list, "Viewport", typeof(RectTransform)), "Content", typeof(RectTransform));
		TxIcon icon = Child<TxIcon>(s_Prefabs, "TxIcon");
		icon.inputField = TextField(icon.gameObject, "Name");
		UnityEventTools.AddPersistentListener(icon.inputField.onEndEdit, icon.OnEndEdit);
		icon.highlight = Child<Image>(icon.gameObject, "Highlight");
		UnityEventTools.AddPersistentListener(icon.gameObject.AddComponent<Button>().onClick, icon.OnClick);
		TxButton(icon.gameObject, "Delete", icon.OnClickDelete);
		TxButton(panel.gameObject, "AddTransmitter", panel.OnClickAddTransmitter);
		TxButton(panel.gameObject, "Save", panel.ClickSave);
		TxButton(panel.gameObject, "Import", panel.ClickImport);
		Set(panel, "m_Content", content);
		Set(panel, "m_TxIconPrefab", icon.gameObject);
		Set(panel, "m_TransmittersPanel", list);
		Set(panel, "m_Wizard", TxWizard(panel.gameObject));
		Set(panel, "m_SetupWizard", SetupWizard(panel.gameObject));
		s_UI.transmittersPanel = panel;
		return panel.gameObject;
	}

	// The custom transmitter wizard: one page per step (the gyro page steps through the switch's three
	// positions), the button sets that its pages show (next on the stick centres, previous, skip and next on a step,
	// previous and finish on the last), the transmitter drawn with its arrows and the detected channel's text.
	static TxWizardDialog TxWizard(GameObject parent)
	{
		GameObject go = Child(parent, "TxWizard", typeof(RectTransform));
		go.SetActive(false);
		TxWizardDialog wizard = go.AddComponent<TxWizardDialog>();
		List<TxWizardDialog.Pages> steps = new List<TxWizardDialog.Pages>((TxWizardDialog.Pages[])Enum.GetValues(typeof(TxWizardDialog.Pages)));
		GameObject[] pages = new GameObject[steps.Count];
		for (int i = 0; i < pages.Length; i++)
		{
			pages[i] = Child(go, steps[i].ToString(), typeof(RectTransform));
			pages[i].SetActive(false);
		}
		TxSwitchWizardPanel gyro = pages[(int)TxWizardDialog.Pages.Gyro].AddComponent<TxSwitchWizardPanel>();
		gyro.numPages = 3;
		foreach (string text in new[] { "Gyro", "NormalButton", "IdleUp", "ThrottleHold", "ChannelNormal", "ChannelIdleUp", "ChannelThrottleHold" })
			Set(gyro, "m_" + text + "Text", Child<Text>(gyro.gameObject, text));
		Set(wizard, "m_Pages", pages);
		Set(wizard, "m_CurrentPages", steps);
		GameObject buttons = Child(go, "Buttons", typeof(RectTransform));
		WizardButtons(wizard, buttons, true);
		Transmitter2d transmitter = VisualTransmitter(go);
		foreach (TransmitterStick stick in new[] { transmitter.leftStick, transmitter.rightStick })
		{
			List<GameObject> arrows = new List<GameObject>();
			foreach (string arrow in new[] { "Up", "Down", "Left", "Right" })
				arrows.Add(Child(stick.gameObject, arrow, typeof(RectTransform)));
			Set(stick, "m_Arrows", arrows);
		}
		Set(wizard, "m_Transmitter", transmitter);
		wizard.resultText = Child<Text>(go, "Result");
		return wizard;
	}

	// A set-up wizard (UIManager's, shown on the first run and from the start menu; the transmitters tab's and the input
	// wizard's own): language (which it shows the UI in at once) and flybarless response on its first page, transmitter
	// make, mode, adapter and device on its second; its close button, and the button sets that its pages show: next on the
	// first, previous and next on one between, previous and finish on the last.
	static SetupWizardDialog SetupWizard(GameObject parent)
	{
		GameObject go = Child(parent, "SetupWizard", typeof(RectTransform));
		go.SetActive(false);
		SetupWizardDialog wizard = go.AddComponent<SetupWizardDialog>();
		GameObject first = Child(go, "Preferences", typeof(RectTransform)), second = Child(go, "Transmitter", typeof(RectTransform));
		first.SetActive(false);
		second.SetActive(false);
		Set(wizard, "m_Pages", new[] { first, second });
		Dropdown language = TxDropDown(first, "Language");
		UnityEventTools.AddPersistentListener(language.onValueChanged, wizard.OnLanguageDropDown);
		Set(wizard, "m_LanguageDropDown", language);
		Set(wizard, "m_FlybarlessSettingDropDown", TxDropDown(first, "Flybarless"));
		Set(wizard, "m_TxMakeDropDown", TxDropDown(second, "Make"));
		Set(wizard, "m_TxModeDropDown", TxDropDown(second, "TxMode"));
		Set(wizard, "m_AdapterDropDown", TxDropDown(second, "Adapter"));
		Dropdown devices = TxDropDown(second, "Devices");
		devices.onValueChanged.AddListener(wizard.OnDeviceDropDown);
		Set(wizard, "m_DevicesDropDown", devices);
		GameObject buttons = Child(go, "Buttons", typeof(RectTransform));
		TxButton(buttons, "Close", wizard.ClickClose);
		WizardButtons(wizard, buttons);
		return wizard;
	}

	// The settings tab: the device panel (make, adapter, device, bind, reset to the make's preset, the controller
	// map's export and import, raw input) and the deadband panel (also with its direct input switch).
	static GameObject TxSettings(GameObject config)
	{
		GameObject settings = Child(config, "Settings", typeof(RectTransform));
		TxDevicePanel device = Child<TxDevicePanel>(settings, "Device");
		Dropdown make = TxDropDown(device.gameObject, "Make"), adapter = TxDropDown(device.gameObject, "Adapter"), devices = TxDropDown(device.gameObject, "Devices");
		make.onValueChanged.AddListener(device.OnTxMakeDropDown);
		// The adapter's choice is taken as the input mode, then stored (OnTxModeDropDown reads the adapter drop-down).
		adapter.onValueChanged.AddListener(device.OnAdapterDropDown);
		adapter.onValueChanged.AddListener(device.OnTxModeDropDown);
		devices.onValueChanged.AddListener(device.OnDevicesDropDown);
		Set(device, "m_PresetsDropDown", make);
		Set(device, "m_AdapterDropDown", adapter);
		Set(device, "m_DevicesDropDown", devices);
		Set(device, "m_BindButton", TxButton(device.gameObject, "Bind", device.ClickBind));
		TxButton(device.gameObject, "Reset", device.OnResetClick);
		TxButton(device.gameObject, "Save", device.ClickSave);
		TxButton(device.gameObject, "Import", device.ClickImport);
		Set(device, "m_DirectInputSwitch", Switch(device.gameObject, "DirectInput", device.OnDirectInputSwitch));

		InputSettingsPanel deadbands = Child<InputSettingsPanel>(settings, "Deadbands");
		Set(deadbands, "m_BindButton", TxButton(deadbands.gameObject, "Bind", deadbands.ClickBind));
		TxButton(deadbands.gameObject, "Reset", deadbands.OnResetClick);
		TxButton(deadbands.gameObject, "Save", deadbands.ClickSave);
		TxButton(deadbands.gameObject, "Import", deadbands.ClickImport);
		Set(deadbands, "m_DirectInputSwitch", Switch(deadbands.gameObject, "DirectInput", deadbands.OnDirectInputSwitch));
		adapter = TxDropDown(deadbands.gameObject, "Adapter");
		adapter.onValueChanged.AddListener(deadbands.OnAdapterDropDown);
		adapter.onValueChanged.AddListener(deadbands.OnTxModeDropDown);
		Set(deadbands, "m_AdapterDropDown", adapter);
		devices = TxDropDown(deadbands.gameObject, "Devices");
		devices.onValueChanged.AddListener(deadbands.OnDevicesDropDown);
		Set(deadbands, "m_DevicesDropDown", devices);
		foreach (string slider in new[] { "CyclicDeadband", "GyroDeadband" })
			Set(deadbands, "m_" + slider + "Slider", Slider(deadbands.gameObject, slider, 0, 100, _ => slider == "CyclicDeadband" ? deadbands.OnCyclicDeadbandSlider : deadbands.OnGyroDeadbandSlider));
		return settings;
	}

	// The sticks tab: one tab per vehicle type (heli, plane, drone, car), each with its rows of stick functions, made
	// from the row prefab by the panel's own editor set-up (InputAssignPanel.Setup). It has no truck tab: the code
	// reads no m_TruckPanel and makes no rows without a content, and a truck's rows would write into the heli map
	// (Transmitter.GetModelTypeAsString has no truck).
	static GameObject StickRows(GameObject config)
	{
		InputAssignPanel panel = Child<InputAssignPanel>(config, "Sticks");
		string[] types = { "Heli", "Plane", "Drone", "Car" };
		GameObject[] panels = new GameObject[types.Length];
		for (int t = 0; t < types.Length; t++)
		{
			panels[t] = Child(panel.gameObject, types[t], typeof(RectTransform));
			Set(panel, "m_" + types[t] + "Panel", panels[t]);
			Set(panel, "m_" + types[t] + "PanelContent", Child(panels[t], "Content", typeof(RectTransform)));
		}
		Set(panel, "m_InputAssignPrefab", StickRowPrefab());
		FrameLoop.Edit(panel.Setup);
		Set(panel, "m_Tab", TxTabs(panel.gameObject, panels));
		return panel.gameObject;
	}

	// A stick row: its reverse switch, input drop-down, assign and channel step buttons joined to the row's handlers;
	// its label, input text, position (also as text) and arrows.
	static InputAssignItem StickRowPrefab()
	{
		InputAssignItem item = Child<InputAssignItem>(s_Prefabs, "InputAssignItem");
		Set(item, "m_Reverse", Switch(item.gameObject, "Reverse", item.OnReverseClick));
		Dropdown input = TxDropDown(item.gameObject, "Input");
		UnityEventTools.AddPersistentListener(input.onValueChanged, item.OnDropDown);
		Set(item, "m_InputDropDown", input);
		Set(item, "m_InputButton", TxButton(item.gameObject, "Assign", item.OnInputAssignClick));
		TxButton(item.gameObject, "Prev", item.OnPrevChannel);
		TxButton(item.gameObject, "Next", item.OnNextChannel);
		Set(item, "m_InputText", Child<Text>(item.gameObject, "InputText"));
		Set(item, "m_FunctionText", Child<Text>(item.gameObject, "Label"));
		Slider position = Child<Slider>(item.gameObject, "Position");
		position.minValue = -1f;
		Set(item, "m_PositionSlider", position);
		Set(item, "m_PositionText", Child<Text>(item.gameObject, "PositionText"));
		item.downImage = Child<Image>(item.gameObject, "Down");
		item.upImage = Child<Image>(item.gameObject, "Up");
		return item;
	}

	// The functions tab: the ESC mode switch over the helicopter's switch functions, one panel for normal mode (normal
	// and idle up) and one for rpm mode (three rpm switches), each with the controller map's export, import and reset to
	// the make's preset, their rows made from the row prefab by the panel's own
	// editor set-up (FunctionsPanel.SetupFunctions), which finds the rows among the active ones: the panel is made
	// shown, as the editor shows it then, and placed in the tab.
	static GameObject FunctionRows(GameObject config)
	{
		FunctionsTab tab = Child<FunctionsTab>(config, "Functions");
		Set(tab, "m_NormalSwitch", Switch(tab.gameObject, "NormalMode", tab.OnNormalSwitch));
		GameObject row = FunctionRowPrefab();
		foreach (bool isNormal in new[] { true, false })
		{
			FrameLoop.Edit(() =>
			{
				FunctionsPanel panel = new GameObject(isNormal ? "Normal" : "Rpm", typeof(RectTransform)).AddComponent<FunctionsPanel>();
				Set(panel, "m_IsNormalMode", isNormal);
				Set(panel, "m_Content", Child(panel.gameObject, "Content", typeof(RectTransform)));
				Set(panel, "m_FunctionPrefab", row);
				TxButton(panel.gameObject, "Save", panel.ClickSave);
				TxButton(panel.gameObject, "Import", panel.ClickImport);
				TxButton(panel.gameObject, "Reset", panel.OnResetClick);
				typeof(FunctionsPanel).GetMethod("SetupFunctions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(panel, null);
				panel.transform.SetParent(tab.transform, false);
				Set(tab, isNormal ? "m_NormalPanel" : "m_RpmPanel", panel);
			});
		}
		return tab.gameObject;
	}

	// A switch function row: its controls (the first one in place, more made from the control prefab), the add button
	// and reverse switch joined to the row's handlers, its label, position and background.
	static GameObject FunctionRowPrefab()
	{
		ChannelAssignItem item = Child<ChannelAssignItem>(s_Prefabs, "ChannelAssignItem");
		GameObject controls = Child(item.gameObject, "Controls", typeof(RectTransform));
		ChannelControl(Child(controls, "Control", typeof(RectTransform)));
		Set(item, "m_ChannelAssignControls", controls);
		Set(item, "m_ChannelAssignControlPrefab", ChannelControl(Child(s_Prefabs, "ChannelAssignControl", typeof(RectTransform))).gameObject);
		TxButton(item.gameObject, "Add", item.OnClickAddChannelControl);
		Set(item, "m_Reverse", Switch(item.gameObject, "Reverse", item.OnReverseClick));
		item.functionText = Child<Text>(item.gameObject, "Label");
		item.positionText = Child<Text>(item.gameObject, "Position");
		item.bgImage = item.gameObject.AddComponent<Image>();
		return item.gameObject;
	}

	// A switch function's control: its channel (drop-down, step, assign and unassign buttons) and the text that shows it,
	// range (0 to 1, the two handles' sliders), live position (-0.8 to 0.8, as the control clamps it), reverse and toggle
	// mode, delete button and the background that lights while it is on.
	static ChannelAssignControl ChannelControl(GameObject go)
	{
		ChannelAssignControl control = go.AddComponent<ChannelAssignControl>();
		Set(control, "m_BgPanel", go.AddComponent<Image>());
		control.maxValue = 1f;
		RangeSlider range = Child<RangeSlider>(go, "Range");
		foreach (string handle in new[] { "Min", "Max" })
		{
			Slider slider = Child<Slider>(range.gameObject, handle);
			UnityEventTools.AddVoidPersistentListener(slider.onValueChanged, handle == "Min" ? (UnityEngine.Events.UnityAction)range.OnMinValueChanged : range.OnMaxValueChanged);
			Set(range, "m_" + handle + "Slider", slider.gameObject.AddComponent<MaterialUI.MaterialSlider>());
			if (handle == "Min") // (m_MaxHandle is not read)
				Set(range, "m_MinHandle", Child(slider.gameObject, "Handle", typeof(RectTransform)).GetComponent<RectTransform>());
		}
		Set(range, "m_FillArea", Child(range.gameObject, "Fill", typeof(RectTransform)).GetComponent<RectTransform>());
		control.minMaxSlider = range;
		Set(control, "m_InputText", Child<Text>(go, "InputText"));
		Slider position = Child<Slider>(go, "Position");
		position.minValue = -0.8f;
		position.maxValue = 0.8f;
		control.positionSlider = position;
		control.reverse = Switch(go, "Reverse", null);
		control.toggleMode = Switch(go, "ToggleMode", control.OnClickToggleMode);
		Dropdown channel = TxDropDown(go, "Channel");
		UnityEventTools.AddPersistentListener(channel.onValueChanged, control.OnDropDown);
		Set(control, "m_DropDown", channel);
		Set(control, "m_InputButton", TxButton(go, "Assign", control.OnInputAssignClick));
		TxButton(go, "Unassign", control.OnInputUnassignClick);
		TxButton(go, "Prev", control.OnPrevChannel);
		TxButton(go, "Next", control.OnNextChannel);
		TxButton(go, "Delete", control.OnClickDelete);
		return control;
	}

	// The axes tab: the joystick's axes and its buttons, each as a row of label, slider and value.
	static GameObject AxisDisplays(GameObject config)
	{
		GameObject axes = Child(config, "Axes", typeof(RectTransform));
		AxisDisplayItem item = Child<AxisDisplayItem>(s_Prefabs, "AxisDisplayItem");
		item.labelText = Child<Text>(item.gameObject, "Label");
		item.slider = Child<Slider>(item.gameObject, "Slider");
		item.sliderText = Child<Text>(item.gameObject, "Value");
		foreach (bool buttons in new[] { false, true })
		{
			AxisDisplayPanel panel = Child<AxisDisplayPanel>(axes, buttons ? "Buttons" : "Axes");
			panel.isAxis = !buttons;
			panel.isButtons = buttons;
			Set(panel, "m_PanelContent", Child(panel.gameObject, "Content", typeof(RectTransform)));
			Set(panel, "m_AxisDisplayItemPrefab", item);
		}
		return axes;
	}

	// The calibration wizard over the input configuration, shown by its button: the device's own calibration
	// (Windows), the stick centres, the end points, done; its first, normal and last pages' button sets (next, previous,
	// finish), and close, which hides it.
	static InputCalibrationPanel CalibrationWizard(InputConfiguration config)
	{
		TxButton(config.gameObject, "Calibration", config.ClickShowCalibrationWizard);
		GameObject go = Child(config.gameObject, "CalibrationWizard", typeof(RectTransform));
		go.SetActive(false);
		TxCalibrateWizard wizard = go.AddComponent<TxCalibrateWizard>();
		GameObject device = Child(go, "Device", typeof(RectTransform)), finish = Child(go, "Finish", typeof(RectTransform));
		GameObject[] pages = { device, Child<TxWizardCenterSticks>(go, "CenterSticks").gameObject, Child<TxWizardFindExtents>(go, "EndPoints").gameObject, finish };
		foreach (GameObject page in pages)
			page.SetActive(false);
		Set(wizard, "m_Pages", pages);
		GameObject buttons = Child(go, "Buttons", typeof(RectTransform));
		TxButton(buttons, "Close", config.ClickHideCalibrationWizard);
		WizardButtons(wizard, buttons);
		return go.AddComponent<InputCalibrationPanel>();
	}

	// The input wizard over the input configuration, shown by its button and hidden when done: its own set-up wizard,
	// then its own custom transmitter wizard where the chosen make needs one; both save the selected profile.
	static InputSetupWizard InputWizard(InputConfiguration config)
	{
		TxButton(config.gameObject, "SetupWizard", config.ClickShowInputWizard);
		GameObject go = Child(config.gameObject, "InputWizard", typeof(RectTransform));
		go.SetActive(false);
		InputSetupWizard wizard = go.AddComponent<InputSetupWizard>();
		Set(wizard, "m_SetupWizard", SetupWizard(go));
		Set(wizard, "m_Wizard", TxWizard(go));
		return wizard;
	}

	// The virtual transmitter: the tab groups per vehicle type and its panels, one tab each: reverse, dual rate and
	// expo, sub-trims, end points, throttle and pitch curves (their graphs), mixes, retracts and general (trims). The rows they read and
	// write are the model's virtual_tx rows, by the controls' names.
	static void VirtualTxPanels(VirtualTransmitter vtx)
	{
		foreach (string tabs in new[] { "FixedWing", "Flybar", "Flybarless", "MultiRotor", "Car" })
			Set(vtx, "m_" + tabs + "Tabs", Child(vtx.gameObject, tabs + "Tabs", typeof(RectTransform)));
		string[] channels = { "thr", "ail", "ele", "rud", "pitch" };
		VtxReversePanel reverse = Child<VtxReversePanel>(vtx.gameObject, "Reverse");
		List<SettingsSwitch> switches = new List<SettingsSwitch>();
		// The sticks' switches are named as the general tab reads a channel's reversal (VtxGeneralPanel.m_FunctionRevNames).
		foreach (string name in new[] { "throttleRev", "aileronRev", "elevatorRev", "rudderRev", "pitch_reverse" })
			switches.Add(Switch(reverse.gameObject, name, null, name));
		Set(reverse, "m_SettingsSwitches", switches.ToArray());
		VtxDRandEXPPanel rates = Child<VtxDRandEXPPanel>(vtx.gameObject, "DualRates");
		Set(rates, "m_DualRatesSwitch", Switch(rates.gameObject, "dr", null, "dr"));
		Set(rates, "m_ExponentialSwitch", Switch(rates.gameObject, "expo", null, "expo"));

		// Sub-trims (-100 to 100), saved by the panel a second after a change.
		VtxSubtrimPanel subtrims = Child<VtxSubtrimPanel>(vtx.gameObject, "SubTrims");
		List<SettingsSlider> trims = new List<SettingsSlider>();
		foreach (string channel in channels)
		{
			SettingsSlider trim = Slider(subtrims.gameObject, channel + "_subtrim", -100f, 100f, s => s.OnSliderChanged, channel + "_subtrim");
			UnityEventTools.AddVoidPersistentListener(trim.slider.onValueChanged, subtrims.OnSettingsSliderValueChanged);
			trims.Add(trim);
		}
		Set(subtrims, "m_SettingsSliders", trims.ToArray());
		// End points: a low and a high slider per channel (0 to 150).
		VtxEndpointsPanel endPoints = Child<VtxEndpointsPanel>(vtx.gameObject, "EndPoints");
		List<EndPointSetting> settings = new List<EndPointSetting>();
		foreach (string channel in channels)
		{
			EndPointSetting setting = Child<EndPointSetting>(endPoints.gameObject, channel);
			Set(setting, "m_SettingsSlider", new[] { Slider(setting.gameObject, channel + "_epl", 0f, 150f, s => s.OnSliderChanged, channel + "_epl"), Slider(setting.gameObject, channel + "_eph", 0f, 150f, s => s.OnSliderChanged, channel + "_eph") });
			settings.Add(setting);
		}
		Set(endPoints, "m_EndPointSettings", settings.ToArray());
		GameObject throttle = VtxCurvePanel(vtx.gameObject, "ThrottleCurve", "useThrCurves", VtxGraph.VtxGraphType.ThrottleNormalMode, VtxGraph.VtxGraphType.ThrottleRpmMode);
		GameObject pitch = VtxCurvePanel(vtx.gameObject, "PitchCurve", "usePitCurves", VtxGraph.VtxGraphType.PitchNormalMode, VtxGraph.VtxGraphType.PitchRpmMode);
		// Mixes: the aileron to rudder mix and its rate.
		VtxMixesPanel mixes = Child<VtxMixesPanel>(vtx.gameObject, "Mixes");
		Set(mixes, "m_SwitchesList", new List<SettingsSwitch> { Switch(mixes.gameObject, "mix_ail_rud", null, "mix_ail_rud") });
		Set(mixes, "m_SlidersList", new List<SettingsSlider> { Slider(mixes.gameObject, "mix_ail_rud_rate", 0f, 100f, s => s.OnSliderChanged, "mix_ail_rud_rate") });
		// Retracts: the switch and the gear channel (channels 5 to 8, stored as the channel).
		VtxRetractsPanel retracts = Child<VtxRetractsPanel>(vtx.gameObject, "Retracts");
		Set(retracts, "m_SwitchesList", new List<SettingsSwitch> { Switch(retracts.gameObject, "retracts", null, "retracts") });
		SettingsDropDown gear = Child<SettingsDropDown>(retracts.gameObject, "gearChannel");
		gear.data = gear.name;
		gear.dropdown = TxDropDown(gear.gameObject, "DropDown");
		for (int channel = 5; channel <= 8; channel++)
			gear.dropdown.options.Add(new Dropdown.OptionData("Channel " + channel));
		UnityEventTools.AddPersistentListener(gear.dropdown.onValueChanged, gear.OnDropdownChanged);
		Set(retracts, "m_DropdownList", new List<SettingsDropDown> { gear });

		// General: the sticks' live positions (the eight functions, -125 to 125), the transmitter mode (stored 1-based) and
		// a trim per stick (the sticks' channels, not pitch), stepped by its buttons (the panel then stores every trim).
		VtxGeneralPanel general = Child<VtxGeneralPanel>(vtx.gameObject, "General");
		List<SettingsSlider> inputs = new List<SettingsSlider>();
		foreach (string function in new[] { "Throttle", "Rudder", "Elevator", "Aileron", "Gyro", "Collective", "Aux2", "Aux3" })
			inputs.Add(Slider(general.gameObject, function, -125f, 125f, null));
		Set(general, "m_InputSliders", inputs.ToArray());
		Dropdown mode = TxModes(general.gameObject);
		UnityEventTools.AddPersistentListener(mode.onValueChanged, general.OnTxModeValueChanged);
		Set(general, "m_TxTypeDropdown", mode);
		List<TrimButtons> trimButtons = new List<TrimButtons>();
		foreach (string channel in channels[..4])
		{
			TrimButtons trim = Child<TrimButtons>(general.gameObject, channel + "_trim");
			trim.data = trim.name;
			Set(trim, "m_ValueText", Child<Text>(trim.gameObject, "Value"));
			Button up = TxButton(trim.gameObject, "Increment", trim.OnIncrementValue), down = TxButton(trim.gameObject, "Decrement", trim.OnDecrementValue);
			UnityEventTools.AddPersistentListener(up.onClick, general.OnTrimClick);
			UnityEventTools.AddPersistentListener(down.onClick, general.OnTrimClick);
			Set(trim, "m_IncrementValue", up);
			Set(trim, "m_DecrementValue", down);
			trimButtons.Add(trim);
		}
		Set(general, "m_TrimButtons", trimButtons.ToArray());

		GameObject[] panels = { reverse.gameObject, rates.gameObject, subtrims.gameObject, endPoints.gameObject, throttle, pitch, mixes.gameObject, retracts.gameObject, general.gameObject };
		Set(vtx, "m_Panels", new List<GameObject>(panels));
		TxTabs(vtx.gameObject, panels);
	}

	// A throttle or pitch curve panel: its switch and curve type, and a graph for normal mode and one for rpm mode.
	static GameObject VtxCurvePanel(GameObject vtx, string name, string useCurves, VtxGraph.VtxGraphType normalMode, VtxGraph.VtxGraphType rpmMode)
	{
		GameObject go = Child(vtx, name, typeof(RectTransform));
		VtxPanel panel = (VtxPanel)go.AddComponent(name == "ThrottleCurve" ? typeof(VtxThrottleCurvePanel) : typeof(VtxPitchCurvePanel));
		SettingsSwitch use = Switch(go, useCurves, null, useCurves);
		Dropdown type = TxDropDown(go, "CurveType");
		foreach (string curve in new[] { "Normal", "Idle Up", "Hold" })
			type.options.Add(new Dropdown.OptionData(curve));
		if (panel is VtxThrottleCurvePanel)
		{
			UnityEventTools.AddPersistentListener(use.valueChangedEvent, ((VtxThrottleCurvePanel)panel).OnUseThrottleCurveChanged);
			UnityEventTools.AddPersistentListener(type.onValueChanged, ((VtxThrottleCurvePanel)panel).OnCurveTypeChanged);
		}
		else
		{
			UnityEventTools.AddPersistentListener(use.valueChangedEvent, ((VtxPitchCurvePanel)panel).OnUsePitchCurveChanged);
			UnityEventTools.AddPersistentListener(type.onValueChanged, ((VtxPitchCurvePanel)panel).OnCurveTypeChanged);
		}
		Set(panel, "m_UseCurveSwitch", use);
		Set(panel, "m_CurveType", type);
		Set(panel, "m_NormalGraph", CurveGraph(go, "NormalGraph", normalMode, new[] { "Normal", "IdleUp", "Hold" }));
		Set(panel, "m_RpmGraph", CurveGraph(go, "RpmGraph", rpmMode, new[] { "Rpm1", "Rpm2", "Rpm3", "Hold" }));
		return go;
	}

	// A curve graph: one chart per curve, shown one at a time by its tabs, and the slider (with its step buttons)
	// that sets a chosen point (0 to 100).
	static VtxGraph CurveGraph(GameObject panel, string name, VtxGraph.VtxGraphType graphType, string[] curves)
	{
		VtxGraph graph = Child<VtxGraph>(panel, name);
		Set(graph, "m_GraphType", graphType);
		List<CP.ProChart.LineChart> charts = new List<CP.ProChart.LineChart>();
		foreach (string curve in curves)
			charts.Add(Child<CP.ProChart.LineChart>(graph.gameObject, curve));
		Set(graph, "m_LineCharts", charts);
		Set(graph, "m_GraphTab", TxTabs(graph.gameObject, charts.ConvertAll(c => c.gameObject).ToArray()));
		SettingsSlider value = Slider(graph.gameObject, "Value", 0, 100, v => () => graph.OnValueSliderChanged(v.eventData));
		value.sliderButtonLeft = TxButton(value.gameObject, "Left", value.LeftButtonClick);
		value.sliderButtonRight = TxButton(value.gameObject, "Right", value.RightButtonClick);
		Set(graph, "m_ValueSlider", value);
		return graph;
	}

	// The switch lights in flight and at the workbench, one panel per vehicle type; the helicopter's has its
	// lights (norm and idle up, or the three rpm switches, hold, dual rate, rescue and its mode, adapter, tx), each an
	// image that its state colours.
	static void IndicatorPanels(SwitchIndicators indicators)
	{
		SwitchIndicatorsPanel heli = Child<SwitchIndicatorsPanel>(indicators.gameObject, "Heli");
		foreach (string light in new[] { "Norm", "Idle", "Hold", "DR", "Bail", "Mode", "Adapter", "Tx" })
			Set(heli, "m_" + light, IndicatorLight(heli, light));
		Set(heli, "m_RPM", new List<SwitchIndicator> { IndicatorLight(heli, "RPM1"), IndicatorLight(heli, "RPM2"), IndicatorLight(heli, "RPM3") });
		indicators.m_HeliPanel = heli;
		indicators.m_PlanePanel = Child<SwitchIndicatorsPanel>(indicators.gameObject, "Plane");
		indicators.m_DronePanel = Child<SwitchIndicatorsPanel>(indicators.gameObject, "Drone");
		indicators.m_CarPanel = Child<SwitchIndicatorsPanel>(indicators.gameObject, "Car");
	}

	static SwitchIndicator IndicatorLight(SwitchIndicatorsPanel panel, string name)
	{
		SwitchIndicator light = Child<SwitchIndicator>(panel.gameObject, name);
		light.panel = light.gameObject.AddComponent<Image>();
		return light;
	}

	// The on-screen transmitter's four windows (the first always shown, with the dialog's transmitter), each with its close
	// and settings buttons, and the settings that its settings button shows: a tab per window, with the switch that shows
	// the window and its mode, stored by window.
	static void VisualTxWindows(VisualTransmitterDialog dialog)
	{
		VisualTransmitterSettings settings = Child<VisualTransmitterSettings>(dialog.gameObject, "Settings");
		settings.gameObject.SetActive(false);
		TxButton(settings.gameObject, "Close", settings.CloseWindow);
		List<VisualTransmitterWindow> windows = new List<VisualTransmitterWindow>();
		List<GameObject> tabs = new List<GameObject>();
		for (int i = 0; i < 4; i++)
		{
			VisualTransmitterWindow window = Child<VisualTransmitterWindow>(dialog.gameObject, "Window" + i);
			window.visualTransmitterDialog = dialog;
			window.transmitter = VisualTransmitter(window.gameObject);
			TxButton(window.gameObject, "Close", window.CloseWindow);
			TxButton(window.gameObject, "Settings", window.ShowSettings);
			windows.Add(window);
			VisualTransmitterSettingsTab tab = Child<VisualTransmitterSettingsTab>(settings.gameObject, "Window" + i);
			tab.visualTxId = i;
			tab.window = window;
			tab.settingsSwitch = Switch(tab.gameObject, "Visible", tab.OnSettingsSwitch);
			tab.dropDown = TxModes(tab.gameObject);
			UnityEventTools.AddPersistentListener(tab.dropDown.onValueChanged, tab.OnDropdown);
			tabs.Add(tab.gameObject);
		}
		TxTabs(settings.gameObject, tabs.ToArray());
		Set(dialog, "m_Transmitter", windows[0].transmitter);
		Set(dialog, "m_Windows", windows);
		dialog.settings = settings;
	}

	// A transmitter mode drop-down, offering the application's modes.
	static Dropdown TxModes(GameObject parent)
	{
		Dropdown mode = TxDropDown(parent, "TxMode");
		foreach (weldetro.json.option option in s_App.txModeOptions)
			mode.options.Add(new Dropdown.OptionData(option.text));
		return mode;
	}

	// A wizard's button sets, which it shows by its page (FBWizardBase): next on the first page; previous, skip (where the
	// wizard skips pages) and next between; previous and finish on the last.
	static void WizardButtons(PRIBETRO.FBWizardBase wizard, GameObject buttons, bool skip = false)
	{
		GameObject first = Child(buttons, "First", typeof(RectTransform)), normal = Child(buttons, "Normal", typeof(RectTransform)), last = Child(buttons, "Last", typeof(RectTransform));
		TxButton(first, "Next", wizard.ClickNextPage);
		TxButton(normal, "Previous", wizard.ClickPreviousPage);
		if (skip)
			TxButton(normal, "Skip", wizard.ClickSkipPage);
		TxButton(normal, "Next", wizard.ClickNextPage);
		TxButton(last, "Previous", wizard.ClickPreviousPage);
		TxButton(last, "Finish", wizard.ClickFinish);
		wizard.firstPageButtons = first;
		wizard.normalPageButtons = normal;
		wizard.lastPageButtons = last;
	}

	// A button joined to its handler (on a prefab, its copies keep the call).
	static Button TxButton(GameObject parent, string name, UnityEngine.Events.UnityAction handler)
	{
		Button button = Child<Button>(parent, name);
		UnityEventTools.AddPersistentListener(button.onClick, handler);
		return button;
	}

	// A drop-down with the text that shows its choice.
	static Dropdown TxDropDown(GameObject parent, string name)
	{
		Dropdown dropDown = Child<Dropdown>(parent, name);
		dropDown.captionText = Child<Text>(dropDown.gameObject, "Label");
		return dropDown;
	}
}
