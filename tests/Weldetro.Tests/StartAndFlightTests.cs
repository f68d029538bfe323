using NativeCore;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using weldetro;
using Xunit;
using AppState = WeldetroTypes.ApplicationState;

namespace Weldetro.Tests
{
	// Jobs 1-9: start-up, navigation, flight. Each test leaves the program to be started afresh for the next.
	public class StartAndFlightTests : System.IDisposable
	{
		public StartAndFlightTests() { Booted.For(GetType()); }

		public void Dispose()
		{
			FrameLoop.Reset();
		}

		// A user's model and the default scenery (17) with their resource map rows, as the databases hold them.
		static void AddModelAndScenery(DatabaseManager db)
		{
			db.ExecuteQuery("DELETE FROM configured_models WHERE id = 900");
			db.ExecuteQuery("DELETE FROM refdb.resourcemap WHERE name IN ('TestHeli', 'Test Field')");
			db.ExecuteQuery("DELETE FROM refdb.scenery WHERE id = 17");
			db.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, resource_name, ref_model_row_id) VALUES (900, 217, 1, 2, 'Test Heli', 'Models/TestHeli.fbx', 900)");
			db.ExecuteQuery("INSERT INTO refdb.resourcemap (name, prefab, resourcetype) VALUES ('TestHeli', 'TestHeli', 'model'), ('Test Field', 'Field', 'scenery')");
			db.ExecuteQuery("INSERT INTO refdb.scenery (id, name) VALUES (17, 'Test Field')");
			db.SetStateValue("model_id", "900");
		}

		// A model as its prefab comes: parts built from its configuration (Model.SetupComponentsFromDB, run when the
		// prefab is made), no wheels, a reference set-up flown by the core.
		static Model NewModel(int id)
		{
			Model model = new GameObject("TestHeli").AddComponent<Model>();
			model.modelId = id;
			model.SetupComponentsFromDB();
			model.wheels = new ModelWheel[0];
			model.referenceModelSetupData = ScriptableObject.CreateInstance<ModelSetupData>();
			return model;
		}

		static T Field<T>(object target, string name)
		{
			return (T)Boot.Field(target, name).GetValue(target);
		}

		static bool Loaded(ApplicationManager app, AppState state)
		{
			return app.applicationState == state && LoadingManager.instance.loadingState == LoadingManager.LoadingState.None
				&& LoadingManager.instance.sceneLoadingState == LoadingManager.SceneLoadingState.None && app.isSceneReady;
		}

		// From the start menu (or the other of the two) into the workbench or the current scenery, until loaded.
		internal static void GoTo(ApplicationManager app, AppState state)
		{
			AddModelAndScenery(DatabaseManager.instance);
			if (state == AppState.WELDETRO_STATE_WORK_BENCH)
				app.ClickStartMenuWorkshop();
			else
				app.ClickStartMenuCurrentScene();
			Assert.True(Booted.RunUntil(() => Loaded(app, state), 1200));
		}

		// Job 1: start the simulator.
		[Fact]
		public void StartReachesStartMenuWithDatabaseAtLastLevelAndTransmitterLoaded()
		{
			FrameLoop.Reset();
			ApplicationManager app = Booted.app;
			Assert.Equal(AppState.WELDETRO_STATE_START_MENU, app.applicationState);
			Assert.Equal((int)AppState.WELDETRO_STATE_START_MENU, Core.applicationState);
			Assert.Equal("19", DatabaseManager.instance.GetStateValue("dblevel"));
			Assert.Equal("40", DatabaseManager.instance.GetSetting("temperatureOffset", ""));
			Assert.Equal("true", DatabaseManager.instance.GetSetting("directinput", ""));
			Assert.Equal("Default", Transmitter.instance.currentProfile.name);
			Assert.NotNull(app.modelController);
			Assert.Equal(UIStateManager.State.Home, UIStateManager.instance.state);
			Assert.Equal(UIStateManager.HomeState.HomeMenu, UIStateManager.instance.homeState);
		}

