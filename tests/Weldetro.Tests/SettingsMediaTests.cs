using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Xunit;

namespace Weldetro.Tests
{
	// Settings, language, auto quality, reset, camera views, music player, stats and HUD.
	public class SettingsMediaTests
	{
		public SettingsMediaTests() { Booted.For(GetType()); }

		static DatabaseManager db { get { return DatabaseManager.instance; } }
		static UIManager ui { get { return UIManager.instance; } }

		static string Setting(string param) => db.GetSetting(param);

		// A panel of the boot's system settings dialog.
		static T Panel<T>() where T : Component => ui.systemSettings.gameObject.GetComponentsInChildren<T>(true)[0];

		// Graphics, audio, simulation and regional settings, chosen in the system settings
		// dialog and applied when it closes, and again when the program starts next.
		[Fact]
		public void SystemSettingsAreStoredAndApplied()
		{
			ApplicationManager app = Booted.app;
			var (graphics, audio, simulation, regional) = (Panel<SystemSettingsGraphics>(), Panel<SystemSettingsAudio>(), Panel<SystemSettingsSimulation>(), Panel<SystemSettingsRegional>());
			SettingsDropDown quality = Booted.Get<SettingsDropDown>(graphics, "m_RenderQualityDropdown"), units = Booted.Get<SettingsDropDown>(regional, "m_SpeedUnitsDropdown");
			SettingsSlider master = Booted.Get<SettingsSlider>(audio, "m_MasterVolumeSlider"), motor = Booted.Get<SettingsSlider>(audio, "m_MotorVolumeSlider");
			SettingsSlider bladeSlap = Booted.Get<SettingsSlider>(simulation, "m_BladeSlapSlider");
			SettingsSlider simSpeed = Booted.Get<SettingsSlider>(simulation, "m_SimulationSpeedSlider"), opacity = Booted.Get<SettingsSlider>(simulation, "m_BladeOpacitySlider");
			SettingsSlider crashReset = Booted.Get<SettingsSlider>(simulation, "m_CrashResetTimeSlider");

			// An empty stored anti-aliasing value is replaced by the current sample count as the panel fills its controls.
			db.SetSetting("fsaa", "");
			Booted.StartMenu("Settings");
			FrameLoop.Step();
			Assert.True(ui.systemSettings.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "Ultra Low", "Low", "Medium", "High", "Ultra High" }, quality.dropdown.options.Select(o => o.text));
			Assert.Equal(QualitySettings.antiAliasing.ToString(), Setting("fsaa"));
			Assert.Equal(100f, bladeSlap.GetValueAsFloat());
			// The simulation panel's first-run values.
			Assert.Equal(new[] { 100f, 100f, 3f }, new[] { simSpeed.GetValueAsFloat(), opacity.GetValueAsFloat(), crashReset.GetValueAsFloat() });
			Assert.Equal("Sport", Booted.Get<Dropdown>(simulation, "m_DefaultFlybarlessDropdown").captionText.text);
			int level = QualitySettings.GetQualityLevel();
			var (target, stored) = level == 4 ? ("Low", "low") : ("Ultra High", "ultrahigh");
			quality.dropdown.value = Array.IndexOf(QualitySettings.names, target);
			master.slider.value = 40;
			motor.slider.value = 30;
			bladeSlap.slider.value = 80;
			units.dropdown.value = 1;
			Booted.Click(ui.systemSettings, "Close");

			Assert.False(ui.systemSettings.gameObject.activeSelf);
			Assert.Equal(stored, Setting("renderquality"));
			Assert.Equal(target, QualitySettings.names[QualitySettings.GetQualityLevel()]);
			Assert.Equal((WeldetroTypes.ERenderQuality)QualitySettings.GetQualityLevel(), app.renderQuality);
			float bus;
			WeldetroRuntimeManager.GetBus("bus:/").getVolume(out bus);
			// The volumes not moved stay at the full volume a new install plays at.
			Assert.Equal(new[] { 0.4f, 0.4f, 0.3f, 1f }, new[] { AudioListener.volume, bus, SettingsManager.instance.motorVolume, SettingsManager.instance.ambientVolume });
			Assert.Equal(new[] { "40", "80", "kmh" }, new[] { Setting("mastervolume"), Setting("bladeslapfrequency"), Setting("unitsspeed") });
			Assert.Equal(ApplicationManager.ESpeedUnits.Kmh, app.speedUnits);
			// Started again, the program applies the stored speed units and master volume.
			app = Booted.Restart();
			WeldetroRuntimeManager.GetBus("bus:/").getVolume(out bus);
			Assert.Equal((ApplicationManager.ESpeedUnits.Kmh, 0.4f), (app.speedUnits, bus));
			app.speedUnits = ApplicationManager.ESpeedUnits.Mph;
			db.SetSetting("unitsspeed", "mph");
			QualitySettings.SetQualityLevel(level);
			app.renderQuality = (WeldetroTypes.ERenderQuality)level;
			app.SetVolume(100);
		}

