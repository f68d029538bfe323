using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;
using Xunit;

namespace Weldetro.Tests
{
	// Jobs 10-20: transmitter and input. Input comes from a Rewired joystick that the test plugs in.
	public class TransmitterTests
	{
		public TransmitterTests() { Booted.For(GetType()); }

		// The booted program's database and transmitter (the boot runs on first use).
		static DatabaseManager db => Booted.app ? DatabaseManager.instance : null;
		static Transmitter tx => Booted.app ? Transmitter.instance : null;
		static string docs => Path.Combine(Booted.folder, "Docs");
		static string profilesFile => Path.Combine(docs, "TransmitterProfiles.accutx");
		static TransmittersPanel s_Panel;

		// A component on a new object (inactive when asked, so Awake/OnEnable wait for the fields).
		static T Make<T>(bool active = true, Transform parent = null) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.SetActive(active);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		// Sets or reads a serialized field as the scene would.
		static FieldInfo Field(object target, string name) => Boot.Field(target, name);
		static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);
		static void Set(object target, params (string name, object value)[] fields) { foreach (var f in fields) Set(target, f.name, f.value); }
		static T Get<T>(object target, string name) => (T)Field(target, name).GetValue(target);

		static GameObject Page<T>(Transform parent) where T : Component => Make<T>(false, parent).gameObject;
		static GameObject Child(Transform parent) { var go = new GameObject("Child"); go.transform.SetParent(parent, false); return go; }

		// An inactive holder for prefabs (assets are not in the scene).
		static Transform Prefabs() { var holder = new GameObject("Prefabs"); holder.SetActive(false); return holder.transform; }

		static Dropdown DropDown(Transform parent) { var d = Make<Dropdown>(true, parent); d.captionText = Make<Text>(true, d.transform); return d; }

		static SettingsSwitch Switch(Transform parent)
		{
			var item = Make<SettingsSwitch>(false, parent);
			Set(item, "m_Slider", Make<Slider>(true, item.transform));
			item.gameObject.SetActive(true);
			return item;
		}

		// The first column of the first row.
		static string Scalar(string sql) => db.ExecuteQuery(sql).rows.FirstOrDefault()?.fieldPairs[0].value;
		static int CmapAxis(string function) => JsonUtility.FromJson<CMapData>(Scalar("select cmap from rx_map where value='" + function + "' and type='heli'")).axis;

		// A profile of a make, added and selected as the transmitters panel does; removed by Drop.
		static TransmitterProfile UseProfile(string make)
		{
			db.SetSetting("txmake", make);
			tx.AddProfile(tx.CreateDefaultProfile());
			tx.SaveAll();
			tx.SelectProfile(tx.transmitterProfiles.Profiles.Count - 1, false);
			return tx.currentProfile;
		}

		static void Drop(TransmitterProfile profile) { tx.DeleteProfile(tx.transmitterProfiles.Profiles.IndexOf(profile)); tx.SaveAll(); }

		// A joystick plugged in and chosen as the device of a game controller adapter; Unplug undoes it.
		static Joystick Plug(string name)
		{
			db.SetSetting("selectedJoystick", name);
			db.SetSetting("adapter_mode", "gamepad");
			Joystick joystick = ReInput.controllers.AddJoystick(name, 8, 8);
			Booted.app.inputMode = "gamepad";
			WeldetroInputManager.instance.SetupPlayerControllers();
			return joystick;
		}

		static void Unplug(Joystick joystick) { ReInput.controllers.RemoveJoystick(joystick); Booted.app.inputMode = string.Empty; }

		// The transmitters panel with its two wizards: one in the scene (its file browser handler is never removed), opened anew.
		static TransmittersPanel OpenTransmittersPanel()
		{
			Assert.NotNull(Booted.app);
			if (s_Panel == null)
			{
				s_Panel = Make<TransmittersPanel>(false);
				var icon = Make<TxIcon>(true, Prefabs());
				icon.inputField = Make<InputField>(true, icon.transform);
				icon.highlight = Make<Image>(true, icon.transform);
				var setup = Make<SetupWizardDialog>(false);
				Set(setup, "m_Pages", new[] { Page<Transform>(setup.transform) });
				Set(s_Panel, ("m_Content", Child(Child(null).transform)), ("m_TxIconPrefab", icon.gameObject), ("m_TransmittersPanel", new GameObject("List")));
				Set(s_Panel, ("m_Wizard", Make<TxWizardDialog>(false)), ("m_SetupWizard", setup));
				Set(UIManager.instance, "m_TransmittersPanel", s_Panel);
			}
			s_Panel.gameObject.SetActive(false);
			s_Panel.gameObject.SetActive(true);
			FrameLoop.Step();
			return s_Panel;
		}

