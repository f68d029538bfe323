using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NativeCore;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;
using Xunit;

namespace Weldetro.Tests
{
	// Transmitter and input. Input comes from a Rewired joystick that the test plugs in.
	public class TransmitterTests
	{
		public TransmitterTests() { Booted.For(GetType()); }

		// The booted program's database and transmitter (the boot runs on first use).
		static DatabaseManager db => Booted.app ? DatabaseManager.instance : null;
		static Transmitter tx => Booted.app ? Transmitter.instance : null;
		static string docs => Path.Combine(Booted.folder, "Docs");
		static string profilesFile => Path.Combine(docs, "TransmitterProfiles.accutx");

		// Sets a serialized field as the scene would.
		static FieldInfo Field(object target, string name) => Boot.Field(target, name);

		static int CmapAxis(string function) => JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value = $0 and type = 'heli'", function)).axis;

		// A profile of a make, added and selected as the transmitters panel does; removed by Drop. Its place in the list is
		// kept, since saving the current profile puts a new snapshot of it in that place.
		static int UseProfile(string make)
		{
			db.SetSetting("txmake", make);
			tx.AddProfile(tx.CreateDefaultProfile());
			tx.SaveAll();
			tx.SelectProfile(tx.transmitterProfiles.Profiles.Count - 1, false);
			return tx.transmitterProfiles.SelectedProfile;
		}

		static void Drop(int profile) { tx.DeleteProfile(profile); tx.SaveAll(); }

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

		// The boot's input configuration, opened from the start menu's transmitter button; Close goes back.
		static InputConfiguration config => UIManager.instance.inputConfiguration;

		static InputConfiguration Open()
		{
			Assert.NotNull(Booted.app);
			Booted.StartMenu("Transmitter");
			FrameLoop.Step();
			Assert.True(config.dialog.visible);
			return config;
		}

		static void Close()
		{
			Booted.Click(config, "Close");
			FrameLoop.Step();
		}

		// A click on one of the input configuration's tabs (or of the tabs in it): its panel shows in the next frame and
		// has started by the one after.
		static void Tab(string name, Component tabs = null)
		{
			Button button = (tabs ?? config).gameObject.GetComponentsInChildren<Button>(true).First(b => b.name == name && b.transform.parent.name == "Tabs");
			Booted.Click(button);
			FrameLoop.Step();
			FrameLoop.Step();
		}

		// A part of a dialog, found by its name.
		static T In<T>(Component dialog, string name) where T : Component => dialog.gameObject.GetComponentsInChildren<T>(true).First(c => c.name == name);

		// The transmitters tab shown: the profiles panel, with its own set-up wizard that its add button opens.
		static TransmittersPanel TransmittersTab()
		{
			Open();
			Tab("Transmitters");
			return UIManager.instance.transmittersPanel;
		}

		// A set-up wizard's second page (make, adapter, device) shown by its Next button; its buttons follow in the next frame.
		static void NextPage(SetupWizardDialog wizard)
		{
			FrameLoop.Step();
			Booted.Click(wizard, "Buttons/First/Next");
			FrameLoop.Step();
		}

		// Adds a transmitter as the user does: the add button opens the set-up wizard, the make is chosen on its second page,
		// finish.
		static void AddTransmitter(TransmittersPanel panel, string make)
		{
			Booted.Click(panel, "AddTransmitter");
			SetupWizardDialog wizard = Booted.Get<SetupWizardDialog>(panel, "m_SetupWizard");
			Assert.True(wizard.gameObject.activeInHierarchy);
			NextPage(wizard);
			In<Dropdown>(wizard, "Make").value = Booted.app.GetTxMakes().IndexOf(make);
			Booted.Click(wizard, "Buttons/Last/Finish");
		}

		// The file dialog that the panels open, and the user picking a file (or a folder and a name) in it and submitting
		// (the open or save button, whichever the dialog shows).
		static uFileBrowser.FileBrowser files => UIManager.instance.fileBrowser.GetComponent<uFileBrowser.FileBrowser>();

		static void Submit(string path, string name = null)
		{
			Assert.True(UIManager.instance.fileBrowser.dialog.visible);
			files.Goto(path);
			files.FileName = name ?? files.FileName;
			FileBrowserDialog browser = UIManager.instance.fileBrowser;
			Booted.Click(browser, browser.transform.Find("OpenButtons").gameObject.activeSelf ? "OpenButtons/Open" : "SaveButtons/Save");
		}

		// Transmitter profiles: added through the set-up wizard (the profiles there are left as they were),
		// renamed, selected (the dialog names it) and deleted on their icons.
		[Fact]
		public void ProfilesAreAddedRenamedSelectedAndDeleted()
		{
			var panel = TransmittersTab();
			int before = panel.transmitterIcons.Count;
			foreach (string make in new[] { "Spektrum", "JR" })
			{
				string[] profiles = tx.transmitterProfiles.Profiles.Select(p => JsonUtility.ToJson(p)).ToArray();
				AddTransmitter(panel, make);
				Assert.Equal(profiles, tx.transmitterProfiles.Profiles.Take(profiles.Length).Select(p => JsonUtility.ToJson(p)));
				Assert.True(panel.transmitterIcons.Last().isSelected);
				Assert.Equal(make, tx.currentProfile.name);
				Assert.Equal(tx.currentProfile.guid, db.GetSetting("selectedTxProfile"));
				Assert.Equal(make, Booted.Value("select emulation from rx_map where value='Throttle'"));
			}
			InputField field = panel.transmitterIcons[before + 1].inputField;
			field.ActivateInputField();
			field.text = "Club radio";
			field.DeactivateInputField();
			Assert.Contains("Club radio", File.ReadAllText(profilesFile));
			Booted.Click(panel.transmitterIcons[before]);
			Assert.Equal(tx.transmitterProfiles.Profiles[before].guid, db.GetSetting("selectedTxProfile"));
			// The dialog's label names the profile selected.
			FrameLoop.Step();
			Assert.Equal("Spektrum", In<NameTextPair>(config, "CurrentTx").valueText.text);
			Assert.Equal("Spektrum", Booted.Value("select emulation from rx_map where value='Throttle'"));
			Booted.Click(panel.transmitterIcons[before + 1], "Delete");
			Booted.Click(panel.transmitterIcons[before], "Delete");
			Assert.Equal(before, tx.transmitterProfiles.Profiles.Count);
			Assert.Equal(before, panel.transmitterIcons.Count);
			Assert.DoesNotContain("Club radio", File.ReadAllText(profilesFile));
			Close();
		}

