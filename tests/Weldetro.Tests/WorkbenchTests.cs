using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using NativeCore;
using Selectable = weldetro.Selectable;
using Xunit;

namespace Weldetro.Tests
{
	// The workbench and its models, through the boot's dialogs and the shipped Heli.
	public class WorkbenchTests
	{
		public WorkbenchTests() { Booted.For(GetType()); }

		static ApplicationManager app { get { return Booted.app; } }

		static UIManager ui { get { return UIManager.instance; } }

		// The user's copy of the Heli that the test opened.
		static int s_Model;

		// The copy's part of a type (a row of its nested set).
		static int Part(string configType)
		{
			return int.Parse(Booted.Value("SELECT id FROM configured_models WHERE config_type = $1 AND lft BETWEEN (SELECT lft FROM configured_models"
				+ " WHERE id = $0) AND (SELECT rght FROM configured_models WHERE id = $0)", s_Model, configType));
		}

		static string Attrib(int row, string title, string applied = "true")
		{
			return Booted.Value("SELECT value FROM attribs WHERE configured_model_id = $0 AND title = $1 AND applied = $2", row, title, applied);
		}

		// The model sequence and the scene's load sequence are over.
		static bool Loaded()
		{
			return LoadingManager.instance.modelLoadingState == LoadingManager.ModelLoadingState.None
				&& LoadingManager.instance.loadingState == LoadingManager.LoadingState.None && app.isSceneReady;
		}

		/// <summary>
		/// The start menu's Models button opens the hangar; a shipped model (the Heli unless named) is picked, named
		/// and sent to the workbench, which loads the new copy with its placeholder avatar.
		/// </summary>
		static Model Workbench(string name = "My Heli", string model = "Heli")
		{
			ApplicationManager a = app;
			s_Model = Booted.PickModel(model, name);
			Assert.Equal(name, Booted.Value("SELECT name FROM configured_models WHERE id = $0", s_Model));
			Assert.Equal(s_Model.ToString(), Booted.Value("SELECT max(id) FROM configured_models WHERE parent_id = (SELECT parent_id FROM configured_models WHERE id = $0)", s_Model));
			Assert.Equal(WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH, a.applicationState);
			Assert.Equal(UIStateManager.WorkbenchState.Normal, UIStateManager.instance.workbenchState);
			Assert.True(ui.componentSelector.dialog.visible);
			return a.modelController.modelAvatar;
		}

		static List<ModelComponentItem> Items(Component dialog)
		{
			return Booted.Get<GameObject>(dialog, "m_ScrollContent").GetComponentsInChildren<ModelComponentItem>().ToList();
		}

		// A click on the part in the component selector's list opens its set-up panel, which sets itself up a frame
		// and 0.1 s after it is shown.
		static T Select<T>(string part) where T : ComponentConfigPanel
		{
			Booted.Click(Items(ui.componentSelector).First(i => i.objectName == part));
			Assert.True(ui.componentConfig.dialog.visible);
			T panel = ui.componentConfig.GetComponentInChildren<T>();
			Assert.NotNull(panel);
			FrameLoop.Run(20);
			return panel;
		}

		// At the workbench (the hangar's copy, export, import and delete are in ModelCatalogueTests), the hangar's
		// My Models tab opens another of the user's models, and the core loads it.
		[Fact]
		public void MyModelsOpensAnotherModelAtTheWorkbench()
		{
			Workbench("First");
			int first = s_Model;
			Workbench("Second");
			ModelHangerDialog hangar = Booted.Hangar(1);
			MyModelsPanel myModels = Booted.Get<MyModelsPanel>(hangar, "m_MyModelsPanel");
			Assert.True(myModels.gameObject.activeInHierarchy);
			Assert.Contains(first, Booted.Icons(myModels).Select(i => i.configModelId));

			Booted.Click(Booted.Icons(myModels).First(i => i.configModelId == first));
			FrameLoop.Step();
			Booted.Click(Booted.Get<Button>(myModels, "m_WorkbenchButton"));
			Assert.True(Booted.RunUntil(() => app.modelConfigId == first && Loaded(), 3000));
			Assert.Equal("First", app.modelData.name);
			Assert.Equal(first.ToString(), Booted.Value("SELECT value FROM sim_states WHERE param = 'model_id'"));
		}

		// The part the core put on a node of the model (its prefab's copy, the core's answer taken at the next frame), and
		// the row its Selectable names.
		static (string, int) Shown(Model model, string node)
		{
			FrameLoop.Run(2);
			Transform part = model.transform.Find(node).GetChild(0);
			return (part.name, part.GetComponent<Selectable>().componentConfigId);
		}