		// Job 2: go to the workbench, fly the current scenery, back to the main menu.
		[Fact]
		public void WorkbenchThenCurrentSceneryThenMainMenu()
		{
			ApplicationManager app = Booted.app;
			string readyScene = null;
			UnityAction<Scene, LoadSceneMode> onReady = (scene, mode) => readyScene = scene.name;
			ApplicationManager.sceneReady += onReady;
			try
			{
				GoTo(app, AppState.WELDETRO_STATE_WORK_BENCH);
			}
			finally
			{
				ApplicationManager.sceneReady -= onReady;
			}
			Assert.Equal("Workbench_Room", SceneManager.GetActiveScene().name);
			Assert.Equal("Workbench_Room", readyScene);
			Assert.Equal("TestHeli", app.modelController.modelPrefabName);
			Assert.Equal(900, app.modelConfigId);
			Assert.Equal((int)Model.ModelStates.MODEL_STATE_WORKBENCH, CoreWorld.model.modelState);

			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Assert.Equal("Field", SceneManager.GetActiveScene().name);
			Assert.Equal("Field", app.currentLevel);
			Assert.Equal(Model.ModelStates.MODEL_STATE_FLIGHT, app.modelController.modelState);

			app.ClickGotoMainMenu();
			Assert.Equal(UIStateManager.FlightState.HomeMenu, UIStateManager.instance.flightState);
			Assert.True(UIManager.instance.startMenu.dialog.visible);
		}

		// Job 3: reset the model (Space) and keyboard hotkeys.
		[Fact]
		public void SpaceResetsTheModelAndWSwitchesFlightToWorkbench()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Model model = NewModel(903);
			app.modelController.modelAvatar = model;
			int resets = 0;
			UnityAction<int> onReset = _ => resets++;
			ApplicationManager.modelReset += onReset;
			try
			{
				// The core has flown the model away from its start.
				CoreWorld.model.position = new WeldetroVec(5f, 5f, 5f);
				FrameLoop.PressKey(KeyCode.Space);
				FrameLoop.Step();
				Assert.Equal(1, resets);
				Assert.Equal(CoreWorld.startPosition, CoreWorld.model.position);
				Assert.Contains((int)KeyCode.Space, CoreWorld.keysDown);
			}
			finally
			{
				ApplicationManager.modelReset -= onReset;
				app.modelController.modelAvatar = null;
				Object.Destroy(model.gameObject);
			}

