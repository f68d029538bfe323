using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using weldetro;
using Xunit;

namespace Weldetro.Tests
{
	// Jobs 29-37: scenery, weather, scene editor, training, race, replay, online, chat.
	public class SceneryRaceOnlineTests
	{
		public SceneryRaceOnlineTests() { Booted.For(GetType()); }

		// Sets a serialized field as the scene would.
		static void Set(object target, string name, object value)
		{
			Boot.Field(target, name).SetValue(target, value);
		}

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

		// A panel given its scene fields before it wakes, then shown.
		static T Panel<T>(Action<T> fields) where T : Component
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			T panel = go.AddComponent<T>();
			fields(panel);
			go.SetActive(true);
			return panel;
		}

		// A settings slider with its child "Slider", as the dialogs' prefabs hold it.
		static SettingsSlider MakeSlider(float min, float max)
		{
			SettingsSlider s = Make<SettingsSlider>("SettingsSlider");
			s.slider = Make<Slider>("Slider", s.transform);
			s.minValue = s.slider.minValue = min;
			s.maxValue = s.slider.maxValue = max;
			return s;
		}

		// An inactive holder that no scene load unloads, for the prefabs (assets) a scene refers to.
		static GameObject Holder()
		{
			GameObject holder = new GameObject("Prefabs");
			holder.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(holder);
			return holder;
		}

		// A scenery of the reference database (the shipped one lists them) and its scene.
		static void Scenery(int id, string name)
		{
			DatabaseManager.instance.ExecuteQuery("INSERT OR REPLACE INTO refdb.scenery (id, name) VALUES (" + id + ", '" + name + "')");
			DatabaseManager.instance.ExecuteQuery("INSERT INTO refdb.resourcemap (name, prefab, resourcetype) VALUES ('" + name + "', '" + name + "', 'scene')");
		}

		static string State(string table, string param)
		{
			var q = DatabaseManager.instance.ExecuteQuery("SELECT value FROM " + table + " WHERE param = '" + param + "'");
			return q.rows.Count > 0 ? Util.GetFieldValue(q.rows[0], "value") : null;
		}