		// The pinion's Change opens the part change with the pinions of its group; a pick previews the swap
		// (the part's properties shown, the core's part put on its node), a cancel drops it, an apply keeps it. The
		// battery's Change lists the batteries, and a cancel puts the battery's own part back.
		[Fact]
		public void ComponentChangePreviewsAppliesAndCancelsASwap()
		{
			Model model = Workbench();
			int pinion = Part("WBpinion");
			int label = model.transform.Find("Pinion").GetComponent<Selectable>().componentConfigId;
			Select<ComponentConfigPinion>("Pinion");
			Booted.Click(ui.componentConfig, "Change");
			ComponentChange change = ui.componentChange;
			Assert.True(change.dialog.visible);
			Assert.True(Booted.RunUntil(() => Items(change).Count == 3));
			Assert.Equal(new[] { "12T", "13T", "14T" }, Items(change).Select(i => i.text.text));

			Booted.Click(Items(change)[2]);
			Assert.Equal("14", Attrib(pinion, "FlEqPinionGearTeeth", "false"));
			ComponentInfo info = Booted.Get<ComponentInfo>(change, "m_ComponentInfo");
			Assert.Equal("14", Booted.Get<GameObject>(info, "m_ScrollContent").GetComponentInChildren<ComponentInfoItem>().GetComponentsInChildren<Text>()[1].text);
			Assert.Equal(("Pinion14(Clone)", label), Shown(model, "Pinion"));
			Booted.Click(change, "Cancel");
			Assert.Null(Attrib(pinion, "FlEqPinionGearTeeth", "false"));
			Assert.Equal("Pinion13(Clone)", Shown(model, "Pinion").Item1);
			Assert.True(ui.componentSelector.dialog.visible);

			Select<ComponentConfigPinion>("Pinion");
			Booted.Click(ui.componentConfig, "Change");
			Assert.True(Booted.RunUntil(() => Items(change).Count == 3));
			Booted.Click(Items(change)[2]);
			Booted.Click(change, "Apply");
			Assert.Equal("14", Attrib(pinion, "FlEqPinionGearTeeth"));
			Assert.Equal(("Pinion14(Clone)", label), Shown(model, "Pinion"));
			// The part keeps its class, and the pinion panel lists the sizes.
			Assert.Equal(("default", "12,--,13,14"), (Attrib(pinion, "class"), Attrib(pinion, "PinionSizes")));
			Dropdown teeth = Booted.Get<Dropdown>(Select<ComponentConfigPinion>("Pinion"), "m_PinionTeethDropdown");
			Assert.Equal(new[] { "12", "13", "14" }, teeth.options.Select(o => o.text));
			Assert.Equal("Pinion 14T", Booted.Value("SELECT name FROM configured_models WHERE id = $0", pinion));
			Assert.Equal("7003", Booted.Value("SELECT ref_component_id FROM configured_models WHERE id = $0", pinion));

			int battery = model.transform.Find("Battery").GetComponent<Selectable>().componentConfigId;
			Booted.Click(ui.componentConfig, "Buttons/ApplyAndCancel/Cancel");
			Assert.True(Booted.RunUntil(() => ui.componentSelector.dialog.visible, 10));
			Select<ComponentConfigBattery>("Battery");
			Booted.Click(ui.componentConfig, "Change");
			Assert.True(Booted.RunUntil(() => Items(change).Select(i => i.text.text).SequenceEqual(new[] { "Battery" })));
			Booted.Click(Items(change)[0]);
			Booted.Click(change, "Cancel");
			Assert.Equal(("Battery(Clone)", battery), Shown(model, "Battery"));
		}

