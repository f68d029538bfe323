using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using weldetro;
using Xunit;

namespace Weldetro.Tests
{
	// Jobs 39-45: settings, language, auto quality, reset, camera views, music player, stats and HUD.
	public class SettingsMediaTests
	{
		public SettingsMediaTests() { Booted.For(GetType()); }

		static DatabaseManager db { get { return DatabaseManager.instance; } }
		static UIManager ui { get { return UIManager.instance; } }

		// A component on a new UI object (inactive when asked, so Awake/OnEnable wait for the fields).
		static T Make<T>(Transform parent = null, bool active = true) where T : Component
		{
			var go = new GameObject(typeof(T).Name, typeof(RectTransform));
			go.SetActive(active);
			if (parent != null)
				go.transform.SetParent(parent, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		// Sets serialized fields (name, value, name, value...) as the scene would.
		static T Set<T>(T target, params object[] fields)
		{
			for (int i = 0; i < fields.Length; i += 2)
			{
				Boot.Field(target, (string)fields[i]).SetValue(target, fields[i + 1]);
			}
			return target;
		}

		// A panel given its fields, inactive until shown.
		static T Panel<T>(Transform parent, params object[] fields) where T : Component => Set(Make<T>(parent, false), fields);

		static string Setting(string param) => DatabaseManager.GetQueryValue(db.ExecuteQuery("select value from settings where param='" + param + "'"));

		static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

		// The settings controls as the panels' prefabs hold them.
		static SettingsDropDown Drop(params string[] options)
		{
			var d = Make<SettingsDropDown>();
			d.dropdown = Make<Dropdown>(d.transform);
			d.dropdown.captionText = Make<Text>(d.transform);
			d.dropdown.options.AddRange(options.Select(o => new Dropdown.OptionData(o)));
			return d;
		}

		static SettingsSlider SliderOf()
		{
			var s = Make<SettingsSlider>();
			s.slider = Make<Slider>(s.transform);
			return s;
		}

		static SettingsSwitch Switch()
		{
			var s = Make<SettingsSwitch>();
			return Set(s, "m_Slider", Make<Slider>(s.transform));
		}

		// Job 39: graphics, audio, simulation and regional settings, chosen in the system settings
		// dialog and applied.
		[Fact]
		public void SystemSettingsAreStoredAndApplied()
		{
			ApplicationManager app = Booted.app;
			SettingsDropDown quality = Drop(), units = Drop("mph", "km/h");
			SettingsSlider master = SliderOf(), motor = SliderOf(), bladeSlap = SliderOf();
			Transform dialog = ui.systemSettings.transform;
			var graphics = Panel<SystemSettingsGraphics>(dialog, "m_RenderQualityDropdown", quality, "m_ResolutionDropdown", Drop());
			foreach (string s in new[] { "m_AaSwitch", "m_SimpleLightingSwitch", "m_ShadowsSwitch", "m_GpuOptimisationsSwitch", "m_EnableVRSwitch", "m_RotorDiscBlurSwitch" })
				Set(graphics, s, Switch());
			var audio = Panel<SystemSettingsAudio>(dialog, "m_MasterVolumeSlider", master, "m_MotorVolumeSlider", motor);
			var simulation = Panel<SystemSettingsSimulation>(dialog, "m_BladeSlapSlider", bladeSlap, "m_CrashToleranceSlider", SliderOf(),
				"m_FullControlModeSwitch", Switch(), "m_AggressiveCpuUtilisationSwitch", Switch());
			var regional = Panel<SystemSettingsRegional>(dialog, "m_SpeedUnitsDropdown", units, "m_KeyboardLayoutDropdown", Drop("QWERTY", "AZERTY"));
			quality.dropdown.onValueChanged.AddListener(graphics.OnRenderQualityChanged);
			master.slider.onValueChanged.AddListener(v => audio.VolumeSliderChanged());
			motor.slider.onValueChanged.AddListener(v => audio.VolumeSliderChanged());
			bladeSlap.slider.onValueChanged.AddListener(v => simulation.OnBladeslapfrequency());
			units.dropdown.onValueChanged.AddListener(regional.OnUnitsSpeed);
			var panels = new MonoBehaviour[] { graphics, audio, simulation, regional };
			foreach (var panel in panels)
				panel.gameObject.SetActive(true);

			UIStateManager.instance.QuickMenuClick6();
			FrameLoop.Step();
			Assert.Equal(QualitySettings.names, quality.dropdown.options.Select(o => o.text));
			int level = QualitySettings.GetQualityLevel();
			string target = level == 2 ? "Low" : "Medium";
			quality.dropdown.value = Array.IndexOf(QualitySettings.names, target);
			master.slider.value = 40;
			motor.slider.value = 30;
			bladeSlap.slider.value = 80;
			units.dropdown.value = 1;
			UIStateManager.instance.HideSystemSettings();

			Assert.False(dialog.gameObject.activeSelf);
			Assert.Equal(target.ToLower(), Setting("renderquality"));
			Assert.Equal(target, QualitySettings.names[QualitySettings.GetQualityLevel()]);
			Assert.Equal((WeldetroTypes.ERenderQuality)QualitySettings.GetQualityLevel(), app.renderQuality);
			float bus;
			WeldetroRuntimeManager.GetBus("bus:/").getVolume(out bus);
			Assert.Equal(new[] { 0.4f, 0.4f, 0.3f }, new[] { AudioListener.volume, bus, SettingsManager.instance.motorVolume });
			Assert.Equal(new[] { "40", "80", "kmh" }, new[] { Setting("mastervolume"), Setting("bladeslapfrequency"), Setting("unitsspeed") });
			Assert.Equal(ApplicationManager.ESpeedUnits.Kmh, app.speedUnits);
			app.speedUnits = ApplicationManager.ESpeedUnits.Mph;
			QualitySettings.SetQualityLevel(level);
			app.renderQuality = (WeldetroTypes.ERenderQuality)level;
			app.SetVolume(100);
			foreach (var panel in panels)
				UnityEngine.Object.Destroy(panel.gameObject);
		}

		// Job 40: a language chosen in the regional settings translates the tagged texts from its
		// .po file, and back.
		[Fact]
		public void ChosenLanguageTranslatesTaggedTextsFromItsPoFile()
		{
			Assert.NotNull(Booted.app);
			Text label = Make<Text>(ui.transform);
			label.tag = "i18n";
			label.text = "Unknown";
			var (translator, setter) = (ui.translator, ui.languageTextSetter);
			ui.translator = Make<i18n>(ui.transform);
			ui.languageTextSetter = Set(Make<languageSetters>(ui.transform), "i18nObject", ui.translator);
			SettingsDropDown language = Drop();
			var regional = Panel<SystemSettingsRegional>(null, "m_LanguageDropdown", language, "m_KeyboardLayoutDropdown", Drop("QWERTY", "AZERTY"));
			language.dropdown.onValueChanged.AddListener(regional.OnSelectLanguage);
			regional.gameObject.SetActive(true);
			FrameLoop.Step();

			Assert.Equal(new[] { "English", "German" }, language.dropdown.options.Select(o => o.text));
			language.dropdown.value = 1;
			Assert.Equal(new[] { "Unbekannt", "Deutsch", "de", "de" }, new[] { label.text, language.dropdown.captionText.text, Setting("language"), PlayerPrefs.GetString("languageCode") });
			language.dropdown.value = 0;
			Assert.Equal(new[] { "Unknown", "en" }, new[] { label.text, Setting("language") });

			PlayerPrefs.SetString("languageCode", "");
			foreach (Component c in new Component[] { label, ui.translator, ui.languageTextSetter, regional })
				UnityEngine.Object.Destroy(c.gameObject);
			(ui.translator, ui.languageTextSetter) = (translator, setter);
		}

		// Job 41: auto-configured quality: on by default, switched from the general settings, and
		// set up for this PC on request.
		[Fact]
		public void AutoConfigurationFollowsItsSwitchAndSetsUpForThisPc()
		{
			Assert.NotNull(Booted.app);
			db.ExecuteQueryDML("delete from settings where param='enableAutoConfig'");
			var auto = Make<AutoConfiguration>(null, false);
			auto.autoQuality = Make<eageramoeba.DeviceRating.AutoQuality>(auto.transform, false);
			auto.deviceRating = Make<eageramoeba.DeviceRating.DeviceRating>(auto.transform);
			auto.gameObject.SetActive(true);
			FrameLoop.Step();
			Assert.Equal(("true", true), (Setting("enableAutoConfig"), auto.autoQuality.gameObject.activeSelf));

			SettingsSwitch toggle = Switch();
			var general = Panel<SystemSettingsGeneral>(null, "m_Text", Make<Text>(), "m_AutoConfigSwitch", toggle);
			toggle.valueChangedEvent.AddListener(general.ToggleAutoConfigSwitch);
			general.gameObject.SetActive(true);
			Assert.True(toggle.isOn);
			toggle.ClickToggle();
			Assert.Equal(("false", false), (Setting("enableAutoConfig"), auto.autoQuality.gameObject.activeSelf));

			int vsync = QualitySettings.vSyncCount;
			QualitySettings.vSyncCount = 1;
			general.OnClickSetupSettings();
			Assert.Equal(("false", 0, 0), (Setting("vsync"), PlayerPrefs.GetInt("vsync", 1), QualitySettings.vSyncCount));
			QualitySettings.vSyncCount = vsync;
			UnityEngine.Object.Destroy(general.gameObject);
			UnityEngine.Object.Destroy(auto.gameObject);
		}

		// Job 42: reset all user data after the confirm box (a cancel wipes nothing), and verify the
		// installed files (they fail while a folder is missing).
		[Fact]
		public void ResetAllUserDataWipesPrefsProfilesAndSettingsAfterConfirm()
		{
			Assert.NotNull(Booted.app);
			if (ui.messageBoxConfirm == null)
				ui.messageBoxConfirm = Panel<MessageBoxConfirm>(ui.transform, "m_MessageText", Make<Text>());
			MessageBoxConfirm box = ui.messageBoxConfirm;
			Button reset = Make<Button>();
			var data = Panel<SystemSettingsData>(null, "m_ResetUserData", reset);
			reset.onClick.AddListener(data.ResetAllUserData);
			data.gameObject.SetActive(true);
			PlayerPrefs.SetString("playerName", "Ann");
			db.SetSetting("mastervolume", "40");
			string profiles = Path.Combine(Booted.folder, "Docs", "TransmitterProfiles.accutx");
			Transmitter.instance.SaveAll();
			Assert.Contains("guid", File.ReadAllText(profiles));
			Click(reset);
			box.OnCancelButton();
			Assert.Equal((true, "40"), (reset.interactable, Setting("mastervolume")));

			string user = Path.Combine(Booted.folder, "User", "user.db");
			NativeCore.CoreDatabase.Close();
			File.Copy(user, user + ".kept", true);
			Click(reset);
			Assert.Equal((true, false), (box.gameObject.activeSelf, reset.interactable));
			box.OnComfirmButton();
			Assert.Equal((false, true, false), (box.gameObject.activeSelf, reset.interactable, PlayerPrefs.HasKey("playerName")));
			Assert.Equal(new[] { "", "false" }, new[] { Setting("mastervolume"), Setting("firstrun") });
			Assert.Equal("19", DatabaseManager.GetQueryValue(db.ExecuteQuery("select value from sim_states where param='dblevel'")));
			Assert.DoesNotContain("guid", File.ReadAllText(profiles));

			NativeCore.CoreDatabase.Close();
			File.Move(user + ".kept", user, true);
			Text info = ((InformationText)Boot.Field(ui, "m_InformationText").GetValue(ui)).text;
			string media = Path.Combine(Booted.folder, "Media");
			Directory.Move(media, media + ".away");
			ui.HideMessageBox();
			data.VerifyData();
			Directory.Move(media + ".away", media);
			Assert.StartsWith("Verification fail.", info.text);
			ui.HideMessageBox();
			data.VerifyData();
			Assert.StartsWith("Files verified.", info.text);
			UnityEngine.Object.Destroy(data.gameObject);
		}

		// Job 43: in flight, camera views chosen with the camera settings dialog's buttons (photo scenery) switch
		// the camera manager's controller (the scene holds one controller per view on the camera manager).
		[Fact]
		public void CameraButtonsSwitchTheInGameCameraView()
		{
			ApplicationManager app = Booted.app;
			CameraManager cameras = CameraManager.instance;
			var types = new[] { WeldetroTypes.CameraControllerType.CM_PILOT_EYE, WeldetroTypes.CameraControllerType.CM_SMART_VIEW, WeldetroTypes.CameraControllerType.CM_FPS };
			CameraController[] controllers = { cameras.gameObject.AddComponent<PilotEye>(), cameras.gameObject.AddComponent<SmartViewCamera>(), cameras.gameObject.AddComponent<CameraControllerFPS>() };
			for (int i = 0; i < 3; i++)
				controllers[i].cameraControllerType = types[i];
			cameras.SetupCameraControllers();
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			CameraSettingsDialog dialog = ui.cameraSettings;
			ToggleButton[] buttons = dialog.m_CameraButtonsPhoto;
			dialog.dialog.Show();
			FrameLoop.Step();
			Assert.Equal((true, false), (dialog.m_CameraPanelPhoto.activeSelf, dialog.m_CameraPanel3d.activeSelf));

			Click(buttons[1].GetComponent<Button>());
			Assert.Equal(WeldetroTypes.CameraControllerType.CM_SMART_VIEW, cameras.inGameCameraType);
			Assert.Equal(new[] { false, true, false, false, false }, dialog.m_CameraPhotoPanels.Select(p => p.activeSelf));
			FrameLoop.Step();
			Assert.Equal((WeldetroTypes.CameraControllerType.CM_SMART_VIEW, controllers[1]), (cameras.cameraControllerType, cameras.GetCameraController()));
			Assert.Equal(new[] { false, true, false }, controllers.Select(c => c.enabled));
			Assert.Same(cameras.currentCamera, controllers[1].targetCamera);
			Click(buttons[4].GetComponent<Button>());
			Assert.Equal(WeldetroTypes.CameraControllerType.CM_FPS, cameras.inGameCameraType);
			Assert.Same(dialog.m_CameraPhotoPanels[4], dialog.m_ActivePanel);
			Assert.Equal(new[] { false, false, false, false, true }, buttons.Select(b => b.isActivated));
			FrameLoop.Step();
			Assert.Equal(new[] { false, false, true }, controllers.Select(c => c.enabled));

			// The flight and the added controllers are left behind: the next test boots afresh.
			FrameLoop.Reset();
		}

		// A short MPEG-1 layer III file at 128 kbit/s: 32000 bytes play for 2 s.
		static string WriteTrack(string folder, string name)
		{
			Directory.CreateDirectory(folder);
			byte[] bytes = new byte[32000];
			bytes[0] = 0xFF; bytes[1] = 0xFB; bytes[2] = 0x90;
			File.WriteAllBytes(Path.Combine(folder, name), bytes);
			return Path.Combine(folder, name);
		}

		// Job 44: the music player: a folder added, its tracks listed, one played, paused.
		[Fact]
		public void MusicPlayerListsAFoldersTracksAndPlaysOne()
		{
			Assert.NotNull(Booted.app);
			string folder = Path.Combine(Booted.folder, "Music");
			WriteTrack(folder, "song.mp3");
			File.WriteAllText(Path.Combine(folder, "cover.txt"), "not music");
			var player = Make<MP3Player>();
			var listData = Make<Mp3PlayerListData>();
			var holder = new GameObject("Prefabs");
			holder.SetActive(false);
			var prefab = Make<Mp3Item>(holder.transform);
			Set(prefab, "m_FilenameText", Make<Text>(prefab.transform));
			Mp3PlayerDialog dialog = ui.mp3PlayerDialog;
			GameObject content = new GameObject("Content"), paths = new GameObject("Paths");
			var list = Panel<Mp3PlayerList>(dialog.transform, "m_Content", content, "m_PathsContent", paths, "m_Mp3ItemPrefab", prefab.gameObject);
			Slider timer = Make<Slider>(), volume = Make<Slider>();
			Button play = Make<Button>(), pause = Make<Button>();
			Set(dialog, "m_Timer", timer, "m_Volume", volume, "m_Mp3PlayerList", list, "m_PlayButton", play, "m_PauseButton", pause);
			volume.maxValue = 100;
			play.onClick.AddListener(dialog.OnClickPlay);
			pause.onClick.AddListener(dialog.OnClickPause);
			FrameLoop.Step();

			UIStateManager.instance.ClickToggleMp3Player();
			FrameLoop.Step();
			list.gameObject.SetActive(true);
			FrameLoop.Step();
			list.ClickFileDialogSubmit(folder);
			Assert.True(Booted.RunUntil(() => content.transform.childCount == 1, 10));
			FrameLoop.Step();
			Assert.Equal(1, paths.transform.childCount);
			Mp3Item item = content.GetComponentInChildren<Mp3Item>();
			Assert.Equal("song.mp3", item.GetComponentInChildren<Text>().text);
			Assert.Contains("song.mp3", PlayerPrefs.GetString("mp3player_list_data"));

			item.OnClick();
			Assert.Equal(new[] { 0, 2000 }, new[] { player.selectedMp3, player.getTrackLength() });
			Click(play);
			Assert.False(play.gameObject.activeSelf);
			FrameLoop.Run(30);
			Assert.InRange(player.getPlaybackTime(), 450, 550);
			Assert.InRange(timer.value, 0.2f, 0.3f);
			Click(pause);
			int at = player.getPlaybackTime();
			FrameLoop.Run(10);
			Assert.Equal(at, player.getPlaybackTime());

			UIStateManager.instance.ClickToggleMp3Player();
			Assert.False(dialog.gameObject.activeSelf);
			PlayerPrefs.SetString("mp3player_list_data", "{\"data\":[],\"paths\":[]}");
			foreach (GameObject go in new[] { player.gameObject, listData.gameObject, list.gameObject, holder, content, paths })
				UnityEngine.Object.Destroy(go);
		}

		// Job 45: the pilot's stats from the start menu, and the flight HUD's speed and battery.
		[Fact]
		public void StatsMenuAndHudShowThePilotsFigures()
		{
			ApplicationManager app = Booted.app;
			string modelId = DatabaseManager.GetQueryValue(db.ExecuteQuery("select value from sim_states where param='model_id'"));
			string pilot = PlayerPrefs.GetString("playerName");
			int crashes = StatsManager.instance.numCrashes;
			PlayerPrefs.SetString("playerName", "Ann");
			StatsManager.instance.numCrashes = 3;
			db.ExecuteQueryDML("insert into configured_models(id,name) values(9001,'Stats heli')");
			db.ExecuteQueryDML("update sim_states set value='9001' where param='model_id'");
			Text name = Make<Text>(), count = Make<Text>(), model = Make<Text>();
			StatsMenu stats = Set(ui.statsMenu, "m_PlayerNameText", name, "m_NumCrashesText", count, "m_CurrentModelText", model);

			UIStateManager.instance.ShowStats();
			Assert.Equal(new[] { "Ann", "3", "Stats heli" }, new[] { name.text, count.text, model.text });
			stats.OnClickClose();
			Assert.False(stats.gameObject.activeSelf);

			Hud hud = ui.hud;
			BatteryPanel battery = Make<BatteryPanel>(null, false);
			battery.m_Text = Make<Text>();
			battery.m_BatteryImage = Make<Image>();
			ui.switchIndicators.m_BatteryPanel = battery;
			NativeCore.CoreWorld.model.linearVelocity = new WeldetroVec(10.1f, 0f, 0f);
			NativeCore.CoreWorld.switchIndicators.batteryState = 0.05f;
			app.speedUnits = ApplicationManager.ESpeedUnits.Kmh;
			foreach (Component c in new Component[] { hud, battery, ui.switchIndicators })
				c.gameObject.SetActive(true);
			Assert.True(Booted.RunUntil(() => hud.m_VelocityText.text == "36 km/h", 30));
			app.speedUnits = ApplicationManager.ESpeedUnits.Mph;
			Assert.True(Booted.RunUntil(() => hud.m_VelocityText.text == "22 mph", 30));
			Assert.InRange(int.Parse(hud.m_PhysicsFpsText.text), 59, 60);
			Assert.Equal(("5%", 5f, Color.red), (battery.m_Text.text, battery.m_BatteryImageTransform.sizeDelta.x, battery.m_BatteryImage.color));

			foreach (Component c in new Component[] { hud, battery, ui.switchIndicators })
				c.gameObject.SetActive(false);
			NativeCore.CoreWorld.model.linearVelocity = WeldetroVec.zero;
			NativeCore.CoreWorld.switchIndicators.batteryState = 1f;
			StatsManager.instance.numCrashes = crashes;
			PlayerPrefs.SetString("playerName", pilot);
			db.ExecuteQueryDML("delete from configured_models where id=9001");
			db.ExecuteQueryDML("update sim_states set value='" + modelId + "' where param='model_id'");
		}

		// Seeking moves 5 s within the track: not past its end, not back before its start.
		[Fact]
		public void SeekingStaysWithinTheTrack()
		{
			Assert.NotNull(Booted.app);
			var player = Make<MP3Player>();
			FrameLoop.Step();
			player.Load(WriteTrack(Path.Combine(Booted.folder, "Seek"), "a.mp3"));
			player.play();
			player.setPlaybackTime(1500);
			player.forward();
			Assert.Equal(2000, player.getPlaybackTime());
			player.rewind();
			Assert.Equal(0, player.getPlaybackTime());
			UnityEngine.Object.Destroy(player.gameObject);
		}
	}
}
