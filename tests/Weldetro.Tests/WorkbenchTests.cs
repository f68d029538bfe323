using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Selectable = weldetro.Selectable;
using Xunit;

namespace Weldetro.Tests
{
	// Jobs 21-28: the workbench and its models.
	public class WorkbenchTests
	{
		public WorkbenchTests() { Booted.For(GetType()); }

		// A user heli (1000) with its parts, as the core keeps it: pinion 1001 (reference row 9001), servo 1002 (9002).
		const int ModelId = 1000, PinionRow = 1001, ServoRow = 1002;

		static ApplicationManager app { get { return Booted.app; } }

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

		static T Dialog<T>(string name) where T : Component
		{
			T ui = Make<T>(name);
			ui.gameObject.AddComponent<UnityDialog>();
			return ui;
		}

		static string Value(string query)
		{
			weldetro.json.query q = app.ExecuteQuery(query);
			return q.rows.Count == 0 ? null : q.rows[0].fieldPairs[0].value;
		}

		static string Attrib(int row, string title, string applied = "true")
		{
			return Value("SELECT value FROM attribs WHERE configured_model_id = " + row + " AND title = '" + title + "' AND applied = '" + applied + "'");
		}

		/// <summary>
		/// The user model 1000 chosen in My Models and opened in the workbench (from the start menu, or again at the
		/// workbench), until the model and scene sequences are over; its avatar stands in for the prefab.
		/// </summary>
		static Model Workbench()
		{
			ApplicationManager a = app;
			a.ExecuteQuery("DELETE FROM configured_models WHERE id BETWEEN 1000 AND 1019");
			a.ExecuteQuery("DELETE FROM attribs WHERE model_id = 1000");
			a.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, ref_model_row_id, resource_name) VALUES " +
				"(1000, 217, 100, 129, 'My Heli', 'model', '', 50, 'Models/MyHeli'), (1001, 1000, 101, 102, 'Pinion 13T', 'WBpinion', '7001', 9001, ''), " +
				"(1002, 1000, 103, 104, 'Servo', 'WBservo', '7010', 9002, '')");
			a.ExecuteQuery("INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES " +
				"('Label', '13T', '7001', 1000, 1001, 'true'), ('FlEqPinionGearTeeth', '13', '7001', 1000, 1001, 'true'), ('PinionSizes', '12,--,13,14', '7001', 1000, 1001, 'true'), " +
				"('FlEqMainGearTeeth', '130', '50', 1000, 1000, 'true'), ('KV', '500', '50', 1000, 1000, 'true'), ('FlightVoltage', '11.1', '50', 1000, 1000, 'true'), " +
				"('FlightVoltage', '11.1', '50', 1000, 1000, 'true'), ('EngineMaxRPM', '16000', '50', 1000, 1000, 'true'), ('FlEqNitro', 'false', '50', 1000, 1000, 'true'), " +
				"('FlEqGovMaxHeadRPM', '0', '50', 1000, 1000, 'true'), ('Label', 'Servo', '7010', 1000, 1002, 'true'), ('default', '40', '7010', 1000, 1002, 'true')");
			a.ExecuteQuery("DELETE FROM refdb.ref_components WHERE id = 7002; DELETE FROM refdb.ref_attribs WHERE ref_component_id = 7002");
			a.ExecuteQuery("INSERT INTO refdb.ref_components (id, type, title, ref_component, enabled) VALUES (7002, 'pinion', 'Pinion 14T', 'pinion14', 'true')");
			a.ExecuteQuery("INSERT INTO refdb.ref_attribs (title, value, ref_component_id) VALUES ('Label', '14T', 7002), ('FlEqPinionGearTeeth', '14', 7002), ('Image', 'pinion14.png', 7002)");