		// A click on a part in the selector shows its set-up panel loaded from the part's attribs, and the
		// user's change is stored on the part: the servo's voltage, the governor's rpm (the stored one shown above the
		// slider's old maximum) and rpm switch speeds, Normal switch and mode, the gyro's decay time in dialog units,
		// its sense switch and response mode, the battery's emulation, the motor mount's thrust, the servo horn's ball;
		// the main blades' panel shows the pitch gauge; the canopy's panel opens, its Change opens the part change,
		// Cancel closes it. A new start's first panel shows Apply and Cancel, not Close.
		[Fact]
		public void ComponentConfigPanelsLoadAndStoreTheSelectedPartsSettings()
		{
			FrameLoop.Reset();
			Workbench();
			ComponentConfig config = ui.componentConfig;
			var servo = Select<ComponentConfigServo>("Servo");
			Assert.Equal((true, false), (config.transform.Find("Buttons/ApplyAndCancel").gameObject.activeSelf, config.transform.Find("Buttons/Close").gameObject.activeSelf));
			Dropdown voltage = Booted.Get<Dropdown>(servo, "m_VoltageDropdown");
			Assert.Equal(new[] { "4.8V", "6V" }, voltage.options.Select(o => o.text));
			voltage.value = 1;
			Assert.Equal("6.0V", Attrib(Part("WBservo"), "Voltage"));
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");

			var governor = Select<ComponentConfigGovernor>("Governor");
			SettingsSlider rpm = Booted.Get<SettingsSlider>(governor, "m_GovernorRpmSlider");
			Assert.Equal(1, Booted.Get<Dropdown>(governor, "m_GovernorModeDropdown").value);
			Assert.Equal(3200f, rpm.maxValue); // twice 16000 rpm over 130/13
			Assert.Equal(1500f, rpm.GetValueAsFloat());
			int row = Part("WBgovernor");
			rpm.slider.value = 1800f;
			Booted.Get<SettingsSlider>(governor, "m_GovernorRpmSlider0").slider.value = 1700f;
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			Assert.Equal("1800", Attrib(row, "FlEqGovReqHeadRPM"));
			Assert.Equal(1700f, JsonUtility.FromJson<ESCData>(Attrib(row, "escdata")).rpm1);
			Select<ComponentConfigGovernor>("Governor");
			Booted.Click(governor, "Normal/Button");
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			Assert.Equal("true", DatabaseManager.instance.GetSetting("normalMode"));
			Assert.Equal(1, JsonUtility.FromJson<ESCData>(Attrib(row, "escdata")).mode);
			// An ESC rpm edited before the governor mode changes is kept.
			Select<ComponentConfigGovernor>("Governor");
			Booted.Get<SettingsSlider>(governor, "m_GovernorRpmSlider1").slider.value = 1600f;
			Booted.Get<Dropdown>(governor, "m_GovernorModeDropdown").value = 0;
			Assert.True(Booted.RunUntil(() => Attrib(row, "FlEqGovReqHeadRPM") == "0" && Attrib(row, "FlEqGovMode") == "0"));
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			Assert.Equal(1600f, JsonUtility.FromJson<ESCData>(Attrib(row, "escdata")).rpm2);

			// The gyro's sliders show dialog units: a decay time of 3 s is 71; 81 is stored as 2 s (the panel writes its
			// edits every 3 s and shows Close alone).
			var gyro = Select<ComponentConfigFlybarless>("Gyro");
			SettingsSlider decay = Booted.Get<SettingsSlider[]>(gyro, "m_SlidersM1")[0];
			Assert.Equal(71f, decay.GetValueAsFloat(), 3);
			decay.slider.value = 81f;
			Assert.True(Booted.RunUntil(() => Attrib(Part("WBflybarless"), "FlEqVBarDecayTime") == "2"));
			Booted.Click(gyro, "GyroSense/Button");
			Assert.Equal("true", Attrib(Part("WBflybarless"), "FlEqGyroReverse"));
			// Its response mode drop-down shows the stored mode (Expert); Pro is kept.
			Dropdown mode = Booted.Get<Dropdown>(gyro, "m_FlybarlessMode");
			Assert.Equal(1, mode.value);
			mode.value = 2;
			Assert.Equal("3", Attrib(Part("WBflybarless"), "ResponseMode"));
			// Its gyro mode drop-down stores the mode picked (Active Stability: on).
			Booted.Get<Dropdown>(gyro, "m_GyroMode").value = 1;
			Assert.Equal("on", Attrib(Part("WBflybarless"), "FlEqVBarStabilize"));
			Booted.Click(config, "Buttons/Close/Close");
			Assert.True(ui.componentSelector.dialog.visible);

			Booted.Click(Select<ComponentConfigBattery>("Battery"), "Emulate/Button");
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			Assert.Equal("yes", Attrib(Part("WBbattery"), "FlEqEmulateBattery"));
			Booted.Get<SettingsSlider>(Select<ComponentConfigMotorMount>("MotorMount"), "m_SideThrustSlider").slider.value = 5f;
			Assert.Equal("5", Attrib(Part("WBMotorMount"), "FlEqPropSideThrust"));
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			// The main blades' pitch gauge button shows the gauge on the model, hidden until then; the component selector's
			// pitch gauge switch shows its reading as text and hides both again; the text pitch gauge button shows it.
			GameObject gauge = app.modelController.modelAvatar.transform.Find("PitchGauge").gameObject;
			Assert.False(gauge.activeSelf);
			Booted.Click(Select<ComponentConfigMainBlades>("MainBlades"), "PitchGauge");
			Assert.True(Booted.RunUntil(() => gauge.activeSelf, 10));
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			Booted.Click(ui.componentSelector.modelPanels[0], "PitchGauge/Button");
			Assert.True(Booted.RunUntil(() => app.pitchGaugeText.gameObject.activeSelf && app.pitchGaugeText.text == " +00.0", 10));
			Booted.Click(ui.componentSelector.modelPanels[0], "PitchGauge/Button");
			Assert.True(Booted.RunUntil(() => !gauge.activeSelf && !app.pitchGaugeText.gameObject.activeSelf, 10));
			Booted.Click(Select<ComponentConfigMainBlades>("MainBlades"), "TextPitchGauge");
			Assert.True(Booted.RunUntil(() => gauge.activeSelf, 10));
			Booted.Click(config, "Buttons/ApplyAndCancel/Apply");
			var canopy = Select<ComponentConfigCanopy>("Canopy");
			Assert.False(Booted.Get<GameObject>(canopy, "m_CustomPanel").activeSelf);
			// Its Visibility button hides the canopy on the model and shows it again.
			GameObject canopyNode = app.modelController.modelAvatar.transform.Find("Canopy").gameObject;
			Booted.Click(canopy, "Visibility");
			Assert.True(Booted.RunUntil(() => !canopyNode.activeSelf, 10));
			Booted.Click(canopy, "Visibility");
			Assert.True(Booted.RunUntil(() => canopyNode.activeSelf, 10));
			Booted.Click(canopy, "Change");
			Assert.True(Booted.RunUntil(() => ui.componentChange.dialog.visible && !config.dialog.visible, 10));
			Booted.Click(ui.componentChange, "Cancel");
			Select<ComponentConfigCanopy>("Canopy");
			Booted.Click(config, "Buttons/ApplyAndCancel/Cancel");
			Assert.True(Booted.RunUntil(() => !config.dialog.visible && ui.componentSelector.dialog.visible, 10));
			// The component selector's canopy switch shows or hides the canopy as it is set.
			SettingsSwitch canopySwitch = Booted.Get<SettingsSwitch>(ui.componentSelector.modelPanels[0], "m_CanopyToggleSwitch");
			for (int i = 0; i < 2; i++)
			{
				Booted.Click(ui.componentSelector.modelPanels[0], "Canopy/Button");
				Assert.True(Booted.RunUntil(() => canopyNode.activeSelf == canopySwitch.isOn, 10));
			}

			// The selector lists no servo horn: a click on it picks it (the selection buffer's pick followed by hand).
			GameObject horn = app.modelController.modelAvatar.transform.Find("ServoHorn").gameObject;
			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.Step();
			SelectionBuffer.instance.m_GameObjects.Values.Single(g => g == horn).GetComponent<Selectable>().HandleSelected();
			Dropdown ball = Booted.Get<Dropdown>(config.GetComponentInChildren<ComponentConfigServoHorn>(), "m_ServoHornBallDropdown");
			Assert.True(Booted.RunUntil(() => ball.captionText.text == "Middle Hole"));
			ball.value = 2;
			Assert.Equal("Outer", Attrib(Part("WBservohorn"), "Ball Position"));
		}