			DatabaseManager.instance.SetSetting("keyboard", "qwerty");
			FrameLoop.PressKey(KeyCode.W);
			Assert.True(Booted.RunUntil(() => Loaded(app, AppState.WELDETRO_STATE_WORK_BENCH), 1200));
			Assert.Equal("Workbench_Room", SceneManager.GetActiveScene().name);
		}

		// Job 4: quit. The program's own OnApplicationQuit (MultiplayerConnector) kills the process, so the frame
		// loop is not run into the quit: the test checks the teardown that comes before it.
		[Fact]
		public void ExitTearsDownTheCoreAndManagers()
		{
			ApplicationManager app = Booted.app;
			app.ClickStartMenuExit();
			FrameLoop.Step();
			Assert.True(app.isQuitting);
			Assert.False(Core.isCreated);
			Assert.False(Core.isLoaded);
			Assert.True(app.modelController == null);
			Assert.True(Transmitter.instance == null);
			Assert.True(UIManager.instance == null);
		}

		// Job 5: fly a model, every frame: the stick goes to the core, the core's pose comes back onto the model.
		[Fact]
		public void StickReachesTheCoreAndTheCorePoseMovesThePilot()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Model model = NewModel(901);
			app.modelController.modelAvatar = model;
			DatabaseManager.instance.SetSetting("adapter_mode", "usb");
			DatabaseManager.instance.SetSetting("selectedJoystick", "Test Tx");
			Rewired.Joystick stick = Rewired.ReInput.controllers.AddJoystick("Test Tx", 8, 4);
			try
			{
				stick.SetAxisRaw(2, 0.5f);
				Assert.True(Booted.RunUntil(() => app.weldetroState.playerInputState.rawAxes[2] > 0.49f, 120));
				Assert.Equal(0.5f, CoreWorld.inputState.playerInputState.axes[2], 4);

				// The core flies the model to (1, 2, 3) in its axes (z mirrored).
				CoreWorld.model.position = new WeldetroVec(1f, 2f, 3f);
				FrameLoop.Step();
				Assert.Equal(new Vector3(1f, 2f, -3f), app.pilotObject.transform.position);

				// A runaway pose from the core is not taken: the pilot stays where it was.
				CoreWorld.model.position = new WeldetroVec(1f, 200000f, 3f);
				FrameLoop.Step();
				Assert.Equal(new Vector3(1f, 2f, -3f), app.pilotObject.transform.position);
			}
			finally
			{
				Rewired.ReInput.controllers.RemoveJoystick(stick);
				app.modelController.modelAvatar = null;
				Object.Destroy(model.gameObject);
			}
		}

		// Job 6: build a model from its configuration: its configured parts, by class, become its components.
		[Fact]
		public void ConfiguredPartsBecomeTheModelsComponents()
		{
			_ = Booted.app;
			DatabaseManager db = DatabaseManager.instance;
			db.ExecuteQuery("DELETE FROM refdb.configured_models WHERE id BETWEEN 910 AND 913");
			db.ExecuteQuery("DELETE FROM refdb.attribs WHERE configured_model_id BETWEEN 910 AND 913");
			db.ExecuteQuery("INSERT INTO refdb.configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, scenenode) VALUES "
				+ "(910, 217, 100, 107, 'Test Heli', 'WBmodel', NULL, ''), (911, 910, 101, 102, 'Canopy', 'WBbodyshell', '5', 'canopy'), "
				+ "(912, 910, 103, 104, 'Boom', 'WBfuselage', '6', 'boom'), (913, 910, 105, 106, 'Old shell', 'WBbodyshell', '7', 'old')");
			db.ExecuteQuery("INSERT INTO refdb.attribs (title, value, configured_model_id, applied) VALUES "
				+ "('class', 'bodyshell', 911, 'true'), ('class', 'fuselage', 912, 'true'), ('class', 'bodyshell', 913, 'false')");
			Model model = new GameObject("TestHeli").AddComponent<Model>();
			model.modelId = 910;
			model.SetupComponentsFromDB();
			BodyShell[] shells = Field<BodyShell[]>(model, "m_BodyParts");
			Fuselage[] fuselages = Field<Fuselage[]>(model, "m_Fuselages");
			Assert.Single(shells);
			Assert.Single(fuselages);
			Assert.Same(model, shells[0].owner);
			Assert.Equal(Util.hashInt("Canopy"), shells[0].hashName);
			Assert.Equal(Util.hashInt("canopy"), shells[0].hashReference);
			Assert.Equal(Util.hashInt("boom"), fuselages[0].hashReference);
			Object.Destroy(model.gameObject);
		}

		// Job 7: scene objects as core physics bodies: a dynamic body follows the core, a kinematic one leads it.
		[Fact]
		public void DynamicBodyFollowsTheCoreAndKinematicBodyLeadsIt()
		{
			_ = Booted.app;
			GameObject crate = new GameObject("Crate");
			crate.SetActive(false);
			crate.transform.position = new Vector3(1f, 2f, 3f);
			crate.AddComponent<WeldetroSphereCollider>();
			WeldetroRigidBody dynamicBody = crate.AddComponent<WeldetroRigidBody>();
			dynamicBody.isStatic = false;
			GameObject door = new GameObject("Door");
			door.SetActive(false);
			door.AddComponent<WeldetroBoxCollider>();
			WeldetroRigidBody kinematicBody = door.AddComponent<WeldetroRigidBody>();
			kinematicBody.isKinematic = true;
			try
			{
				crate.SetActive(true);
				door.SetActive(true);
				FrameLoop.Step();
				Assert.Equal(new Vector3(1f, 2f, 3f), crate.transform.position);

				// The core moves the crate (its axes: z mirrored).
				CoreWorld.GetRigidBody(dynamicBody.id).data.position = new WeldetroVec(4f, 5f, 6f);
				door.transform.position = new Vector3(7f, 8f, 9f);
				FrameLoop.Step();
				Assert.Equal(new Vector3(4f, 5f, -6f), crate.transform.position);
				WeldetroVec doorInCore = CoreWorld.GetRigidBody(kinematicBody.id).data.position;
				Assert.Equal(new Vector3(7f, 8f, -9f), new Vector3(doorInCore.x, doorInCore.y, doorInCore.z));
			}
			finally
			{
				Object.Destroy(crate);
				Object.Destroy(door);
			}
		}

		// Job 8: drive a car: its wheels are found on the model, the core's engine rpm drives the nitro muffler in flight.
		[Fact]
		public void CarFindsItsWheelsAndCoreRpmDrivesTheMuffler()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Model car = NewModel(902);
			car.modelType = Model.ModelType.E_MODEL_TYPE_CAR;
			car.referenceModelSetupData.isNitro = true;
			foreach (string wheel in new[] { "WheelLeftFront", "WheelLeftRear", "WheelRightFront" })
				new GameObject(wheel).transform.SetParent(car.transform, false);
			FourWheeledVehicle vehicle = new FourWheeledVehicle();
			vehicle.owner = car;
			vehicle.Setup();
			vehicle.Init();
			car.fourWheeledVehicle = vehicle;
			car.modelController = app.modelController;
			app.modelController.modelAvatar = car;
			try
			{
				Assert.Equal(3, car.wheels.Length);
				Assert.Single(car.mufflers);
				WeldetroComponentData engine = new WeldetroComponentData();
				engine.hashName = Util.hashInt("FourWheeledVehicle");
				engine.rpm = 20000f;
				CoreWorld.components[engine.hashName] = engine;
				Assert.True(Booted.RunUntil(() => car.mufflers[0].throttlePos > 0f, 10));
				Assert.Equal(100000f, car.mufflers[0].throttlePos);
			}
			finally
			{
				CoreWorld.components.Remove(Util.hashInt("FourWheeledVehicle"));
				app.modelController.modelAvatar = null;
				Object.Destroy(car.gameObject);
			}
		}

		// Job 9: remote players' models: what the local player's view writes, a remote copy of the model reads back.
		[Fact]
		public void RemoteModelTakesTheStateTheLocalViewSends()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			ModelController local = app.modelController;
			ModelControllerView localView = local.gameObject.AddComponent<ModelControllerView>();
			ModelController remote = Object.Instantiate(local.gameObject).GetComponent<ModelController>();
			ModelControllerView remoteView = remote.GetComponent<ModelControllerView>();
			try
			{
				local.linearVelocity = new Vector3(1f, 2f, 3f);
				local.playerId = 7;
				PhotonStream sent = new PhotonStream(true, null);
				localView.OnPhotonSerializeView(sent, new PhotonMessageInfo());
				remoteView.OnPhotonSerializeView(new PhotonStream(false, sent.ToArray()), new PhotonMessageInfo());
				Assert.Equal(AppState.WELDETRO_STATE_FLIGHT, remote.applicationState);
				Assert.Equal(Model.ModelStates.MODEL_STATE_FLIGHT, remote.modelState);
				Assert.Equal(Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL, remote.modelFlightState);
				Assert.Equal(new Vector3(1f, 2f, 3f), remote.linearVelocity);
				Assert.Equal(7, remote.playerId);
			}
			finally
			{
				Object.Destroy(localView);
				Object.Destroy(remote.gameObject);
			}
		}

		// Rules of the start's database upgrade: a bad head speed stops it below the last level; a good one is split into
		// the ESC's three banks once, however often the upgrade runs, with the throttle curves written for the heli.
		[Fact]
		public void DatabaseUpgradeStopsOnBadHeadSpeedAndSplitsAGoodOneOnce()
		{
			_ = Booted.app;
			DatabaseManager db = DatabaseManager.instance;
			db.ExecuteQuery("DELETE FROM configured_models WHERE id IN (920, 921)");
			db.ExecuteQuery("DELETE FROM attribs WHERE configured_model_id = 921");
			db.ExecuteQuery("DELETE FROM virtual_tx WHERE model_id = 920");
			db.ExecuteQuery("INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id) VALUES "
				+ "(920, 217, 200, 203, 'Test Heli', 'WBmodel', NULL), (921, 920, 201, 202, 'ESC', 'WBesc', '44')");
			db.ExecuteQuery("INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES "
				+ "('class', 'esc', '44', 920, 921, 'true'), ('FlEqGovReqHeadRPM', 'fast', '44', 920, 921, 'true')");
			db.SetStateValue("dblevel", "16");
			db.UpdateDatabaseLevel();
			Assert.Equal("16", db.GetStateValue("dblevel"));
			Assert.Empty(db.ExecuteQuery("SELECT * FROM attribs WHERE configured_model_id = 921 AND title = 'escdata'").rows);

			db.ExecuteQuery("UPDATE attribs SET value = '2600' WHERE configured_model_id = 921 AND title = 'FlEqGovReqHeadRPM'");
			db.UpdateDatabaseLevel();
			db.SetStateValue("dblevel", "16");
			db.UpdateDatabaseLevel();
			Assert.Equal("19", db.GetStateValue("dblevel"));
			var esc = db.ExecuteQuery("SELECT value FROM attribs WHERE configured_model_id = 921 AND title = 'escdata'").rows;
			Assert.Single(esc);
			ESCData banks = JsonUtility.FromJson<ESCData>(esc[0].GetFieldValue("value"));
			Assert.Equal(new[] { 1300f, 1950f, 2600f }, new[] { banks.rpm1, banks.rpm2, banks.rpm3 });
			Assert.Equal(30, db.ExecuteQuery("SELECT * FROM virtual_tx WHERE model_id = 920").rows.Count);
			Assert.Equal("73", db.ExecuteQuery("SELECT value FROM virtual_tx WHERE model_id = 920 AND param = 'thrPointRpm12'").rows[0].GetFieldValue("value"));
		}
	}
}
