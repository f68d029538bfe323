using System.Collections.Generic;
using System.Reflection;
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

		// A model as its prefab comes: empty serialized arrays and lists (Unity's serializer leaves none null), parts
		// built from its configuration (Model.SetupComponentsFromDB, run when the prefab is made), a reference set-up.
		static Model NewModel(int id)
		{
			Model model = new GameObject("TestHeli").AddComponent<Model>();
			foreach (FieldInfo f in typeof(Model).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.GetValue(model) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
					f.SetValue(model, System.Activator.CreateInstance(f.FieldType, 0));
			model.modelId = id;
			model.SetupComponentsFromDB();
			model.referenceModelSetupData = ScriptableObject.CreateInstance<ModelSetupData>();
			return model;
		}

		// A part's state as the core hands it back: its local position (in the core's axes) and its speed.
		static void CorePart(string name, WeldetroVec localPosition, float rpm)
		{
			WeldetroComponentData part = new WeldetroComponentData();
			part.hashName = Util.hashInt(name);
			part.hasTransform = 1;
			part.localTransform.position = localPosition;
			part.localTransform.orientation = new WeldetroVec(0f, 0f, 0f, 1f);
			part.rpm = part.value5 = rpm;
			CoreWorld.components[part.hashName] = part;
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
			}

			DatabaseManager.instance.SetSetting("keyboard", "qwerty");
			FrameLoop.PressKey(KeyCode.W);
			Assert.True(Booted.RunUntil(() => Loaded(app, AppState.WELDETRO_STATE_WORK_BENCH), 1200));
			Assert.Equal("Workbench_Room", SceneManager.GetActiveScene().name);
		}

		// Job 4: quit: the core and the managers are torn down and the quit is let through (ApplicationManager's
		// OnApplicationQuit no longer cancels it). The frame loop is not run into the quit itself: the program's own
		// MultiplayerConnector.OnApplicationQuit kills the process, which would end the test host.
		[Fact]
		public void ExitTearsDownTheCoreAndManagersAndLetsTheQuitThrough()
		{
			ApplicationManager app = Booted.app;
			app.ClickStartMenuExit();
			FrameLoop.Step();
			Assert.True(app.isQuitting);
			Assert.False(Core.isCreated);
			Assert.True(app.modelController == null);
			Assert.True(Transmitter.instance == null);
			Assert.True(UIManager.instance == null);
			Assert.True(Field<bool>(app, "allowQuitting"));
		}

		// Job 5: fly a model, every frame: the stick goes to the core; the core's state poses the model and its moving
		// parts, and the HUD (shown with Q) shows the core's speed, step rate and head speed.
		[Fact]
		public void StickReachesTheCoreAndTheCoreStatePosesTheModelAndFillsTheHud()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			// The avatar as LoadingManager.LoadModel makes it from its prefab (asset bundles are not here), with its main
			// rotor from the model's objects.
			DatabaseManager db = DatabaseManager.instance;
			db.ExecuteQuery("INSERT INTO refdb.model_objects (id, model_id, class, ident) VALUES (9010, 901, 'rotor', 'MainRotor')");
			db.ExecuteQuery("INSERT INTO refdb.object_attributes (object_id, name, value) VALUES (9010, 'scenenode', 'MainRotor'), (9010, 'config_type', 'rotor')");
			Model model = NewModel(901);
			GameObject rotor = new GameObject("MainRotor");
			rotor.transform.SetParent(model.transform, false);
			model.modelController = app.modelController;
			app.modelController.modelAvatar = model;
			model.transform.SetParent(app.modelController.modelGameObject.transform, false);
			model.InitialiseModel();
			db.SetSetting("adapter_mode", "usb");
			db.SetSetting("selectedJoystick", "Test Tx");
			Rewired.Joystick stick = Rewired.ReInput.controllers.AddJoystick("Test Tx", 8, 4);
			Hud hud = UIManager.instance.hud;
			try
			{
				stick.SetAxisRaw(2, 0.5f);
				Assert.True(Booted.RunUntil(() => app.weldetroState.playerInputState.rawAxes[2] > 0.49f, 120));
				Assert.Equal(0.5f, CoreWorld.inputState.playerInputState.axes[2], 4);

				// The core flies the model to (1, 2, 3) at 10 m/s and moves its main rotor, turning at 1500 rpm (its axes:
				// z mirrored).
				CoreWorld.model.position = new WeldetroVec(1f, 2f, 3f);
				CoreWorld.model.linearVelocity = new WeldetroVec(10f, 0f, 0f);
				CorePart("MainRotor", new WeldetroVec(0f, 0.5f, 0.25f), 1500f);
				app.speedUnits = ApplicationManager.ESpeedUnits.Mph;
				FrameLoop.PressKey(KeyCode.Q);
				Assert.True(Booted.RunUntil(() => hud.m_VelocityText.text == "22 mph", 30));
				Assert.Equal(new Vector3(1f, 2f, -3f), app.pilotObject.transform.position);
				Assert.Equal(new Vector3(0f, 0.5f, -0.25f), rotor.transform.localPosition);
				Assert.True(hud.dialog.visible);
				Assert.InRange(int.Parse(hud.m_PhysicsFpsText.text), 59, 60);
				Assert.Equal("1500", hud.m_RotorRPMText.text);
				Assert.Equal(1500f, Assert.Single(model.rotors).rpm);

				// A runaway pose from the core is not taken: the pilot stays where it was.
				CoreWorld.model.position = new WeldetroVec(1f, 200000f, 3f);
				FrameLoop.Step();
				Assert.Equal(new Vector3(1f, 2f, -3f), app.pilotObject.transform.position);
			}
			finally
			{
				Rewired.ReInput.controllers.RemoveJoystick(stick);
			}
		}

		// Job 6: build a model from its configuration: its configured parts, by class, become its components.
		[Fact]
		public void ConfiguredPartsBecomeTheModelsComponents()
		{
			_ = Booted.app;
			DatabaseManager db = DatabaseManager.instance;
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
		}

		// Job 7: scene objects as core physics bodies: the scenery's mesh colliders go to the core as its baked collision
		// files when the scenery loads; a dynamic body follows the core, a kinematic one leads it.
		[Fact]
		public void SceneryCollisionLoadsAndBodiesFollowOrLeadTheCore()
		{
			ApplicationManager app = Booted.app;
			GameObject rock = new GameObject("Rock", typeof(MeshFilter), typeof(MeshCollider));
			rock.GetComponent<MeshFilter>().sharedMesh = new Mesh();
			rock.transform.position = new Vector3(5f, 0f, 6f);
			Object.DontDestroyOnLoad(rock);
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			CoreWorld.CollisionMesh collision = Assert.Single(CoreWorld.collisionMeshes.Values);
			Assert.Equal("../../media/collision/Field/Rock.collisionmesh", collision.file);
			Assert.True(collision.isBuilt);
			Assert.Equal((5f, 0f, 6f), (collision.transform[0].x, collision.transform[0].y, collision.transform[0].z));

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

		// Job 8: drive a car: its wheels are found on the model and posed by the core; the core's engine rpm drives the
		// nitro muffler in flight.
		[Fact]
		public void CarWheelsAndMufflerFollowTheCore()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Model car = NewModel(902);
			car.modelType = Model.ModelType.E_MODEL_TYPE_CAR;
			car.referenceModelSetupData.isNitro = true;
			foreach (string name in new[] { "WheelLeftFront", "WheelLeftRear", "WheelRightFront" })
				new GameObject(name).transform.SetParent(car.transform, false);
			// The car's parts as the prefab's set-up makes them (Model.Setup, in the editor).
			FourWheeledVehicle vehicle = new FourWheeledVehicle();
			vehicle.owner = car;
			vehicle.Setup();
			foreach (ModelWheel w in car.wheels)
			{
				w.owner = car;
				w.Setup();
			}
			vehicle.Init();
			car.fourWheeledVehicle = vehicle;
			car.modelController = app.modelController;
			app.modelController.modelAvatar = car;
			Assert.Equal(3, car.wheels.Length);
			Assert.Single(car.mufflers);
			CorePart("FourWheeledVehicle", WeldetroVec.zero, 20000f);
			CorePart("WheelLeftFront", new WeldetroVec(0.3f, 0f, 0.5f), 0f);
			Assert.True(Booted.RunUntil(() => car.mufflers[0].throttlePos > 0f, 10));
			Assert.Equal(100000f, car.mufflers[0].throttlePos);
			Assert.Equal(new Vector3(0.3f, 0f, -0.5f), car.wheels[0].wheelGameObject.transform.localPosition);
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

		// Reset of a plane flown by Unity's own physics (not the core): it is put 5 m above its start, at rest; the core's
		// model is left where it is.
		[Fact]
		public void ResetOfAUnityPhysicsPlaneLiftsItAboveTheStartAndLeavesTheCore()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Model plane = NewModel(904);
			plane.referenceModelSetupData.physicsType = Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP;
			app.modelController.modelAvatar = plane;
			Rigidbody body = app.modelController.gameObject.AddComponent<Rigidbody>();
			body.velocity = new Vector3(0f, -20f, 0f);
			CoreWorld.model.position = new WeldetroVec(5f, 5f, 5f);
			FrameLoop.PressKey(KeyCode.Space);
			FrameLoop.Step();
			Assert.Equal(app.modelStartPosition + Vector3.up * 5f, app.modelController.transform.position);
			Assert.Equal(Vector3.zero, body.velocity);
			Assert.Equal(new WeldetroVec(5f, 5f, 5f), CoreWorld.model.position);
		}

		// Hotkeys: W switches between flight and workbench only on a qwerty keyboard, Z on azerty; while the keyboard
		// is locked (a text field holds it) no hotkey acts and no key reaches the core; unlocked, Z on azerty goes to
		// the workbench.
		[Fact]
		public void HotkeysFollowTheKeyboardLayoutAndTheKeyboardLock()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			DatabaseManager.instance.SetSetting("keyboard", "azerty");
			FrameLoop.PressKey(KeyCode.W);
			Booted.RunUntil(() => false, 3);
			Assert.Equal(AppState.WELDETRO_STATE_FLIGHT, app.applicationState);

			app.keyboardLockInputRefCount = 1;
			FrameLoop.PressKey(KeyCode.Z);
			FrameLoop.Step();
			Assert.DoesNotContain((int)KeyCode.Z, CoreWorld.keysDown);
			Booted.RunUntil(() => false, 3);
			Assert.Equal(AppState.WELDETRO_STATE_FLIGHT, app.applicationState);

			app.keyboardLockInputRefCount = 0;
			FrameLoop.PressKey(KeyCode.Z);
			Assert.True(Booted.RunUntil(() => Loaded(app, AppState.WELDETRO_STATE_WORK_BENCH), 1200));
			Assert.Equal("Workbench_Room", SceneManager.GetActiveScene().name);
		}

		// Interpolation of remote models: a pose that is not finite goes out as the origin and no turn; received poses
		// are buffered newest first.
		[Fact]
		public void NonFinitePoseIsSentAsOriginAndReceivedPosesAreBufferedNewestFirst()
		{
			ModelController local = Object.Instantiate(Booted.app.modelController.gameObject).GetComponent<ModelController>();
			ModelInterpolation sender = local.gameObject.AddComponent<ModelInterpolation>();
			ModelInterpolation receiver = new GameObject("Remote").AddComponent<ModelInterpolation>();
			sender.m_ModelController = local;
			local.transform.localPosition = new Vector3(1f, 2f, 3f);
			local.linearVelocity = new Vector3(4f, 0f, 0f);
			receiver.OnPhotonSerializeView(Send(sender), new PhotonMessageInfo());
			local.transform.localPosition = new Vector3(float.NaN, 2f, 3f);
			local.linearVelocity = new Vector3(float.PositiveInfinity, 0f, 0f);
			receiver.OnPhotonSerializeView(Send(sender), new PhotonMessageInfo());
			Assert.Equal(2, receiver.m_TimestampCount);
			Assert.Equal((Vector3.zero, Quaternion.identity, Vector3.zero), (receiver.m_BufferedState[0].pos, receiver.m_BufferedState[0].rot, receiver.m_BufferedState[0].vel));
			Assert.Equal((new Vector3(1f, 2f, 3f), new Vector3(4f, 0f, 0f)), (receiver.m_BufferedState[1].pos, receiver.m_BufferedState[1].vel));
		}

		static PhotonStream Send(ModelInterpolation sender)
		{
			PhotonStream sent = new PhotonStream(true, null);
			sender.OnPhotonSerializeView(sent, new PhotonMessageInfo());
			return new PhotonStream(false, sent.ToArray());
		}

		// Rules of the start's database upgrade: a bad head speed stops it below the last level; a good one is split into
		// the ESC's three banks once, however often the upgrade runs, with the throttle curves written for the heli.
		[Fact]
		public void DatabaseUpgradeStopsOnBadHeadSpeedAndSplitsAGoodOneOnce()
		{
			_ = Booted.app;
			DatabaseManager db = DatabaseManager.instance;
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