		// The nitro car's fuel panel shows and stores its nitro share and smoke colour, the plane's fixed-wing gyro panel
		// its rudder gain (its arrow steps a tenth) and prop stabilisation (on apply).
		[Fact]
		public void FuelAndFixedWingGyroPanelsLoadAndStoreTheirSettings()
		{
			Workbench("My Car", "Car");
			var fuel = Select<ComponentConfigFuel>("Fuel");
			Dropdown nitro = Booted.Get<Dropdown>(fuel, "m_FuelNitroDropdown");
			Assert.Equal("15%", nitro.options[nitro.value].text);
			nitro.value = 3;
			Assert.Equal("20", Attrib(Part("WBfuel"), "FlEqNitroBoost"));
			// Its smoke colour drop-down offers each colour the panel stores, the last Grey.
			Booted.Get<Dropdown>(fuel, "m_SmokeColourDropdown").value = 11;
			Assert.Equal("GreySmoke", Attrib(Part("WBfuel"), "template"));
			Booted.Click(ui.componentConfig, "Buttons/ApplyAndCancel/Apply");

			Workbench("My Plane", "Plane");
			var gyro = Select<FixedWingGyroPanel>("Gyro");
			SettingsSlider rudder = Booted.Get<List<SettingsSlider>>(gyro, "m_Sliders")[0];
			Assert.Equal(0.5f, rudder.GetValueAsFloat());
			Booted.Click(rudder, "SliderButtonRight");
			Booted.Click(gyro, "PropStab/Button");
			Booted.Click(ui.componentConfig, "Buttons/ApplyAndCancel/Apply");
			Assert.Equal(("0.6", "true"), (Attrib(Part("WBplanegyro"), "FlEqPlaneGyroRudderRateGain"), Attrib(Part("WBplanegyro"), "FlEqPlaneGyroPropStab")));
		}

		// A new pinion sets the max head rpm over the gear ratio: electric from 2 x volts x KV at the motor, nitro
		// from the engine's max rpm.
		[Fact]
		public void PinionSetsMaxHeadRpmFromMotorOrEngineOverTheGearRatio()
		{
			Workbench();
			var pinion = Select<ComponentConfigPinion>("Pinion");
			Dropdown teeth = Booted.Get<Dropdown>(pinion, "m_PinionTeethDropdown");
			Assert.Equal(new[] { "12", "13", "14" }, teeth.options.Select(o => o.text));
			Assert.Equal("13", teeth.options[teeth.value].text);

			teeth.value = 2;
			Booted.Click(ui.componentConfig, "Buttons/ApplyAndCancel/Apply");
			int row = Part("WBpinion");
			Assert.Equal("14", Attrib(row, "FlEqPinionGearTeeth"));
			Assert.Equal("14T", Attrib(row, "Label"));
			Assert.Equal("598", Attrib(s_Model, "FlEqGovMaxHeadRPM")); // 11.1 V x 500 KV = 5550 over 130/14

			Booted.Value("UPDATE attribs SET value = 'true' WHERE model_id = $0 AND title = 'FlEqNitro'", s_Model);
			Select<ComponentConfigPinion>("Pinion");
			teeth.value = 0;
			Assert.Equal("12", Attrib(row, "FlEqPinionGearTeeth"));
			Assert.Equal("1477", Attrib(s_Model, "FlEqGovMaxHeadRPM")); // 16000 over 130/12
		}

		// Quick tuning: the flybarless and tail dialogs load the gyro's settings in dialog units and store
		// them on apply (a response mode loads its preset and stays chosen; a tail value that is a VBar mode value also
		// goes into the mode's draft row).
		[Fact]
		public void QuickTuningStoresGyroSettings()
		{
			Workbench();
			int gyro = Part("WBflybarless");
			QuickFlybarless quick = ui.quickSettings.GetComponent<QuickFlybarless>();
			SettingsSlider[] fbl = Booted.Get<SettingsSlider[]>(quick, "m_Sliders");
			Dropdown mode = Booted.Get<Dropdown>(quick, "m_FlybarlessMode");
			// The gyro picked (its response mode is the selected part's), then its quick dialog shown from the quick menu.
			Select<ComponentConfigFlybarless>("Gyro");
			Booted.Click(ui.componentConfig, "Buttons/Close/Close");
			// The model settings of a heli: the multirotor panel's mode buttons change nothing.
			ui.modelSettings.dialog.Show();
			FrameLoop.Run(2);
			Booted.Click(ui.modelSettings.gameObject.GetComponentInChildren<MultiRotorSettings>(), "Angle");
			Booted.Click(ui.modelSettings, "Close");
			FrameLoop.Run(2);
			Assert.Equal("", app.modelController.modelAvatar.GetAttribute("StabSettings"));
			// Flown, the quick menu's model settings button shows a heli's quick flybarless dialog.
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			Booted.QuickMenu("ModelSettings");
			Assert.True(Booted.RunUntil(() => !quick.isInitialising && mode.value == 1 && fbl[1].GetValueAsFloat() == 71f));
			Assert.Equal(30f, fbl[0].GetValueAsFloat(), 3);
			mode.value = 2;
			Assert.Equal(45f, fbl[0].GetValueAsFloat());
			Assert.Equal("0.45", Attrib(gyro, "FlEqVBarAilGain"));
			fbl[0].slider.value = 50f;
			Booted.Click(quick, "Apply");
			Assert.True(Booted.RunUntil(() => !ui.quickSettings.visible));
			Assert.Equal("0.5", Attrib(gyro, "FlEqVBarAilGain"));
			// Shown again, it shows the mode applied (Pro), which the core keeps on the model, and the gain stored, also on
			// a device whose locale writes decimals with a comma.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Booted.QuickMenu("ModelSettings");
			bool shown = Booted.RunUntil(() => !quick.isInitialising && fbl[1].GetValueAsFloat() == 71f);
			CultureInfo.CurrentCulture = culture;
			Assert.True(shown);
			Assert.Equal(50f, fbl[0].GetValueAsFloat());
			Assert.Equal(2, mode.value);

			QuickTail quickTail = ui.quickTail.GetComponent<QuickTail>();
			SettingsSlider[] tail = Booted.Get<SettingsSlider[]>(quickTail, "m_Sliders");
			ui.quickTail.Show();
			FrameLoop.Run(2);
			Assert.Equal(0.6f, tail[0].GetValueAsFloat(), 3);
			Assert.Equal(20f, tail[1].GetValueAsFloat(), 3);
			// The heading lock gain is stored as shown: a step up from 0.6 is a tenth.
			Booted.Click(tail[0], "SliderButtonRight");
			tail[1].slider.value = 30f;
			Booted.Click(quickTail, "Apply");
			Assert.Equal(0.7f, float.Parse(Attrib(gyro, "FlEqGyroHLGain"), System.Globalization.CultureInfo.InvariantCulture), 3);
			Assert.Equal("0.6", Attrib(gyro, "FlEqGyroServoOffset"));
			// The servo offset is also a VBar mode value: it goes into the draft of the stored mode's row (Pro's, which
			// has no place for it yet).
			Assert.Equal("100,45,30", Attrib(gyro, "VBarProMode", "false"));
			Assert.Equal("100,45", Attrib(gyro, "VBarProMode"));
		}

