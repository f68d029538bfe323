using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using NativeCore;
using weldetro;
using Xunit;

namespace Weldetro.Tests
{
	// Scenery, weather, scene editor, training, race, replay, online, chat.
	public class SceneryRaceOnlineTests
	{
		public SceneryRaceOnlineTests() { Booted.For(GetType()); }

		// Destroys the objects a test made (a component's whole object).
		static void Destroy(params UnityEngine.Object[] made)
		{
			foreach (UnityEngine.Object o in made)
				UnityEngine.Object.Destroy(o is Component c ? c.gameObject : o);
		}

		static T Make<T>(string name, Transform parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			if (parent)
				go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		static DatabaseManager db => DatabaseManager.instance;

		// The slider of a dialog's settings slider.
		static Slider SliderOf(Component dialog, string name)
		{
			return dialog.transform.Find(name).GetComponent<SettingsSlider>().slider;
		}

		static T CanvasDialog<T>(string name) where T : Component
		{
			return UIManager.instance.canvas.transform.Find(name).GetComponent<T>();
		}

		// The start menu (in flight, over the scenery, shown by the quick menu's home button), with the hangar's shipped Heli chosen.
		static void Home(ApplicationManager app)
		{
			DatabaseManager.instance.SetStateValue("model_id", Resources.Load<ModelSetupData>("data/Model/Heli").referenceId.ToString());
			if (app.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU && !UIManager.instance.startMenu.dialog.visible)
				Booted.QuickMenu("Home");
			Assert.True(Booted.RunUntil(() => UIManager.instance.startMenu.dialog.visible, 60));
		}

		// The start menu's sceneries button opens the selector; a shipped scenery clicked in its list, then the
		// select button, loads it.
		static ScenerySelector ChooseScenery(ApplicationManager app, string label)
		{
			ScenerySelector selector = UIManager.instance.scenerySelector;
			Assert.True(Booted.RunUntil(() => selector.dialog.visible, 60));
			FrameLoop.Step();
			SceneIcon icon = selector.m_ScrollContent.GetComponentsInChildren<SceneIcon>().First(i => i.sceneNameText.text == label);
			Booted.Click(icon);
			FrameLoop.Step(); // the select button follows the pick
			Booted.Click(selector, "Select");
			Assert.True(Booted.RunUntil(() => Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) && SceneManager.GetActiveScene().name == label, 1200));
			return selector;
		}

		// The selector lists the shipped sceneries with their thumbnails, by its filters; the one chosen is highlighted, stored
		// and its scene loaded with its content; a scenery edited opens the scene editor on it.
		[Fact]
		public void ShippedSceneryChosenInTheSelectorIsStoredAndLoaded()
		{
			ApplicationManager app = Booted.app;
			Home(app);
			Booted.StartMenu("Sceneries");
			ScenerySelector selector = UIManager.instance.scenerySelector;
			Assert.True(Booted.RunUntil(() => selector.dialog.visible, 60));
			FrameLoop.Step();
			SceneIcon[] listed = selector.m_ScrollContent.GetComponentsInChildren<SceneIcon>();
			Assert.Equal(new[] { "Field", "Circuit" }, listed.Select(i => i.sceneNameText.text));
			Assert.Equal(new[] { "Field", "Circuit" }, listed.Select(i => i.thumb.sprite.name));
			// The filter buttons: photo sceneries, 3-D sceneries, race tracks, online scenes (their own panel), all again.
			string[] Listed(string filter)
			{
				Booted.Click(selector, "ScenerySelect/" + filter);
				FrameLoop.Step();
				return selector.m_ScrollContent.GetComponentsInChildren<SceneIcon>().Select(i => i.sceneNameText.text).ToArray();
			}
			Assert.Equal(new[] { "Field" }, Listed("Photo"));
			Assert.Equal(new[] { "Circuit" }, Listed("3D"));
			Assert.Equal(new[] { "Circuit" }, Listed("Race"));
			Assert.Empty(Listed("Online"));
			Assert.True(selector.transform.Find("Online").gameObject.activeSelf);
			Assert.Equal(new[] { "Field", "Circuit" }, Listed("All"));
			Booted.Click(selector, "Close");
			Assert.True(Booted.RunUntil(() => !selector.dialog.visible, 60));

			Booted.StartMenu("Sceneries");
			ChooseScenery(app, "Circuit");
			Assert.Equal("18", db.GetStateValue("scenery_id"));
			Assert.Equal(18, SceneryManager.instance.sceneId);
			Assert.Equal("Circuit", UnityEngine.Object.FindObjectOfType<Scenery>().m_Data.label);
			Assert.NotNull(LoadingManager.instance.shadersBundle); // the scenery's quality set-up reads its shaders there

			// A scenery picked, then the custom panel's edit button: the scene editor opens on that scenery.
			Home(app);
			Booted.StartMenu("Sceneries");
			Assert.True(Booted.RunUntil(() => selector.dialog.visible, 60));
			FrameLoop.Step();
			Booted.Click(selector.m_ScrollContent.GetComponentsInChildren<SceneIcon>().First(i => i.sceneNameText.text == "Field"));
			FrameLoop.Step(); // the chosen scenery's icon is highlighted
			Assert.Equal(new[] { true, false }, selector.m_ScrollContent.GetComponentsInChildren<SceneIcon>().Select(i => i.transform.Find("Highlight").gameObject.activeSelf));
			Booted.Click(selector, "ScenerySelect/Custom");
			Booted.Click(selector, "Custom/Edit");
			Assert.True(Booted.RunUntil(() => Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) && SceneManager.GetActiveScene().name == "SceneEditor", 1200));
			Assert.Equal(("17", true), (db.GetStateValue("scenery_id"), SceneEditorManager.instance.isEditor));
		}

		// In flight with the Heli, the quick menu's model settings button shows the quick settings, which hold the
		// weather and scenery colour buttons.
		static Component QuickSettings()
		{
			Booted.QuickMenu("ModelSettings");
			UnityDialog quickSettings = UIManager.instance.quickSettings;
			Assert.True(Booted.RunUntil(() => quickSettings.visible, 60));
			return quickSettings;
		}

		// The weather dialog, opened from the quick settings in flight, stores wind, temperature and pressure
		// and shows them when opened again.
		[Fact]
		public void WeatherApplyWritesSimStates()
		{
			Fly(Booted.app, "Field");
			Component quickSettings = QuickSettings();
			Booted.Click(quickSettings, "Weather");
			WeatherDialog weather = CanvasDialog<WeatherDialog>("Weather");
			Assert.True(weather.dialog.visible);
			SliderOf(weather, "WindDirection").value = 90;
			SliderOf(weather, "WindStrength").value = 10;
			SliderOf(weather, "WindTurbulence").value = 5;
			SliderOf(weather, "Temperature").value = 25;
			SliderOf(weather, "AtmosphericPressure").value = 1000;
			Booted.Click(weather, "Apply");
			Assert.Equal("90", db.GetStateValue("wind_direction"));
			Assert.Equal(4.4704f, float.Parse(db.GetStateValue("wind_strength")), 3);
			Assert.Equal("0.5", db.GetStateValue("wind_turbulence"));
			Assert.Equal("25", db.GetStateValue("temperature"));
			Assert.Equal("1000", db.GetStateValue("pressure"));

			Booted.Click(weather, "Close");
			SliderOf(weather, "WindStrength").value = 0;
			Booted.Click(quickSettings, "Weather");
			Assert.Equal(10f, SliderOf(weather, "WindStrength").value, 3);
			Booted.Click(weather, "Close");
		}