		// Job 29: a scenery chosen in the selector is stored and loaded.
		[Fact]
		public void SelectedSceneryIsStoredAndLoaded()
		{
			_ = Booted.app;
			Scenery(41, "Airfield");
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "thumbs_scenery"), "");
			SceneSetup airfield = ScriptableObject.CreateInstance<SceneSetup>(), hangar = ScriptableObject.CreateInstance<SceneSetup>();
			airfield.sceneId = 41;
			airfield.label = airfield.sceneName = "Airfield";
			hangar.isWorkbench = true;
			var sceneries = new List<SceneSetup>(SceneryManager.instance.sceneries);
			SceneryManager.instance.sceneries.Clear();
			SceneryManager.instance.sceneries.AddRange(new[] { airfield, hangar });

			// The selector dialog's item prefab and panels, as its scene holds them.
			GameObject holder = Holder();
			SceneIcon icon = Make<SceneIcon>("SceneIcon", holder.transform);
			icon.m_SceneNameText = Make<Text>("Label", icon.transform);
			icon.m_Thumb = Make<Image>("Thumb", icon.transform);
			ScenerySelector selector = UIManager.instance.scenerySelector;
			selector.m_ItemPrefab = icon.gameObject;
			foreach (string panel in new[] { "m_ScrollContent", "m_ScenerySelectPanel", "m_RaceSelectPanel", "m_BuiltInSelectPanel", "m_CustomSelectPanel" })
				Set(selector, panel, Make<RectTransform>(panel, selector.transform).gameObject);
			Set(selector, "m_SelectButton", Make<Button>("Select", selector.transform));
			selector.dialog.Show();
			FrameLoop.Step();

			SceneIcon listed = Assert.Single(selector.m_ScrollContent.GetComponentsInChildren<SceneIcon>());
			listed.ClickScenery();
			selector.ClickSelectScenery();
			Assert.Equal("41", State("sim_states", "scenery_id"));
			Assert.True(Booted.RunUntil(() => SceneManager.GetActiveScene().name == "Airfield"));
			Assert.Equal(41, SceneryManager.instance.sceneId);
			selector.dialog.Hide();
			SceneryManager.instance.sceneries.Clear();
			SceneryManager.instance.sceneries.AddRange(sceneries);
			Destroy(holder);
		}

		// Job 30: the weather dialog stores wind, temperature and pressure and shows them when opened again.
		[Fact]
		public void WeatherApplyWritesSimStates()
		{
			_ = Booted.app;
			SettingsSlider direction = MakeSlider(0, 360), strength = MakeSlider(0, 50), turbulence = MakeSlider(0, 10), temperature = MakeSlider(-20, 50), pressure = MakeSlider(900, 1100);
			string[] fields = { "m_WindDirectionSlider", "m_WindStrengthSlider", "m_WindTurbulenceSlider", "m_TemperatureSlider", "m_AtmosphericPressureSlider" };
			SettingsSlider[] sliders = { direction, strength, turbulence, temperature, pressure };
			WeatherDialog weather = Panel<WeatherDialog>(w => { for (int i = 0; i < fields.Length; i++) Set(w, fields[i], sliders[i]); });
			direction.slider.value = 90;
			strength.slider.value = 10;
			turbulence.slider.value = 5;
			temperature.slider.value = 25;
			pressure.slider.value = 1000;
			weather.OnClickApply();
			Assert.Equal("90", State("sim_states", "wind_direction"));
			Assert.Equal(4.4704f, float.Parse(State("sim_states", "wind_strength")), 3);
			Assert.Equal("0.5", State("sim_states", "wind_turbulence"));
			Assert.Equal("25", State("sim_states", "temperature"));
			Assert.Equal("1000", State("sim_states", "pressure"));

			weather.gameObject.SetActive(false);
			strength.slider.value = 0;
			weather.gameObject.SetActive(true);
			Assert.Equal(10f, strength.slider.value, 3);
			Destroy(weather);
		}

		// Job 31: the scene editor generates a terrain and its Save button writes the scene file, which names the
		// terrain's resource (what loading rebuilds it from) and holds its place. The Load button's file dialog
		// hands the file picked back to the editor, which reads it and clears the scene; rebuilding the terrain
		// takes the editor's asset bundles, which are not here.
		[Fact]
		public void SceneEditorSavesSceneAndLoadsItFromTheFileDialog()
		{
			_ = Booted.app;
			SceneEditorManager editor = SceneEditorManager.instance;
			GameObject holder = Holder();
			Terrain prefab = Make<Terrain>("Terrain", holder.transform);
			prefab.terrainData = new TerrainData();
			prefab.terrainData.size = new Vector3(100, 20, 100);
			Set(editor, "m_TerrainPrefab", prefab.gameObject);
			string file = Path.Combine(Booted.folder, "test.scene");
			Set(editor, "m_SceneFilePath", file);
			Make<SceneEditorTerrainManager>("TerrainManager");

			// The boot's editor window, shown as UIStateManager shows it in the editor.
			SceneEditorManagerGUI gui = UIManager.instance.sceneEditorManagerGUI;
			gui.dialog.Show();
			gui.GenerateTerrain();
			Terrain terrain = SceneEditorTerrainManager.instance.terrain;
			TerrainData data = terrain.terrainData;
			Assert.Contains(data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight).Cast<float>(), h => h > 0);
			Assert.Equal(new Vector3(-50, 0, -50), terrain.transform.position);

			gui.SaveScene();
			var scene = JsonUtility.FromJson<weldetro.SceneEditorData.SceneEditorScene>(File.ReadAllText(file));
			Assert.Equal("Terrain", Assert.Single(scene.terrain).resourceName);
			Assert.Equal(new Vector3(-50, 0, -50), scene.terrain[0].worldTransform.position);
			Assert.Equal(Vector3.one, scene.terrain[0].localTransform.scale);

			FileBrowserDialog browser = Make<RectTransform>("FileBrowser").gameObject.AddComponent<FileBrowserDialog>();
			browser.gameObject.AddComponent<UnityDialog>();
			uFileBrowser.FileBrowser files = browser.gameObject.AddComponent<uFileBrowser.FileBrowser>();
			object sceneBrowser = Boot.Field(UIManager.instance, "m_FileBrowser").GetValue(UIManager.instance);
			Set(UIManager.instance, "m_FileBrowser", browser);
			FrameLoop.Step();
			gui.LoadScene();
			Assert.True(browser.dialog.visible);
			Assert.Equal(FileBrowserDialog.Mode.Open, browser.mode);
			files.Goto(file);
			browser.ClickSubmit();
			FrameLoop.Step();
			Assert.Equal(file, editor.sceneFilePath);
			Assert.False(terrain);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Terrain>());

			Set(UIManager.instance, "m_FileBrowser", sceneBrowser);
			editor.DestroyScene();
			gui.dialog.Hide();
			Destroy(SceneEditorTerrainManager.instance, holder, browser);
		}

		// A terrain layer's splat weight is a smoothed box: none outside its slope range, full inside it.
		[Fact]
		public void TerrainLayerWeightIsZeroOutsideItsRange()
		{
			SceneEditorTerrainManager terrain = Make<SceneEditorTerrainManager>("TerrainManager");
			Assert.Equal(0f, terrain.Weight(30, 60, 5, 10));
			Assert.Equal(0f, terrain.Weight(30, 60, 5, 70));
			Assert.Equal(1f, terrain.Weight(30, 60, 5, 45));
			Assert.Equal(0.5f, terrain.Weight(30, 60, 5, 32.5f), 3);
			Destroy(terrain);
		}

		// Job 32: scenery colour is stored and applied live.
		[Fact]
		public void SceneryColourStoresAndAppliesValues()
		{
			ApplicationManager app = Booted.app;
			SceneryColour colour = Panel<SceneryColour>(c =>
			{
				c.m_SaturationSlider = MakeSlider(0, 200);
				c.m_BrightnessSlider = MakeSlider(0, 200);
				c.m_ContrastSlider = MakeSlider(0, 200);
			});
			colour.m_SaturationSlider.slider.value = 150;
			colour.OnSaturationSliderChanged();
			colour.m_BrightnessSlider.slider.value = 80;
			colour.OnBrightnessSliderChanged();
			colour.m_ContrastSlider.slider.value = 120;
			colour.OnContrastSliderChanged();
			Assert.Equal(new[] { 1.5f, 0.8f, 1.2f }, new[] { app.saturation, app.brightness, app.contrast });
			Assert.Equal(new[] { "150", "80" }, new[] { State("settings", "scenerysaturation"), State("settings", "sceneryGamma") });
			Destroy(colour);
		}

		// The player's model in flight: an instance of the boot's model controller prefab.
		static ModelController Pilot(ApplicationManager app, Vector3 position, Quaternion rotation)
		{
			FieldInfo f = typeof(ApplicationManager).GetField("m_ModelControllerPrefab", BindingFlags.Instance | BindingFlags.NonPublic);
			GameObject pilot = UnityEngine.Object.Instantiate((GameObject)f.GetValue(app), position, rotation);
			return app.modelController = pilot.GetComponent<ModelController>();
		}

		// The hover exercises of the training manager's list, with their spot prefabs, and the HUD's pie.
		static ProgressPieChart TrainingScene(GameObject holder)
		{
			var games = new List<TrainingGame>();
			foreach (TrainingGame game in new TrainingGame[] { Make<HoverTailInGame>("TailIn", holder.transform), Make<HoverNoseInGame>("NoseIn", holder.transform) })
			{
				game.trainingGame = game is HoverTailInGame ? TrainingGame.ETrainingGame.HoverTailIn : TrainingGame.ETrainingGame.HoverNoseIn;
				game.hoverSpotPrefab = Make<HoverSpot>("HoverSpot", holder.transform);
				game.hoverSpotPrefab.material = new Material((Shader)null);
				game.modelSpotPrefab = Make<ModelSpot>("ModelSpot", holder.transform);
				game.modelSpotPrefab.material = new Material((Shader)null);
				games.Add(game);
			}
			Set(TrainingManager.instance, "m_TrainingGames", games);
			ProgressPieChart pie = Make<ProgressPieChart>("Pie", UIManager.instance.trainingHud.transform);
			pie.fillImage = Make<Image>("Fill", pie.transform);
			pie.text = Make<Text>("Text", pie.transform);
			Set(UIManager.instance.trainingHud, "m_ProgressPieChart", pie);
			return pie;
		}

		// Job 33: nose-in hover training, started from the training panel, completes after time over the spot.
		[Fact]
		public void HoverTrainingCompletesAfterTimeOverTheSpot()
		{
			ApplicationManager app = Booted.app;
			TrainingManager training = TrainingManager.instance;
			GameObject holder = Holder();
			ProgressPieChart pie = TrainingScene(holder);
			Scenery(17, "Field");

			training.trainingGameType = TrainingGame.ETrainingGame.HoverNoseIn;
			Make<TrainingHoverPanel>("TrainingHoverPanel").OnClickStart();
			Assert.True(training.isTrainingMode);
			Assert.True(Booted.RunUntil(() => training.trainingGame, 600));
			HoverTrainingGame game = Assert.IsType<HoverNoseInGame>(training.trainingGame);
			// Once the model is in flight; with a model loaded, the core's pose places it.
			Assert.True(Booted.RunUntil(() => LoadingManager.instance.sceneLoadingState == LoadingManager.SceneLoadingState.None, 600));
			app.modelController.transform.position = new Vector3(0, 1, 0);
			app.modelController.transform.rotation = Quaternion.Euler(0, 180, 0);
			NativeCore.CoreWorld.model.position = NativeCore.CoreWorld.ToCore(new Vector3(0, 1, 0));
			NativeCore.CoreWorld.model.orientation = NativeCore.CoreWorld.ToCore(Quaternion.Euler(0, 180, 0));
			Assert.True(Booted.RunUntil(() => game.isComplete, 1200));
			FrameLoop.Step();
			Assert.Equal(100, pie.progress);
			Assert.True(game.hoverSpot.isHovering);

			training.isTrainingMode = false;
			training.DestroyGame();
			Destroy(holder);
			FrameLoop.Step();
		}

		// Hover time grows by the frame time weighted by the closeness to the spot's centre; off the spot
		// tail-in starts again from nothing, nose-in loses a tenth a frame.
		[Fact]
		public void HoverTimeIsCentreWeightedAndLostOffTheSpot()
		{
			ApplicationManager app = Booted.app;
			TrainingManager training = TrainingManager.instance;
			GameObject holder = Holder();
			TrainingScene(holder);
			ModelController flying = app.modelController;
			// 1.75 m above the 7 m spot: half its radius off the centre, so half the frame time counts.
			ModelController pilot = Pilot(app, new Vector3(0, 1.75f, 0), Quaternion.identity);

			training.trainingGameType = TrainingGame.ETrainingGame.HoverTailIn;
			training.CreateGame();
			HoverTrainingGame tailIn = (HoverTrainingGame)training.trainingGame;
			FrameLoop.Step();
			FrameLoop.Step();
			float before = tailIn.hoverTime;
			FrameLoop.Step();
			Assert.True(before > 0);
			Assert.Equal(before + Time.deltaTime * 0.5f, tailIn.hoverTime, 4);
			pilot.transform.position = new Vector3(0, 6, 0);
			FrameLoop.Step();
			Assert.Equal(0f, tailIn.hoverTime);

			training.trainingGameType = TrainingGame.ETrainingGame.HoverNoseIn;
			training.CreateGame();
			HoverTrainingGame noseIn = (HoverTrainingGame)training.trainingGame;
			noseIn.hoverTime = 5;
			FrameLoop.Step();
			Assert.Equal(4.5f, noseIn.hoverTime, 4);

			training.DestroyGame();
			app.modelController = flying;
			Destroy(pilot, holder);
			FrameLoop.Step();
		}

		// A race track's race objects, as its scene holds them: the race and rank managers and a square
		// circuit of 20 m sides whose last waypoint is the start and finish line at the origin.
		static WaypointCircuit RaceTrack(out RaceManager race)
		{
			PhotonNetwork.offlineMode = true;
			race = Make<RaceManager>("Race");
			race.gameObject.AddComponent<RankManager>();
			WaypointCircuit circuit = Make<WaypointCircuit>("Circuit");
			Vector3[] points = { new Vector3(20, 0, 0), new Vector3(20, 0, 20), new Vector3(0, 0, 20), Vector3.zero };
			circuit.waypointList.items = Array.ConvertAll(points, p => { Transform t = Make<Transform>("Waypoint", circuit.transform); t.position = p; return t; });
			return circuit;
		}

		static Statistics Racer(RaceManager race, string name, Vector3 start, GameObject go = null)
		{
			go = go ?? new GameObject(name);
			go.transform.position = start;
			Statistics stats = go.AddComponent<Statistics>();
			go.AddComponent<ProgressTracker>();
			go.AddComponent<Rigidbody>();
			if (!go.GetComponent<ModelController>())
				race.aiModelControllers.Add(go);
			return stats;
		}

		// Flies the racers towards the waypoints their trackers head for, at their speeds, until done.
		static bool Drive(WaypointCircuit circuit, Func<bool> done, params (Statistics racer, float speed)[] racers)
		{
			return Booted.RunUntil(() =>
			{
				foreach (var (racer, speed) in racers)
				{
					Vector3 way = circuit.GetRoutePointByIndex(racer.GetComponent<ProgressTracker>().currentIndex).position - racer.transform.position;
					racer.transform.position += way.magnitude <= speed * Time.deltaTime ? way : way.normalized * speed * Time.deltaTime;
				}
				return done();
			}, 1000);
		}

		static void EndRace(RaceManager race, WaypointCircuit circuit, params Statistics[] racers)
		{
			Destroy(racers);
			Destroy(race, circuit);
			FrameLoop.Step();
			PhotonNetwork.offlineMode = false;
		}

		// Job 34: race settings, the start after the countdown, progress and ranks, the results panel.
		[Fact]
		public void RaceRunsFromCountdownToRankedResults()
		{
			ApplicationManager app = Booted.app;
			(Vector3, Quaternion) start = (app.modelStartPosition, app.modelStartRotation);
			StartAndFlightTests.GoTo(app, WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT);
			app.isRaceMode = true;
			WaypointCircuit circuit = RaceTrack(out RaceManager race);
			ModelController flying = app.modelController;
			Statistics fast = Racer(race, "Fast", Vector3.zero, Pilot(app, Vector3.zero, Quaternion.identity).gameObject), slow = Racer(race, "Slow", new Vector3(-2, 0, 0));
			RaceSettings settings = Panel<RaceSettings>(r =>
			{
				foreach (string text in new[] { "m_LapsText", "m_OpponentsText", "m_RaceTypeText" })
					Set(r, text, Make<Text>(text, r.transform));
				r.m_PlayerNameText = Make<InputField>("PlayerName", r.transform);
				r.m_OfflineButtonPanel = Make<RectTransform>("Offline", r.transform).gameObject;
				r.m_OnlineButtonPanel = Make<RectTransform>("Online", r.transform).gameObject;
			});
			settings.AddLaps(-1);
			FrameLoop.Step();
			Assert.Equal(2, race.totalLaps);
			Assert.Equal("2", settings.m_LapsText.text);
			Destroy(settings);

			// The race HUD with three standings rows and the results panel, whose row is a prefab.
			GameObject holder = Holder();
			RaceStandingsUI cell = Make<RaceStandingsUI>("Result", holder.transform);
			foreach (string text in new[] { "m_Position", "m_RacerName", "m_TotalTime", "m_BestLapTime" })
				Set(cell, text, Make<Text>(text, cell.transform));
			RaceCompletedUI results = Make<RaceCompletedUI>("RaceCompleted");
			results.m_Content = Make<RectTransform>("Content", results.transform).gameObject;
			results.m_ResultPrefab = cell.gameObject;
			results.m_HostButtons = Make<RectTransform>("Host", results.transform).gameObject;
			results.m_ClientButtons = Make<RectTransform>("Client", results.transform).gameObject;
			RaceUI ui = Panel<RaceUI>(u =>
			{
				u.race_completePanel = results.gameObject;
				for (int i = 0; i < 3; i++)
					u.raceStandings.Add(new RaceUI.RaceStandings { pos = Make<Text>("Pos", u.transform), name = Make<Text>("Name", u.transform), time = Make<Text>("Time", u.transform) });
			});
			string[] Column(Func<RaceUI.RaceStandings, Text> text) => ui.raceStandings.Select(r => text(r).text).ToArray();

			app.ClickRaceSessionStart();
			Assert.True(race.raceStartTime > 0);
			Assert.True(Booted.RunUntil(() => race.raceStarted, 400));
			Assert.Equal(2, RankManager.instance.currentRacers);
			Assert.True(Drive(circuit, () => fast.lap == 2, (fast, 40), (slow, 20)));
			Booted.RunUntil(() => false, 10);
			Assert.Equal(new[] { "1", "2", "" }, Column(r => r.pos));
			Assert.Equal(new[] { app.playerName, "Slow", "" }, Column(r => r.name));
			Assert.True(Drive(circuit, () => race.raceCompleted, (fast, 40), (slow, 20)));
			FrameLoop.Step();
			Assert.Equal((1, 2), (fast.finishRank, fast.lap));
			Assert.NotEqual(string.Empty, fast.bestLapTime);
			Assert.Equal(2, slow.rank);
			Assert.False(slow.finishedRace);
			Assert.Equal(100f, fast.GetComponent<ProgressTracker>().raceCompletion);
			Assert.InRange(slow.GetComponent<ProgressTracker>().raceCompletion, 30f, 70f);

			RaceStandingsUI[] rows = results.m_Content.GetComponentsInChildren<RaceStandingsUI>();
			Assert.Equal(new[] { app.playerName, "Slow" }, rows.Select(r => r.racerName.text));
			Assert.Equal(fast.totalRaceTime, rows[0].totalTime.text);
			Assert.Equal("--:--:--", rows[1].bestLapTime.text);
			Assert.True(Drive(circuit, () => slow.finishedRace, (slow, 20)));
			Booted.RunUntil(() => false, 10);
			Assert.Equal(new[] { "1", "2", "" }, Column(r => r.pos));
			Assert.Equal(new[] { app.playerName, "Slow", "" }, Column(r => r.name));
			Assert.Equal(new[] { fast.totalRaceTime, slow.totalRaceTime, "" }, Column(r => r.time));
			app.isRaceMode = false;
			app.modelController = flying;
			(app.modelStartPosition, app.modelStartRotation) = start;
			Destroy(holder, results, ui);
			EndRace(race, circuit, fast, slow);
		}

		// Progress is whole laps, plus a node length per waypoint passed, less the way to the next one;
		// completion is its share of the race distance in percent.
		[Fact]
		public void ProgressCountsLapsNodesAndDistanceToNextWaypoint()
		{
			_ = Booted.app;
			WaypointCircuit circuit = RaceTrack(out RaceManager race);
			race.totalLaps = 2;
			Statistics racer = Racer(race, "Racer", new Vector3(20, 0, 10));
			race.StartRace();
			ProgressTracker tracker = racer.GetComponent<ProgressTracker>();
			tracker.currentIndex = 1;
			FrameLoop.Step();
			Assert.Equal(160f, race.raceDistance);
			Assert.Equal(10f, tracker.progressDistance, 3);
			Assert.Equal(6.25f, tracker.raceCompletion);
			racer.lap = 2;
			FrameLoop.Step();
			Assert.Equal(90f, tracker.progressDistance, 3);
			Assert.Equal(56.25f, tracker.raceCompletion);
			EndRace(race, circuit, racer);
		}

		// Finished racers rank by total time ahead of those still racing, who rank by completion.
		[Fact]
		public void RankerOrdersFinishersByTimeThenRacersByCompletion()
		{
			Ranker Entry(bool finished, float time, float completion)
			{
				Statistics stats = Make<Statistics>("Racer");
				stats.finishedRace = finished;
				stats.totalTimeCounter = time;
				return new Ranker { racerStats = stats, raceCompletion = completion, racer = stats.gameObject };
			}
			Ranker slowFinisher = Entry(true, 90, 100), fastFinisher = Entry(true, 80, 100), behind = Entry(false, 95, 40), ahead = Entry(false, 95, 60);
			var ranks = new List<Ranker> { behind, slowFinisher, ahead, fastFinisher };
			ranks.Sort(new Ranker());
			Assert.Equal(new[] { fastFinisher, slowFinisher, ahead, behind }, ranks);
			Destroy(ranks.Select(r => r.racer).ToArray());
		}

		// In a knockout race the last racer at the end of a lap is out, and the one left has won.
		[Fact]
		public void KnockoutRemovesLastRacerAndFinishesTheWinner()
		{
			_ = Booted.app;
			WaypointCircuit circuit = RaceTrack(out RaceManager race);
			race.totalLaps = 3;
			race._raceType = RaceManager.RaceType.LapKnockout;
			Statistics fast = Racer(race, "Fast", Vector3.zero), slow = Racer(race, "Slow", new Vector3(-2, 0, 0));
			race.StartRace();
			Assert.True(Drive(circuit, () => slow.knockedOut, (fast, 20), (slow, 10)));
			Assert.True(Booted.RunUntil(() => fast.finishedRace, 10));
			Assert.Equal(1, RankManager.instance.currentRacers);
			Assert.Equal(1, fast.finishRank);
			EndRace(race, circuit, fast, slow);
		}

		// Job 35: the race is recorded while it runs and played back when it is over.
		[Fact]
		public void FinishedRaceIsRecordedAndReplayed()
		{
			ApplicationManager app = Booted.app;
			WaypointCircuit circuit = RaceTrack(out RaceManager race);
			race.totalLaps = 1;
			// The scene's replay recorder (its serialized racer slots), race UI and screen fade.
			ReplayManager replay = race.gameObject.AddComponent<ReplayManager>();
			for (int i = 0; i < replay.racers.Count; i++)
				replay.racers[i] = new ReplayManager.Racers();
			race.gameObject.AddComponent<RaceUI>();
			FieldInfo screenFade = typeof(UIManager).GetField("screenFade", BindingFlags.Instance | BindingFlags.NonPublic);
			object sceneFade = screenFade.GetValue(UIManager.instance);
			Image fade = Make<Image>("ScreenFade");
			fade.gameObject.SetActive(false);
			screenFade.SetValue(UIManager.instance, fade);
			ModelController flying = app.modelController;
			Statistics player = Racer(race, "Player", Vector3.zero, Pilot(app, Vector3.zero, Quaternion.identity).gameObject);
			Statistics rival = Racer(race, "Rival", new Vector3(-2, 0, 0));

			race.StartRace();
			Assert.True(replay.record);
			Assert.True(Drive(circuit, () => race.raceCompleted, (player, 40), (rival, 20)));
			FrameLoop.Step();
			Assert.False(replay.record);
			int recorded = replay.racers[0].racerPosition.Count;
			Assert.True(recorded > 50);

			replay.ViewReplay();
			Assert.True(race.viewingReplay);
			Assert.True(fade.gameObject.activeSelf);
			for (int i = 0; i < 30; i++)
				FrameLoop.Step();
			ReplayManager.Racers first = replay.racers[0];
			Assert.InRange(replay.progress, 1, recorded - 2);
			Assert.Equal(first.racerPosition[replay.progress].pos, first.racer.position);
			replay.ExitReplay();
			Assert.False(race.viewingReplay);

			app.modelController = flying;
			screenFade.SetValue(UIManager.instance, sceneFade);
			Destroy(fade);
			EndRace(race, circuit, player, rival);
		}

		// Job 35: a recorded flight's list item shows the recording and its click selects it for playback. Nothing in
		// the code lists recordings, reads the selection or starts a flight's playback (the core's playback state does).
		[Fact]
		public void RecordingItemShowsItsFlightAndSelectsIt()
		{
			ApplicationManager app = Booted.app;
			RecordingItem item = Make<RecordingItem>("RecordingItem");
			string[] texts = { "m_RecordingText", "m_DateText", "m_DurationText", "m_ModelText", "m_ScneryText", "m_PilotText" };
			foreach (string text in texts)
				Set(item, text, Make<Text>(text, item.transform));
			var flight = new weldetro.json.flightfileinfo { filename = "hover.rec", title = "Hover", date = "2026-12-14", duration = "01:30", modelName = "Heli", sceneryName = "Field", pilotName = "Pilot" };

			item.Setup(flight);
			Assert.Equal(new[] { "Hover", "2026-12-14", "01:30", "Heli", "Field", "Pilot" }, item.GetComponentsInChildren<Text>().Select(t => t.text));
			item.OnClick();
			Assert.Same(flight, app.selectedFlightfileinfo);
			app.selectedFlightfileinfo = null;
			Destroy(item);
		}

		static NameInputPair NameInput(Transform parent, string name)
		{
			NameInputPair pair = Make<NameInputPair>(name, parent);
			pair.m_Label = Make<Text>("Label", pair.transform);
			pair.m_InputField = Make<InputField>("Input", pair.transform);
			return pair;
		}

		// The online menu with its name fields, players slider and session list, as its scene holds it;
		// shown, it connects to the lobby.
		static OnlineMenu Online(GameObject holder)
		{
			OnlineMenuSessionItem row = Make<OnlineMenuSessionItem>("Session", holder.transform);
			foreach (string text in new[] { "m_NameText", "m_SceneryText", "m_PlayersText", "m_LatencyText" })
				Set(row, text, Make<Text>(text, row.transform));
			OnlineMenu menu = Panel<OnlineMenu>(m =>
			{
				foreach (string pair in new[] { "m_SessionNameText", "m_PlayerNameText", "m_RacePlayerNameText", "m_JoinPlayerNameText" })
					Set(m, pair, NameInput(m.transform, pair));
				m.m_NumberOfPlayersSlider = MakeSlider(2, 16);
				m.m_FreeFlyButton = Make<Button>("FreeFly", m.transform);
				m.m_RaceButton = Make<Button>("Race", m.transform);
				m.m_Content = Make<RectTransform>("Content", m.transform).gameObject;
				m.m_SessionPrefab = row.gameObject;
			});
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.isLobbyReady && MultiplayerConnector.insideLobby, 60));
			return menu;
		}

		// A session hosted from the online menu, once its room is open.
		static OnlineMenu Host(GameObject holder)
		{
			Scenery(17, "Field");
			OnlineMenu menu = Online(holder);
			menu.ClickCreateSession();
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			return menu;
		}

		// Leaves the session from the in-flight controls until the connection is closed, then destroys what the test made.
		static void Leave(params UnityEngine.Object[] made)
		{
			MultiplayControl control = Make<MultiplayControl>("MultiplayControl");
			control.LeaveSession();
			Assert.True(Booted.RunUntil(() => !MultiplayerConnector.inRoom && !MultiplayerConnector.isConnected, 60));
			Destroy(made.Append(control).ToArray());
		}

		// Job 36: the online menu connects; a hosted session opens its room once its scenery is loaded;
		// another player joins and is kicked; spectate and fly again; leave.
		[Fact]
		public void OnlineSessionIsHostedSpectatedAndLeft()
		{
			ApplicationManager app = Booted.app;
			Scenery(17, "Field");
			GameObject holder = Holder();
			OnlineMenu menu = Online(holder);
			Assert.Equal("My Session", menu.m_SessionNameText.valueText);

			menu.m_SessionNameText.valueText = "Evening hover";
			menu.m_NumberOfPlayersSlider.slider.value = 8;
			menu.ClickCreateSession();
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			Assert.True(MultiplayerConnector.isHost);
			Assert.Equal("Evening hover", MultiplayerConnector.getSessionInfo(PhotonNetwork.room).name);
			Assert.Equal(8, PhotonNetwork.room.MaxPlayers);
			Assert.Equal("Evening hover", DatabaseManager.instance.GetSetting("sessionName", ""));

			PhotonPlayer guest = PhotonNetwork.ConnectRemotePlayer("Guest", PhotonNetwork.room.Name, null);
			Assert.Contains(guest, PhotonNetwork.playerList);
			app.HandleEventCallback(Util.hashInt("kickPlayer"), new PluginEvent { arg1 = "{\"user_id\":\"" + guest.ID + "\"}" });
			Assert.DoesNotContain(guest, PhotonNetwork.playerList);

			MultiplayControl control = Make<MultiplayControl>("MultiplayControl");
			control.SpectateSession();
			Assert.True(app.enableSpectatorMode);
			control.JoinSession();
			Assert.False(app.enableSpectatorMode);
			control.LeaveSession();
			Assert.True(Booted.RunUntil(() => !MultiplayerConnector.inRoom && !MultiplayerConnector.isConnected, 60));
			Assert.False(app.isOnline);
			Destroy(menu, control, holder);
		}

		// Job 36: a session another player opened is listed in the online menu and joined from it.
		[Fact]
		public void AnotherPlayersSessionIsListedAndJoined()
		{
			ApplicationManager app = Booted.app;
			Scenery(17, "Field");
			GameObject holder = Holder();
			OnlineMenu menu = Online(holder);
			var props = new ExitGames.Client.Photon.Hashtable { { "id", "host-room" }, { "type", "free" }, { "name", "Host's field" }, { "scenery", "Field" }, { "sceneryId", 17 }, { "canJoin", true } };
			PhotonPlayer host = PhotonNetwork.ConnectRemotePlayer("Host", "host-room",
				new RoomOptions { MaxPlayers = 4, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "id", "type", "name", "scenery", "sceneryId", "canJoin" } });

			Assert.True(Booted.RunUntil(() => menu.m_Content.GetComponentsInChildren<OnlineMenuSessionItem>().Length == 1, 400));
			OnlineMenuSessionItem row = menu.m_Content.GetComponentInChildren<OnlineMenuSessionItem>();
			Assert.Equal(("Host's field", "Field", "1"), (row.m_NameText.text, row.m_SceneryText.text, row.m_PlayersText.text));
			row.ClickSession();
			menu.ClickJoinSession();
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 600));
			Assert.Equal("host-room", PhotonNetwork.room.Name);
			Assert.False(MultiplayerConnector.isHost);
			Assert.Equal(new[] { host, PhotonNetwork.player }, PhotonNetwork.playerList);
			Leave(menu, holder);
		}

		// Job 37: in a hosted session the boot's chat dialog opens and connects under the player's name; a line typed in
		// it reaches another player's chat window through the chat server; a line the core sends (sendChatData) goes out
		// through the network manager in the room's channel; the chat handler, started when the room was joined, gets
		// the other player's line there.
		[Fact]
		public void ChatLineTypedInTheDialogReachesOtherPlayers()
		{
			ApplicationManager app = Booted.app;
			string name = app.playerName;
			app.playerName = "Pilot";
			GameObject holder = Holder();
			ChatDialog dialog = UIManager.instance.chat;
			Assert.Same(app.chat, dialog.chat);
			dialog.chat.Reset(); // leaving an earlier session marks the chat UI unconnected but keeps its client connected
			InputField input = dialog.chatUI.inputField;
			Text lines = dialog.chatUI.messagesText;
			OnlineMenu menu = Host(holder);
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
			other.chatClient.PublishMessage(ChatHandler.Instance.RoomChannelName, "Hi there");
			FrameLoop.Step();
			Assert.Equal("Hi there", ChatHandler.Instance.GetMessages().Last());

			other.Reset();
			Leave(menu, other, holder);
			Assert.False(ChatHandler.Instance.Client.CanChat);
			dialog.chat.Reset();
			dialog.dialog.Hide();
			lines.text = "";
			app.playerName = name;
		}

		// Job 38: a remote player's model set-up reaches its copy here through the event handler: the posted
		// model data turns its rotor and the controller data names it; data stamped with another view is not taken.
		[Fact]
		public void RemotePlayersModelDataReachesItsCopy()
		{
			ApplicationManager app = Booted.app;
			GameObject holder = Holder();
			OnlineMenu menu = Host(holder);
			PhotonPlayer guest = PhotonNetwork.ConnectRemotePlayer("Guest", PhotonNetwork.room.Name, null);

			// The guest's model as its network instantiation arrives: the controller on the guest's view, its avatar with a rotor.
			FieldInfo prefab = typeof(ApplicationManager).GetField("m_ModelControllerPrefab", BindingFlags.Instance | BindingFlags.NonPublic);
			ModelController copy = UnityEngine.Object.Instantiate((GameObject)prefab.GetValue(app)).GetComponent<ModelController>();
			copy.photonView = copy.gameObject.AddComponent<PhotonView>();
			copy.photonView.viewID = guest.ID * 1000 + 1;
			copy.modelControllerView = copy.gameObject.AddComponent<ModelControllerView>();
			Model model = Make<Model>("Avatar", copy.transform);
			model.modelController = copy;
			RotorComponent rotor = new RotorComponent { hashName = Util.hashInt("MainRotor") };
			model.rotors = new[] { rotor };
			model.mufflers = new MufflerComponent[0];
			copy.modelAvatar = model;

			var data = new weldetro.json.model_network_data { viewId = copy.photonView.viewID };
			data.rotors.Add(new weldetro.json.rotor_network_data { hashName = rotor.hashName, rpm = 1500 });
			PhotonNetwork.RaiseEventFrom(guest, 5, JsonUtility.ToJson(data));
			data.viewId++;
			data.rotors[0].rpm = 900;
			PhotonNetwork.RaiseEventFrom(guest, 5, JsonUtility.ToJson(data));
			var ctrl = new weldetro.json.model_ctrl_network_data { viewId = copy.photonView.viewID, multiplayerName = "Guest" };
			PhotonNetwork.RaiseEventFrom(guest, 6, JsonUtility.ToJson(ctrl));
			FrameLoop.Step();
			Assert.Equal(1500f, rotor.rpm);
			Assert.Equal("Guest", copy.playerName);
			Leave(menu, copy, holder);
		}
	}
}