		// Flying a plane, the quick menu's model settings button shows its quick dialog, whose Apply resets the model and
		// whose Close hides it.
		[Fact]
		public void PlaneQuickDialogApplyResetsTheModel()
		{
			Booted.PickModel("Plane", null, false);
			Booted.QuickMenu("ModelSettings");
			Assert.True(Booted.RunUntil(() => ui.quickFixedWing.visible, 10));
			CoreWorld.model.position = CoreWorld.ToCore(new Vector3(30, 20, 10));
			Booted.Click(ui.quickFixedWing, "Apply");
			Assert.Equal(CoreWorld.startPosition, CoreWorld.model.position);
			// Its Close hides it, and the quick menu (kept hidden while it shows) comes back as the mouse moves.
			Booted.Click(ui.quickFixedWing, "Close");
			Assert.False(ui.quickFixedWing.visible);
			FrameLoop.MoveMouse(Input.mousePosition + Vector3.right);
			Assert.True(Booted.RunUntil(() => UIStateManager.instance.m_QuickMenu.activeSelf, 10));
		}

		// The shipped multirotor's PID sliders (under the model settings) show percent of the term's maximum (P: 0.075);
		// each flight mode, picked with its button (highlighted alone), keeps its own settings, and leaving the panel
		// stores them all on the model.
		[Fact]
		public void MultiRotorPidSlidersArePercentOfTheTermMaximumPerMode()
		{
			Model model = Workbench("My Drone", "Drone");
			Assert.Equal(Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR, model.modelType);
			MultiRotorSettings settings = ui.modelSettings.gameObject.GetComponentsInChildren<MultiRotorSettings>(true)[0];
			SettingsSlider p = settings.transform.Find("RollP").GetComponent<SettingsSlider>();
			SettingsSlider rate = settings.transform.Find("RollRate").GetComponent<SettingsSlider>();
			// Flown, the quick menu's model settings button shows a multirotor's model settings.
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			Booted.QuickMenu("ModelSettings");
			FrameLoop.Run(2);
			Assert.Equal(50f, p.GetValueAsFloat(), 3); // angle mode's 0.0375
			Assert.Equal(400f, rate.GetValueAsFloat());

			// Only the mode picked shows highlighted.
			Button angle = settings.transform.Find("Angle").GetComponent<Button>();
			Color32 normal = angle.GetComponent<ToggleButton>().normalColour;
			Assert.NotEqual(normal, (Color32)angle.colors.normalColor);
			p.slider.value = 60f;
			Booted.Click(settings, "Acro");
			Assert.Equal(normal, (Color32)angle.colors.normalColor);
			Assert.Equal(80f, p.GetValueAsFloat(), 3); // rate mode's 0.06
			Assert.Equal(800f, rate.GetValueAsFloat());
			Booted.Click(ui.modelSettings, "Close");
			FrameLoop.Run(2);
			var stored = JsonUtility.FromJson<weldetro.json.drone_stab_settings>(model.GetAttribute("StabSettings"));
			Assert.Equal(4, stored.currentOptionId);
			Assert.Equal(0.045f, float.Parse(stored.settingsData[1].GetValue("Pid/Roll/P")), 4);
			Assert.Equal("400", stored.settingsData[1].GetValue("Rates/Roll"));
		}