		// The selector's custom filter shows its new custom scene button, which opens the editor's scene and window; the terrain is generated;
		// the lighting panel's colour button opens the colour picker, and the colour picked is the editor light's; a track object chosen in the
		// selector is placed with the mouse; Play hides the editor's buttons and Edit shows them; the Save button asks for a file in the
		// exports folder it offers and writes both; the Load button's file rebuilds them at their places.
		[Fact]
		public void SceneEditorSavesPlacedObjectsAndLoadsThemBack()
		{
			ApplicationManager app = Booted.app;
			SceneEditorManager editor = SceneEditorManager.instance;
			Home(app);
			Booted.NewCustomScene();
			SceneEditorManagerGUI gui = UIManager.instance.sceneEditorManagerGUI;
			Assert.True(Booted.RunUntil(() => gui.dialog.visible, 60));
			Assert.True(editor.isEditor);

			// A terrain generated and destroyed leaves none; the one generated next is the scene's.
			Booted.Click(gui, "GenerateTerrain");
			Booted.Click(gui, "DestroyTerrain");
			FrameLoop.Step();
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Terrain>());
			Booted.Click(gui, "GenerateTerrain");
			Terrain terrain = SceneEditorTerrainManager.instance.terrain;
			TerrainData data = terrain.terrainData;
			Assert.Contains(data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight).Cast<float>(), h => h > 0);
			Assert.Equal(new Vector3(-50, 0, -50), terrain.transform.position);

			Booted.Click(gui, "EditPanel/EditorButtons/Lighting");
			FrameLoop.Step();
			Booted.Click(gui, "PanelsGo/Lighting/Colour");
			UIDialog pickerDialog = UIManager.instance.colourPicker;
			Assert.True(Booted.RunUntil(() => pickerDialog.dialog.visible, 60));
			FrameLoop.Step(); // shown, before the user types
			foreach (var (field, value) in new[] { ("Red", "1"), ("Green", "0.5"), ("Blue", "0") })
			{
				InputField input = pickerDialog.transform.Find("Picker/" + field).GetComponent<InputField>();
				input.ActivateInputField();
				input.text = value;
				input.DeactivateInputField();
			}
			Booted.Click(pickerDialog, "Picker/Ok");
			Assert.Equal(new Color(1, 0.5f, 0), GameObject.Find("DirectionalLight(Clone)").GetComponent<Light>().color);
			Assert.False(pickerDialog.dialog.visible);
			Booted.Click(gui, "PanelsGo/Lighting/Close");

			Booted.Click(gui, "EditPanel/EditorButtons/Track");
			Booted.Click(gui, "PanelsGo/Track/Select");
			SceneEditorIcon gate = gui.transform.Find("SelectorPanel/Content").GetComponentInChildren<SceneEditorIcon>();
			Assert.Equal("Gate", gate.sceneNameText.text);
			Booted.Click(gate);
			// The cursor is where the mouse points on the ground (the stand-in's physics world is empty). The click,
			// dragged to the right, also turns the editor's view about its target (which takes no input for a second
			// after its reset).
			GameObject.Find("Cursor(Clone)").transform.position = new Vector3(3, 0, 4);
			Transform view = CameraManager.instance.transform;
			float yaw = view.eulerAngles.y, now = Time.time;
			Booted.RunUntil(() => Time.time > now + 1);
			FrameLoop.MoveMouse(new Vector3(100, 100, 0));
			FrameLoop.Step();
			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.MoveMouse(new Vector3(400, 100, 0));
			FrameLoop.Step();
			FrameLoop.Step();
			GameObject placed = Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Gate(Clone)")).gameObject;
			Assert.Equal(new Vector3(3, 0, 4), placed.transform.position);
			Assert.True(view.eulerAngles.y > yaw);
			// Play leaves only the Edit button, which brings the editor's buttons back.
			Booted.Click(gui, "Play");
			Assert.False(gui.transform.Find("EditPanel").gameObject.activeSelf);
			Booted.Click(gui, "Edit");
			Assert.True(gui.transform.Find("EditPanel").gameObject.activeSelf);

			string file = Path.Combine(Booted.folder, "Docs", "Exports", "placed.scene");
			FileBrowserDialog browser = UIManager.instance.fileBrowser;
			Booted.Click(gui, "Save");
			Assert.True(browser.dialog.visible);
			Assert.Equal(FileBrowserDialog.Mode.Save, browser.mode);
			uFileBrowser.FileBrowser files = browser.GetComponent<uFileBrowser.FileBrowser>();
			// A submit with no file name saves nowhere, and the next Save asks for a file again.
			files.FileName = "";
			Booted.Click(browser, "SaveButtons/Save");
			Booted.Click(gui, "Save");
			Assert.Equal((true, FileBrowserDialog.Mode.Save), (browser.dialog.visible, browser.mode));
			files.FileName = "placed.scene";
			Booted.Click(browser, "SaveButtons/Save");
			var scene = JsonUtility.FromJson<weldetro.SceneEditorData.SceneEditorScene>(File.ReadAllText(file));
			Assert.Equal("Terrain", Assert.Single(scene.terrain).resourceName);
			Assert.Equal(new Vector3(3, 0, 4), Assert.Single(scene.misc, o => o.resourceName == "Gate").worldTransform.position);

			Booted.Click(gui, "Load");
			Assert.Equal(FileBrowserDialog.Mode.Open, browser.mode);
			files.Goto(file);
			Booted.Click(browser, "OpenButtons/Open");
			FrameLoop.Step();
			Assert.False(placed);
			Assert.Equal(new Vector3(3, 0, 4), Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Gate(Clone)")).position);
			Assert.Equal(new Vector3(-50, 0, -50), Assert.Single(UnityEngine.Object.FindObjectsOfType<Terrain>()).transform.position);

			// The editor has its own objects again (a cursor and light set up anew replace the last): a click places a
			// gate at the new cursor, and the next Save writes the loaded scene's objects with it, no others.
			editor.SetupCursor();
			editor.CreateDefaultLighting();
			FrameLoop.Step();
			foreach (string own in new[] { "Cursor(Clone)", "DirectionalLight(Clone)", "PhysicsPlane(Clone)" })
				Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == own);
			GameObject.Find("Cursor(Clone)").transform.position = new Vector3(5, 0, 6);
			FrameLoop.PressKey(KeyCode.Mouse0);
			FrameLoop.Step();
			FrameLoop.Step();
			Booted.Click(gui, "Save");
			scene = JsonUtility.FromJson<weldetro.SceneEditorData.SceneEditorScene>(File.ReadAllText(file));
			Assert.Single(scene.terrain);
			Assert.Equal(new[] { new Vector3(3, 0, 4), new Vector3(5, 0, 6) }, scene.misc.Where(o => o.resourceName == "Gate").Select(o => o.worldTransform.position));
			// The loaded terrain is the one that Destroy Terrain removes.
			Booted.Click(gui, "DestroyTerrain");
			FrameLoop.Step();
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Terrain>());

			// Left, then a new custom scene: it holds only the editor's own objects, once each, and its Save asks for a
			// file.
			Home(app);
			Booted.NewCustomScene();
			Booted.Click(gui, "Save");
			Assert.Equal((true, FileBrowserDialog.Mode.Save), (browser.dialog.visible, browser.mode));
			files.FileName = "new.scene";
			Booted.Click(browser, "SaveButtons/Save");
			scene = JsonUtility.FromJson<weldetro.SceneEditorData.SceneEditorScene>(File.ReadAllText(Path.Combine(Booted.folder, "Docs", "Exports", "new.scene")));
			Assert.Empty(scene.terrain);
			Assert.Equal(new[] { "", "", "", "" }, scene.misc.Select(o => o.resourceName)); // camera, cursor, physics plane, light
		}

		// A terrain layer's splat weight is a smoothed box: none outside its slope range, full inside it; a texel that no layer
		// weighs is left without weight.
		[Fact]
		public void TerrainLayerWeightIsZeroOutsideItsRange()
		{
			_ = Booted.app;
			SceneEditorTerrainManager terrain = SceneEditorTerrainManager.instance;
			Assert.Equal(0f, terrain.Weight(30, 60, 5, 10));
			Assert.Equal(0f, terrain.Weight(30, 60, 5, 70));
			Assert.Equal(1f, terrain.Weight(30, 60, 5, 45));
			Assert.Equal(0.5f, terrain.Weight(30, 60, 5, 32.5f), 3);

			Terrain splat = Make<Terrain>("splat");
			splat.terrainData = new TerrainData { splatPrototypes = new SplatPrototype[4] };
			terrain.terrain = splat;
			terrain.terrainData = ScriptableObject.CreateInstance<SceneEditorTerrainMaterial>();
			terrain.terrainData.layers = Enumerable.Range(0, 4).Select(_ => new SceneEditorTerrainMaterial.Layer { isEnabled = false }).ToList();
			terrain.CreateSplatmap();
			Assert.All(splat.terrainData.GetAlphamaps(0, 0, 16, 16).Cast<float>(), w => Assert.Equal(0f, w));
			Destroy(splat);

			// A terrain of three layers, rising along x to 10 m: the low band weighs its low columns, the high band
			// its high ones, whatever the row.
			Terrain slope = Make<Terrain>("slope");
			slope.terrainData = new TerrainData { size = new Vector3(32, 10, 32), splatPrototypes = new SplatPrototype[3] };
			float[,] heights = new float[33, 33];
			for (int i = 0; i < 33 * 33; i++)
				heights[i / 33, i % 33] = i % 33 / 32f;
			slope.terrainData.SetHeights(0, 0, heights);
			terrain.terrain = slope;
			terrain.terrainData.layers = new[] { (-1f, 5f), (5f, 11f) }.Select(h => new SceneEditorTerrainMaterial.Layer { Height = { From = h.Item1, To = h.Item2 } }).ToList();
			terrain.CreateSplatmap();
			float[,,] weights = slope.terrainData.GetAlphamaps(0, 0, 16, 16);
			Assert.Equal(new[] { 1f, 0f, 0f, 0f, 1f, 0f }, new[] { weights[15, 1, 0], weights[15, 1, 1], weights[15, 1, 2], weights[0, 14, 0], weights[0, 14, 1], weights[0, 14, 2] });
			// The fixed weighting, of four weights, gives such a terrain its three, summing to 1.
			terrain.AssignSplatMap();
			weights = slope.terrainData.GetAlphamaps(0, 0, 16, 16);
			Assert.Equal(1f, weights[15, 1, 0] + weights[15, 1, 1] + weights[15, 1, 2], 4);
			Destroy(slope);
		}

		// Scenery colour, opened from the quick settings in flight, is stored and applied to the flight camera's
		// colour effect as its sliders move.
		[Fact]
		public void SceneryColourStoresAndAppliesValues()
		{
			ApplicationManager app = Booted.app;
			Fly(app, "Field");
			Component quickSettings = QuickSettings();
			Booted.Click(quickSettings, "SceneryColour");
			SceneryColour colour = CanvasDialog<SceneryColour>("SceneryColour");
			Assert.True(colour.dialog.visible);
			SliderOf(colour, "Saturation").value = 150;
			SliderOf(colour, "Brightness").value = 80;
			SliderOf(colour, "Contrast").value = 120;
			ContrastSaturationBrightness effect = CameraManager.instance.currentCamera.GetComponent<ContrastSaturationBrightness>();
			Assert.Equal(new[] { 1 + 1.5f * 0.6f, 0.8f, 1.2f }, new[] { effect.saturationAmount, effect.brightnessAmount, effect.contrastAmount });
			Assert.Equal(new[] { "150", "80" }, new[] { db.GetSetting("scenerysaturation"), db.GetSetting("sceneryGamma") });
			Booted.Click(colour, "Close");
		}

		// The player's model put where the core flies it (in the core's frame, z mirrored), and its transform at once.
		static void Hold(ModelController pilot, Vector3 position, Quaternion rotation)
		{
			CoreWorld.model.position = CoreWorld.ToCore(position);
			CoreWorld.model.orientation = CoreWorld.ToCore(rotation);
			pilot.transform.position = position;
			pilot.transform.rotation = rotation;
		}

		// From the start menu to a shipped scenery, in flight.
		static void Fly(ApplicationManager app, string scenery)
		{
			Home(app);
			Booted.StartMenu("Sceneries");
			ChooseScenery(app, scenery);
		}

		// In flight over the Field, the training menu opened from the pause menu.
		static TrainingMenu TrainingMenuInFlight(ApplicationManager app)
		{
			Fly(app, "Field");
			return OpenTrainingMenu();
		}

		// The training menu opened from the start menu (or the pause menu).
		static TrainingMenu OpenTrainingMenu()
		{
			Booted.StartMenu("Training");
			TrainingMenu menu = UIManager.instance.trainingMenu;
			Assert.True(Booted.RunUntil(() => menu.dialog.visible, 60));
			FrameLoop.Step();
			return menu;
		}

		// Nose-in hover training, chosen with the training menu's mode buttons and started from the start menu
		// of a new start, flies the current scenery and completes after time over the spot; the HUD's pie shows it; the
		// pause menu leaves it.
		[Fact]
		public void HoverTrainingCompletesAfterTimeOverTheSpot()
		{
			FrameLoop.Reset();
			ApplicationManager app = Booted.app;
			TrainingManager training = TrainingManager.instance;
			TrainingMenu menu = OpenTrainingMenu();
			Booted.Click(menu, "Tabs/Hover");
			FrameLoop.Step();
			Booted.Click(menu, "Hover/Modes/NoseIn");
			Assert.Equal(TrainingGame.ETrainingGame.HoverNoseIn, training.trainingGameType);
			Booted.Click(menu, "Hover/Start");
			Assert.True(training.isTrainingMode);
			Assert.True(Booted.RunUntil(() => Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) && training.trainingGame, 1200));
			HoverTrainingGame game = Assert.IsType<HoverNoseInGame>(training.trainingGame);
			ModelController pilot = app.modelController;
			// Over the spot, facing back to the start.
			Hold(pilot, new Vector3(0, 1, 0), app.modelStartRotation * Quaternion.Euler(0, 180, 0));
			Assert.True(Booted.RunUntil(() => game.isComplete, 1200));
			FrameLoop.Step();
			ProgressPieChart pie = UIManager.instance.trainingHud.progressPieChart;
			Assert.True(pie.gameObject.activeInHierarchy);
			Assert.Equal(100, pie.progress);
			Assert.True(game.hoverSpot.isHovering);

			// The pause menu leaves the training, then resumes the flight.
			FrameLoop.PressKey(KeyCode.Escape);
			Transform leave = UIManager.instance.startMenu.transform.Find("LeaveTraining");
			Assert.True(Booted.RunUntil(() => leave.gameObject.activeInHierarchy, 10));
			Booted.Click(leave);
			Assert.False(training.isTrainingMode);
			Assert.Null(training.trainingGame);
			Booted.Click(UIManager.instance.startMenu, "Resume");
			Assert.True(Booted.RunUntil(() => !UIManager.instance.startMenu.dialog.visible, 60));
		}

		// Hover time grows by the frame time weighted by the closeness to the spot's centre; off the spot
		// tail-in starts again from nothing, nose-in loses a tenth a frame.
		[Fact]
		public void HoverTimeIsCentreWeightedAndLostOffTheSpot()
		{
			ApplicationManager app = Booted.app;
			TrainingManager training = TrainingManager.instance;
			Fly(app, "Field");
			ModelController pilot = app.modelController;
			// 1.75 m above the 7 m spot: half its radius off the centre, so half the frame time counts.

			training.trainingGameType = TrainingGame.ETrainingGame.HoverTailIn;
			training.CreateGame();
			HoverTrainingGame tailIn = (HoverTrainingGame)training.trainingGame;
			Hold(pilot, new Vector3(0, 1.75f, 0), app.modelStartRotation);
			FrameLoop.Step();
			FrameLoop.Step();
			float before = tailIn.hoverTime;
			FrameLoop.Step();
			Assert.True(before > 0);
			Assert.Equal(before + Time.deltaTime * 0.5f, tailIn.hoverTime, 4);
			Hold(pilot, new Vector3(0, 6, 0), app.modelStartRotation);
			FrameLoop.Step();
			Assert.Equal(0f, tailIn.hoverTime);

			training.trainingGameType = TrainingGame.ETrainingGame.HoverNoseIn;
			training.CreateGame();
			HoverTrainingGame noseIn = (HoverTrainingGame)training.trainingGame;
			noseIn.hoverTime = 5;
			FrameLoop.Step();
			Assert.Equal(4.5f, noseIn.hoverTime, 4);

			training.DestroyGame();
			FrameLoop.Step();
		}

		// Side-to-side follow training moves its spot along the ground across the line behind the start.
		[Fact]
		public void FollowTrainingMovesItsSpotAlongTheGround()
		{
			ApplicationManager app = Booted.app;
			TrainingManager training = TrainingManager.instance;
			TrainingMenu menu = TrainingMenuInFlight(app);
			Booted.Click(menu, "Tabs/Follow");
			FrameLoop.Step();
			Booted.Click(menu, "Follow/Modes/SideToSide");
			Booted.Click(menu, "Follow/Start");
			FollowSideToSide game = Assert.IsType<FollowSideToSide>(training.trainingGame);
			FrameLoop.Step();
			Vector3 start = game.transform.position;
			Booted.RunUntil(() => false, 30);
			Vector3 now = game.transform.position;
			Assert.NotEqual(start, now);
			Assert.Equal(0f, game.collisionPlane.GetDistanceToPoint(now), 3);

			training.DestroyGame();
			FrameLoop.Step();
		}

		// A cone layout chosen in the training menu's dropdown is stored and, with the model's reset, placed
		// 8 m in front of the model start; choosing off clears it; the layout dialog closes; the menu closes to the
		// pause menu.
		[Fact]
		public void ChosenConeLayoutIsPlacedInFrontOfTheStart()
		{
			ApplicationManager app = Booted.app;
			TrainingMenu menu = TrainingMenuInFlight(app);
			Booted.Click(menu, "ConeLayout");
			ConeModes layout = menu.transform.root.GetComponentsInChildren<ConeModes>().Single();
			Assert.True(layout.dialog.visible);
			Dropdown cones = layout.transform.Find("Cones").GetComponent<Dropdown>();
			cones.value = 1;
			FrameLoop.Step();
			Assert.Equal("S", db.GetStateValue("cone_layout"));
			Assert.Equal(new[] { new Vector3(-5, 0, 3), new Vector3(5, 0, 3), new Vector3(5, 0, 13), new Vector3(-5, 0, 13) },
				UnityEngine.Object.FindObjectsOfType<Cone>().Select(c => c.transform.position));
			cones.value = 0;
			FrameLoop.Step();
			FrameLoop.Step();
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Cone>());
			Booted.Click(layout, "Close");
			Assert.True(Booted.RunUntil(() => !layout.dialog.visible, 60));
			// The menu's Close goes back to the pause menu.
			Booted.Click(menu, "Close");
			Assert.True(Booted.RunUntil(() => !menu.dialog.visible && UIManager.instance.startMenu.dialog.visible, 60));
		}

		// Flies the racers towards the waypoints their trackers head for, at their speeds, until done: each moves its
		// body: the player's own (held there), or another player's own model, which the racer follows through the room.
		static bool Drive(Func<bool> done, params (Statistics racer, Transform body, float speed)[] racers)
		{
			WaypointCircuit circuit = UnityEngine.Object.FindObjectOfType<WaypointCircuit>();
			return Booted.RunUntil(() =>
			{
				foreach (var (racer, body, speed) in racers)
				{
					Vector3 way = circuit.GetRoutePointByIndex(racer.GetComponent<ProgressTracker>().currentIndex).position - body.position;
					Vector3 p = body.position += way.magnitude <= speed * Time.deltaTime ? way : way.normalized * speed * Time.deltaTime;
					if (racer.gameObject == ApplicationManager.instance.modelController.gameObject)
						Hold(ApplicationManager.instance.modelController, p, Quaternion.identity);
				}
				return done();
			}, 1000);
		}

		// Race settings from the start menu's race button, or online from the online menu's create race (the opponents
		// asked for are shown, though the code races none) and race type (the button steps Circuit, Knockout, Time
		// Trial), then the race track chosen in the selector; in race mode (online in its room), the player on the start.
		static (RaceManager race, Statistics player) RaceOnTheCircuit(ApplicationManager app, int laps, string type = "Circuit", bool online = false)
		{
			Home(app);
			if (online)
			{
				OnlineMenu menu = Online();
				Booted.Click(menu, "Race");
				Booted.Click(menu, "CreateRace");
			}
			else
				Booted.StartMenu("Race");
			RaceSettings settings = UIManager.instance.raceSettingsMenu;
			Assert.True(Booted.RunUntil(() => settings.dialog.visible, 60));
			RaceManager race = RaceManager.instance;
			settings.m_Laps = 1;
			for (int i = 1; i < laps; i++)
				Booted.Click(settings, "MoreLaps");
			Booted.Click(settings, "LessOpponents");
			Booted.Click(settings, "MoreOpponents");
			FrameLoop.Step();
			for (int i = 0; i < 3 && settings.m_RaceTypeText.text != type; i++)
			{
				Booted.Click(settings, "NextRaceType");
				FrameLoop.Step();
			}
			Assert.Equal(type, settings.m_RaceTypeText.text);
			Assert.Equal(laps, race.totalLaps);
			Assert.Equal((laps.ToString(), "1"), (settings.m_LapsText.text, settings.m_OpponentsText.text));
			Booted.Click(settings, "Offline/Start");
			ChooseScenery(app, "Circuit");
			Assert.True(!online || Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			Assert.True(app.isRaceMode);
			Statistics player = app.modelController.GetComponent<Statistics>();
			Hold(app.modelController, Vector3.zero, Quaternion.identity);
			return (race, player);
		}

		static void EndRace(ApplicationManager app)
		{
			app.isRaceMode = false;
			FrameLoop.Step();
		}

		// Race settings (their Close goes back to the menu that opened them), the start after the countdown,
		// progress and ranks, the results panel.
		[Fact]
		public void RaceRunsFromCountdownToRankedResults()
		{
			ApplicationManager app = Booted.app;
			Home(app);
			Booted.StartMenu("Race");
			RaceSettings settings = UIManager.instance.raceSettingsMenu;
			Assert.True(Booted.RunUntil(() => settings.dialog.visible, 60));
			Booted.Click(settings, "Close");
			Assert.True(Booted.RunUntil(() => !settings.dialog.visible && UIManager.instance.startMenu.dialog.visible, 60));
			var (race, player) = RaceOnTheCircuit(app, 2);
			RaceUI ui = RaceUI.instance;
			string[] Column(Func<RaceUI.RaceStandings, Text> text) => ui.raceStandings.Select(r => text(r).text).ToArray();

			Booted.Click(ui, "SessionStart/Start");
			Assert.True(race.raceStartTime > 0);
			Assert.True(Booted.RunUntil(() => race.raceStarted, 400));
			Assert.Equal(1, RankManager.instance.currentRacers);
			Assert.True(Drive(() => player.lap == 2, (player, player.transform, 40)));
			Booted.RunUntil(() => false, 10);
			Assert.Equal(new[] { "1", "", "" }, Column(r => r.pos));
			Assert.Equal(new[] { app.playerName, "", "" }, Column(r => r.name));
			Assert.True(Drive(() => race.raceCompleted, (player, player.transform, 40)));
			FrameLoop.Step();
			Assert.Equal((1, 2), (player.finishRank, player.lap));
			Assert.NotEqual(string.Empty, player.bestLapTime);
			Assert.Equal(100f, player.GetComponent<ProgressTracker>().raceCompletion);

			RaceCompletedUI results = ui.race_completePanel.GetComponent<RaceCompletedUI>();
			Assert.True(results.gameObject.activeInHierarchy);
			RaceStandingsUI[] rows = results.m_Content.GetComponentsInChildren<RaceStandingsUI>();
			Assert.Equal(new[] { app.playerName }, rows.Select(r => r.racerName.text));
			Assert.Equal(player.totalRaceTime, rows[0].totalTime.text);
			Booted.RunUntil(() => false, 10);
			Assert.Equal(new[] { player.totalRaceTime, "", "" }, Column(r => r.time));
			EndRace(app);
		}

		// Progress is whole laps, plus a node length per waypoint passed, less the way to the next one;
		// completion is its share of the race distance in percent.
		[Fact]
		public void ProgressCountsLapsNodesAndDistanceToNextWaypoint()
		{
			ApplicationManager app = Booted.app;
			var (race, player) = RaceOnTheCircuit(app, 2);
			race.StartRace();
			ProgressTracker tracker = player.GetComponent<ProgressTracker>();
			tracker.currentIndex = 1;
			Hold(app.modelController, new Vector3(20, 0, 10), Quaternion.identity);
			FrameLoop.Step();
			Assert.Equal(160f, race.raceDistance);
			Assert.Equal(10f, tracker.progressDistance, 3);
			Assert.Equal(6.25f, tracker.raceCompletion);
			player.lap = 2;
			FrameLoop.Step();
			Assert.Equal(90f, tracker.progressDistance, 3);
			Assert.Equal(56.25f, tracker.raceCompletion);
			EndRace(app);
		}

		// In a knockout race the last racer at the end of a lap is out, and the one left has won: raced in a session
		// against another player's pilot.
		[Fact]
		public void KnockoutRemovesLastRacerAndFinishesTheWinner()
		{
			ApplicationManager app = Booted.app;
			var (race, fast) = RaceOnTheCircuit(app, 3, "Knockout", true);
			var (theirs, copy) = Booted.AnotherPilot();
			Statistics slow = copy.GetComponent<Statistics>();
			Assert.Equal(RaceManager.RaceType.LapKnockout, race._raceType);
			// The code shows its start panel for a circuit race only (RaceUI.HandlePanelActivation), so the race starts
			// here.
			race.StartRace();
			Assert.True(Drive(() => slow.knockedOut, (fast, fast.transform, 20), (slow, theirs.transform, 10)));
			Assert.True(Booted.RunUntil(() => fast.finishedRace, 10));
			Assert.Equal(1, RankManager.instance.currentRacers);
			Assert.Equal(1, fast.finishRank);
			UIManager.instance.raceSettingsMenu.m_RaceType = RaceManager.RaceType.Circuit;
			app.isRaceMode = false;
			Leave(copy);
		}

		// The race is recorded while it runs and played back from the results panel's replay button, another
		// player's racer too, at its recorded places; a restart after it is a new race, recorded anew.
		[Fact]
		public void FinishedRaceIsRecordedAndReplayed()
		{
			ApplicationManager app = Booted.app;
			var (race, player) = RaceOnTheCircuit(app, 1, online: true);
			var (theirs, copy) = Booted.AnotherPilot();
			Statistics other = copy.GetComponent<Statistics>();
			ReplayManager replay = ReplayManager.instance;

			Booted.Click(RaceUI.instance, "SessionStart/Start");
			Assert.True(Booted.RunUntil(() => race.raceStarted, 400));
			Assert.True(replay.record);
			Assert.True(Drive(() => race.raceCompleted, (player, player.transform, 40), (other, theirs.transform, 20)));
			FrameLoop.Step();
			Assert.False(replay.record);
			ReplayManager.Racers first = replay.racers.Single(r => r.racer == copy.transform);
			int recorded = first.racerPosition.Count;
			Assert.True(recorded > 50);

			Booted.Click(RaceUI.instance, "RaceCompleted/Host/Replay");
			Assert.True(race.viewingReplay);
			Image fade = (Image)Boot.Field(UIManager.instance, "screenFade").GetValue(UIManager.instance);
			Assert.True(fade.gameObject.activeSelf);
			for (int i = 0; i < 30; i++)
				FrameLoop.Step();
			Assert.InRange(replay.progress, 1, recorded - 2);
			Assert.Equal(first.racerPosition[replay.progress].pos, copy.transform.position);
			// The replay camera joined the flight camera, whose player camera it switched off, and looks at the player.
			ReplayCamera replayCamera = CameraManager.instance.currentCamera.GetComponent<ReplayCamera>();
			Assert.Equal((false, player.transform), (replayCamera.GetComponent<PlayerCamera>().enabled, replayCamera.target));
			// Paused, the replay stays where it is until it is resumed.
			Booted.Click(RaceUI.instance, "RaceCompleted/Host/PauseReplay");
			int paused = replay.progress;
			FrameLoop.Step();
			Booted.Click(RaceUI.instance, "RaceCompleted/Host/PauseReplay");
			Assert.Equal(paused, replay.progress);
			Assert.True(Booted.RunUntil(() => replay.progress > paused, 10));
			Booted.Click(RaceUI.instance, "RaceCompleted/Host/ExitReplay");
			Assert.False(race.viewingReplay);

			// Restarted, a new race, seen through the player's camera: the replay stops, the player's lap is tracked again
			// and recorded anew, with a racer more than the last race had, and the other racer is where the room puts it
			// again; the player, first over the line, finishes first.
			Booted.Click(RaceUI.instance, "RaceCompleted/Host/Restart");
			Assert.Equal((false, 0), (replay.play, replay.progress));
			FrameLoop.Step(); // the start panel shows again
			Assert.True(replayCamera == null && CameraManager.instance.currentCamera.GetComponent<PlayerCamera>().enabled);
			var (_, third) = Booted.AnotherPilot();
			Booted.Click(RaceUI.instance, "SessionStart/Start");
			Assert.True(Booted.RunUntil(() => race.raceStarted, 400));
			Assert.Equal((true, "GO!", 3), (replay.record, RaceUI.instance.countdown.text, replay.racers.Count));
			Assert.True(Drive(() => race.raceCompleted, (player, player.transform, 40)));
			Assert.Equal(theirs.transform.position, copy.transform.position);
			Assert.Equal(1, player.finishRank);
			Assert.InRange(replay.racers.Single(r => r.racer == player.transform).racerPosition.Count, 50, recorded + 10);
			app.isRaceMode = false;
			Leave(copy, third);
		}

		// A race created in the online menu opens its room on the race track chosen after the race settings;
		// the pilots in the room (another player's among them) race, each ranked; the host's race manager view passes the race on.
		[Fact]
		public void RaceInASessionRanksTheRoomsPilots()
		{
			ApplicationManager app = Booted.app;
			Home(app);
			OnlineMenu menu = Online();
			Booted.Click(menu, "Race");
			Booted.Click(menu, "CreateRace");
			Assert.True(Booted.RunUntil(() => UIManager.instance.raceSettingsMenu.dialog.visible, 60));
			FrameLoop.Step(); // shown, before the user's click
			Booted.Click(UIManager.instance.raceSettingsMenu, "Offline/Start");
			ChooseScenery(app, "Circuit");
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			Assert.True(app.isRaceMode);
			var (_, copy) = Booted.AnotherPilot("Heli");
			Booted.Click(RaceUI.instance, "SessionStart/Start");
			Assert.True(Booted.RunUntil(() => RaceManager.instance.raceStarted, 400));
			Assert.Equal(2, RankManager.instance.currentRacers);
			Assert.Contains(copy.GetComponent<ProgressTracker>(), RankManager.instance.racerStats);
			// The host's race manager view sends its race (laps, racers) to the others.
			Assert.Contains(PhotonNetwork.rpcsToOthers, r => r.method == "SetViewDataRPC" && ((string)r.parameters[0]).Contains("\"totalRacers\":2"));
			app.isRaceMode = false;
			Leave(copy);
		}

		// The UI state manager's state follows the program's (it does so a frame later).
		static bool UISettled()
		{
			var state = ApplicationManager.instance.applicationState;
			var ui = UIStateManager.instance.state;
			return (state == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) == (ui == UIStateManager.State.Flight)
				&& (state == WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU) == (ui == UIStateManager.State.Home);
		}

		// The boot's online menu, opened from the quick menu in flight (from the start menu where that is shown); shown, it
		// connects to the lobby, where its create buttons show.
		static OnlineMenu Online()
		{
			Assert.True(Booted.RunUntil(UISettled, 1200));
			if (ApplicationManager.instance.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT && !UIManager.instance.startMenu.dialog.visible)
				Booted.QuickMenu("Online");
			else
				Booted.StartMenu("Online");
			OnlineMenu menu = UIManager.instance.onlineMenu;
			Assert.True(Booted.RunUntil(() => menu.gameObject.activeSelf && MultiplayerConnector.isLobbyReady && MultiplayerConnector.insideLobby && menu.m_FreeFlyButton.gameObject.activeSelf, 60));
			return menu;
		}

		// A session hosted from the online menu's free flight panel, once its room is open.
		static OnlineMenu Host()
		{
			OnlineMenu menu = Online();
			Booted.Click(menu, "FreeFly");
			Booted.Click(menu, "CreateSession");
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			return menu;
		}

		// The in-flight multiplayer controls of the boot, shown as the mouse moves (they hide when it rests).
		static MultiplayControl Controls()
		{
			GameObject controls = UIStateManager.instance.m_MultiplayControlsMenu;
			FrameLoop.MoveMouse(Input.mousePosition + Vector3.right);
			Assert.True(Booted.RunUntil(() => controls.activeSelf, 10));
			return controls.GetComponent<MultiplayControl>();
		}

		// Leaves the session with the in-flight controls' button (the host's or the client's) until the connection is
		// closed, then destroys what the test made.
		static void Leave(params UnityEngine.Object[] made)
		{
			MultiplayControl controls = Controls();
			Booted.Click(controls, (controls.m_HostSessionPanel.activeSelf ? "HostSession" : "ClientSession") + "/Leave");
			Assert.True(Booted.RunUntil(() => !MultiplayerConnector.inRoom && !MultiplayerConnector.isConnected && UISettled(), 1200));
			Destroy(made);
		}

		// The online menu connects, shows its create panels, takes the player's name and closes; a hosted session
		// opens its room once its scenery is loaded; the in-flight controls show the host's panel and count the players;
		// another player joins with its pilot and is kicked, its pilot gone with it; spectate (a pilot joins and leaves) and
		// fly again; leave; the region chosen is kept.
		[Fact]
		public void OnlineSessionIsHostedSpectatedAndLeft()
		{
			ApplicationManager app = Booted.app;
			OnlineMenu menu = Online();
			// Race and FreeFly show the panel that creates a race or a free flight session in place of the session list.
			Booted.Click(menu, "Race");
			Assert.Equal((false, true, false), (menu.m_CreateFreePanel.activeSelf, menu.m_CreateRacePanel.activeSelf, menu.m_JoinPanel.activeSelf));
			Booted.Click(menu, "FreeFly");
			Assert.Equal((true, false, false), (menu.m_CreateFreePanel.activeSelf, menu.m_CreateRacePanel.activeSelf, menu.m_JoinPanel.activeSelf));
			Assert.Equal("My Session", menu.m_SessionNameText.valueText);
			// A name typed in the player's field (its keys the field's, not the core's) is the player's; Close hides the menu.
			string name = app.playerName;
			InputField player = menu.m_PlayerNameText.m_InputField;
			player.ActivateInputField();
			FrameLoop.Step();
			FrameLoop.PressKey(KeyCode.N);
			FrameLoop.Step();
			Assert.DoesNotContain((int)KeyCode.N, CoreWorld.keysDown);
			player.text = "Evening pilot";
			player.DeactivateInputField();
			Assert.Equal("Evening pilot", app.playerName);
			player.text = name;
			Booted.Click(menu, "Close");
			Assert.True(Booted.RunUntil(() => !menu.gameObject.activeSelf, 60));
			menu = Online();

			menu.m_SessionNameText.m_InputField.text = "Evening hover";
			menu.m_NumberOfPlayersSlider.slider.value = 8;
			Booted.Click(menu, "CreateSession");
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			Assert.False(menu.gameObject.activeSelf);
			Assert.True(MultiplayerConnector.isHost);
			Assert.Equal("Evening hover", MultiplayerConnector.getSessionInfo(PhotonNetwork.room).name);
			Assert.Equal(8, PhotonNetwork.room.MaxPlayers);
			Assert.Equal("Evening hover", DatabaseManager.instance.GetSetting("sessionName", ""));

			// The count is of the players on the server (those other tests left in their rooms among them).
			MultiplayControl control = Controls();
			FrameLoop.Step();
			int players = int.Parse(control.m_NumPlayersText.text);
			Assert.InRange(players, 1, 10);
			PhotonPlayer guest = PhotonNetwork.ConnectRemotePlayer("Guest", PhotonNetwork.room.Name, null);
			Assert.Contains(guest, PhotonNetwork.playerList);
			PhotonNetwork.InstantiateFrom(guest, "prefabs/ModelControllerPlayer", Vector3.zero, Quaternion.identity, 0, null);
			ModelController guestsPilot = Assert.Single(UnityEngine.Object.FindObjectsOfType<ModelController>(), c => c.photonView && c.photonView.ownerId == guest.ID);
			FrameLoop.Step();
			Assert.Equal((true, false, (players + 1).ToString()), (control.m_HostSessionPanel.activeSelf, control.m_ClientSessionPanel.activeSelf, control.m_NumPlayersText.text));
			// Kicked, the guest leaves, its pilot with it.
			app.HandleEventCallback(Util.hashInt("kickPlayer"), new PluginEvent { arg1 = "{\"user_id\":\"" + guest.ID + "\"}" });
			Assert.DoesNotContain(guest, PhotonNetwork.playerList);
			FrameLoop.Step();
			Assert.Equal(players.ToString(), control.m_NumPlayersText.text);
			Assert.True(guestsPilot == null);

			// The pilot has its model in the session (on a first run, the default one) when it spectates.
			Assert.True(Booted.RunUntil(() => app.modelController && app.modelController.photonView && app.modelController.modelAvatar, 600));
			Booted.Click(Controls(), "Spectate");
			Assert.True(app.enableSpectatorMode);
			// The spectator camera takes the view and shows the spectator's panel.
			Assert.True(Booted.RunUntil(() => UIManager.instance.spectatorUI.activeSelf, 10));
			SpectatorCamera spectator = Assert.IsType<SpectatorCamera>(CameraManager.instance.GetCameraController());
			// A pilot who joins mid-session is the one watched; when its player leaves, its pilot goes and the view with it.
			ModelController joined = Booted.AnotherPilot("Heli").copy;
			Assert.True(Booted.RunUntil(() => spectator.targetModel == joined, 10));
			PhotonNetwork.DisconnectRemotePlayer(PhotonPlayer.Find(joined.photonView.ownerId));
			Assert.True(Booted.RunUntil(() => !joined && !spectator.targetModel, 10));
			Booted.Click(Controls(), "Fly");
			Assert.False(app.enableSpectatorMode);
			// The application's interval update hides the spectator's panel.
			Assert.True(Booted.RunUntil(() => !UIManager.instance.spectatorUI.activeSelf, 10));
			// Left with another player still in it, the session stays open.
			PhotonPlayer stays = PhotonNetwork.ConnectRemotePlayer("Stays", PhotonNetwork.room.Name, null);
			Leave();
			Assert.False(app.isOnline);
			FrameLoop.Step();
			Assert.False(control.gameObject.activeSelf);
			// The region chosen is the connector's, kept for the next start.
			Dropdown region = Booted.Get<SettingsDropDown>(menu, "m_RegionDropDown").dropdown;
			region.value = 1;
			Assert.Equal((1, 1), (MultiplayerConnector.region, PlayerPrefs.GetInt("MultiplayerRegion")));
			region.value = 0;
			// The join panel's list holds the session until its last player leaves and it is closed.
			menu = JoinPanel();
			Assert.True(Booted.RunUntil(() => Session(menu, "Evening hover"), 400));
			PhotonNetwork.DisconnectRemotePlayer(stays);
			Assert.True(Booted.RunUntil(() => !Session(menu, "Evening hover"), 400));
			CloseLobby(menu);
		}

		// The online menu's join panel, with the session list.
		static OnlineMenu JoinPanel()
		{
			OnlineMenu menu = Online();
			Booted.Click(menu, "Join");
			return menu;
		}

		// The join panel's row of the session of that name, if listed.
		static OnlineMenuSessionItem Session(OnlineMenu menu, string name) =>
			menu.m_Content.GetComponentsInChildren<OnlineMenuSessionItem>().FirstOrDefault(r => r.m_NameText.text == name);

		// The online menu closed and the lobby's connection ended (Close disconnects only at the start menu's scene).
		static void CloseLobby(OnlineMenu menu)
		{
			Booted.Click(menu, "Close");
			PhotonNetwork.Disconnect();
			Assert.True(Booted.RunUntil(() => !MultiplayerConnector.isConnected, 600));
		}

		// A session another player opened is listed in the online menu's join panel and joined from it in flight over another
		// scenery; in the room the scenery manager view loads the session's scenery, and the one the host chooses next; the
		// in-flight controls show the client's panel; the host's leaving hands the session on; the guest can leave.
		[Fact]
		public void AnotherPlayersSessionIsListedAndJoined()
		{
			ApplicationManager app = Booted.app;
			Fly(app, "Circuit");
			OnlineMenu menu = JoinPanel();
			var props = new ExitGames.Client.Photon.Hashtable { { "id", "host-room" }, { "type", "free" }, { "name", "Host's field" }, { "scenery", "Field" }, { "sceneryId", 17 }, { "canJoin", true } };
			PhotonPlayer host = PhotonNetwork.ConnectRemotePlayer("Host", "host-room",
				new RoomOptions { MaxPlayers = 4, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "id", "type", "name", "scenery", "sceneryId", "canJoin" } });

			// (Listed among the sessions that other tests' players still host.)
			OnlineMenuSessionItem Row() => Session(menu, "Host's field");
			Assert.True(Booted.RunUntil(() => Row(), 400));
			OnlineMenuSessionItem row = Row();
			Assert.Equal(("Host's field", "Field", "1"), (row.m_NameText.text, row.m_SceneryText.text, row.m_PlayersText.text));
			Booted.Click(row);
			FrameLoop.Step();
			Assert.Equal(row.m_HighlightedColor, row.m_Button.colors.normalColor); // the session clicked is highlighted
			Booted.Click(menu, "JoinSession");
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			Assert.Equal("host-room", PhotonNetwork.room.Name);
			Assert.False(MultiplayerConnector.isHost);
			Assert.Equal(new[] { host, PhotonNetwork.player }, PhotonNetwork.playerList);
			Assert.Equal("Circuit", SceneManager.GetActiveScene().name);
			Assert.True(Booted.RunUntil(() => SceneManager.GetActiveScene().name == "Field", 1200));
			Assert.Equal(17, SceneryManager.instance.gameStateSceneId);
			FrameLoop.Step();
			Assert.Equal((false, true), (Controls().m_HostSessionPanel.activeSelf, Controls().m_ClientSessionPanel.activeSelf));
			// The host chooses another scenery for the room: the guest follows.
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "scenery", "Circuit" }, { "sceneryId", 18 } });
			Assert.True(Booted.RunUntil(() => Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) && SceneManager.GetActiveScene().name == "Circuit", 3000));
			// The host leaves mid-session, another player joined after this one stays: this player hosts the session now.
			PhotonPlayer stays = PhotonNetwork.ConnectRemotePlayer("Stays", "host-room", null);
			PhotonNetwork.DisconnectRemotePlayer(host);
			FrameLoop.Step();
			Assert.Equal((true, false), (Controls().m_HostSessionPanel.activeSelf, Controls().m_ClientSessionPanel.activeSelf));
			Leave();
			// The session outlives this player's leaving: the list, built again, holds it (the lobby's connection ends with
			// the test).
			menu = JoinPanel();
			Assert.True(Booted.RunUntil(() => !row && Row(), 400));
			CloseLobby(menu);
		}

		// The scenery the host chooses in a session (the selector from the quick menu) is the room's.
		[Fact]
		public void HostsSceneryChosenInASessionIsTheRooms()
		{
			ApplicationManager app = Booted.app;
			Fly(app, "Field");
			Host();
			Booted.QuickMenu("Sceneries");
			ChooseScenery(app, "Circuit");
			Assert.Equal((18, "Circuit"), ((int)PhotonNetwork.room.CustomProperties["sceneryId"], (string)PhotonNetwork.room.CustomProperties["scenery"]));
			Leave();
		}

		// From the workbench, the online menu's Create goes to the current scenery, where the room opens.
		[Fact]
		public void SessionHostedFromTheWorkbenchOpensAtTheScenery()
		{
			ApplicationManager app = Booted.app;
			Booted.StartMenu("Workshop");
			Assert.True(Booted.RunUntil(() => Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH), 3000));
			Host();
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom && Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT), 3000));
			Assert.True(MultiplayerConnector.isHost);
			Leave();
		}

		// In a hosted session the boot's chat dialog opens and connects under the player's name; a line typed in
		// it reaches another player's chat window through the chat server; the core's chat data and chat message
		// (sendChatData, sendChatMessage) go out through the network manager in the room's channel; the chat handler,
		// started when the room was joined, gets the other player's line there.
		[Fact]
		public void ChatLineTypedInTheDialogReachesOtherPlayers()
		{
			ApplicationManager app = Booted.app;
			string name = app.playerName;
			app.playerName = "Pilot";
			ChatDialog dialog = UIManager.instance.chat;
			Assert.Same(app.chat, dialog.chat);
			dialog.chat.Reset(); // leaving an earlier session marks the chat UI unconnected but keeps its client connected
			InputField input = dialog.chatUI.inputField;
			Text lines = dialog.chatUI.messagesText;
			Host();
			Assert.True(Booted.RunUntil(() => dialog.chatUI.isConnected && ChatHandler.Instance.Client?.CanChat == true, 10));
			Assert.True(dialog.dialog.visible);
			string me = PhotonNetwork.player.ID.ToString();
			Assert.Equal(me, ChatHandler.Instance.Client.UserId);

			// The other player in the room and its chat window, on the Global and the room's channel.
			PhotonPlayer guest = PhotonNetwork.ConnectRemotePlayer("Guest", PhotonNetwork.room.Name, null);
			PhotonChatUI.Chat other = Make<PhotonChatUI.Chat>("GuestChat");
			other.ChannelsToJoinOnConnect = new[] { "Global", ChatHandler.Instance.RoomChannelName };
			Text otherLines = other.gameObject.AddComponent<PhotonChatUI.ChatUI>().messagesText = Make<Text>("Lines", other.transform);
			other.Connect(guest.ID.ToString());
			FrameLoop.Step();
			FrameLoop.Step();

			lines.text = "";
			input.ActivateInputField();
			input.text = "Hello";
			input.DeactivateInputField();
			FrameLoop.Step();
			Assert.Equal(("Pilot: Hello\n", "Pilot: Hello\n", ""), (otherLines.text, lines.text, input.text));
			app.HandleEventCallback(Util.hashInt("sendChatData"), new PluginEvent { arg1 = JsonUtility.ToJson(new weldetro.json.chat_data { user_id = me, message = "Ready" }) });
			FrameLoop.Step();
			Assert.Equal("Pilot: Hello\n" + me + ": Ready\n", otherLines.text);
			app.HandleEventCallback(Util.hashInt("sendChatMessage"), new PluginEvent { arg1 = PhotonNetwork.room.Name, arg2 = "Go" });
			FrameLoop.Step();
			Assert.EndsWith(me + ": Go\n", otherLines.text);
			other.chatClient.PublishMessage(ChatHandler.Instance.RoomChannelName, "Hi there");
			FrameLoop.Step();
			Assert.Equal("Hi there", ChatHandler.Instance.GetMessages().Last());

			other.Reset();
			Leave(other);
			Assert.False(ChatHandler.Instance.Client.CanChat);
			dialog.chat.Reset();
			dialog.dialog.Hide();
			lines.text = "";
			app.playerName = name;
		}

		// Model set-up shared in a session, through the event handler. Asked for it (code 1), this player's own
		// model posts its set-up (code 2) to the others, its parts stamped with its view; another player's copy here
		// takes the parts that player posts, its whole set-up (code 2) or one part (code 4), those stamped with the
		// copy's view only (also while another player's copy has no model yet), and its rotor's speed (code 5).
		[Fact]
		public void ModelSetUpIsSharedWithTheOtherPlayers()
		{
			ApplicationManager app = Booted.app;
			// Flying the shipped Heli, picked in the hangar, then hosting.
			Booted.PickModel("Heli", null, false);
			Host();
			Assert.True(Booted.RunUntil(() => app.modelController && app.modelController.photonView && app.modelController.modelAvatar, 600));
			Model mine = app.modelController.modelAvatar;
			// A player whose model has not come yet, and another who flies the Heli; its copy here.
			Booted.AnotherPilot();
			ModelController copy = Booted.AnotherPilot("Heli").copy;
			PhotonPlayer other = PhotonPlayer.Find(copy.photonView.ownerId);
			Model model = copy.modelAvatar;
			int[] parts = model.modelComponents.Keys.Take(2).ToArray();

			// This player's model, a part set up, asked for its set-up.
			int part = mine.modelComponents.Keys.First();
			mine.ChangeComponent(part, new weldetro.json.component_data { hashName = part, ident = mine.modelComponents[part].name, prefab = "Mine" });
			int sent = PhotonNetwork.eventsToOthers.Count;
			PhotonNetwork.RaiseEventFrom(other, 1, string.Empty);
			FrameLoop.Step();
			int view = app.modelController.photonView.viewID;
			var posted = PhotonNetwork.eventsToOthers.Skip(sent).Where(e => e.code == 2 && e.receiver == other)
				.Select(e => JsonUtility.FromJson<weldetro.json.model_data>((string)e.content)).First(d => d.components.Exists(c => c.viewId == view));
			Assert.Equal(new[] { (part, "Mine", view) }, posted.components.Select(c => (c.hashName, c.prefab, c.viewId)));

			weldetro.json.component_data Part(int hash, int viewId, string prefabName) => new weldetro.json.component_data
				{ hashName = hash, ident = model.modelComponents[hash].name, viewId = viewId, prefab = prefabName };
			var setup = new weldetro.json.model_data();
			setup.components.Add(Part(parts[0], copy.photonView.viewID, "Swapped"));
			setup.components.Add(Part(parts[1], copy.photonView.viewID + 1, "Other"));
			PhotonNetwork.RaiseEventFrom(other, 2, JsonUtility.ToJson(setup));
			FrameLoop.Run(4);
			Assert.Equal(("Swapped", ""), (model.GetComponentData(parts[0]).prefab, model.GetComponentData(parts[1]).prefab));
			PhotonNetwork.RaiseEventFrom(other, 4, JsonUtility.ToJson(Part(parts[1], copy.photonView.viewID, "Changed")));
			FrameLoop.Run(4);
			Assert.Equal("Changed", model.GetComponentData(parts[1]).prefab);
			RotorComponent rotor = Assert.Single(model.rotors);
			var state = new weldetro.json.model_network_data { viewId = copy.photonView.viewID };
			state.rotors.Add(new weldetro.json.rotor_network_data { hashName = rotor.hashName, rpm = 1500f });
			PhotonNetwork.RaiseEventFrom(other, 5, JsonUtility.ToJson(state));
			FrameLoop.Run(4);
			Assert.Equal(1500f, rotor.rpm);
			Leave();
		}

		// Model set-up shared, from the user's side: in a session, the part swapped at the workbench (the quick menu's; the canopy's Change
		// lists the canopies, and it is swapped for a canopy) goes to the other players once back in flight, with its kind
		// (the owner shares its blades, canopy, boom...), stamped with this player's view.
		[Fact]
		public void APartSwappedInASessionGoesToTheOtherPlayersWithItsKind()
		{
			ApplicationManager app = Booted.app;
			Booted.PickModel("Heli", null, false);
			Host();
			PhotonPlayer other = PhotonPlayer.Find(Booted.AnotherPilot().copy.photonView.ownerId);
			Booted.QuickMenu("WorkbenchOrScenery");
			Assert.True(Booted.RunUntil(() => Booted.Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH), 3000));
			UIManager ui = UIManager.instance;
			List<ModelComponentItem> Items(Component dialog) => Booted.Get<GameObject>(dialog, "m_ScrollContent").GetComponentsInChildren<ModelComponentItem>().ToList();
			Booted.Click(Items(ui.componentSelector).First(i => i.objectName == "Canopy"));
			Booted.Click(ui.componentConfig, "Change");
			Assert.True(Booted.RunUntil(() => Items(ui.componentChange).Count > 0));
			Booted.Click(Items(ui.componentChange).Single(i => i.text.text == "Canopy"));
			int sent = PhotonNetwork.rpcsToOthers.Count;
			Booted.Click(ui.componentChange, "Apply");
			Booted.QuickMenu("WorkbenchOrScenery");
			int view = app.modelController.photonView.viewID;
			// The first canopy the others get after the swap is the swapped one, stamped (their copies take only those).
			weldetro.json.component_data Canopy() => PhotonNetwork.rpcsToOthers.Skip(sent).Where(r => r.receiver == other && r.method == "OnPostModelSetupRPC")
				.Select(r => JsonUtility.FromJson<weldetro.json.component_data>((string)r.parameters[0])).FirstOrDefault(p => p.configType == "WBcanopy");
			Assert.True(Booted.RunUntil(() => Canopy() != null, 3000));
			Assert.Equal(view, Canopy().viewId);
			Leave();
		}
	}
}