		// A language chosen in the regional settings translates the UI's tagged texts (the settings'
		// labels) from its .po file, and back.
		[Fact]
		public void ChosenLanguageTranslatesTaggedTextsFromItsPoFile()
		{
			Assert.NotNull(Booted.app);
			SystemSettingsRegional regional = Panel<SystemSettingsRegional>();
			SettingsDropDown language = Booted.Get<SettingsDropDown>(regional, "m_LanguageDropdown");
			Booted.StartMenu("Settings");
			FrameLoop.Step();

			Assert.Equal(new[] { "English", "German" }, language.dropdown.options.Select(o => o.text));
			Assert.Equal("Language", language.label.text);
			language.dropdown.value = 1;
			Assert.Equal(new[] { "Sprache", "Deutsch", "de", "de" }, new[] { language.label.text, language.dropdown.captionText.text, Setting("language"), PlayerPrefs.GetString("languageCode") });
			language.dropdown.value = 0;
			Assert.Equal(new[] { "Language", "en" }, new[] { language.label.text, Setting("language") });
			Booted.Click(ui.systemSettings, "Close");
			PlayerPrefs.SetString("languageCode", "");
		}

		// Auto-configured quality: on by default, it keeps the level it set at start; switched off from the
		// general settings, a level chosen stays; set up for this PC on request (vsync and full control off, the level
		// auto quality keeps).
		[Fact]
		public void AutoConfigurationFollowsItsSwitchAndSetsUpForThisPc()
		{
			Assert.NotNull(Booted.app);
			AutoConfiguration auto = AutoConfiguration.instance;
			Assert.Equal(("true", true), (Setting("enableAutoConfig"), auto.autoQuality.gameObject.activeSelf));
			int vsync = QualitySettings.vSyncCount, rated = QualitySettings.GetQualityLevel(), other = rated == 0 ? 1 : 0;
			SystemSettingsGeneral general = Panel<SystemSettingsGeneral>();
			SettingsSwitch toggle = Booted.Get<SettingsSwitch>(general, "m_AutoConfigSwitch");
			Booted.StartMenu("Settings");
			FrameLoop.Step();

			Assert.True(toggle.isOn);
			Assert.StartsWith("Processors: ", Booted.Get<Text>(general, "m_Text").text);
			QualitySettings.SetQualityLevel(other);
			FrameLoop.Step();
			Assert.Equal(rated, QualitySettings.GetQualityLevel());
			Booted.Click(toggle.GetComponentInChildren<Button>());
			Assert.Equal(("false", false), (Setting("enableAutoConfig"), auto.autoQuality.gameObject.activeSelf));
			QualitySettings.SetQualityLevel(other);
			FrameLoop.Step();
			Assert.Equal(other, QualitySettings.GetQualityLevel());

			QualitySettings.vSyncCount = 1;
			Booted.Click(general.GetComponentsInChildren<Button>().First(b => b.name == "SetupSettings"));
			Assert.Equal(("false", "false", 0, 0), (Setting("vsync"), Setting("fullcontrolsystem"), PlayerPrefs.GetInt("vsync", 1), PlayerPrefs.GetInt("fullcontrolsystem", 1)));
			Assert.Equal((0, rated), (QualitySettings.vSyncCount, QualitySettings.GetQualityLevel()));
			Booted.Click(toggle.GetComponentInChildren<Button>());
			Assert.Equal(("true", true), (Setting("enableAutoConfig"), auto.autoQuality.gameObject.activeSelf));
			Booted.Click(ui.systemSettings, "Close");
			QualitySettings.vSyncCount = vsync;
		}