		// Shift+F3 opens the airfoil panel; a curve file chosen in the file dialog opens (bytes after its last
		// whole float are no part of it), the tabs pick the chart, a click on a lift point and its value slider edit
		// it, a box drawn round the points with the right button selects them all for Translate and Scale, save writes
		// it, and reset writes the main foil.
		[Fact]
		public void AirFoilCurveOpensEditsSavesAndResets()
		{
			Workbench();
			AirFoilPanel panel = ui.airFoilPanel;
			FrameLoop.PressKey(KeyCode.LeftShift);
			FrameLoop.PressKey(KeyCode.F3);
			FrameLoop.Run(2);
			Assert.True(panel.dialog.visible);

			// The folder offered ships the main foil; a file of the user's own opens the same way.
			string folder = Path.Combine(Application.streamingAssetsPath, "data");
			string file = Path.Combine(folder, "wing.dat");
			float[] points = { 0f, 0.2f, 0.01f, -0.05f, 0.1f, 0.6f, 0.02f, -0.04f, 0.2f, 0.4f, 0.03f, -0.03f };
			WriteFloats(file, points, 3);
			FileBrowserDialog files = ui.fileBrowser;
			AirFoilCurve curve = Booted.Get<AirFoilCurve>(panel, "m_Curve");
			foreach (string name in new[] { "MainFoil.dat", "wing.dat" })
			{
				Booted.Click(panel, "Open");
				Assert.True(files.dialog.visible);
				files.GetComponent<uFileBrowser.FileBrowser>().FileName = name; // the user's pick in the list
				Booted.Click(files, "OpenButtons/Open");
				Assert.Equal(Floats(Path.Combine(folder, name)), curve.GetData().ToArray());
			}
			Assert.Equal(points, curve.GetData().ToArray());

			// The Drag tab shows the drag chart alone, which alone takes clicks; the Lift tab brings the lift back.
			List<CP.ProChart.LineChart> charts = Booted.Get<List<CP.ProChart.LineChart>>(curve, "m_Charts");
			ToggleButton[] tabs = Booted.Get<TabButtonsUI>(curve, "m_GraphTab").buttons;
			Booted.Click(tabs[1]);
			FrameLoop.Step();
			Assert.True(charts[1].gameObject.activeSelf && charts[1].Interactable);
			Assert.False(charts[0].gameObject.activeSelf || charts[0].Interactable);
			Booted.Click(tabs[0]);
			FrameLoop.Step();
			FrameLoop.MoveMouse(OnScreen(charts[0], charts[0].points[1].rect.center));
			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.Run(2); // the button goes down and up
			SettingsSlider value = Booted.Get<SettingsSlider>(curve, "m_ValueSlider");
			Assert.Equal(30f, value.GetValueAsFloat(), 3);
			value.slider.value = 40f;
			Rect area = charts[0].rectTransform.rect;
			FrameLoop.MoveMouse(OnScreen(charts[0], area.min - new Vector2(10, 10)));
			FrameLoop.PressKey(KeyCode.Mouse1);
			FrameLoop.Step();
			FrameLoop.MoveMouse(OnScreen(charts[0], area.max + new Vector2(10, 10)));
			FrameLoop.Step();
			FrameLoop.PressKey(KeyCode.Mouse0); // the next click ends the box
			FrameLoop.Step();
			Booted.Get<SettingsSlider>(curve, "m_TranslateSlider").slider.value = 5f;
			Booted.Click(curve, "Translate/Up");
			// The scale's arrow steps a tenth: Up then scales them by 1.1.
			Booted.Click(curve, "ScaleBy/SliderButtonRight");
			Booted.Click(curve, "Scale/Up");
			Booted.Click(panel, "Save");
			Assert.Equal(new[] { 0f, 0.33f, 0.01f, -0.05f, 0.1f, 0.99f, 0.02f, -0.04f, 0.2f, 0.55f, 0.03f, -0.03f }, Floats(file));

			Booted.Click(panel, "Reset");
			Assert.Equal(Floats(file), Floats(Path.Combine(Booted.folder, "Data", "MainFoil.dat")));
		}

		// Where a point of a chart shows: the overlay canvas covers the screen around its origin.
		internal static Vector3 OnScreen(CP.ProChart.LineChart chart, Vector2 local)
		{
			Vector3 p = chart.canvas.transform.InverseTransformPoint(chart.transform.TransformPoint(local));
			return new Vector2(p.x + Screen.width / 2f, p.y + Screen.height / 2f);
		}

		// A curve file: raw floats, four per point (angle, lift, drag, moment).
		static float[] Floats(string path)
		{
			return Array.ConvertAll(MemoryMarshal.Cast<byte, float>(File.ReadAllBytes(path)).ToArray(), v => (float)Math.Round(v, 5));
		}

		static void WriteFloats(string path, float[] values, int extraBytes = 0)
		{
			File.WriteAllBytes(path, MemoryMarshal.AsBytes(values.AsSpan()).ToArray().Concat(new byte[extraBytes]).ToArray());
		}

		// The component selector shows the model panel of the current model's type only (the heli's with the
		// model's weight; its CG mode switch sets the application's CG mode); a hue preset button of the heli panel's
		// group is stored on the model (the controller prefab holds the ModelHue), with the hue data of the parts it
		// colours, the canopy and the boom, whose colour it shifts on the hue shader that the canopy's material takes; the
		// first button is the original colours, on the shader it had first. A plane shows the plane's panel, whose hue group
		// stores its preset.
		[Fact]
		public void ComponentSelectorHueButtonStoresThePreset()
		{
			Model model = Workbench();
			List<ComponentSelectorModelPanel> panels = ui.componentSelector.modelPanels;
			Assert.Equal(new[] { "HeliPanel" }, panels.Where(p => p.gameObject.activeSelf).Select(p => p.name));
			Assert.Equal("1.5 kg", panels[0].transform.Find("ModelWeight/Value").GetComponent<Text>().text);
			Booted.Click(panels[0], "CGMode/Button");
			Assert.True(app.isCgMode);
			ToggleButtonGroup hues = Booted.Get<ToggleButtonGroup>(ui.componentSelector, "m_HelicopterToggleGroup");
			Material canopy = model.transform.Find("Canopy").GetComponent<Renderer>().sharedMaterial;
			string first = canopy.shader.name;
			Booted.Click(hues.toggleButtons[2]);
			Assert.Equal("2", Booted.Value("SELECT value FROM attribs WHERE title = 'hue_selected_preset' AND configured_model_id = $0", s_Model));
			Assert.Equal(new[] { "Canopy", "BoomMesh" }, JsonUtility.FromJson<weldetro.json.hue_data>(model.GetAttribute("hue_data")).hueObjectData.Select(o => o.objectName));
			Assert.All(new[] { "Canopy", "BoomMesh" }, n => Assert.Equal(-0.5555556f, model.transform.Find(n).GetComponent<Renderer>().sharedMaterial.GetFloat("_Shift")));
			Assert.Equal("HueShiftMetallic.shader", canopy.shader.name);
			Booted.Click(hues.toggleButtons[0]);
			Assert.Equal("0", model.GetAttribute("hue_selected_preset"));
			Assert.Equal(first, canopy.shader.name);
			Workbench("My Plane", "Plane");
			FrameLoop.Step();
			Assert.Equal(new[] { "PlanePanel" }, panels.Where(p => p.gameObject.activeSelf).Select(p => p.name));
			hues = Booted.Get<ToggleButtonGroup>(ui.componentSelector, "m_PlaneToggleGroup");
			Assert.True(hues.gameObject.activeInHierarchy);
			Booted.Click(hues.toggleButtons[1]);
			Assert.Equal("1", Booted.Value("SELECT value FROM attribs WHERE title = 'hue_selected_preset' AND configured_model_id = $0", s_Model));
		}