		// Export the current profile to a file and import it as a new profile. The other tabs' panels hear the
		// same file dialog (their tabs were shown before): none of them writes or reads a controller map, not even the
		// device panel whose own export was cancelled.
		[Fact]
		public void ProfileIsExportedAndImportedAsNewProfile()
		{
			Open();
			Tab("Settings");
			Booted.Click(config.GetComponentInChildren<TxDevicePanel>(), "Save");
			Booted.Click(UIManager.instance.fileBrowser, "SaveButtons/Cancel");
			Tab("Functions");
			Tab("Transmitters");
			var panel = UIManager.instance.transmittersPanel;
			TransmitterProfile exported = tx.currentProfile;
			Booted.Click(panel, "Save");
			Submit(docs, "club");
			Assert.Contains(exported.guid, File.ReadAllText(Directory.GetFiles(docs, "club.*tx").Single()));
			Assert.Empty(Directory.GetFiles(docs, "club*map"));
			int before = tx.transmitterProfiles.Profiles.Count;
			Booted.Click(panel, "Import");
			Submit(Directory.GetFiles(docs, "club.*tx").Single());
			Assert.Equal(before + 1, tx.transmitterProfiles.Profiles.Count);
			TransmitterProfile imported = tx.transmitterProfiles.Profiles.Last();
			Assert.Equal(exported.name, imported.name);
			Assert.NotEqual(exported.guid, imported.guid);
			Assert.Contains(imported.guid, File.ReadAllText(profilesFile));
			Assert.Equal(before + 1, panel.transmitterIcons.Count);
			panel.DeleteProfile(before);
			Close();
		}

		// The custom transmitter wizard (the set-up wizard's Custom make), stepped by its page's button set, finds the
		// throttle axis by its movement and maps it.
		[Fact]
		public void CustomWizardDetectsMovedAxisAndMapsIt()
		{
			Joystick stick = Plug("Custom Radio");
			var panel = TransmittersTab();
			var wizard = Booted.Get<TxWizardDialog>(panel, "m_Wizard");
			int before = tx.transmitterProfiles.Profiles.Count;
			int selected = tx.transmitterProfiles.SelectedProfile;
			string kept = JsonUtility.ToJson(tx.currentProfile);
			AddTransmitter(panel, "Custom");
			Assert.True(wizard.gameObject.activeInHierarchy);
			FrameLoop.Step();
			Booted.Click(wizard, "Buttons/First/Next");
			stick.SetAxisRaw(2, 0.9f);
			Assert.True(Booted.RunUntil(() => wizard.channelIndex == 2));
			Booted.Click(wizard, "Buttons/Normal/Next");
			stick.SetAxisRaw(2, -0.9f);
			FrameLoop.Step();
			Booted.Click(wizard, "Buttons/Normal/Next");
			// One click a frame, as the user clicks: the gyro page takes its function in the frame after it shows.
			while (wizard.currentPage != TxWizardDialog.Pages.Finish)
			{
				Booted.Click(wizard, "Buttons/Normal/Skip");
				FrameLoop.Step();
			}
			Booted.Click(wizard, "Buttons/Last/Finish");
			Assert.False(wizard.gameObject.activeSelf);
			Assert.Equal(before + 1, tx.transmitterProfiles.Profiles.Count);
			// The new profile holds the map; the one selected before keeps its own.
			Assert.Equal(kept, JsonUtility.ToJson(tx.transmitterProfiles.Profiles[selected]));
			Assert.Equal(2, CmapAxis("Collective Pitch"));
			Assert.Contains("\"axis\":2", tx.currentProfile.functions.First(c => c.value == "Collective Pitch").cmap);
			// The wizard told the core that the map changed: channel 6 (Collective Pitch) on axis 2.
			FrameLoop.Step();
			Assert.Equal(2, Booted.app.weldetroState.playerInputState.map[5]);
			Close();
			Unplug(stick);
			Drop(tx.transmitterProfiles.SelectedProfile);
		}

