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
	public class WorkbenchTests : IDisposable
	{
		public WorkbenchTests() { Booted.For(GetType()); }

		// A user heli (1000) with its parts, as the core keeps it: pinion 1001 (reference row 9001), servo 1002 (9002).
		const int ModelId = 1000, PinionRow = 1001, ServoRow = 1002;

		static ApplicationManager app { get { return Booted.app; } }

		// The test's avatar leaves with the test, so that later tests find the controller as the load left it.
		public void Dispose()
		{
			ModelController controller = app.modelController;
			if (controller && controller.modelAvatar && controller.modelAvatar.name == "MyHeli")
			{
				UnityEngine.Object.DestroyImmediate(controller.modelAvatar.gameObject);
				controller.modelAvatar = null;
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
		/// The workbench with the user model 1000 chosen and its avatar under the model controller (the
		/// prefab comes from an asset bundle, which is not here, so its object is made as the prefab holds it).
		/// </summary>
		static Model Workbench()
		{
			ApplicationManager a = app;
			a.ExecuteQuery("DELETE FROM configured_models WHERE id BETWEEN 1000 AND 1009");
			a.ExecuteQuery("DELETE FROM attribs WHERE model_id = 1000");
			a.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, ref_model_row_id, resource_name) VALUES " +
				"(1000, 217, 100, 109, 'My Heli', 'model', '', 50, 'Models/MyHeli'), (1001, 1000, 101, 102, 'Pinion 13T', 'WBpinion', '7001', 9001, ''), " +
				"(1002, 1000, 103, 104, 'Servo', 'WBservo', '7010', 9002, '')");
			a.ExecuteQuery("INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES " +
				"('Label', '13T', '7001', 1000, 1001, 'true'), ('FlEqPinionGearTeeth', '13', '7001', 1000, 1001, 'true'), ('PinionSizes', '12,--,13,14', '7001', 1000, 1001, 'true'), " +
				"('FlEqMainGearTeeth', '130', '50', 1000, 1000, 'true'), ('KV', '500', '50', 1000, 1000, 'true'), ('FlightVoltage', '11.1', '50', 1000, 1000, 'true'), " +
				"('FlightVoltage', '11.1', '50', 1000, 1000, 'true'), ('EngineMaxRPM', '16000', '50', 1000, 1000, 'true'), ('FlEqNitro', 'false', '50', 1000, 1000, 'true'), " +
				"('FlEqGovMaxHeadRPM', '0', '50', 1000, 1000, 'true'), ('Label', 'Servo', '7010', 1000, 1002, 'true'), ('default', '40', '7010', 1000, 1002, 'true')");
			a.ExecuteQuery("DELETE FROM refdb.ref_components WHERE id = 7002; DELETE FROM refdb.ref_attribs WHERE ref_component_id = 7002");
			a.ExecuteQuery("INSERT INTO refdb.ref_components (id, type, title, ref_component, enabled) VALUES (7002, 'pinion', 'Pinion 14T', 'pinion14', 'true')");
			a.ExecuteQuery("INSERT INTO refdb.ref_attribs (title, value, ref_component_id) VALUES ('Label', '14T', 7002), ('FlEqPinionGearTeeth', '14', 7002), ('Image', 'pinion14.png', 7002)");

			if (a.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
			{
				a.ClickStartMenuWorkshop();
				Assert.True(Booted.RunUntil(() => a.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH));
			}
			a.selectedModelId = ModelId; // as a click on its icon in My Models sets it
			LoadingManager.instance.SelectModelAndGoToWB(ModelId);
			Assert.True(Booted.RunUntil(() => Value("SELECT value FROM sim_states WHERE param = 'model_id'") == "1000"));
			// What the scene-loading sequence then asks of the core (LoadingManager, LoadingState.ModelLoading).
			a.SendPluginEvent("createModel", new PluginEvent());
			Assert.True(Booted.RunUntil(() => a.modelConfigId == ModelId));
			FrameLoop.Run(30);

			ModelController controller = a.modelController;
			Model model = Make<Model>("MyHeli", controller.modelGameObject);
			// Unity's serializer gives a loaded prefab empty arrays and lists, never null ones.
			foreach (FieldInfo f in typeof(Model).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.GetValue(model) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
					f.SetValue(model, Activator.CreateInstance(f.FieldType, 0));
			model.modelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
			model.modelController = controller;
			controller.modelAvatar = model;
			return model;
		}

		// The workbench dialogs UIManager holds, as the scene sets them.
		static ComponentConfig ConfigDialog(params ComponentConfigPanel[] panels)
		{
			ComponentConfig config = Dialog<ComponentConfig>("ComponentConfig");
			Set(config, "m_ComponentInfo", Make<ComponentInfo>("Info", config.gameObject));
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

		// Job 21: pick a model from My Models, open it in the workbench, delete it.
		[Fact]
		public void MyModelsOpensTheChosenModelAndDeletesIt()
		{
			Workbench();
			MyModelsPanel panel = Make<MyModelsPanel>("MyModels");
			foreach (string b in new[] { "m_DeleteButton", "m_WorkbenchButton", "m_FlyButton" })
				Set(panel, b, Make<Button>(b, panel.gameObject));
			foreach (string t in new[] { "m_FlyText", "m_DriveText" })
				Set(panel, t, Make<Text>(t, panel.gameObject));
			ModelIcon icon = Make<ModelIcon>("Icon", panel.gameObject);
			Set(icon, "m_ModelSetup", ScriptableObject.CreateInstance<ModelSetupData>());
			Set(icon, "m_HighlightObject", new GameObject("Highlight"));
			icon.configModelId = 1005;
			app.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, resource_name) VALUES (1005, 217, 110, 113, 'Second', 'model', 'Models/Second'), (1006, 1005, 111, 112, 'Part', 'WBservo', '')");
			app.ExecuteQuery("INSERT INTO attribs (title, value, model_id, configured_model_id, applied) VALUES ('Label', 'x', 1005, 1006, 'true')");

			icon.ClickIcon();
			panel.ClickModelIcon(icon);
			panel.ClickSelectModelWB();
			Assert.True(Booted.RunUntil(() => Value("SELECT value FROM sim_states WHERE param = 'model_id'") == "1005"));

			panel.ClickDelete();
			Assert.Null(Value("SELECT id FROM configured_models WHERE id IN (1005, 1006)"));
			Assert.Null(Value("SELECT id FROM attribs WHERE model_id = 1005"));
			Assert.NotNull(Value("SELECT id FROM configured_models WHERE id = 1000"));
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

		static ComponentConfigPinion PinionPanel(out Dropdown teeth)
		{
			ComponentConfigPinion panel = Make<ComponentConfigPinion>("Pinion");
			panel.configType = "wbpinion";
			teeth = Make<Dropdown>("Teeth", panel.gameObject);
			teeth.captionText = Make<Text>("Caption", teeth.gameObject);
			teeth.onValueChanged.AddListener(panel.OnPinionTeethChanged);
			Set(panel, "m_PinionTeethDropdown", teeth);
			panel.gameObject.SetActive(false);
			return panel;
		}

		// Job 23: configure the selected part in its panel: a new pinion sets the max head rpm.
		[Fact]
		public void PinionPanelStoresTeethAndMaxHeadRpm()
		{
			Model model = Workbench();
			Dropdown teeth;
			ComponentConfigPinion pinion = PinionPanel(out teeth);
			ComponentConfig config = ConfigDialog(pinion);
			app.SelectComponent(Part(model, "Pinion", 9001));
			Assert.True(pinion.gameObject.activeSelf);
			Assert.True(Booted.RunUntil(() => teeth.options.Count == 3));
			Assert.Equal("13", teeth.options[teeth.value].text);

			teeth.value = 2;
			config.ClickApply();
			Assert.Equal("14", Attrib(PinionRow, "FlEqPinionGearTeeth"));
			Assert.Equal("14T", Attrib(PinionRow, "Label"));
			// Electric: 2 x 11.1 V x 500 KV = 11100 rpm at the motor, over 130/14.
			Assert.Equal("1195", Attrib(ModelId, "FlEqGovMaxHeadRPM"));
		}

		[Fact]
		public void PinionHeadRpmOfANitroIsEngineRpmOverTheGearRatio()
		{
			Model model = Workbench();
			Dropdown teeth;
			ConfigDialog(PinionPanel(out teeth));
			app.ExecuteQuery("UPDATE attribs SET value = 'true' WHERE model_id = 1000 AND title = 'FlEqNitro'");
			app.SelectComponent(Part(model, "Pinion", 9001));
			Assert.True(Booted.RunUntil(() => teeth.options.Count == 3));
			teeth.value = 0;
			Assert.Equal("12", Attrib(PinionRow, "FlEqPinionGearTeeth"));
			Assert.Equal("1477", Attrib(ModelId, "FlEqGovMaxHeadRPM"));
		}

		static SettingsSlider Slider(string name, GameObject parent, float min, float max)
		{
			SettingsSlider slider = Make<SettingsSlider>(name, parent);
			slider.minValue = min;
			slider.maxValue = max;
			slider.slider = Make<Slider>("Slider", slider.gameObject);
			slider.sliderButtonLeft = Make<Button>("Left", slider.gameObject);
			slider.sliderButtonRight = Make<Button>("Right", slider.gameObject);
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

		// Job 24: quick tuning: the weight of the selected part follows its slider.
		[Fact]
		public void WeightPanelStoresThePartWeight()
		{
			Model model = Workbench();
			WeightPanel weight = Make<WeightPanel>("Weight");
			weight.configType = "wbservo";
			SettingsSlider slider = Slider("WeightSlider", weight.gameObject, 0, 200);
			slider.slider.onValueChanged.AddListener(v => slider.OnSliderChanged());
			Set(weight, "m_WeightSlider", slider);
			weight.gameObject.SetActive(false);
			ConfigDialog(weight);
			app.SelectComponent(Part(model, "Servo", 9002));
			Assert.True(Booted.RunUntil(() => slider.GetValueAsFloat() == 40f));

			slider.slider.value = 55f;
			Assert.Equal("55", Attrib(ServoRow, "default"));
		}

		// Job 25: open an airfoil curve file, edit a lift point, save it, and reset the main foil.
		[Fact]
		public void AirFoilCurveOpensEditsSavesAndResets()
		{
			Workbench();
			AirFoilCurve curve;
			AirFoilPanel panel = AirFoil(out curve);
			string file = Path.Combine(Booted.folder, "wing.dat");
			WriteFloats(file, new[] { 0f, 0.2f, 0.01f, -0.05f, 0.1f, 0.6f, 0.02f, -0.04f });
			panel.dialog.Show();
			panel.ClickFileDialogSubmit(file);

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

		// Bytes after the last whole float are no part of the curve.
		[Fact]
		public void AirFoilFileDropsTrailingBytes()
		{
			AirFoilCurve curve;
			AirFoilPanel panel = AirFoil(out curve);
			string file = Path.Combine(Booted.folder, "odd.dat");
			WriteFloats(file, new[] { 0f, 0.5f, 0.25f, 1f }, 3);
			panel.FileOpen(file);
			Assert.Equal(new[] { 0f, 0.5f, 0.25f, 1f }, curve.GetData().ToArray());
		}

		// Job 26: a hue preset is stored on the model (the controller prefab holds the ModelHue).
		[Fact]
		public void HuePresetIsStoredOnTheModel()
		{
			Model model = Workbench();
			ModelHue hue = app.modelController.GetComponent<ModelHue>();
			hue.SetupHuePreset(2);
			Assert.Equal("2", Value("SELECT value FROM attribs WHERE title = 'hue_selected_preset' AND configured_model_id = 1000"));
			hue.SetupHuePreset(0);
			Assert.Equal("0", model.GetAttribute("hue_selected_preset"));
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

		// Job 28: model tools: a plane's rig data file is generated from its parts.
		[Fact]
		public void PlaneRigIsWrittenFromWingEngineAndWheelParts()
		{
			Assert.NotNull(app);
			Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "models"));
			Model plane = Make<Model>("Trainer(Clone)");
			plane.modelType = Model.ModelType.E_MODEL_TYPE_PLANE;
			plane.referenceModelSetupData = ScriptableObject.CreateInstance<ModelSetupData>();
			Set(plane.referenceModelSetupData, "m_ReferenceId", 77);
			GameObject parts = new GameObject("Model");
			parts.transform.SetParent(plane.transform, false);
			BoxCollider wing = Make<BoxCollider>("WING_L", parts);
			wing.transform.localPosition = new Vector3(1, 0, 0);
			wing.size = new Vector3(2, 0.1f, 0.4f);
			new GameObject("SPINNER").transform.SetParent(parts.transform, false);
			new GameObject("WHEEL_NOSE").transform.SetParent(parts.transform, false);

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