		// Reset all user data after the confirm box (a cancel wipes nothing), and verify the
		// installed files (they fail while a folder is missing).
		[Fact]
		public void ResetAllUserDataWipesPrefsProfilesAndSettingsAfterConfirm()
		{
			Assert.NotNull(Booted.app);
			MessageBoxConfirm box = ui.messageBoxConfirm;
			SystemSettingsData data = Panel<SystemSettingsData>();
			Button reset = Booted.Get<Button>(data, "m_ResetUserData");
			Button verify = data.gameObject.GetComponentsInChildren<Button>(true).First(b => b.name == "VerifyData");
			Button confirm = Booted.Get<Button>(box, "m_ConfirmButton"), cancel = Booted.Get<Button>(box, "m_CancelButton");
			Booted.StartMenu("Settings");
			FrameLoop.Step();
			PlayerPrefs.SetString("playerName", "Ann");
			db.SetSetting("mastervolume", "40");
			string profiles = Path.Combine(Booted.folder, "Docs", "TransmitterProfiles.accutx");
			Transmitter.instance.SaveAll();
			Assert.Contains("guid", File.ReadAllText(profiles));
			Booted.Click(reset);
			Assert.StartsWith("Are you sure", Booted.Get<Text>(box, "m_MessageText").text);
			Booted.Click(cancel);
			Assert.Equal((false, true, "40"), (box.gameObject.activeSelf, reset.interactable, Setting("mastervolume")));
			// Settings closed with the confirm box unanswered: reopened, the box is gone and the reset button works again.
			Booted.Click(reset);
			Booted.Click(ui.systemSettings, "Close");
			Booted.StartMenu("Settings");
			FrameLoop.Step();
			Assert.Equal((false, true), (box.gameObject.activeSelf, reset.interactable));

			string user = Path.Combine(Booted.folder, "User", "user.db");
			NativeCore.CoreDatabase.Close();
			File.Copy(user, user + ".kept", true);
			Booted.Click(reset);
			Assert.Equal((true, false), (box.gameObject.activeSelf, reset.interactable));
			Booted.Click(confirm);
			Assert.Equal((false, true, false), (box.gameObject.activeSelf, reset.interactable, PlayerPrefs.HasKey("playerName")));
			Assert.Equal(new[] { "100", "false" }, new[] { Setting("mastervolume"), Setting("firstrun") });
			Assert.Equal("19", db.GetStateValue("dblevel"));
			Assert.DoesNotContain("guid", File.ReadAllText(profiles));

			NativeCore.CoreDatabase.Close();
			File.Move(user + ".kept", user, true);
			Text info = ((InformationText)Boot.Field(ui, "m_InformationText").GetValue(ui)).text;
			string media = Path.Combine(Booted.folder, "Media");
			Directory.Move(media, media + ".away");
			ui.HideMessageBox();
			Booted.Click(verify);
			Directory.Move(media + ".away", media);
			Assert.StartsWith("Verification fail.", info.text);
			ui.HideMessageBox();
			Booted.Click(verify);
			Assert.StartsWith("Files verified.", info.text);
			Booted.Click(ui.systemSettings, "Close");
		}