		// The input configuration dialog, shown, and the file browser the panels open.
		static uFileBrowser.FileBrowser ShowInputConfiguration()
		{
			Assert.NotNull(Booted.app);
			var config = Make<InputConfiguration>(false);
			config.gameObject.AddComponent<UnityDialog>();
			Set(UIManager.instance, "m_InputConfiguration", config);
			config.dialog.Show();
			var browser = Make<FileBrowserDialog>(false);
			browser.gameObject.AddComponent<UnityDialog>();
			Set(UIManager.instance, "m_FileBrowser", browser);
			return browser.gameObject.AddComponent<uFileBrowser.FileBrowser>();
		}

		// The user picks a file (or a folder and a name) in the browser and submits.
		static void Submit(uFileBrowser.FileBrowser files, string path, string name = null)
		{
			files.Goto(path);
			files.FileName = name ?? files.FileName;
			files.GetComponent<FileBrowserDialog>().ClickSubmit();
		}

		// Job 10: transmitter profiles: add, rename, select, delete.
		[Fact]
		public void ProfilesAreAddedRenamedSelectedAndDeleted()
		{
			var panel = OpenTransmittersPanel();
			int before = panel.transmitterIcons.Count;
			foreach (string make in new[] { "Spektrum", "JR" })
			{
				db.SetSetting("txmake", make);
				panel.OnSetupWizardFinish();
				Assert.True(panel.transmitterIcons.Last().isSelected);
				Assert.Equal(tx.currentProfile.guid, db.GetSetting("selectedTxProfile"));
				Assert.Equal(make, Scalar("select emulation from rx_map where value='Throttle'"));
			}
			panel.transmitterIcons[before + 1].inputField.text = "Club radio";
			panel.transmitterIcons[before + 1].OnEndEdit("Club radio");
			Assert.Contains("Club radio", File.ReadAllText(profilesFile));
			panel.transmitterIcons[before].OnClick();
			Assert.Equal(tx.transmitterProfiles.Profiles[before].guid, db.GetSetting("selectedTxProfile"));
			Assert.Equal("Spektrum", Scalar("select emulation from rx_map where value='Throttle'"));
			panel.transmitterIcons[before + 1].OnClickDelete();
			panel.transmitterIcons[before].OnClickDelete();
			Assert.Equal(before, tx.transmitterProfiles.Profiles.Count);
			Assert.DoesNotContain("Club radio", File.ReadAllText(profilesFile));
		}

		// Job 11: export the current profile to a file and import it as a new profile.
		[Fact]
		public void ProfileIsExportedAndImportedAsNewProfile()
		{
			var files = ShowInputConfiguration();
			var panel = OpenTransmittersPanel();
			TransmitterProfile exported = tx.currentProfile;
			panel.ClickSave();
			Submit(files, docs, "club");
			Assert.Contains(exported.guid, File.ReadAllText(Directory.GetFiles(docs, "club.*tx").Single()));
			int before = tx.transmitterProfiles.Profiles.Count;
			panel.ClickImport();
			Submit(files, Directory.GetFiles(docs, "club.*tx").Single());
			TransmitterProfile imported = tx.transmitterProfiles.Profiles.Last();
			Assert.Equal(exported.name, imported.name);
			Assert.NotEqual(exported.guid, imported.guid);
			Assert.Contains(imported.guid, File.ReadAllText(profilesFile));
			panel.DeleteProfile(before);
			UIManager.instance.inputConfiguration.dialog.Hide();
		}