		// Calibrate stick centres and end points with the input configuration's calibration wizard, stepped by its
		// pages' button sets.
		[Fact]
		public void CalibrationWizardWritesOffsetsAndEndPointMultipliers()
		{
			var profile = UseProfile("Futaba");
			Joystick stick = Plug("Calib Radio");
			db.ExecuteQuery("update rx_map set offset = '0.3', low_multiplier = '3'");
			stick.SetAxisRaw(0, 0.1f);
			Assert.True(Booted.RunUntil(() => Math.Abs(Booted.app.weldetroState.playerInputState.rawAxes[0] - 0.1f) < 1e-4f));
			Booted.Click(Open(), "Calibration");
			var wizard = config.GetComponentInChildren<TxCalibrateWizard>();
			// Off Windows the wizard opens on the stick centres, which starts from no offset.
			Assert.Equal(1, wizard.pageIdx);
			Assert.Equal(0f, float.Parse(Booted.Value("select offset from rx_map where value='Throttle' and type='heli'")));
			FrameLoop.Step();
			Booted.Click(wizard, "Buttons/Normal/Next");
			foreach (float position in new[] { 0.5f, -0.9f, 0.2f })
			{
				stick.SetAxisRaw(0, position);
				FrameLoop.Step();
			}
			// Ended on a device whose locale writes decimals with a comma, the numbers are stored as the readers read them.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Booted.Click(wizard, "Buttons/Normal/Next");
			FrameLoop.Step();
			Booted.Click(wizard, "Buttons/Last/Finish");
			CultureInfo.CurrentCulture = culture;
			Booted.Click(wizard, "Buttons/Close");
			// offset = -centre; end point multiplier = |0.8 / (extreme + offset)|
			Assert.Equal(-0.1f, float.Parse(Booted.Value("select offset from rx_map where value='Throttle' and type='heli'")), 4);
			Assert.Equal(2f, float.Parse(Booted.Value("select high_multiplier from rx_map where value='Throttle' and type='heli'")), 4);
			Assert.Equal(0.8f, float.Parse(Booted.Value("select low_multiplier from rx_map where value='Throttle' and type='heli'")), 4);
			Close();
			Unplug(stick);
			Drop(profile);
		}

		// The settings tab's device panel: transmitter make, adapter and device, reset to the make's preset, raw
		// input; its deadband panel: deadband, direct input, device, and bind offered for a DSMX adapter.
		[Fact]
		public void DevicePanelStoresMakeAdapterDeviceAndResetsToPreset()
		{
			var profile = UseProfile("Graupner");
			Joystick stick = ReInput.controllers.AddJoystick("Panel Radio", 8, 8), spare = ReInput.controllers.AddJoystick("Spare Radio", 8, 8);
			// The spare is the stored device, so the panels show it chosen (picking the shown device changes nothing).
			db.SetSetting("selectedJoystick", "Spare Radio");
			Open();
			Tab("Settings");
			var panel = config.GetComponentInChildren<TxDevicePanel>();
			Dropdown make = In<Dropdown>(panel, "Make"), adapter = In<Dropdown>(panel, "Adapter"), devices = In<Dropdown>(panel, "Devices");
			// The panel's default (the 11th make) is set, then the stored make shown; every make is named.
			Assert.Equal("Graupner", make.captionText.text);
			Assert.DoesNotContain(make.options, o => o.text == "");
			make.value = Booted.app.GetTxMakes().IndexOf("Multiplex");
			adapter.value = 1;
			Assert.Equal("vbar", tx.currentProfile.adapterMode);
			adapter.value = 0;
			devices.value = devices.options.FindIndex(o => o.text == "Panel Radio");
			Assert.Equal("Multiplex", db.GetSetting("txmake"));
			Assert.Equal("Panel Radio", db.GetSetting("selectedJoystick"));
			Assert.Equal("gamepad", tx.currentProfile.adapterMode);
			Booted.Click(panel, "Reset");
			Assert.Equal("Multiplex", Booted.Value("select emulation from rx_map where value='Throttle' and type='heli'"));
			// Its raw input switch is stored (and switched back).
			Booted.Click(panel, "DirectInput/Button");
			Assert.Equal("true", db.GetSetting("rawinput"));
			Booted.Click(panel, "DirectInput/Button");
			// The deadband panel, shown again (it shows the stored device): its slider stores the deadband, its devices
			// drop-down the device; a DSMX adapter offers bind.
			Tab("Sticks");
			Tab("Settings");
			var deadbands = config.GetComponentInChildren<InputSettingsPanel>();
			In<SettingsSlider>(deadbands, "CyclicDeadband").slider.value = 30;
			Assert.Equal(30, db.GetSettingAsInt("cyclicDeadband"));
			Booted.Click(deadbands, "DirectInput/Button");
			Assert.Equal("false", db.GetSetting("directinput"));
			Booted.Click(deadbands, "DirectInput/Button");
			Dropdown otherDevices = In<Dropdown>(deadbands, "Devices");
			otherDevices.value = otherDevices.options.FindIndex(o => o.text == "Spare Radio");
			Assert.Equal("Spare Radio", db.GetSetting("selectedJoystick"));
			Assert.False(In<Button>(deadbands, "Bind").interactable);
			In<Dropdown>(deadbands, "Adapter").value = Array.FindIndex(Booted.app.adapterModeOptions, o => o.value.Contains("dsmx"));
			FrameLoop.Step();
			Assert.True(In<Button>(deadbands, "Bind").interactable);
			Assert.Equal("usb_dsmx", Booted.app.inputMode);
			Close();
			ReInput.controllers.RemoveJoystick(stick);
			ReInput.controllers.RemoveJoystick(spare);
			Drop(profile);
		}

		// The sticks tab's row of a helicopter function.
		static InputAssignItem StickRow(string function) => In<InputAssignPanel>(config, "Sticks").gameObject.GetComponentsInChildren<InputAssignItem>(true)
			.First(i => i.function == function && i.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER);

		// A settings tab panel's export of the controller map (its Save) to a file of that name, which holds the live map: each
		// stick function's axis and reverse as the rx_map row of its function and type has them.
		static joystick_map_data Export(Component panel, string name)
		{
			Booted.Click(panel, "Save");
			Submit(docs, name);
			var saved = JsonUtility.FromJson<joystick_map_data>(File.ReadAllText(Directory.GetFiles(docs, name + ".*map").Single()));
			foreach (var f in saved.functions)
			{
				string cmap = Booted.Value("select cmap from rx_map where value = $0 and type = $1", f.function, f.modelType);
				Assert.Equal(int.TryParse(cmap, out int axis) ? axis : JsonUtility.FromJson<CMapData>(cmap).axis, f.channel);
				Assert.Equal(f.reverse ? "true" : "false", Booted.Value("select reverse from rx_map where value = $0 and type = $1", f.function, f.modelType));
			}
			return saved;
		}