		// In flight, the pilot's eye view zooms with the mouse wheel; camera views chosen with the camera settings
		// dialog's buttons (photo scenery) switch the camera manager's controller, one of those the boot holds on the camera
		// manager; a view's setting changed on its panel reaches its controller.
		[Fact]
		public void CameraButtonsSwitchTheInGameCameraView()
		{
			ApplicationManager app = Booted.app;
			CameraManager cameras = CameraManager.instance;
			CameraController[] controllers = cameras.GetComponents<CameraController>();
			Assert.Equal(new[] { typeof(PilotEye), typeof(SmartViewCamera), typeof(GroundInView), typeof(CameraControllerFPV), typeof(CameraControllerFPS), typeof(WorkbenchCameraController), typeof(SpectatorCamera), typeof(SceneEditorCamera) }, controllers.Select(c => c.GetType()));
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			FrameLoop.Step();
			Assert.Equal(new[] { true, false, false, false, false, false, false, false }, controllers.Select(c => c.enabled));
			// The mouse wheel, turned up a notch, zooms the pilot's eye view in from its stored half: by its zoom speed,
			// 10 a second, over a frame (a 60th of a second while the scenery has just loaded).
			PilotEye eye = (PilotEye)controllers[0];
			FrameLoop.Scroll(1);
			FrameLoop.Step();
			Assert.Equal(0.5f + 10f / 60, eye.zoomCoeff, 4);
			CameraSettingsDialog dialog = ui.cameraSettings;
			ToggleButton[] buttons = dialog.m_CameraButtonsPhoto;
			dialog.dialog.Show();
			FrameLoop.Step();
			Assert.Equal((true, false), (dialog.m_CameraPanelPhoto.activeSelf, dialog.m_CameraPanel3d.activeSelf));

			Booted.Click(buttons[1].GetComponent<Button>());
			Assert.Equal(WeldetroTypes.CameraControllerType.CM_SMART_VIEW, cameras.inGameCameraType);
			Assert.Equal(new[] { false, true, false, false, false }, dialog.m_CameraPhotoPanels.Select(p => p.activeSelf));
			FrameLoop.Step();
			Assert.Equal((WeldetroTypes.CameraControllerType.CM_SMART_VIEW, controllers[1]), (cameras.cameraControllerType, cameras.GetCameraController()));
			Assert.Equal(new[] { false, true, false, false, false, false, false, false }, controllers.Select(c => c.enabled));
			Assert.Same(cameras.currentCamera, controllers[1].targetCamera);
			// Its panel's tracking speed, moved, is stored within a second and read by the smart view camera.
			dialog.m_CameraPhotoPanels[1].transform.Find("TrackingSpeedSlider").GetComponent<SettingsSlider>().slider.value = 80;
			Assert.True(Booted.RunUntil(() => Setting("smartview_trackingspeed") == "80", 120));
			Assert.Equal(1 + 59 * 0.8f, ((SmartViewCamera)controllers[1]).followSpeed, 3);
			Booted.Click(buttons[4].GetComponent<Button>());
			Assert.Equal(WeldetroTypes.CameraControllerType.CM_FPS, cameras.inGameCameraType);
			Assert.Same(dialog.m_CameraPhotoPanels[4], dialog.m_ActivePanel);
			Assert.Equal(new[] { false, false, false, false, true }, buttons.Select(b => b.isActivated));
			FrameLoop.Step();
			Assert.Equal(new[] { false, false, false, false, true, false, false, false }, controllers.Select(c => c.enabled));
			// The FPV panel's field of view reaches the FPV camera, which keeps it.
			Booted.Click(buttons[3].GetComponent<Button>());
			Slider fov = dialog.m_ActivePanel.transform.Find("FieldOfView").GetComponent<SettingsSlider>().slider;
			fov.value = 30;
			Assert.Equal((30f, 30f), (((CameraControllerFPV)controllers[3]).fov, app.GetSettingAsFloat("cameracontrollerfpv_fov", 0)));
			fov.value = 0;
			dialog.dialog.Hide();

			Booted.StartMenu("Workshop");
			Assert.True(Booted.RunUntil(() => app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH && cameras.GetCameraController() == controllers[5], 1200));
			Assert.Equal(new[] { false, false, false, false, false, true, false, false }, controllers.Select(c => c.enabled));

			// Flown from there over a 3-D scenery (the race track stored as the scenery), a button of its panel switches
			// to its own view.
			db.SetStateValue("scenery_id", "18");
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			dialog.dialog.Show();
			FrameLoop.Step();
			Assert.True(dialog.m_CameraPanel3d.activeSelf);
			Booted.Click(dialog.m_CameraButtons[1].GetComponent<Button>());
			Assert.Equal(WeldetroTypes.CameraControllerType.CM_SMART_VIEW, cameras.inGameCameraType);
			Assert.Equal(new[] { false, true, false, false, false }, dialog.m_CameraButtons.Select(b => b.isActivated));
			dialog.dialog.Hide();
			db.SetStateValue("scenery_id", "17");
			Booted.QuickMenu("Home");
		}