		// Job 12: the custom transmitter wizard finds the throttle axis by its movement and maps it.
		[Fact]
		public void CustomWizardDetectsMovedAxisAndMapsIt()
		{
			Joystick stick = Plug("Custom Radio");
			var panel = OpenTransmittersPanel();
			var wizard = Get<TxWizardDialog>(panel, "m_Wizard");
			var pages = Enum.GetValues(typeof(TxWizardDialog.Pages)).Cast<TxWizardDialog.Pages>().ToList();
			Set(wizard, ("m_CurrentPages", pages), ("m_Pages", pages.Select(p => p == TxWizardDialog.Pages.Gyro ? Page<TxSwitchWizardPanel>(wizard.transform) : Page<Transform>(wizard.transform)).ToArray()));
			var tx2d = Make<Transmitter2d>(false, wizard.transform);
			(tx2d.leftStick, tx2d.rightStick) = (Make<TransmitterStick>(true, tx2d.transform), Make<TransmitterStick>(true, tx2d.transform));
			(tx2d.leftSwitch, tx2d.rightSwitch) = (Make<TransmitterSwitch>(true, tx2d.transform), Make<TransmitterSwitch>(true, tx2d.transform));
			Set(wizard, "m_Transmitter", tx2d);
			wizard.resultText = Make<Text>(true, wizard.transform);
			db.SetSetting("txmake", "Custom");
			int before = tx.transmitterProfiles.Profiles.Count;
			panel.OnSetupWizardFinish();
			FrameLoop.Step();
			wizard.ClickNextPage();
			stick.SetAxisRaw(2, 0.9f);
			Assert.True(Booted.RunUntil(() => wizard.channelIndex == 2));
			wizard.ClickNextPage();
			stick.SetAxisRaw(2, -0.9f);
			FrameLoop.Step();
			wizard.ClickNextPage();
			while (wizard.currentPage != TxWizardDialog.Pages.Finish)
				wizard.ClickSkipPage();
			wizard.ClickFinish();
			Assert.Equal(before + 1, tx.transmitterProfiles.Profiles.Count);
			Assert.Equal(2, CmapAxis("Collective Pitch"));
			Assert.Contains("\"axis\":2", tx.currentProfile.functions.First(c => c.value == "Collective Pitch").cmap);
			// The wizard told the core that the map changed: channel 6 (Collective Pitch) on axis 2.
			FrameLoop.Step();
			Assert.Equal(2, Booted.app.weldetroState.playerInputState.map[5]);
			Unplug(stick);
			Drop(tx.currentProfile);
		}

		// Job 13: calibrate stick centres and end points with the calibration wizard.
		[Fact]
		public void CalibrationWizardWritesOffsetsAndEndPointMultipliers()
		{
			var profile = UseProfile("Futaba");
			tx.transmitterCalibration = Make<TransmitterCalibration>();
			Joystick stick = Plug("Calib Radio");
			var wizard = Make<TxCalibrateWizard>(false);
			Set(wizard, "m_Pages", new[] { Page<Transform>(wizard.transform), Page<TxWizardCenterSticks>(wizard.transform), Page<TxWizardFindExtents>(wizard.transform), Page<Transform>(wizard.transform) });
			db.ExecuteQuery("update rx_map set offset = '0.3', low_multiplier = '3'");
			stick.SetAxisRaw(0, 0.1f);
			Assert.True(Booted.RunUntil(() => Math.Abs(Booted.app.weldetroState.playerInputState.rawAxes[0] - 0.1f) < 1e-4f));
			wizard.gameObject.SetActive(true);
			Assert.Equal(0f, float.Parse(Scalar("select offset from rx_map where value='Throttle' and type='heli'")));
			FrameLoop.Step();
			wizard.ClickNextPage();
			foreach (float position in new[] { 0.5f, -0.9f, 0.2f })
			{
				stick.SetAxisRaw(0, position);
				FrameLoop.Step();
			}
			wizard.ClickNextPage();
			wizard.ClickFinish();
			// offset = -centre; end point multiplier = |0.8 / (extreme + offset)|
			Assert.Equal(-0.1f, float.Parse(Scalar("select offset from rx_map where value='Throttle' and type='heli'")), 4);
			Assert.Equal(2f, float.Parse(Scalar("select high_multiplier from rx_map where value='Throttle' and type='heli'")), 4);
			Assert.Equal(0.8f, float.Parse(Scalar("select low_multiplier from rx_map where value='Throttle' and type='heli'")), 4);
			Unplug(stick);
			Drop(profile);
		}