		// The component selector lists the model's parts under its name, a pinion by its teeth and a servo by its
		// channel; Hide folds it to its Show button, which unfolds it; its toggle shows the virtual transmitter.
		[Fact]
		public void ComponentSelectorListsTheModelsParts()
		{
			Workbench("Listed");
			Assert.Equal("Listed", Booted.Get<Text>(ui.componentSelector, "m_ModelText").text);
			Assert.Equal(new[] { "Battery", "Boom", "Canopy", "Gyro", "Governor", "Main Blades", "Motor Mount", "13T", "Ch 2: Servo" },
				Items(ui.componentSelector).Select(i => i.text.text));
			GameObject main = Booted.Get<GameObject>(ui.componentSelector, "m_MainPanel");
			Booted.Click(main.transform, "Hide");
			Assert.False(main.activeSelf);
			Booted.Click(ui.componentSelector, "Show");
			Assert.True(main.activeSelf);
			Booted.Get<Toggle[]>(ui.componentSelector, "m_VirtualTxToggles")[0].isOn = true;
			Assert.True(Booted.RunUntil(() => ui.virtualTransmitter.dialog.visible, 10));
		}

		// A click on the workbench renders the parts (the prefab's part nodes) into the camera's selection
		// buffer, each in a colour of its own, and picks the part under the mouse (the plain renderer draws nothing, so
		// the pick of the weight's colour is followed by hand): the weight, which the component selector does not list,
		// is selected and its panel shows and stores its grams (the quick tuning's weight panel); a click on nothing deselects it.
		[Fact]
		public void SelectionBufferPicksAPartAndAClickOnNothingDeselects()
		{
			Model model = Workbench();
			SelectionBuffer buffer = SelectionBuffer.instance;
			Assert.Same(CameraManager.instance.currentCamera.gameObject, buffer.gameObject);
			GameObject weight = model.transform.Find("Weight").gameObject;

			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.Step();
			buffer.m_GameObjects.Values.Single(g => g == weight).GetComponent<Selectable>().HandleSelected();
			int row = Part("WBweight");
			Assert.Equal(row.ToString(), Booted.Value("SELECT value FROM sim_states WHERE param = 'selected_row'"));
			Assert.Same(model.GetComponentByName("Weight"), Assert.Single(app.selectedComponents));
			Assert.True(ui.componentConfig.dialog.visible);
			WeightPanel panel = ui.componentConfig.GetComponentInChildren<WeightPanel>();
			SettingsSlider grams = Booted.Get<SettingsSlider>(panel, "m_WeightSlider");
			Assert.True(Booted.RunUntil(() => grams.GetValueAsFloat() == 40f));
			grams.slider.value = 55f;
			Assert.True(Booted.RunUntil(() => Attrib(row, "default") == "55"));

			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.Step();
			Assert.Empty(app.selectedComponents);
		}

		// Colour ids count up red, then green, then blue; a colour maps to the first object given it.
		[Fact]
		public void SelectionColoursCountUpAndKeepTheFirstObject()
		{
			Workbench();
			SelectionBuffer buffer = SelectionBuffer.instance;
			buffer.m_CurrentColor = new Color32(254, 0, 0, 255);
			Assert.Equal(new Color32(255, 0, 0, 255), (Color32)buffer.GetNextColor());
			Assert.Equal(new Color32(255, 1, 0, 255), (Color32)buffer.GetNextColor());
			GameObject first = new GameObject("First");
			buffer.SetGameObject(new Color32(255, 1, 0, 255), first);
			buffer.SetGameObject(new Color32(255, 1, 0, 255), new GameObject("Second"));
			Assert.Same(first, buffer.GetGameObject(new Color32(255, 1, 0, 255)));
			Assert.Null(buffer.GetGameObject(new Color32(0, 0, 0, 255)));
			buffer.m_GameObjects.Clear();
		}

		// Model tools: Shift+M opens the model editor; new joint limits go to the reference part (a Heli's
		// joint, by its object id; each joint has its limits) and the part is reloaded, only when they are three numbers;
		// Update shows a joint's limits by its name.
		[Fact]
		public void ModelEditorWritesNumericJointLimitsOnly()
		{
			Workbench();
			string joint = Booted.Value("SELECT id FROM refdb.model_objects WHERE model_id = $0 AND class = 'constraint'", app.modelReferenceId);
			Assert.Equal("0 0 0", Booted.Value("SELECT value FROM refdb.object_attributes WHERE object_id = $0 AND name = 'alimits'", joint));
			FrameLoop.PressKey(KeyCode.LeftShift);
			FrameLoop.PressKey(KeyCode.M);
			FrameLoop.Step();
			ModelEditor editor = ui.modelEditor;
			Assert.True(editor.dialog.visible);
			Booted.Get<InputField>(editor, "m_SelectedObjectText").text = joint;
			Booted.Click(editor, "Update");

			// The limits are typed in their field. A doubled space, a decimal comma or two values leave them as they were.
			InputField limits = Booted.Get<Text>(editor, "m_AngularLimitsText").GetComponentInParent<InputField>();
			foreach (string text in new[] { "10 20.5 30", "10  20 30", "1,5 2 3", "10 20" })
			{
				limits.text = text;
				Booted.Click(editor, "Reload");
			}
			Assert.Equal("10 20.5 30", Booted.Value("SELECT value FROM refdb.object_attributes WHERE object_id = $0 AND name = 'alimits'", joint));
			// Update by the joint's name shows its limits as the core holds them, read again on Reload.
			Booted.Get<InputField>(editor, "m_SelectedObjectText").text = Booted.Value("SELECT ident FROM refdb.model_objects WHERE id = $0", joint);
			Booted.Click(editor, "Update");
			Assert.Equal("Twist: 10\n SwingY: 20.5\n SwingZ: 30", Booted.Get<Text>(editor, "m_PropertiesText").text);
			foreach (string other in Booted.Value("SELECT group_concat(id, ' ') FROM refdb.model_objects WHERE model_id = $0 AND class = 'constraint' AND id != $1",
				app.modelReferenceId, joint).Split(' '))
			{
				Booted.Get<InputField>(editor, "m_SelectedObjectText").text = other;
				Booted.Click(editor, "Update");
				limits.text = "1 2 3";
				Booted.Click(editor, "Reload");
				Assert.Equal("1 2 3", Booted.Value("SELECT value FROM refdb.object_attributes WHERE object_id = $0 AND name = 'alimits'", other));
			}
		}