		// A short MPEG-1 layer III file at 128 kbit/s: 32000 bytes play for 2 s; with a title, an ID3v2.3 tag holding
		// only its title frame (TIT2) comes first.
		static string WriteTrack(string folder, string name, string title = null)
		{
			Directory.CreateDirectory(folder);
			byte[] bytes = new byte[32000];
			bytes[0] = 0xFF; bytes[1] = 0xFB; bytes[2] = 0x90;
			if (title != null)
				bytes = new byte[] { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, 0, (byte)(11 + title.Length), (byte)'T', (byte)'I', (byte)'T', (byte)'2', 0, 0, 0, (byte)(1 + title.Length), 0, 0, 0 }
					.Concat(System.Text.Encoding.ASCII.GetBytes(title)).Concat(bytes).ToArray();
			File.WriteAllBytes(Path.Combine(folder, name), bytes);
			return Path.Combine(folder, name);
		}

		// The music player: its options list a folder added through the file dialog, one of its
		// tracks is played, paused, sent back, stopped, played to its end, where the dialog shows it stopped; the
		// folder is removed; the options close.
		[Fact]
		public void MusicPlayerListsAFoldersTracksAndPlaysOne()
		{
			Assert.NotNull(Booted.app);
			string folder = Path.Combine(Booted.folder, "Music");
			WriteTrack(folder, "song.mp3", "Intro");
			File.WriteAllText(Path.Combine(folder, "cover.txt"), "not music");
			MP3Player player = MP3Player.instance;
			Mp3PlayerDialog dialog = ui.mp3PlayerDialog;
			Mp3PlayerList list = Booted.Get<Mp3PlayerList>(dialog, "m_Mp3PlayerList");
			GameObject content = Booted.Get<GameObject>(list, "m_Content"), paths = Booted.Get<GameObject>(list, "m_PathsContent");
			Slider timer = Booted.Get<Slider>(dialog, "m_Timer");
			Button play = Booted.Get<Button>(dialog, "m_PlayButton"), pause = Booted.Get<Button>(dialog, "m_PauseButton");

			// In flight its quick menu shows it.
			StartAndFlightTests.GoTo(Booted.app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			Booted.QuickMenu("Mp3Player");
			FrameLoop.Step();
			Assert.True(dialog.gameObject.activeSelf);
			Assert.False(list.gameObject.activeSelf);
			Booted.Click(dialog.transform.Find("Options").GetComponent<Button>());
			FrameLoop.Step();
			Assert.True(list.gameObject.activeInHierarchy);
			FileBrowserDialog files = ui.fileBrowser;
			Booted.Click(list, "AddFolder");
			files.GetComponent<uFileBrowser.FileBrowser>().Goto(folder);
			Booted.Click(files, "OpenButtons/Open");
			Assert.True(Booted.RunUntil(() => content.transform.childCount == 1, 10));
			FrameLoop.Step();
			Assert.Equal((1, false), (paths.transform.childCount, files.gameObject.activeSelf));
			Mp3Item item = content.GetComponentInChildren<Mp3Item>();
			// Its row shows the track's title tag.
			Assert.Equal("Intro", item.GetComponentInChildren<Text>().text);
			Assert.Contains("song.mp3", PlayerPrefs.GetString("mp3player_list_data"));

			Booted.Click(item.GetComponent<Button>());
			Assert.Equal(new[] { 0, 2000 }, new[] { player.selectedMp3, player.getTrackLength() });
			Booted.Click(play);
			Assert.Equal((false, true), (play.gameObject.activeSelf, pause.gameObject.activeSelf));
			FrameLoop.Run(30);
			Assert.InRange(player.getPlaybackTime(), 450, 550);
			Assert.InRange(timer.value, 0.2f, 0.3f);
			Assert.Equal(("0:00", "-0:01"), (timer.transform.Find("StartTime").GetComponent<Text>().text, timer.transform.Find("EndTime").GetComponent<Text>().text));
			Booted.Click(pause);
			int at = player.getPlaybackTime();
			FrameLoop.Run(10);
			Assert.Equal(at, player.getPlaybackTime());
			// Forward goes 5 s on, here to the end, not past it; Back 5 s back, here to the start; Stop shows Play again.
			Booted.Click(dialog, "Forward");
			Assert.Equal(2000, player.getPlaybackTime());
			Booted.Click(dialog, "Backward");
			Assert.Equal(0, player.getPlaybackTime());
			Booted.Click(dialog, "Stop");
			Assert.Equal((true, false), (play.gameObject.activeSelf, pause.gameObject.activeSelf));
			Booted.Click(play);
			Assert.True(Booted.RunUntil(() => play.gameObject.activeSelf, 200));
			Assert.Equal((false, 0f), (pause.gameObject.activeSelf, timer.value));
			// A click on the folder's row selects the folder only: the track stays loaded, and Play plays it.
			Booted.Click(paths.GetComponentInChildren<Button>());
			Booted.Click(play);
			FrameLoop.Run(10);
			Assert.True(player.getPlaybackTime() > 0);
			Booted.Click(dialog, "Stop");

			// The folder's row clicked and removed takes its tracks out of the list.
			Booted.Click(paths.GetComponentInChildren<Button>());
			Booted.Click(list, "RemoveFolder");
			Assert.True(Booted.RunUntil(() => !PlayerPrefs.GetString("mp3player_list_data").Contains("song.mp3"), 10));
			Assert.Equal((0, 0), (content.transform.childCount, paths.transform.childCount));
			Booted.Click(list, "Close");
			Assert.False(list.gameObject.activeSelf);
			Booted.QuickMenu("Mp3Player");
			Assert.False(dialog.gameObject.activeSelf);
			PlayerPrefs.SetString("mp3player_list_data", "{\"data\":[],\"paths\":[]}");
		}

		// The pilot's stats from the start menu (a crash counted in flight among them), and the flight
		// HUD's speed and battery.
		[Fact]
		public void StatsMenuAndHudShowThePilotsFigures()
		{
			ApplicationManager app = Booted.app;
			string pilot = PlayerPrefs.GetString("playerName");
			PlayerPrefs.SetString("playerName", "Ann");
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			int crashes = StatsManager.instance.numCrashes;
			// The core finds the model crashed.
			NativeCore.CoreWorld.model.modelSubState = (int)Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH;
			Assert.True(Booted.RunUntil(() => app.modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH, 10));
			Assert.Equal(crashes + 1, StatsManager.instance.numCrashes);
			NativeCore.CoreWorld.model.modelSubState = (int)Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL;

			// The HUD shown with Q shows the core's speed in the chosen units; the switch indicators, shown while the
			// battery runs low, show its charge.
			Hud hud = ui.hud;
			BatteryPanel battery = ui.switchIndicators.m_BatteryPanel;
			NativeCore.CoreWorld.model.linearVelocity = new WeldetroVec(10.1f, 0f, 0f);
			NativeCore.CoreWorld.switchIndicators.batteryState = 0.05f;
			app.speedUnits = ApplicationManager.ESpeedUnits.Kmh;
			Assert.False(hud.dialog.visible);
			FrameLoop.PressKey(KeyCode.Q);
			Assert.True(Booted.RunUntil(() => hud.m_VelocityText.text == "36 km/h", 30));
			Assert.True(Booted.RunUntil(() => battery.m_Text.text == "5%", 30));
			Assert.True(ui.switchIndicators.gameObject.activeSelf);
			Assert.Equal((5f, Color.red), (battery.m_BatteryImageTransform.sizeDelta.x, battery.m_BatteryImage.color));
			NativeCore.CoreWorld.model.linearVelocity = WeldetroVec.zero;
			NativeCore.CoreWorld.switchIndicators.batteryState = 1f;
			app.speedUnits = ApplicationManager.ESpeedUnits.Mph;

			StatsMenu stats = ui.statsMenu;
			Booted.StartMenu("Stats");
			Assert.True(stats.gameObject.activeSelf);
			Assert.Equal(new[] { "Ann", (crashes + 1).ToString(), "Heli" }, new[] { "m_PlayerNameText", "m_NumCrashesText", "m_CurrentModelText" }.Select(t => Booted.Get<Text>(stats, t).text));
			Booted.Click(stats, "Close");
			Assert.False(stats.gameObject.activeSelf);
			PlayerPrefs.SetString("playerName", pilot);
		}
	}
}