		// Job 14: device panel: transmitter make, adapter and device, reset to the make's preset.
		[Fact]
		public void DevicePanelStoresMakeAdapterDeviceAndResetsToPreset()
		{
			var profile = UseProfile("Graupner");
			Joystick stick = ReInput.controllers.AddJoystick("Panel Radio", 8, 8);
			var panel = Make<TxDevicePanel>(false);
			Dropdown make = DropDown(panel.transform), adapter = DropDown(panel.transform), devices = DropDown(panel.transform);
			Set(panel, ("m_PresetsDropDown", make), ("m_AdapterDropDown", adapter), ("m_DevicesDropDown", devices), ("m_BindButton", Make<Button>(true, panel.transform)));
			panel.gameObject.SetActive(true);
			// The panel's default (the 11th make) is set, then the stored make shown.
			Assert.Equal("Graupner", make.captionText.text);
			make.value = Booted.app.GetTxMakes().IndexOf("Multiplex");
			panel.OnTxMakeDropDown(make.value);
			adapter.value = 0;
			panel.OnAdapterDropDown(0);
			panel.OnTxModeDropDown(0);
			devices.value = devices.options.FindIndex(o => o.text == "Panel Radio");
			panel.OnDevicesDropDown(devices.value);
			Assert.Equal("Multiplex", db.GetSetting("txmake"));
			Assert.Equal("Panel Radio", db.GetSetting("selectedJoystick"));
			Assert.Equal("gamepad", tx.currentProfile.adapterMode);
			panel.OnResetClick();
			Assert.Equal("Multiplex", Scalar("select emulation from rx_map where value='Throttle' and type='heli'"));
			ReInput.controllers.RemoveJoystick(stick);
			UnityEngine.Object.Destroy(panel.gameObject);
			Drop(profile);
		}

		// A row of the stick assignment page for one helicopter function.
		static InputAssignItem MakeAssignItem(string function, Transform parent)
		{
			var item = Make<InputAssignItem>(false, parent);
			Set(item, ("m_Reverse", Switch(item.transform)), ("m_InputDropDown", DropDown(item.transform)), ("m_Function", function));
			item.gameObject.SetActive(true);
			item.Setup();
			return item;
		}

		// Job 15: export the controller map from the device panel and import it over a changed mapping.
		[Fact]
		public void ControllerMapIsExportedAndImported()
		{
			var profile = UseProfile("Jeti");
			var files = ShowInputConfiguration();
			var panel = Make<TxDevicePanel>(true);
			var item = MakeAssignItem("Rudder", UIManager.instance.inputConfiguration.transform);
			FrameLoop.Step();
			panel.ClickSave();
			Submit(files, docs, "sticks");
			var saved = JsonUtility.FromJson<joystick_map_data>(File.ReadAllText(Directory.GetFiles(docs, "sticks.*map").Single()));
			Assert.Equal(3, saved.functions.Single(f => f.function == "Rudder" && f.modelType == "heli").channel);
			item.OnNextChannel();
			Assert.Equal(4, CmapAxis("Rudder"));
			panel.ClickImport();
			Submit(files, Directory.GetFiles(docs, "sticks.*map").Single());
			Assert.Equal("3", Scalar("select cmap from rx_map where value='Rudder' and type='heli'"));
			Assert.Equal(3, item.cmap);
			UIManager.instance.inputConfiguration.dialog.Hide();
			UnityEngine.Object.Destroy(panel.gameObject);
			UnityEngine.Object.Destroy(item.gameObject);
			Drop(profile);
		}

		// Job 16: assign a stick channel by moving the stick, and reverse it.
		[Fact]
		public void StickChannelIsAssignedByMovingItAndReversed()
		{
			var profile = UseProfile("Airtronics");
			Joystick stick = Plug("Assign Radio");
			var item = MakeAssignItem("Elevator", null);
			Assert.Equal(2, item.cmap);
			item.OnInputAssignClick();
			stick.SetAxisRaw(6, 0.9f);
			Assert.True(Booted.RunUntil(() => !item.isAssigning));
			Assert.Equal(6, item.cmap);
			Assert.Equal(6, CmapAxis("Elevator"));
			Get<SettingsSwitch>(item, "m_Reverse").isOn = true;
			item.OnReverseClick();
			Assert.Equal("true", Scalar("select reverse from rx_map where channel=3 and type='heli'"));
			Assert.True(tx.currentProfile.functions.First(c => c.value == "Elevator").reverse);
			// The item told the core that the map changed (setAdapterMode): the core's state has channel 3 on axis 6, reversed.
			FrameLoop.Step();
			Assert.Equal(6, Booted.app.weldetroState.playerInputState.map[2]);
			Assert.Equal(1, Booted.app.weldetroState.playerInputState.reversed[2]);
			UnityEngine.Object.Destroy(item.gameObject);
			Unplug(stick);
			Drop(profile);
		}