		// Export the controller map from the device panel after a first run, and from the deadband panel (and the
		// functions tab) after a reset to the make's preset: the file holds the live map; import it over a changed mapping. The transmitters panel,
		// which hears the same dialog, adds no profile. Starts the program afresh and leaves it to be started afresh.
		[Fact]
		public void ControllerMapIsExportedAndImported()
		{
			try
			{
				FrameLoop.Reset();
				Open();
				Tab("Sticks");
				var item = StickRow("Aileron");
				Tab("Settings");
				var panel = config.GetComponentInChildren<TxDevicePanel>();
				var deadbands = config.GetComponentInChildren<InputSettingsPanel>();
				// The rows of the tabs not shown were set up when the dialog first showed: none is written unassigned.
				Assert.DoesNotContain(Export(panel, "first").functions, f => f.channel == -1);
				Booted.Click(deadbands, "Reset");
				Tab("Sticks");
				Booted.Click(item, "Next");
				Tab("Settings");
				var saved = Export(deadbands, "sticks");
				Assert.Equal(2, saved.functions.Single(f => f.function == "Aileron" && f.modelType == "heli").channel);
				// The functions tab (its panel shown) exports the same map.
				Tab("Functions");
				saved = Export(config.GetComponentInChildren<FunctionsPanel>(), "switches");
				Assert.Equal(2, saved.functions.Single(f => f.function == "Aileron" && f.modelType == "heli").channel);
				Tab("Settings");
				Assert.Empty(Directory.GetFiles(docs, "sticks*tx"));
				Tab("Sticks");
				Booted.Click(item, "Next");
				Assert.Equal(3, CmapAxis("Aileron"));
				int profiles = tx.transmitterProfiles.Profiles.Count;
				Tab("Settings");
				Booted.Click(deadbands, "Import");
				Submit(Directory.GetFiles(docs, "sticks.*map").Single());
				Assert.Equal(2, CmapAxis("Aileron"));
				Assert.Equal(2, item.cmap);
				Assert.Equal(profiles, tx.transmitterProfiles.Profiles.Count);
				Close();
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		// A stick function on a button (cmap JSON) stays on that button when the controller map is saved.
		[Fact]
		public void ButtonStickBindingStaysAButtonWhenTheMapIsSaved()
		{
			var profile = UseProfile("Airtronics");
			db.ExecuteQuery("UPDATE rx_map SET cmap = '{\"axis\":-1,\"button\":3}' WHERE value = 'Aileron' AND type = 'heli'");
			Open();
			Tab("Sticks");
			Tab("Settings");
			Booted.Click(config.GetComponentInChildren<InputSettingsPanel>(), "Save");
			Submit(docs, "buttons");
			string cmap = Booted.Value("select cmap from rx_map where value = 'Aileron' and type = 'heli'");
			Assert.Contains("\"axis\":-1,\"button\":3", cmap);
			Close();
			Drop(profile);
		}

		// The sticks tab: assign a stick channel by moving the stick, reverse it, and choose one in the drop-down.
		[Fact]
		public void StickChannelIsAssignedByMovingItAndReversed()
		{
			var profile = UseProfile("Airtronics");
			Joystick stick = Plug("Assign Radio");
			Open();
			Tab("Sticks");
			var item = StickRow("Elevator");
			Assert.Equal(2, item.cmap);
			Booted.Click(item, "Assign");
			stick.SetAxisRaw(6, 0.9f);
			Assert.True(Booted.RunUntil(() => !item.isAssigning));
			Assert.Equal(6, item.cmap);
			Assert.Equal(6, CmapAxis("Elevator"));
			Booted.Click(In<SettingsSwitch>(item, "Reverse"), "Button");
			Assert.Equal("true", Booted.Value("select reverse from rx_map where channel=3 and type='heli'"));
			Assert.True(tx.currentProfile.functions.First(c => c.value == "Elevator").reverse);
			// The item told the core that the map changed (setAdapterMode): the core's state has channel 3 on axis 6, reversed.
			FrameLoop.Step();
			Assert.Equal(6, Booted.app.weldetroState.playerInputState.map[2]);
			Assert.Equal(1, Booted.app.weldetroState.playerInputState.reversed[2]);
			// Its position shows the stick's way, reversed, also as text (-125 to 125).
			Assert.True(Booted.RunUntil(() => In<Slider>(item, "Position").value == -0.9f));
			Assert.Equal("-112", In<Text>(item, "PositionText").text);
			In<Dropdown>(item, "Input").value = 2 + 5;
			Assert.Equal(5, CmapAxis("Elevator"));
			Close();
			Unplug(stick);
			Drop(profile);
		}

		// The functions tab (its rows labelled by the panel's set-up): a switch function, shipped unassigned,
		// with two controls, a range and toggle mode, kept as cmap JSON, flown by the core as saved, and read back; its
		// live position; the row's reverse switch; an rpm switch assigned and unassigned, then assigned by pressing the
		// device's button; dual rates on a button, which the core's dual rate then follows.
		[Fact]
		public void SwitchFunctionControlsAreSavedAsCmapAndReadBack()
		{
			var profile = UseProfile("FrSky");
			Joystick stick = Plug("Switch Radio");
			Open();
			Tab("Functions");
			var item = config.GetComponentsInChildren<ChannelAssignItem>().First(i => i.function == "ThrottleHold");
			Assert.Equal("Rescue", config.GetComponentsInChildren<ChannelAssignItem>().First(i => i.function == "BailOut").functionText.text);
			var controls = Booted.Get<GameObject>(item, "m_ChannelAssignControls");
			var first = controls.GetComponentInChildren<ChannelAssignControl>();
			Assert.Equal(1f, first.minMaxSlider.maxValue);
			FrameLoop.Step();
			Assert.Equal("Not Assigned", In<Text>(first, "InputText").text);
			In<Dropdown>(first, "Channel").value = 2 + 1;
			Booted.Click(In<SettingsSwitch>(first, "ToggleMode"), "Button");
			// In its range (the axes centred), the toggled control lights its background.
			FrameLoop.Step();
			Assert.Equal((Color)first.highlightColour, first.GetComponent<Image>().color);
			// The row shows, while it has one control, its axis's position (clamped to 0.8, shown as 100).
			stick.SetAxisRaw(1, 1f);
			Assert.True(Booted.RunUntil(() => In<Slider>(first, "Position").value == 0.8f));
			Assert.Equal("100", item.positionText.text);
			Booted.Click(item, "Add");
			var second = controls.GetComponentsInChildren<ChannelAssignControl>()[1];
			In<Slider>(second, "Min").value = 0.4f;
			In<Slider>(second, "Max").value = 0.6f;
			Booted.Click(second, "Next");
			Booted.Click(second, "Next");
			Assert.Equal((1, 2), (first.cmap, second.cmap));
			var saved = JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value='ThrottleHold' and type='heli'"));
			Assert.Equal(1, saved.axis);
			Assert.True(saved.isToggleMode);
			Assert.Equal(0.4f, saved.controlData.Single().minRange);
			// The core read the map after it was saved: channel 11 (ThrottleHold) on the first control's axis, not the second's.
			FrameLoop.Step();
			Assert.Equal(1, Booted.app.weldetroState.playerInputState.map[10]);
			Tab("Sticks");
			Tab("Functions");
			var reread = controls.GetComponentsInChildren<ChannelAssignControl>();
			Assert.Equal(2, reread.Length);
			Assert.True(reread[0].isToggleMode);
			// The row itself is on no input: its controls hold the map.
			Assert.Equal(-1, item.cmap);
			Assert.Equal(0.6f, reread[1].minMaxSlider.maxValue);
			Booted.Click(item, "Reverse/Button");
			Assert.Equal("true", Booted.Value("select reverse from rx_map where value='ThrottleHold' and type='heli'"));
			// The rpm switches (rpm mode, the ESC switch off) have their rows too.
			var rpm = config.GetComponentsInChildren<ChannelAssignItem>().First(i => i.function == "RPM2").GetComponentInChildren<ChannelAssignControl>();
			In<Dropdown>(rpm, "Channel").value = 2 + 4;
			Assert.Equal(4, JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value='RPM2' and type='heli'")).axis);
			// Unassign leaves it on no channel.
			Booted.Click(rpm, "Unassign");
			Assert.Equal(-1, JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value='RPM2' and type='heli'")).axis);
			// Assign takes the button pressed next (the core hands back the pressed buttons a bit each).
			Booted.Click(rpm, "Assign");
			FrameLoop.Step();
			stick.SetButton(3, true);
			Assert.True(Booted.RunUntil(() => !rpm.isAssigning));
			Assert.Equal(3, JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value='RPM2' and type='heli'")).button);
			Assert.Equal("Button 3", In<Text>(rpm, "InputText").text);
			// Dual rates on the fifth button, on while it is pressed (the upper half of the range).
			var dualRates = config.GetComponentsInChildren<ChannelAssignItem>().First(i => i.function == "DualRates").GetComponentInChildren<ChannelAssignControl>();
			In<Slider>(dualRates, "Min").value = 0.5f;
			Booted.Click(dualRates, "Assign");
			FrameLoop.Step();
			stick.SetButton(4, true);
			Assert.True(Booted.RunUntil(() => !dualRates.isAssigning));
			Assert.Equal(4, JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value='DualRates' and type='heli'")).button);
			Close();
			foreach (bool pressed in new[] { false, true, false })
			{
				stick.SetButton(4, pressed);
				Assert.True(Booted.RunUntil(() => Booted.app.weldetroState.switchIndicatorsData.dualRate == (pressed ? 1 : 0)));
			}
			Unplug(stick);
			Drop(profile);
		}

		// The virtual transmitter, shown with its key (V); at the workbench its panels read the loaded model's rows.
		static VirtualTransmitter ShowVirtualTransmitter()
		{
			FrameLoop.PressKey(KeyCode.V);
			FrameLoop.Step();
			FrameLoop.Step();
			var vtx = UIManager.instance.virtualTransmitter;
			Assert.True(vtx.dialog.visible);
			return vtx;
		}

		static string VtxRow(int model, string param) => Booted.Value("select value from virtual_tx where param = $0 and model_id = $1", param, model);

		// Virtual transmitter programming: the picked model comes with its virtual transmitter rows; a reverse
		// switch writes them and tells the core, which keeps the value. So do the sub-trim, end point, curve, mix,
		// retract and general (trim, mode) panels' controls, and a point of a curve's graph (the sliders and the graph a
		// moment later); the general panel's live sticks show the reversal. Leaves the program to be started afresh.
		[Fact]
		public void VirtualTransmitterReverseSwitchWritesModelRowsAndTellsTheCore()
		{
			try
			{
				int model = Booted.PickModel("Heli", "Vtx Heli");
				// The core flies the picked model with its stored settings (mode 2).
				Assert.Equal("2", CoreWorld.virtualTx["txMode"]);
				var vtx = ShowVirtualTransmitter();
				var reverse = vtx.GetComponentInChildren<VtxReversePanel>();
				SettingsSwitch aileron = In<SettingsSwitch>(reverse, "aileronRev");
				Assert.False(aileron.isOn);
				Booted.Click(aileron, "Button");
				Assert.Equal("1", VtxRow(model, "aileronRev"));
				Assert.Equal("0", VtxRow(model, "elevatorRev"));
				Assert.Equal("1", CoreWorld.virtualTx["aileronRev"]);
				Assert.Equal("0", CoreWorld.virtualTx["elevatorRev"]);
				Tab("SubTrims", vtx);
				In<SettingsSlider>(vtx, "ail_subtrim").slider.value = -20;
				Assert.True(Booted.RunUntil(() => VtxRow(model, "ail_subtrim") == "-20"));
				Tab("EndPoints", vtx);
				In<SettingsSlider>(vtx, "ail_eph").slider.value = 120;
				Assert.True(Booted.RunUntil(() => VtxRow(model, "ail_eph") == "120"));
				Tab("PitchCurve", vtx);
				Booted.Click(In<SettingsSwitch>(vtx, "usePitCurves"), "Button");
				Assert.Equal("0", VtxRow(model, "usePitCurves"));
				Tab("ThrottleCurve", vtx);
				var curve = In<VtxThrottleCurvePanel>(vtx, "ThrottleCurve");
				Booted.Click(In<SettingsSwitch>(curve, "useThrCurves"), "Button");
				In<Dropdown>(curve, "CurveType").value = 1;
				Assert.Equal("0", VtxRow(model, "useThrCurves"));
				Assert.Equal("1", VtxRow(model, "thrCurveType"));
				// In rpm mode the rpm switches' graph shows, its first curve chosen: its third point is set to 60.
				var graph = curve.GetComponentInChildren<VtxGraph>();
				Assert.Equal("RpmGraph", graph.name);
				var chart = graph.GetComponentInChildren<CP.ProChart.LineChart>();
				FrameLoop.MoveMouse(WorkbenchTests.OnScreen(chart, chart.points[2].rect.center));
				FrameLoop.PressKey(KeyCode.Mouse0);
				FrameLoop.Run(2); // the button goes down and up
				In<SettingsSlider>(graph, "Value").slider.value = 60;
				Assert.True(Booted.RunUntil(() => VtxRow(model, "thrPointRpm12") == "60"));
				Assert.Equal("60", CoreWorld.virtualTx["thrPointRpm12"]);
				Tab("Mixes", vtx);
				Booted.Click(In<SettingsSwitch>(vtx, "mix_ail_rud"), "Button");
				Assert.Equal("0", VtxRow(model, "mix_ail_rud"));
				Tab("Retracts", vtx);
				In<SettingsDropDown>(vtx, "gearChannel").dropdown.value = 2;
				Assert.Equal("7", VtxRow(model, "gearChannel"));
				// The general panel: a trim stepped by its button, the transmitter mode.
				Tab("General", vtx);
				Booted.Click(In<TrimButtons>(vtx, "ail_trim"), "Increment");
				Assert.Equal("1", VtxRow(model, "ail_trim"));
				Assert.Equal("1", CoreWorld.virtualTx["ail_trim"]);
				In<Dropdown>(vtx, "TxMode").value = 0;
				Assert.Equal("1", VtxRow(model, "txMode"));
				// Its live sliders show the aileron stick (channel 2, the second slider) reversed, as switched above.
				Joystick stick = Plug("Vtx Radio");
				stick.SetAxisRaw(1, 0.4f);
				SettingsSlider channel2 = Booted.Get<SettingsSlider[]>(vtx.GetComponentInChildren<VtxGeneralPanel>(), "m_InputSliders")[1];
				Assert.True(Booted.RunUntil(() => Math.Abs(channel2.GetValueAsFloat() + 50f) < 0.01f));
				Unplug(stick);
				// A graph point set just before another model is picked is stored for its own model, not the next one.
				Tab("ThrottleCurve", vtx);
				FrameLoop.MoveMouse(WorkbenchTests.OnScreen(chart, chart.points[2].rect.center));
				FrameLoop.PressKey(KeyCode.Mouse0);
				FrameLoop.Run(2);
				In<SettingsSlider>(graph, "Value").slider.value = 70;
				int other = Booted.PickModel("Heli", "Vtx Heli 2");
				ShowVirtualTransmitter();
				Tab("ThrottleCurve", vtx);
				Assert.True(Booted.RunUntil(() => VtxRow(model, "thrPointRpm12") == "70"));
				Assert.NotEqual("70", VtxRow(other, "thrPointRpm12"));
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		// Dual rate and expo switches (the virtual transmitter's second tab), of a plane: on is stored as "0"; either switch
		// writes both. Leaves the program to be started afresh.
		[Fact]
		public void DualRateAndExpoSwitchesStoreOnAsZero()
		{
			try
			{
				int model = Booted.PickModel("Plane", "Rates Plane");
				var vtx = ShowVirtualTransmitter();
				Tab("DualRates", vtx);
				var panel = vtx.GetComponentInChildren<VtxDRandEXPPanel>();
				SettingsSwitch dualRate = In<SettingsSwitch>(panel, "dr"), expo = In<SettingsSwitch>(panel, "expo");
				Assert.False(dualRate.isOn);
				Assert.False(expo.isOn);
				Booted.Click(expo, "Button");
				Assert.Equal("1", VtxRow(model, "dr"));
				Assert.Equal("0", VtxRow(model, "expo"));
				Booted.Click(dualRate, "Button");
				Booted.Click(expo, "Button");
				Assert.Equal("0", VtxRow(model, "dr"));
				Assert.Equal("1", VtxRow(model, "expo"));
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		// The first-run set-up wizard shows on the start menu of a new install, offering the shipped make; with
		// it closed, the device chosen on the settings tab is read. Opened again from the start menu's button, a
		// language picked translates the UI, its Next shows the transmitter page (Previous goes back), and finish
		// stores the choices (the mode in its data; the chosen response mode's preset in the current model). The first run gave the one default model: the finish gives none,
		// nor a profile (the transmitters tab, shown before, has its own set-up wizard). Starts the program afresh and
		// leaves it to be started afresh.
		[Fact]
		public void SetupWizardShowsOnFirstRunAndStoresChoices()
		{
			try
			{
				FrameLoop.Reset();
				var app = Booted.app;
				var wizard = UIManager.instance.setupWizard;
				Assert.True(wizard.gameObject.activeInHierarchy);
				// It offers the shipped make and the second mode.
				Assert.Equal("Spektrum", In<Dropdown>(wizard, "Make").captionText.text);
				Assert.Equal("Mode 2", In<Dropdown>(wizard, "TxMode").captionText.text);
				Booted.Click(wizard, "Buttons/Close");
				Assert.False(wizard.gameObject.activeSelf);
				// With the wizard closed, a device chosen on the settings tab is read (the shipped adapter).
				Joystick spare = ReInput.controllers.AddJoystick("Spare Radio", 8, 8), stick = ReInput.controllers.AddJoystick("Wizard Radio", 8, 8);
				Open();
				Tab("Settings");
				Dropdown device = In<Dropdown>(config.GetComponentInChildren<TxDevicePanel>(), "Devices");
				device.value = device.options.FindIndex(o => o.text == "Wizard Radio");
				stick.SetAxisRaw(0, 0.5f);
				Assert.True(Booted.RunUntil(() => Math.Abs(app.weldetroState.playerInputState.rawAxes[0] - 0.5f) < 1e-4f));
				ReInput.controllers.RemoveJoystick(spare);
				Tab("Transmitters");
				Close();
				int profiles = tx.transmitterProfiles.Profiles.Count;
				Booted.StartMenu("SetupWizard");
				Assert.True(wizard.gameObject.activeSelf);
				In<Dropdown>(wizard, "Language").value = 1;
				Assert.Contains(UIManager.instance.gameObject.GetComponentsInChildren<Text>(true), t => t.text == "Sprache");
				In<Dropdown>(wizard, "Flybarless").value = 2;
				const string current = "model_id = (select value from sim_states where param = 'model_id')";
				db.ExecuteQuery("UPDATE attribs SET value = '100,50,40,30,20,80,60,10,20,20,5,50,25' WHERE title = 'VBarProMode' AND " + current);
				NextPage(wizard);
				Booted.Click(wizard, "Buttons/Last/Previous");
				FrameLoop.Step();
				Assert.True(In<Dropdown>(wizard, "Language").gameObject.activeInHierarchy);
				Assert.False(In<Dropdown>(wizard, "Make").gameObject.activeInHierarchy);
				NextPage(wizard);
				In<Dropdown>(wizard, "Make").value = app.GetTxMakes().IndexOf("Futaba");
				In<Dropdown>(wizard, "TxMode").value = 0;
				Dropdown devices = In<Dropdown>(wizard, "Devices");
				devices.value = devices.options.FindIndex(o => o.text == "Wizard Radio");
				Booted.Click(wizard, "Buttons/Last/Finish");
				Assert.False(wizard.gameObject.activeSelf);
				Assert.Equal("de", db.GetSetting("language"));
				Assert.Equal("Futaba", db.GetSetting("txmake"));
				Assert.Equal("3", db.GetSetting("defaultresponsemode"));
				Assert.Equal("0.5", Booted.Value("select value from attribs where title = 'FlEqVBarAilGain' and applied = 'true' and " + current));
				Assert.Equal("Wizard Radio", db.GetSetting("selectedJoystick"));
				Assert.Equal("gamepad", db.GetSetting("adapter_mode"));
				Assert.Contains("Futaba", PlayerPrefs.GetString("setup_wizard_data"));
				Assert.Equal("1", JsonUtility.FromJson<weldetro.json.setup_wizard_data>(PlayerPrefs.GetString("setup_wizard_data")).txMode);
				Assert.Equal("1", Booted.Value("select count(*) from configured_models where ref_model_row_id = 3912"));
				Assert.Equal(profiles, tx.transmitterProfiles.Profiles.Count);
				// The input configuration's wizard button shows the input wizard: its own set-up wizard, whose finish saves
				// the selected profile with the make chosen, and hides it.
				Open();
				Booted.Click(config, "SetupWizard");
				var input = config.GetComponentInChildren<InputSetupWizard>();
				var inputSetup = input.GetComponentInChildren<SetupWizardDialog>();
				Assert.True(inputSetup.gameObject.activeInHierarchy);
				NextPage(inputSetup);
				In<Dropdown>(inputSetup, "Make").value = app.GetTxMakes().IndexOf("Hitec");
				Booted.Click(inputSetup, "Buttons/Last/Finish");
				Assert.False(input.gameObject.activeSelf);
				Assert.Equal("Hitec", tx.currentProfile.preset);
				Assert.Equal(profiles, tx.transmitterProfiles.Profiles.Count);
				Close();
				// Started again with a disabled language listed before the saved one, the input wizard shown shows the saved
				// language and the stored make.
				db.ExecuteQuery("UPDATE languages SET iso_code = 'fr', english_name = 'French', display_name = 'Français', enabled = 0 WHERE iso_code = 'de'");
				db.ExecuteQuery("INSERT INTO languages (iso_code, english_name, display_name, enabled) VALUES ('de', 'German', 'Deutsch', 1)");
				Booted.Restart();
				Open();
				Booted.Click(config, "SetupWizard");
				inputSetup = config.GetComponentInChildren<InputSetupWizard>().GetComponentInChildren<SetupWizardDialog>();
				Assert.Equal("German", In<Dropdown>(inputSetup, "Language").captionText.text);
				Assert.Equal("Hitec", In<Dropdown>(inputSetup, "Make").captionText.text);
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		// The axes tab's live axis and button rows follow the joystick.
		[Fact]
		public void AxisDisplayShowsLiveAxesAndButtons()
		{
			Joystick stick = Plug("Display Radio");
			stick.SetAxisRaw(1, -0.505f);
			stick.SetButton(2, true);
			Assert.True(Booted.RunUntil(() => WeldetroInputManager.instance.GetButtonValue(2)));
			Open();
			Tab("Axes");
			FrameLoop.Step();
			Assert.Equal("-50", In<AxisDisplayPanel>(config, "Axes").GetComponentsInChildren<AxisDisplayItem>().Single(i => i.labelText.text == "Axis 2").sliderText.text);
			Assert.Equal("100", In<AxisDisplayPanel>(config, "Buttons").GetComponentsInChildren<AxisDisplayItem>().Single(i => i.labelText.text == "Button 3").sliderText.text);
			Close();
			Unplug(stick);
		}

		// The visual transmitter (F5 shows and hides it): its sticks follow the joystick through the channel
		// map (mode 2: throttle and rudder on the left stick, elevator and aileron on the right; the horizontal ones
		// drawn negated). Its settings, shown by its window's button, set its mode (mode 1: throttle and elevator
		// swapped) and show a second window.
		[Fact]
		public void VisualTransmitterSticksFollowTheMappedAxes()
		{
			var profile = UseProfile("Spektrum");
			Joystick stick = Plug("Visual Radio");
			float[] axes = { 0.5f, -0.25f, 0.75f, 0.4f };
			for (int i = 0; i < axes.Length; i++)
				stick.SetAxisRaw(i, axes[i]);
			FrameLoop.PressKey(KeyCode.F5);
			var visualTx = Booted.Get<Transmitter2d>(UIManager.instance.visualTransmitterDialog, "m_Transmitter");
			RectTransform left = visualTx.leftStick.GetComponent<RectTransform>(), right = visualTx.rightStick.GetComponent<RectTransform>();
			Assert.True(Booted.RunUntil(() => left.anchoredPosition == new Vector2(-0.4f, 0.5f) && right.anchoredPosition == new Vector2(0.25f, 0.75f)));
			var dialog = UIManager.instance.visualTransmitterDialog;
			var windows = Booted.Get<System.Collections.Generic.List<VisualTransmitterWindow>>(dialog, "m_Windows");
			Booted.Click(windows[0], "Settings");
			Assert.True(dialog.settings.gameObject.activeSelf);
			var tabs = dialog.settings.gameObject.GetComponentsInChildren<VisualTransmitterSettingsTab>(true);
			In<Dropdown>(tabs[0], "TxMode").value = 0;
			Assert.True(Booted.RunUntil(() => left.anchoredPosition == new Vector2(-0.4f, 0.75f) && right.anchoredPosition == new Vector2(0.25f, 0.5f)));
			Assert.Equal(1, db.GetSettingAsInt("VisualTx_0_Mode"));
			Tab("Window1", dialog.settings);
			Booted.Click(In<SettingsSwitch>(tabs[1], "Visible"), "Button");
			Assert.True(windows[1].gameObject.activeSelf);
			Booted.Click(dialog.settings, "Close");
			Assert.False(dialog.settings.gameObject.activeSelf);
			FrameLoop.PressKey(KeyCode.F5);
			FrameLoop.Step();
			Unplug(stick);
			Drop(profile);
		}

		// After a new install's first-run wizard, at the workbench the switch lights show normal mode
		// (norm/idle) or rpm mode as the ESC switch of the functions tab told the core; the switch functions, shipped
		// unassigned, stay so and off (the hold's light too, shown grey). Starts the program afresh and leaves it to be
		// started afresh.
		[Fact]
		public void SwitchIndicatorsFollowTheEscModeOfTheFunctionsTab()
		{
			try
			{
				FrameLoop.Reset();
				Assert.NotNull(Booted.app);
				var wizard = UIManager.instance.setupWizard;
				NextPage(wizard);
				Booted.Click(wizard, "Buttons/Last/Finish");
				Booted.PickModel("Heli", "Lights Heli");
				var lights = UIManager.instance.switchIndicators.m_HeliPanel;
				foreach (bool on in new[] { true, false })
				{
					Open();
					Tab("Functions");
					SettingsSwitch normal = In<SettingsSwitch>(config, "NormalMode");
					Assert.NotEqual(on, normal.isOn);
					Booted.Click(normal, "Button");
					Assert.Equal(on, In<FunctionsPanel>(config, "Normal").gameObject.activeSelf);
					Close();
					Assert.True(Booted.RunUntil(() => lights.isActiveAndEnabled && lights.normalMode == on));
				}
				foreach (string function in new[] { "Normal", "IdleUp", "ThrottleHold", "RPM1", "RPM2", "RPM3", "GroundLight", "BailOut", "DualRates", "Weapons" })
				{
					var cmap = JsonUtility.FromJson<CMapData>(Booted.Value("select cmap from rx_map where value = $0 and type = 'heli'", function));
					Assert.Equal((-1, -1), (cmap.axis, cmap.button));
				}
				float later = Time.time + 0.5f;
				Booted.RunUntil(() => Time.time > later, 100000);
				var hold = Booted.Get<SwitchIndicator>(lights, "m_Hold");
				Assert.Equal((SwitchIndicators.IndicatorStates.IND_DISABLED, Color.gray), (hold.state, hold.panel.color));
				var core = Booted.app.weldetroState.switchIndicatorsData;
				Assert.Equal((0, 0, 0, 0, 0, 0, 0, 0), (core.norm, core.idle, core.rpm1, core.rpm2, core.rpm3, core.hold, core.bail, core.dualRate));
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
			tx.SelectProfile(first, false);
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