		static void Set(object target, string name, object value)
		{
			Boot.Field(target, name).SetValue(target, value);
		}

		static T Make<T>(string name, GameObject parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			if (parent)
				go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}

		// A model as its prefab holds it for the rig tools: its parts under "Model", its reference set-up.
		static Model RigModel(string name, Model.ModelType type, int referenceId, params string[] parts)
		{
			Assert.NotNull(app);
			Model model = Make<Model>(name + "(Clone)");
			model.modelType = type;
			model.referenceModelSetupData = ScriptableObject.CreateInstance<ModelSetupData>();
			Set(model.referenceModelSetupData, "m_ReferenceId", referenceId);
			GameObject root = new GameObject("Model");
			root.transform.SetParent(model.transform, false);
			foreach (string part in parts)
				new GameObject(part).transform.SetParent(root.transform, false);
			return model;
		}

		// A truck's rig takes the four wheels by their exact names only.
		[Fact]
		public void TruckRigIsWrittenFromItsFourWheels()
		{
			Model truck = RigModel("Truck", Model.ModelType.E_MODEL_TYPE_TRUCK, 79, "WheelFrontLeft", "WheelRearRight", "WheelSpare");
			string models = Path.Combine(Application.streamingAssetsPath, "models");
			truck.transform.Find("Model/WheelRearRight").localPosition = new Vector3(0.3f, 0, -0.5f);

			truck.CreateModelRig();
			var rig = JsonUtility.FromJson<weldetro.json.truck_data>(File.ReadAllText(Path.Combine(models, "Truck.modelrig")));
			Assert.Equal(new[] { "WheelFrontLeft", "WheelRearRight" }, rig.wheelData.Select(w => w.name));
			Assert.Equal(0.3f, rig.wheelData[1].localTransform.position.x);
			string sql = File.ReadAllText(Path.Combine(models, "Truck.sql"));
			Assert.Contains("VALUES(NULL, 79, 'wheel_data', 'WheelRearRight'", sql);
			Assert.DoesNotContain("WheelSpare", sql);
			UnityEngine.Object.Destroy(truck.gameObject);
		}

		// A heli's tail rig from its reference joints (the Heli at the workbench): the servo link's anchor snaps onto the
		// horn's, a tail grip's anchors go to the tail holder point, a tail link's to its link point, the fork-to-slider
		// joint is made a locked joint, and the node tree is written to the model's data file.
		[Fact]
		public void HeliTailRigPlacesAnchorsFromTheReferenceJoints()
		{
			Model heli = Workbench();
			string dataFiles = Path.Combine(Application.dataPath, "..", "media", "datafiles", "models");
			heli.transform.Find("ServoHornAnchor").position = new Vector3(0.2f, 0, 0.5f);

			heli.CreateModelRig();
			FrameLoop.Step(); // the rig's points are worked out each frame
			heli.CreateModelRig();
			Assert.Equal(new Vector3(0.2f, 0, 0.5f), heli.transform.Find("TailLinkAnchor").position);
			Assert.Equal(new Vector3(-0.1f, -0.01f, 1f), heli.transform.Find("GripAnchor0").position);
			Assert.Equal(new Vector3(-0.1f, -0.01f, 1f), heli.transform.Find("GripAnchor1").position);
			Assert.Equal(new Vector3(-0.05f, 0, 1.01f), heli.transform.Find("ForkLink0Anchor1").position);
			Assert.Equal("LLLLLL", Booted.Value("SELECT value FROM refdb.object_attributes WHERE name = 'ctype' AND object_id ="
				+ " (SELECT object_id FROM refdb.object_attributes WHERE name = 'scenenode' AND value = 'TailFork')"));
			Assert.Contains("GripAnchor1", File.ReadAllText(Path.Combine(dataFiles, "Heli.json")));
		}

		// A plane's rig is written from its wing, engine (spinner) and wheel parts (the Plane at the workbench); the wing
		// is measured by its box (a unit box, the collider the rig gives it).
		[Fact]
		public void PlaneRigIsWrittenFromWingEngineAndWheelParts()
		{
			Model plane = Workbench("My Plane", "Plane");
			string models = Path.Combine(Application.streamingAssetsPath, "models");
			plane.transform.Find("Model/WING").localPosition = new Vector3(1, 0, 0);

			plane.CreateModelRig();
			var rig = JsonUtility.FromJson<weldetro.json.aircraft_data>(File.ReadAllText(Path.Combine(models, "Plane.modelrig.json")));
			Assert.Equal("WING", rig.wingData[0].name);
			Assert.Equal("SPINNER", rig.engineData[0].name);
			Assert.Equal("WHEEL", rig.wheelData[0].name);
			weldetro.json.vec4 lead = rig.wingData[0].wingRootLeadingEdge, trail = rig.wingData[0].wingRootTrailingEdge;
			Assert.Equal(new Vector3(0.75f, 0, 0.25f), new Vector3(lead.x, lead.y, lead.z));
			Assert.Equal(new Vector3(0.75f, 0, -0.25f), new Vector3(trail.x, trail.y, trail.z));
			Assert.Contains("VALUES(NULL, 80, 'engine_data', 'SPINNER'", File.ReadAllText(Path.Combine(models, "Plane.sql")));
		}
	}
}