		static ChannelAssignControl MakeControl(Transform parent)
		{
			var control = Make<ChannelAssignControl>(false, parent);
			Set(control, ("m_MinMaxSlider", Make<RangeSlider>(true, control.transform)), ("m_Reverse", Switch(control.transform)), ("m_ToggleMode", Switch(control.transform)), ("m_DropDown", DropDown(control.transform)));
			control.gameObject.SetActive(true);
			return control;
		}

		// Job 17: a switch function with two controls, a range and toggle mode, kept as cmap JSON and read back.
		[Fact]
		public void SwitchFunctionControlsAreSavedAsCmapAndReadBack()
		{
			var profile = UseProfile("FrSky");
			var item = Make<ChannelAssignItem>(false);
			var controls = Child(item.transform);
			var first = MakeControl(controls.transform);
			Set(item, ("m_ChannelAssignControls", controls), ("m_ChannelAssignControlPrefab", MakeControl(Prefabs()).gameObject), ("m_Reverse", Switch(item.transform)), ("m_Function", "ThrottleHold"));
			item.gameObject.SetActive(true);
			first.OnNextChannel();
			first.toggleMode.isOn = true;
			first.OnClickToggleMode();
			item.OnClickAddChannelControl();
			var second = controls.GetComponentsInChildren<ChannelAssignControl>()[1];
			second.minMaxSlider.minValue = 0.4f;
			second.minMaxSlider.maxValue = 0.6f;
			second.OnNextChannel();
			var saved = JsonUtility.FromJson<CMapData>(Scalar("select cmap from rx_map where value='ThrottleHold' and type='heli'"));
			Assert.Equal(first.cmap, saved.axis);
			Assert.True(saved.isToggleMode);
			Assert.Equal(0.4f, saved.controlData.Single().minRange);
			FrameLoop.Step();
			Assert.Equal(saved.axis, Booted.app.weldetroState.playerInputState.map[10]);
			UnityEngine.Object.DestroyImmediate(second.gameObject);
			item.Setup();
			var reread = controls.GetComponentsInChildren<ChannelAssignControl>();
			Assert.Equal(2, reread.Length);
			Assert.True(reread[0].isToggleMode);
			Assert.Equal(0.6f, reread[1].minMaxSlider.maxValue);
			UnityEngine.Object.Destroy(item.gameObject);
			Drop(profile);
		}

		// Job 18: virtual transmitter programming: a reverse switch writes the model's virtual_tx rows.
		[Fact]
		public void VirtualTransmitterReverseSwitchWritesModelRows()
		{
			string model = db.GetStateValue("model_id");
			db.ExecuteQueryDML("delete from virtual_tx where model_id = '" + model + "'; insert into virtual_tx(model_id, param, value) values('" + model + "', 'ail_reverse', '0'), ('" + model + "', 'ele_reverse', '1')");
			var panel = Make<VtxReversePanel>(false);
			var switches = new[] { "ail_reverse", "ele_reverse" }.Select(name => { var s = Switch(panel.transform); s.data = name; return s; }).ToArray();
			Set(panel, "m_SettingsSwitches", switches);
			panel.gameObject.SetActive(true);
			FrameLoop.Step();
			Assert.False(switches[0].isOn);
			Assert.True(switches[1].isOn);
			switches[0].ClickToggle();
			Assert.Equal("1", Scalar("select value from virtual_tx where param = 'ail_reverse' and model_id = '" + model + "'"));
			Assert.Equal("1", Scalar("select value from virtual_tx where param = 'ele_reverse' and model_id = '" + model + "'"));
			UnityEngine.Object.Destroy(panel.gameObject);
		}