			// The avatar is made when the core has loaded the model (as the prefab would be), and again after a reload.
			a.selectedModelId = ModelId; // as a click on its icon in My Models sets it
			LoadingManager.instance.SelectModelAndGoToWB(ModelId);
			Assert.True(Booted.RunUntil(() =>
			{
				ModelController controller = a.modelController;
				if (controller && !controller.modelAvatar && a.modelConfigId == ModelId)
					Avatar(controller);
				return Loaded();
			}, 3000));
			Assert.Equal(WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH, a.applicationState);
			Assert.Equal(ModelId, a.modelConfigId);
			Assert.Equal(UIStateManager.WorkbenchState.Normal, UIStateManager.instance.workbenchState);
			return a.modelController.modelAvatar;
		}

		// The model sequence and the scene's load sequence are over.
		static bool Loaded()
		{
			return LoadingManager.instance.modelLoadingState == LoadingManager.ModelLoadingState.None
				&& LoadingManager.instance.loadingState == LoadingManager.LoadingState.None && app.isSceneReady;
		}

		// The model as its prefab (from an asset bundle, which is not here) holds it, under the model controller.
		static void Avatar(ModelController controller)
		{
			Model model = Make<Model>("MyHeli", controller.modelGameObject);
			// Unity's serializer gives a loaded prefab empty arrays and lists, never null ones.
			foreach (FieldInfo f in typeof(Model).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.GetValue(model) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
					f.SetValue(model, Activator.CreateInstance(f.FieldType, 0));
			model.modelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
			model.modelController = controller;
			controller.modelAvatar = model;
		}

		// The workbench dialogs UIManager holds, as the scene sets them.
		static ComponentConfig ConfigDialog(params ComponentConfigPanel[] panels)
		{
			ComponentConfig config = Dialog<ComponentConfig>("ComponentConfig");
			Set(config, "m_ComponentInfo", Make<ComponentInfo>("Info", config.gameObject));
			ComponentConfigButtons buttons = Make<ComponentConfigButtons>("Buttons", config.gameObject);
			Set(buttons, "m_ApplyAndCancelPanel", new GameObject("ApplyCancel"));
			Set(buttons, "m_ClosePanel", new GameObject("Close"));
			config.componentConfigButtons = buttons;
			foreach (ComponentConfigPanel panel in panels)
				panel.transform.SetParent(config.transform, false);
			Set(config, "m_Panels", panels);
			Set(UIManager.instance, "m_ComponentConfig", config);
			Set(UIManager.instance, "m_ComponentSelector", Dialog<ComponentSelector>("ComponentSelector"));
			return config;
		}

		static Selectable Part(Model model, string name, int refRow)
		{
			Selectable part = Make<Selectable>(name, model.gameObject);
			part.componentConfigId = refRow;
			part.objectReference = name;
			return part;
		}

		// My Models as the hangar holds it, with its grid and its icon prefab, enabled (and so filled) when the user
		// opens its tab.
		static MyModelsPanel MyModels(out GameObject content)
		{
			GameObject go = new GameObject("MyModelsPanel");
			go.SetActive(false);
			MyModelsPanel panel = go.AddComponent<MyModelsPanel>();
			foreach (string b in new[] { "m_WorkbenchButton", "m_FlyButton", "m_DeleteButton" })
				Set(panel, b, Make<Button>(b, go));
			foreach (string t in new[] { "m_FlyText", "m_DriveText" })
				Set(panel, t, Make<Text>(t, go));
			GameObject prefab = new GameObject("ModelIconPrefab");
			prefab.SetActive(false);
			ModelIcon icon = prefab.AddComponent<ModelIcon>();
			Set(icon, "m_HighlightObject", Make<Image>("Highlight", prefab).gameObject);
			Set(icon, "m_SceneNameText", Make<Text>("Name", prefab));
			content = new GameObject("Content");
			Set(panel, "m_ItemPrefab", prefab);
			Set(panel, "m_ScrollContent", content);
			go.SetActive(true);
			return panel;
		}

		// Job 21 (the hangar's copy, export, import and delete: ModelCatalogueTests): at the workbench, My Models opens
		// another of the user's models, and the core loads it.
		[Fact]
		public void MyModelsOpensAnotherModelAtTheWorkbench()
		{
			Workbench();
			app.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_model_row_id, resource_name) VALUES (1015, 217, 130, 131, 'Second', 'model', 50, 'Models/Second')");
			GameObject grid;
			MyModelsPanel panel = MyModels(out grid);
			Assert.Equal(new[] { ModelId, 1015 }, grid.GetComponentsInChildren<ModelIcon>(true).Select(i => i.configModelId).OrderBy(i => i));

			ModelIcon second = grid.GetComponentsInChildren<ModelIcon>(true).First(i => i.configModelId == 1015);
			second.ClickIcon();
			panel.ClickModelIcon(second);
			panel.ClickSelectModelWB();
			Assert.True(Booted.RunUntil(() => app.modelConfigId == 1015 && Loaded(), 3000));
			Assert.Equal("Second", app.modelData.name);
			Assert.Equal("1015", Value("SELECT value FROM sim_states WHERE param = 'model_id'"));
			UnityEngine.Object.Destroy(panel.gameObject);
		}

		// Job 22: swap the pinion for another part, preview, then apply; a cancel drops the preview.
		[Fact]
		public void ComponentChangePreviewsAppliesAndCancelsASwap()
		{
			Model model = Workbench();
			ConfigDialog();
			ComponentChange change = Dialog<ComponentChange>("ComponentChange");
			Set(change, "m_ComponentInfo", Make<ComponentInfo>("Info", change.gameObject));
			Set(UIManager.instance, "m_ComponentChange", change);
			Selectable pinion = Part(model, "Pinion", 9001);
			ModelComponentItem item = Make<ModelComponentItem>("Item", change.gameObject);
			item.componentId = 7002;
			app.SelectComponent(pinion);
			change.dialog.Show();

			item.ClickComponentItem();
			Assert.Equal("14", Attrib(PinionRow, "FlEqPinionGearTeeth", "false"));
			change.ClickCancel();
			Assert.Null(Attrib(PinionRow, "FlEqPinionGearTeeth", "false"));

			app.SelectComponent(pinion);
			change.dialog.Show();
			item.ClickComponentItem();
			change.ClickApply();
			Assert.Equal("14", Attrib(PinionRow, "FlEqPinionGearTeeth"));
			Assert.Null(Attrib(PinionRow, "PinionSizes"));
			Assert.Equal("Pinion 14T", Value("SELECT name FROM configured_models WHERE id = 1001"));
			Assert.Equal("7002", Value("SELECT ref_component_id FROM configured_models WHERE id = 1001"));
		}

		// A config panel as the scene holds it: inactive until its part is selected.
		static T Panel<T>(string configType) where T : ComponentConfigPanel
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			T panel = go.AddComponent<T>();
			panel.configType = configType;
			return panel;
		}

		static Dropdown Drop(string name, Component panel, UnityEngine.Events.UnityAction<int> changed, params string[] options)
		{
			Dropdown drop = Make<Dropdown>(name, panel.gameObject);
			drop.captionText = Make<Text>("Caption", drop.gameObject);
			foreach (string o in options)
				drop.options.Add(new Dropdown.OptionData(o));
			drop.onValueChanged.AddListener(changed);
			Set(panel, "m_" + name + "Dropdown", drop);
			return drop;
		}

		static SettingsSwitch Switch(string name, GameObject parent, string data = "")
		{
			SettingsSwitch s = Make<SettingsSwitch>(name, parent);
			Set(s, "m_Slider", Make<Slider>("Slider", s.gameObject));
			Set(s, "m_Button", Make<Button>("Button", s.gameObject));
			s.data = data;
			return s;
		}

		// Job 23: configure parts through ComponentConfig: a click on a part shows its panel loaded from the part's
		// attribs, and the user's change is stored on the part.
		[Fact]
		public void ComponentConfigPanelsLoadAndStoreTheSelectedPartsSettings()
		{
			Model model = Workbench();
			app.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, ref_model_row_id) VALUES " +
				"(1003, 1000, 105, 106, 'Battery', 'WBbattery', '7020', 9003), (1004, 1000, 107, 108, 'Fuel', 'WBfuel', '7021', 9004), " +
				"(1007, 1000, 109, 110, 'Horn', 'WBservohorn', '7022', 9007), (1008, 1000, 111, 112, 'Mount', 'WBmotormount', '7023', 9008), " +
				"(1009, 1000, 113, 114, 'Governor', 'WBgovernor', '7024', 9009), (1010, 1000, 115, 116, 'Gyro', 'WBflybarless', '7025', 9010), " +
				"(1011, 1000, 117, 118, 'Plane gyro', 'WBplanegyro', '7026', 9011), (1012, 1000, 119, 120, 'Canopy', 'WBcanopy', '7027', 9012)");
			app.ExecuteQuery("INSERT INTO attribs (title, value, model_id, configured_model_id, applied) VALUES " +
				"('Label', 'x', 1000, 1003, 'true'), ('FlEqEmulateBattery', 'no', 1000, 1003, 'true'), " +
				"('Label', 'x', 1000, 1004, 'true'), ('FlEqNitroBoost', '15', 1000, 1004, 'true'), ('template', 'RedSmoke', 1000, 1004, 'true'), " +
				"('Speed 4.8V', '0.1', 1000, 1002, 'true'), ('Speed 6V', '0.08', 1000, 1002, 'true'), ('Speed 8V', '--', 1000, 1002, 'true'), ('Voltage', '4.8V', 1000, 1002, 'true'), " +
				"('Label', 'x', 1000, 1007, 'true'), ('Ball Position', 'Inner', 1000, 1007, 'true'), " +
				"('Label', 'x', 1000, 1008, 'true'), ('FlEqPropSideThrust', '1', 1000, 1008, 'true'), ('FlEqPropDownThrust', '2', 1000, 1008, 'true'), " +
				"('Label', 'x', 1000, 1009, 'true'), ('FlEqGovMode', '1', 1000, 1009, 'true'), ('FlEqGovReqHeadRPM', '1200', 1000, 1009, 'true'), " +
				"('class', 'flybarctrl', 1000, 1010, 'true'), ('FlEqVBarDecayTime', '3', 1000, 1010, 'true'), ('ResponseMode', '1', 1000, 1010, 'true'), " +
				"('VBarSportMode', '100', 1000, 1010, 'true'), ('VBarExpertMode', '100', 1000, 1010, 'true'), ('VBarProMode', '100', 1000, 1010, 'true'), ('VBarCustomMode', '100', 1000, 1010, 'true'), " +
				"('Label', 'x', 1000, 1011, 'true'), ('FlEqPlaneGyroPropStab', 'false', 1000, 1011, 'true'), ('FlEqPlaneGyroRudderRateGain', '0.5', 1000, 1011, 'true'), " +
				"('Label', 'x', 1000, 1012, 'true'), ('customcanopy', 'true', 1000, 1012, 'true')");

			var battery = Panel<ComponentConfigBattery>("wbbattery");
			SettingsSwitch emulate = Switch("Emulate", battery.gameObject);
			emulate.valueChangedEvent.AddListener(battery.OnEmulationEnabledValueChanged);
			Set(battery, "m_EmulationEnabledSwitch", emulate);
			var fuel = Panel<ComponentConfigFuel>("wbfuel");
			Dropdown nitro = Drop("FuelNitro", fuel, fuel.OnFuelNitroDropdownChanged, "5%", "10%", "15%", "20%", "25%", "30%");
			Dropdown smoke = Drop("SmokeColour", fuel, fuel.OnSmokeColourDropdownChanged, "None", "White", "Red", "Blue", "Pink");
			var servo = Panel<ComponentConfigServo>("wbservo");
			Dropdown voltage = Drop("Voltage", servo, servo.OnClickServoVoltage);
			var horn = Panel<ComponentConfigServoHorn>("wbservohorn");
			Dropdown ball = Drop("ServoHornBall", horn, horn.OnServoHornBallDropdownChange, "Inner Hole", "Middle Hole", "Outer Hole");
			var mount = Panel<ComponentConfigMotorMount>("wbmotormount");
			SettingsSlider side = Slider("SideThrust", mount.gameObject, -10, 10), down = Slider("DownThrust", mount.gameObject, -10, 10);
			Set(mount, "m_SideThrustSlider", side);
			Set(mount, "m_DownThrustSlider", down);
			var governor = Panel<ComponentConfigGovernor>("wbgovernor");
			Dropdown mode = Drop("GovernorMode", governor, governor.OnGovernorModeChanged, "Off", "On", "Sensitivity");
			Set(governor, "m_NormalSwitch", Switch("Normal", governor.gameObject));
			foreach (string n in new[] { "", "0", "1", "2" })
				Set(governor, "m_GovernorRpmSlider" + n, Slider("Rpm" + n, governor.gameObject, 0, 1000));
			Set(governor, "m_RpmPanel", new GameObject("RpmPanel"));
			Set(governor, "m_NormalPanel", new GameObject("NormalPanel"));
			var flybarless = Panel<ComponentConfigFlybarless>("wbflybarless");
			flybarless.gameObject.AddComponent<FlEqHelperService>();
			SettingsSlider decay = Slider("Decay", flybarless.gameObject, 0, 100);
			decay.data = "FlEqVBarDecayTime";
			foreach (FieldInfo f in typeof(ComponentConfigFlybarless).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (f.FieldType.IsArray && f.FieldType.GetElementType() != typeof(string))
					f.SetValue(flybarless, Array.CreateInstance(f.FieldType.GetElementType(), 0));
			Set(flybarless, "m_SlidersM1", new[] { decay });
			Set(flybarless, "m_ReverseGyroSenseSwitch", Switch("GyroSense", flybarless.gameObject, "FlEqGyroReverse"));
			var planeGyro = Panel<FixedWingGyroPanel>("wbplanegyro");
			SettingsSwitch propStab = Switch("PropStab", planeGyro.gameObject, "FlEqPlaneGyroPropStab");
			SettingsSlider rudder = Slider("Rudder", planeGyro.gameObject, 0, 1);
			rudder.data = "FlEqPlaneGyroRudderRateGain";
			Set(planeGyro, "m_PropStabSwitch", propStab);
			Set(planeGyro, "m_Sliders", new System.Collections.Generic.List<SettingsSlider> { rudder });
			var canopy = Panel<ComponentConfigCanopy>("wbcanopy");
			GameObject custom = new GameObject("Custom");
			Set(canopy, "m_CustomPanel", custom);
			custom.SetActive(false);
			ComponentConfig config = ConfigDialog(battery, fuel, servo, horn, mount, governor, flybarless, planeGyro, canopy);

			// The click on a part; its panel sets itself up a frame and 0.1 s after it is shown.
			Action<string, int, ComponentConfigPanel> open = (name, refRow, panel) =>
			{
				Part(model, name, refRow).HandleSelected();
				Assert.True(panel.gameObject.activeInHierarchy);
				FrameLoop.Run(20);
			};

			open("Battery", 9003, battery);
			Assert.False(emulate.isOn);
			emulate.ClickToggle();
			config.ClickApply();
			Assert.Equal("yes", Attrib(1003, "FlEqEmulateBattery"));

			open("Fuel", 9004, fuel);
			Assert.Equal(2, nitro.value);
			Assert.Equal(2, smoke.value);
			smoke.value = 3;
			Assert.Equal("BlueSmoke", Attrib(1004, "template"));

			open("Servo", 9002, servo);
			Assert.Equal(new[] { "4.8V", "6V" }, voltage.options.Select(o => o.text));
			voltage.value = 1;
			Assert.Equal("6.0V", Attrib(ServoRow, "Voltage"));

			open("Horn", 9007, horn);
			ball.value = 2;
			Assert.Equal("Outer", Attrib(1007, "Ball Position"));

			open("Mount", 9008, mount);
			Assert.Equal(2f, down.GetValueAsFloat());
			side.slider.value = 3.5f;
			Assert.True(Booted.RunUntil(() => Attrib(1008, "FlEqPropSideThrust") == "3.5"));

			open("Governor", 9009, governor);
			Assert.Equal(1, mode.value);
			Assert.Equal(3200f, governor.GetComponentsInChildren<SettingsSlider>()[0].maxValue); // twice 16000 rpm over 130/13
			mode.value = 0;
			Assert.True(Booted.RunUntil(() => Attrib(1009, "FlEqGovReqHeadRPM") == "0" && Attrib(1009, "FlEqGovMode") == "0"));

			// The gyro's sliders show dialog units: a decay time of 3 s is 71; 81 is stored as 2 s.
			open("Gyro", 9010, flybarless);
			Assert.Equal(71f, decay.GetValueAsFloat(), 3);
			decay.slider.value = 81f;
			config.ClickApply();
			Assert.True(Booted.RunUntil(() => Attrib(1010, "FlEqVBarDecayTime") == "2"));

			open("Plane gyro", 9011, planeGyro);
			Assert.Equal(0.5f, rudder.GetValueAsFloat());
			rudder.slider.value = 0.75f;
			propStab.ClickToggle();
			config.ClickApply();
			Assert.True(Booted.RunUntil(() => Attrib(1011, "FlEqPlaneGyroRudderRateGain") == "0.75" && Attrib(1011, "FlEqPlaneGyroPropStab") == "true"));

			open("Canopy", 9012, canopy);
			Assert.True(custom.activeSelf);
		}

		// A new pinion sets the max head rpm over the gear ratio: electric from 2 x volts x KV at the motor, nitro
		// from the engine's max rpm.
		[Fact]
		public void PinionSetsMaxHeadRpmFromMotorOrEngineOverTheGearRatio()
		{
			Model model = Workbench();
			ComponentConfigPinion pinion = Panel<ComponentConfigPinion>("wbpinion");
			Dropdown teeth = Drop("PinionTeeth", pinion, pinion.OnPinionTeethChanged);
			ComponentConfig config = ConfigDialog(pinion);
			app.SelectComponent(Part(model, "Pinion", 9001));
			Assert.True(Booted.RunUntil(() => teeth.options.Count == 3));
			Assert.Equal("13", teeth.options[teeth.value].text);

			teeth.value = 2;
			config.ClickApply();
			Assert.Equal("14", Attrib(PinionRow, "FlEqPinionGearTeeth"));
			Assert.Equal("14T", Attrib(PinionRow, "Label"));
			Assert.Equal("1195", Attrib(ModelId, "FlEqGovMaxHeadRPM")); // two 11.1 V packs x 500 KV = 11100 over 130/14

			app.ExecuteQuery("UPDATE attribs SET value = 'true' WHERE model_id = 1000 AND title = 'FlEqNitro'");
			teeth.value = 0;
			Assert.Equal("12", Attrib(PinionRow, "FlEqPinionGearTeeth"));
			Assert.Equal("1477", Attrib(ModelId, "FlEqGovMaxHeadRPM")); // 16000 over 130/12
		}

		static SettingsSlider Slider(string name, GameObject parent, float min, float max)
		{
			SettingsSlider slider = Make<SettingsSlider>(name, parent);
			slider.minValue = min;
			slider.maxValue = max;
			slider.slider = Make<Slider>("Slider", slider.gameObject);
			slider.sliderButtonLeft = Make<Button>("Left", slider.gameObject);
			slider.sliderButtonRight = Make<Button>("Right", slider.gameObject);
			slider.slider.onValueChanged.AddListener(v => slider.OnSliderChanged());
			return slider;
		}

		static AirFoilPanel AirFoil(out AirFoilCurve curve)
		{
			AirFoilPanel panel = Dialog<AirFoilPanel>("AirFoil");
			curve = Make<AirFoilCurve>("Curve", panel.gameObject);
			var charts = new System.Collections.Generic.List<CP.ProChart.LineChart>();
			for (int i = 0; i < 3; i++)
				charts.Add(Make<CP.ProChart.LineChart>("Chart" + i, curve.gameObject));
			Set(curve, "m_Charts", charts);
			Set(curve, "m_GraphTab", Make<TabButtonsUI>("Tabs", curve.gameObject));
			Set(curve, "m_TranslateButtons", Make<ArrowButtons>("Translate", curve.gameObject));
			Set(curve, "m_ScaleButtons", Make<ArrowButtons>("Scale", curve.gameObject));
			Set(curve, "m_ValueSlider", Slider("Value", curve.gameObject, -100, 100));
			Set(curve, "m_TranslateSlider", Slider("TranslateBy", curve.gameObject, 0, 10));
			Set(curve, "m_ScaleSlider", Slider("ScaleBy", curve.gameObject, 0, 1));
			Set(panel, "m_Curve", curve);
			FrameLoop.Step();
			return panel;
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

		// A tuning dialog with its flybarless helper and sliders bound to attribs by their data, started with the
		// scene and hidden until the user opens it.
		static T Tuning<T>(out SettingsSlider[] sliders, Action<T> more, params string[] data) where T : UIDialog
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			T dialog = go.AddComponent<T>();
			go.AddComponent<UnityDialog>();
			go.AddComponent<FlEqHelperService>();
			sliders = data.Select(d => Slider(d, go, 0, 100)).ToArray();
			for (int i = 0; i < data.Length; i++)
				sliders[i].data = data[i];
			Set(dialog, "m_Sliders", sliders);
			more(dialog);
			go.SetActive(true);
			FrameLoop.Run(5);
			dialog.dialog.Hide();
			return dialog;
		}

		// Job 24: quick tuning: the flybarless and tail dialogs load the gyro's settings in dialog units and store
		// them on apply (a response mode loads its preset; a tail value that is a VBar mode value also goes into the
		// mode's draft row); the weight of the selected part follows its slider.
		[Fact]
		public void QuickTuningStoresGyroSettingsAndPartWeight()
		{
			Model model = Workbench();
			SettingsSlider[] fbl, tail;
			Dropdown mode = null;
			QuickFlybarless quick = Tuning<QuickFlybarless>(out fbl, q =>
			{
				mode = Make<Dropdown>("Mode", q.gameObject);
				mode.captionText = Make<Text>("Caption", mode.gameObject);
				mode.onValueChanged.AddListener(q.OnFlybarlessModeValueChanged);
				Set(q, "m_FlybarlessMode", mode);
			}, "FlEqVBarAilGain", "FlEqVBarDecayTime");
			QuickTail quickTail = Tuning<QuickTail>(out tail, q => { }, "FlEqGyroHLGain", "FlEqGyroServoOffset");
			app.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, ref_model_row_id) VALUES (1010, 1000, 115, 116, 'Gyro', 'WBflybarless', '7025', 9010)");
			app.ExecuteQuery("INSERT INTO attribs (title, value, model_id, configured_model_id, applied) VALUES ('class', 'flybarctrl', 1000, 1010, 'true'), " +
				"('FlEqVBarAilGain', '0.35', 1000, 1010, 'true'), ('FlEqVBarDecayTime', '3', 1000, 1010, 'true'), ('FlEqGyroHLGain', '0.6', 1000, 1010, 'true'), " +
				"('FlEqGyroServoOffset', '0.4', 1000, 1010, 'true'), ('ResponseMode', '2', 1000, 1010, 'true'), ('VBarSportMode', '100,20', 1000, 1010, 'true'), " +
				"('VBarExpertMode', '100,30,30,71,0,100,0,50,0,0,0,2,20,50', 1000, 1010, 'true'), ('VBarProMode', '100,45', 1000, 1010, 'true'), ('VBarCustomMode', '100,60', 1000, 1010, 'true')");

			quick.dialog.Show();
			Assert.True(Booted.RunUntil(() => !quick.isInitialising && fbl[1].GetValueAsFloat() == 71f));
			Assert.Equal(35f, fbl[0].GetValueAsFloat(), 3);
			Assert.Equal(1, mode.value);
			mode.value = 2;
			Assert.Equal(45f, fbl[0].GetValueAsFloat());
			Assert.Equal("0.45", Attrib(1010, "FlEqVBarAilGain"));
			fbl[0].slider.value = 50f;
			quick.ClickApply();
			Assert.True(Booted.RunUntil(() => !quick.dialog.visible));
			Assert.Equal("0.5", Attrib(1010, "FlEqVBarAilGain"));

			quickTail.dialog.Show();
			Assert.Equal(0.6f, tail[0].GetValueAsFloat(), 3);
			Assert.Equal(20f, tail[1].GetValueAsFloat(), 3);
			tail[0].slider.value = 0.8f;
			tail[1].slider.value = 30f;
			quickTail.ClickApply();
			Assert.Equal("0.8", Attrib(1010, "FlEqGyroHLGain"));
			Assert.Equal("0.6", Attrib(1010, "FlEqGyroServoOffset"));
			// The servo offset is also a VBar mode value: it goes in its place (13th) in the draft of the stored mode's row.
			Assert.Equal("100,30,30,71,0,100,0,50,0,0,0,2,30,50", Attrib(1010, "VBarExpertMode", "false"));
			Assert.Equal("100,30,30,71,0,100,0,50,0,0,0,2,20,50", Attrib(1010, "VBarExpertMode"));

			WeightPanel weight = Panel<WeightPanel>("wbservo");
			SettingsSlider slider = Slider("WeightSlider", weight.gameObject, 0, 200);
			Set(weight, "m_WeightSlider", slider);
			ConfigDialog(weight);
			app.SelectComponent(Part(model, "Servo", 9002));
			Assert.True(Booted.RunUntil(() => slider.GetValueAsFloat() == 40f));
			slider.slider.value = 55f;
			Assert.Equal("55", Attrib(ServoRow, "default"));
		}

		// A multirotor's PID sliders show percent of the term's maximum (P: 0.075); each flight mode keeps its own
		// settings, and leaving the panel stores them all on the model.
		[Fact]
		public void MultiRotorPidSlidersArePercentOfTheTermMaximumPerMode()
		{
			Model model = Workbench();
			model.modelType = Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR;
			model.SetAttribute("StabSettings", "{\"currentOptionId\":1,\"settingsData\":[" +
				"{\"settings\":[{\"name\":\"Pid/Roll/P\",\"value\":\"0.015\"},{\"name\":\"Rates/Roll\",\"value\":\"200\"}]}," +
				"{\"settings\":[{\"name\":\"Pid/Roll/P\",\"value\":\"0.0375\"},{\"name\":\"Rates/Roll\",\"value\":\"400\"}]}]}");
			GameObject go = new GameObject("MultiRotorSettings");
			go.SetActive(false);
			MultiRotorSettings settings = go.AddComponent<MultiRotorSettings>();
			foreach (string b in new[] { "m_AcroBtn", "m_HorizonBtn", "m_AngleBtn" })
				Set(settings, b, Make<ToggleButton>(b, go));
			SettingsSlider p = Slider("P", go, 0, 100), rate = Slider("Rate", go, 0, 1000);
			p.settingName = "Pid/Roll/P";
			rate.settingName = "Rates/Roll";
			go.SetActive(true);
			FrameLoop.Run(2);
			Assert.Equal(50f, p.GetValueAsFloat(), 3);
			Assert.Equal(400f, rate.GetValueAsFloat());

			p.slider.value = 80f;
			settings.MultiRotorModeFlybarClick();
			Assert.Equal(20f, p.GetValueAsFloat(), 3);
			go.SetActive(false);
			var stored = JsonUtility.FromJson<weldetro.json.drone_stab_settings>(model.GetAttribute("StabSettings"));
			Assert.Equal(0, stored.currentOptionId);
			Assert.Equal(0.06f, float.Parse(stored.settingsData[1].GetValue("Pid/Roll/P")), 4);
			Assert.Equal("200", stored.settingsData[0].GetValue("Rates/Roll"));
		}

		// Job 25: open an airfoil curve file (bytes after its last whole float are no part of it), edit a lift point,
		// save it, and reset the main foil.
		[Fact]
		public void AirFoilCurveOpensEditsSavesAndResets()
		{
			Workbench();
			AirFoilCurve curve;
			AirFoilPanel panel = AirFoil(out curve);
			string file = Path.Combine(Booted.folder, "wing.dat");
			float[] points = { 0f, 0.2f, 0.01f, -0.05f, 0.1f, 0.6f, 0.02f, -0.04f };
			WriteFloats(file, points, 3);
			panel.dialog.Show();
			panel.ClickFileDialogSubmit(file);
			Assert.Equal(points, curve.GetData().ToArray());

			curve.OnSelectDelegate(0, 1);
			SettingsSlider value = (SettingsSlider)typeof(AirFoilCurve).GetField("m_ValueSlider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(curve);
			Assert.Equal(30f, value.GetValueAsFloat(), 3);
			value.SetValue(40f);
			curve.OnValueSliderChanged(40);
			panel.ClickSave();
			Assert.Equal(new[] { 0f, 0.2f, 0.01f, -0.05f, 0.1f, 0.8f, 0.02f, -0.04f }, Floats(file));

			panel.ClickReset();
			Assert.Equal(Floats(file), Floats(Path.Combine(Booted.folder, "Data", "MainFoil.dat")));
		}

		// Job 26: a hue preset button of the component selector's heli group is stored on the model (the controller
		// prefab holds the ModelHue); the first button is the original colours.
		[Fact]
		public void ComponentSelectorHueButtonStoresThePreset()
		{
			Model model = Workbench();
			GameObject go = new GameObject("ComponentSelector");
			go.SetActive(false);
			ComponentSelector selector = go.AddComponent<ComponentSelector>();
			go.AddComponent<UnityDialog>();
			GameObject groupObject = new GameObject("HeliHues");
			groupObject.SetActive(false);
			groupObject.transform.SetParent(go.transform, false);
			ToggleButtonGroup group = groupObject.AddComponent<ToggleButtonGroup>();
			group.toggleMode = ToggleButtonGroup.ToggleMode.ToggleModeHighlight;
			Button[] buttons = new Button[3];
			group.toggleButtons = new ToggleButton[3];
			for (int i = 0; i < 3; i++)
			{
				buttons[i] = Make<Button>("Hue" + i, groupObject);
				group.toggleButtons[i] = buttons[i].gameObject.AddComponent<ToggleButton>();
				buttons[i].onClick.AddListener(group.toggleButtons[i].OnClick);
				buttons[i].onClick.AddListener(group.OnClick);
			}
			groupObject.SetActive(true);
			Set(selector, "m_HelicopterToggleGroup", group);
			go.SetActive(true);

			buttons[2].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
			Assert.Equal("2", Value("SELECT value FROM attribs WHERE title = 'hue_selected_preset' AND configured_model_id = 1000"));
			buttons[0].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
			Assert.Equal("0", model.GetAttribute("hue_selected_preset"));
			UnityEngine.Object.Destroy(go);
		}

		// Job 27: pick parts with the mouse: a picked part is selected; a click on nothing deselects it.
		[Fact]
		public void SelectionBufferSelectsAPickedPartAndAClickOnNothingDeselects()
		{
			Model model = Workbench();
			ConfigDialog();
			SelectionBuffer buffer = Make<SelectionBuffer>("SelectionBuffer");
			buffer.m_SelectionCamera = Make<Camera>("SelectionCamera");
			Selectable servo = Part(model, "Servo", 9002);
			FrameLoop.Step();

			servo.HandleSelected();
			Assert.Equal(ServoRow.ToString(), Value("SELECT value FROM sim_states WHERE param = 'selected_row'"));
			Assert.Equal("WBservo", app.modelComponentConfigType);
			Assert.Equal(LayerMask.NameToLayer("SelectedComponent"), servo.gameObject.layer);

			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.Step();
			Assert.False(servo.isSelected);
			Assert.Equal(LayerMask.NameToLayer("Model"), servo.gameObject.layer);
			UnityEngine.Object.Destroy(buffer.gameObject);
		}

		// Colour ids count up red, then green, then blue; a colour maps to the first object given it.
		[Fact]
		public void SelectionColoursCountUpAndKeepTheFirstObject()
		{
			SelectionBuffer buffer = Make<SelectionBuffer>("Colours");
			buffer.m_CurrentColor = new Color32(254, 0, 0, 255);
			Assert.Equal(new Color32(255, 0, 0, 255), (Color32)buffer.GetNextColor());
			Assert.Equal(new Color32(255, 1, 0, 255), (Color32)buffer.GetNextColor());
			GameObject first = new GameObject("First");
			buffer.SetGameObject(new Color32(255, 1, 0, 255), first);
			buffer.SetGameObject(new Color32(255, 1, 0, 255), new GameObject("Second"));
			Assert.Same(first, buffer.GetGameObject(new Color32(255, 1, 0, 255)));
			Assert.Null(buffer.GetGameObject(new Color32(0, 0, 0, 255)));
			UnityEngine.Object.Destroy(buffer.gameObject);
		}

		// Job 28: model tools: new joint limits go to the reference part and the part is reloaded.
		[Fact]
		public void ModelEditorWritesNumericJointLimitsOnly()
		{
			Workbench();
			app.ExecuteQuery("DELETE FROM refdb.object_attributes WHERE object_id = 42");
			app.ExecuteQuery("INSERT INTO refdb.object_attributes (object_id, name, value) VALUES (42, 'alimits', '0 0 0')");
			ModelEditor editor = Dialog<ModelEditor>("ModelEditor");
			InputField name = Make<InputField>("Object", editor.gameObject);
			Text limits = Make<Text>("Limits", editor.gameObject);
			Set(editor, "m_SelectedObjectText", name);
			Set(editor, "m_AngularLimitsText", limits);
			Set(editor, "m_PropertiesText", Make<Text>("Properties", editor.gameObject));
			name.text = "42";
			editor.OnClickUpdate();

			// A doubled space, a decimal comma or two values leave the limits as they were.
			foreach (string text in new[] { "10 20.5 30", "10  20 30", "1,5 2 3", "10 20" })
			{
				limits.text = text;
				editor.OnClickReload();
			}
			Assert.Equal("10 20.5 30", Value("SELECT value FROM refdb.object_attributes WHERE object_id = 42 AND name = 'alimits'"));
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
			string models = Path.Combine(Application.streamingAssetsPath, "models");
			Directory.CreateDirectory(models);
			Model truck = RigModel("Truck", Model.ModelType.E_MODEL_TYPE_TRUCK, 79, "WheelFrontLeft", "WheelRearRight", "WheelSpare");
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

		// A heli's tail rig from its reference joints: the servo link's anchor snaps onto the horn's, a tail grip's
		// anchors go to the tail holder point, the fork-to-slider joint is made a locked joint, and the node tree
		// is written to the model's data file.
		[Fact]
		public void HeliTailRigPlacesAnchorsFromTheReferenceJoints()
		{
			Assert.NotNull(app);
			app.ExecuteQuery("DELETE FROM refdb.model_objects WHERE model_id = 78; DELETE FROM refdb.object_attributes WHERE object_id BETWEEN 501 AND 503");
			app.ExecuteQuery("INSERT INTO refdb.model_objects (id, model_id, class, ident) VALUES (501, 78, 'constraint', 'D6.059'), (502, 78, 'constraint', 'D6.101'), (503, 78, 'constraint', 'D6.102')");
			app.ExecuteQuery("INSERT INTO refdb.object_attributes (object_id, name, value) VALUES " +
				"(501, 'scenenode', 'TailServo'), (501, 'actor0', 'Servo'), (501, 'actor1', 'Link'), (501, 'anchor0', 'ServoHornAnchor'), (501, 'anchor1', 'LinkAnchor'), " +
				"(502, 'scenenode', 'TailGrip1'), (502, 'actor0', 'null'), (502, 'actor1', 'TailGrip'), (502, 'anchor0', 'GripAnchor0'), (502, 'anchor1', 'GripAnchor1'), " +
				"(503, 'scenenode', 'TailFork'), (503, 'actor0', 'TailSlider'), (503, 'actor1', 'TailFork'), (503, 'ctype', 'FFFFFF')");
			string dataFiles = Path.Combine(Application.dataPath, "..", "media", "datafiles", "models");
			Directory.CreateDirectory(dataFiles);
			Model heli = RigModel("Heli", Model.ModelType.E_MODEL_TYPE_HELICOPTER, 78, "ServoHornAnchor", "LinkAnchor", "GripAnchor0", "GripAnchor1");
			heli.transform.Find("Model/ServoHornAnchor").localPosition = new Vector3(0.2f, 0, 0.5f);

			heli.CreateModelRig();
			FrameLoop.Step(); // the rig's points are worked out each frame
			heli.CreateModelRig();
			Assert.Equal(new Vector3(0.2f, 0, 0.5f), heli.transform.Find("Model/LinkAnchor").position);
			Assert.Equal(new Vector3(-0.1f, -0.01f, 1f), heli.transform.Find("Model/GripAnchor0").position);
			Assert.Equal(new Vector3(-0.1f, -0.01f, 1f), heli.transform.Find("Model/GripAnchor1").position);
			Assert.Equal("LLLLLL", Value("SELECT value FROM refdb.object_attributes WHERE object_id = 503 AND name = 'ctype'"));
			Assert.Contains("GripAnchor1", File.ReadAllText(Path.Combine(dataFiles, "Heli.json")));
			UnityEngine.Object.Destroy(heli.gameObject);
		}

		// A plane's rig is written from its wing, engine (spinner) and wheel parts.
		[Fact]
		public void PlaneRigIsWrittenFromWingEngineAndWheelParts()
		{
			Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "models"));
			Model plane = RigModel("Trainer", Model.ModelType.E_MODEL_TYPE_PLANE, 77, "SPINNER", "WHEEL_NOSE");
			BoxCollider wing = Make<BoxCollider>("WING_L", plane.transform.Find("Model").gameObject);
			wing.transform.localPosition = new Vector3(1, 0, 0);
			wing.size = new Vector3(2, 0.1f, 0.4f);

			plane.CreateModelRig();
			var rig = JsonUtility.FromJson<weldetro.json.aircraft_data>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "models", "Trainer.modelrig.json")));
			Assert.Equal("WING_L", rig.wingData[0].name);
			Assert.Equal("SPINNER", rig.engineData[0].name);
			Assert.Equal("WHEEL_NOSE", rig.wheelData[0].name);
			weldetro.json.vec4 lead = rig.wingData[0].wingRootLeadingEdge, trail = rig.wingData[0].wingRootTrailingEdge;
			Assert.Equal(new Vector3(0.5f, 0, 0.1f), new Vector3(lead.x, lead.y, lead.z));
			Assert.Equal(new Vector3(0.5f, 0, -0.1f), new Vector3(trail.x, trail.y, trail.z));
			Assert.Contains("VALUES(NULL, 77, 'engine_data', 'SPINNER'", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "models", "Trainer.sql")));
			UnityEngine.Object.Destroy(plane.gameObject);
		}
	}
}