		// Dual rate and expo switches: on is stored as "0"; either switch writes both.
		[Fact]
		public void DualRateAndExpoSwitchesStoreOnAsZero()
		{
			string model = db.GetStateValue("model_id");
			db.ExecuteQueryDML("delete from virtual_tx where model_id = '" + model + "'; insert into virtual_tx(model_id, param, value) values('" + model + "', 'dr', '0'), ('" + model + "', 'expo', '1')");
			var panel = Make<VtxDRandEXPPanel>(false);
			SettingsSwitch dualRate = Switch(panel.transform), expo = Switch(panel.transform);
			(dualRate.data, expo.data) = ("dr", "expo");
			Set(panel, ("m_DualRatesSwitch", dualRate), ("m_ExponentialSwitch", expo));
			panel.gameObject.SetActive(true);
			FrameLoop.Step();
			Assert.True(dualRate.isOn);
			Assert.False(expo.isOn);
			expo.ClickToggle();
			dualRate.ClickToggle();
			Assert.Equal("1", Scalar("select value from virtual_tx where param = 'dr' and model_id = '" + model + "'"));
			Assert.Equal("0", Scalar("select value from virtual_tx where param = 'expo' and model_id = '" + model + "'"));
			UnityEngine.Object.Destroy(panel.gameObject);
		}

		// Job 19: the first-run set-up wizard, opened from the transmitters panel, stores the choices and adds a profile of the make.
		[Fact]
		public void SetupWizardStoresChoicesAndAddsProfileOfChosenMake()
		{
			var app = Booted.app;
			Joystick stick = ReInput.controllers.AddJoystick("Wizard Radio", 8, 8);
			var panel = OpenTransmittersPanel();
			var wizard = Get<SetupWizardDialog>(panel, "m_SetupWizard");
			var dropDowns = new[] { "m_LanguageDropDown", "m_FlybarlessSettingDropDown", "m_TxMakeDropDown", "m_AdapterDropDown", "m_DevicesDropDown" }.Select(name => { var d = DropDown(wizard.transform); Set(wizard, name, d); return d; }).ToArray();
			panel.OnClickAddTransmitter();
			Assert.True(wizard.gameObject.activeSelf);
			dropDowns[0].value = 1;
			dropDowns[1].value = 2;
			dropDowns[2].value = app.GetTxMakes().IndexOf("Futaba");
			dropDowns[4].value = dropDowns[4].options.FindIndex(o => o.text == "Wizard Radio");
			wizard.OnDeviceDropDown(dropDowns[4].value);
			wizard.ClickFinish();
			Assert.False(wizard.gameObject.activeSelf);
			Assert.Equal("de", db.GetSetting("language"));
			Assert.Equal("Wizard Radio", db.GetSetting("selectedJoystick"));
			Assert.Contains("Futaba", PlayerPrefs.GetString("setup_wizard_data"));
			Assert.Equal("gamepad", tx.currentProfile.adapterMode);
			Assert.Equal("Futaba", Scalar("select emulation from rx_map where value='Throttle'"));
			ReInput.controllers.RemoveJoystick(stick);
			PlayerPrefs.SetString("setup_wizard_data", string.Empty);
			PlayerPrefs.SetString("languageCode", string.Empty);
			Drop(tx.currentProfile);
		}

		// Job 20: live axis and button indicators follow the joystick.
		[Fact]
		public void AxisDisplayShowsLiveAxesAndButtons()
		{
			Joystick stick = Plug("Display Radio");
			var prefab = Make<AxisDisplayItem>(true, Prefabs());
			prefab.labelText = Make<Text>(true, prefab.transform);
			prefab.slider = Make<Slider>(true, prefab.transform);
			prefab.sliderText = Make<Text>(true, prefab.transform);
			var panel = Make<AxisDisplayPanel>(false);
			var content = Child(panel.transform);
			Set(panel, ("m_PanelContent", content), ("m_AxisDisplayItemPrefab", prefab));
			panel.isButtons = true;
			stick.SetAxisRaw(1, -0.505f);
			stick.SetButton(2, true);
			Assert.True(Booted.RunUntil(() => WeldetroInputManager.instance.GetButtonValue(2)));
			panel.gameObject.SetActive(true);
			FrameLoop.Step();
			var items = content.GetComponentsInChildren<AxisDisplayItem>();
			Assert.Equal("-50", items.Single(i => i.labelText.text == "Axis 2").sliderText.text);
			Assert.Equal("100", items.Single(i => i.labelText.text == "Button 3").sliderText.text);
			UnityEngine.Object.Destroy(panel.gameObject);
			Unplug(stick);
		}

		// Job 20: the visual transmitter's sticks follow the joystick through the channel map (mode 2: throttle and rudder on
		// the left stick, elevator and aileron on the right; the horizontal ones drawn negated).
		[Fact]
		public void VisualTransmitterSticksFollowTheMappedAxes()
		{
			var profile = UseProfile("Spektrum");
			Joystick stick = Plug("Visual Radio");
			float[] axes = { 0.5f, -0.25f, 0.75f, 0.4f };
			for (int i = 0; i < axes.Length; i++)
				stick.SetAxisRaw(i, axes[i]);
			UIManager.instance.HandleFlightPanelAction("visual_tx", true);
			var visualTx = Get<Transmitter2d>(UIManager.instance.visualTransmitterDialog, "m_Transmitter");
			RectTransform left = visualTx.leftStick.GetComponent<RectTransform>(), right = visualTx.rightStick.GetComponent<RectTransform>();
			Assert.True(Booted.RunUntil(() => left.anchoredPosition == new Vector2(-0.4f, 0.5f) && right.anchoredPosition == new Vector2(0.25f, 0.75f)));
			UIManager.instance.HandleFlightPanelAction("visual_tx", false);
			Unplug(stick);
			Drop(profile);
		}

		// Job 20: at the workbench the switch lights show normal mode (norm/idle) or rpm mode as the ESC switch of the functions tab
		// told the core. Leaves the program to be started afresh.
		[Fact]
		public void SwitchIndicatorsFollowTheEscModeOfTheFunctionsTab()
		{
			try
			{
				StartAndFlightTests.GoTo(Booted.app, WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH);
				var lights = Make<SwitchIndicatorsPanel>();
				var tab = Make<FunctionsTab>(false);
				SettingsSwitch normal = Switch(tab.transform);
				Set(tab, ("m_NormalSwitch", normal), ("m_NormalPanel", Make<FunctionsPanel>(true, Prefabs())), ("m_RpmPanel", Make<FunctionsPanel>(true, Prefabs())));
				foreach (bool on in new[] { true, false })
				{
					normal.isOn = on;
					tab.OnNormalSwitch();
					Assert.True(Booted.RunUntil(() => lights.normalMode == on));
				}
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		// Deadbands and device: copied from the settings into the selected profile, written back when it is selected again.
		[Fact]
		public void DeadbandsAndDeviceFollowTheSelectedProfile()
		{
			var first = UseProfile("Hitec");
			db.SetSettingAsInt("cyclicDeadband", 30);
			db.SetSetting("selectedJoystick", "Deadband Radio");
			tx.SaveDeviceSettings();
			Assert.Contains("\"cyclicDeadband\": 30", File.ReadAllText(profilesFile));
			var second = UseProfile("JR");
			Assert.Equal(15, db.GetSettingAsInt("cyclicDeadband"));
			tx.SelectProfile(tx.transmitterProfiles.Profiles.IndexOf(first), false);
			Assert.Equal(30, db.GetSettingAsInt("cyclicDeadband"));
			Assert.Equal("Deadband Radio", db.GetSetting("selectedJoystick"));
			Drop(second);
			Drop(first);
		}

		// The profiles file: unreadable or empty content falls back to one default profile; profiles get a guid.
		[Fact]
		public void ProfilesFileFallsBackToDefaultAndFillsGuids()
		{
			tx.SaveAll();
			string kept = File.ReadAllText(profilesFile);
			try
			{
				foreach (string content in new[] { "not json", "{\"profiles\":[]}" })
				{
					File.WriteAllText(profilesFile, content);
					Assert.Equal("Default", tx.LoadTxProfiles().Profiles.Single().name);
				}
				File.WriteAllText(profilesFile, "{\"selectedProfile\":0,\"profiles\":[{\"name\":\"Old\"}]}");
				Assert.False(string.IsNullOrEmpty(tx.LoadTxProfiles().Profiles.Single().guid));
			}
			finally
			{
				File.WriteAllText(profilesFile, kept);
			}
		}
	}
}
