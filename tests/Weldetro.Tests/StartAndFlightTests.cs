using System.Linq;
using NativeCore;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using weldetro;
using Xunit;
using AppState = WeldetroTypes.ApplicationState;

namespace Weldetro.Tests
{
	// Start-up, navigation, flight. Each test leaves the program to be started afresh for the next.
	public class StartAndFlightTests : System.IDisposable
	{
		public StartAndFlightTests() { Booted.For(GetType()); }

		// A session a test hosted ends with it (the game server outlives the boot).
		public void Dispose()
		{
			PhotonNetwork.Disconnect();
			FrameLoop.Reset();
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

		// The shipped Heli's reference id, from its set-up asset.
		static int Heli { get { return Resources.Load<ModelSetupData>("data/Model/Heli").referenceId; } }

		// From the start menu, with a shipped model picked in the hangar (by name: the Heli unless given), or
		// from the other of the two (its pause menu, Escape), into the workbench or the current scenery (the default,
		// Field), until loaded.
		internal static void GoTo(ApplicationManager app, AppState state, string model = "Heli")
		{
			bool workbench = state == AppState.WELDETRO_STATE_WORK_BENCH;
			if (app.applicationState == AppState.WELDETRO_STATE_START_MENU)
				Booted.PickModel(model, null, workbench);
			else
				Booted.StartMenu(workbench ? "Workshop" : "CurrentScene");
			Assert.True(Booted.RunUntil(() => Booted.Loaded(state), 1200));
		}

		// Start the simulator.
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
			// The player's controller is made with the default model's prefab.
			Assert.Equal(Heli, app.modelController.modelAvatar.modelReferenceId);
			Assert.Equal(UIStateManager.State.Home, UIStateManager.instance.state);
			Assert.Equal(UIStateManager.HomeState.HomeMenu, UIStateManager.instance.homeState);
			// A first run gives the pilot the default model: a copy of the Heli is the current model.
			string current = DatabaseManager.instance.GetStateValue("model_id");
			Assert.Equal(Heli, int.Parse(Booted.Value("SELECT ref_model_row_id FROM configured_models WHERE id = $0", current)));
		}

		// Go to the workbench, fly the current scenery, back to the main menu; on a first run, fly.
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
			Assert.Equal("Heli", app.modelController.modelPrefabName);
			Assert.Equal(Heli, app.modelReferenceId);
			Assert.Equal(Heli, app.modelController.modelAvatar.modelReferenceId);
			Assert.Equal((int)Model.ModelStates.MODEL_STATE_WORKBENCH, CoreWorld.model.modelState);

			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Assert.Equal("Field", SceneManager.GetActiveScene().name);
			Assert.Equal("Field", app.currentLevel);
			Assert.Equal(Model.ModelStates.MODEL_STATE_FLIGHT, app.modelController.modelState);
			Assert.Equal(CameraManager.instance.currentCamera, Camera.main);
			// The scenery manager's scene-loaded handler, run after the application's, went through to the flight's scenery.
			Assert.Equal(17, SceneryManager.instance.gameStateSceneId);

			Booted.QuickMenu("Home");
			Assert.Equal(UIStateManager.FlightState.HomeMenu, UIStateManager.instance.flightState);
			Assert.True(UIManager.instance.startMenu.dialog.visible);

			// A new install: Fly from the start menu flies the default model; the core got its physics set-up (the
			// Resources prefab's ModelPhysicsSetup).
			FrameLoop.Reset();
			app = Booted.app;
			Booted.StartMenu("CurrentScene");
			Assert.True(Booted.RunUntil(() => Booted.Loaded(AppState.WELDETRO_STATE_FLIGHT), 1200));
			Assert.Equal(Heli, app.modelController.modelAvatar.modelReferenceId);
			Assert.Equal((int)Model.ModelType.E_MODEL_TYPE_HELICOPTER, JsonUtility.FromJson<weldetro.json.model_physics_setup_data>(CoreWorld.modelSetupData).flightData.modelType);
		}

		// Reset the model (Space) and keyboard hotkeys.
		[Fact]
		public void SpaceResetsTheModelAndWSwitchesFlightToWorkbench()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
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

			// Keys 1 to 3 pick a head speed: its function goes to the core as on, the others as off, and the core's
			// switch indicators show it.
			FrameLoop.PressKey(KeyCode.Alpha1);
			Assert.True(Booted.RunUntil(() => CoreWorld.switchIndicators.rpm1 == 1, 30));
			FrameLoop.PressKey(KeyCode.Alpha2);
			Assert.True(Booted.RunUntil(() => CoreWorld.switchIndicators.rpm2 == 1, 30));
			Assert.Equal((0, 0), (CoreWorld.switchIndicators.rpm1, CoreWorld.switchIndicators.rpm3));

			DatabaseManager.instance.SetSetting("keyboard", "qwerty");
			// The HUD, shown (Q) when the flight is left, is stored as shown for the next flight.
			FrameLoop.PressKey(KeyCode.Q);
			Assert.True(Booted.RunUntil(() => UIManager.instance.hud.dialog.visible, 30));
			FrameLoop.PressKey(KeyCode.W);
			Assert.True(Booted.RunUntil(() => Booted.Loaded(AppState.WELDETRO_STATE_WORK_BENCH), 1200));
			Assert.Equal("Workbench_Room", SceneManager.GetActiveScene().name);
			Assert.Contains("\"bHudVisible\":true", DatabaseManager.instance.GetSetting("ui_visibility_state", ""));
		}

		// Ctrl+Shift+D switches the debug lines and shows the debug menu.
		[Fact]
		public void CtrlShiftDTogglesTheDebugLinesAndMenu()
		{
			_ = Booted.app;
			bool lines = GLDebug.instance.displayLines;
			FrameLoop.PressKey(KeyCode.LeftControl);
			FrameLoop.PressKey(KeyCode.LeftShift);
			FrameLoop.PressKey(KeyCode.D);
			FrameLoop.Step();
			Assert.Equal(!lines, GLDebug.instance.displayLines);
			Assert.True(UIStateManager.instance.m_DebugMenu.activeInHierarchy);
		}

		// The mouse's move is read in the frame it is made (the cameras' orbits read it each frame), also in a frame with no
		// physics step.
		[Fact]
		public void MouseMoveIsReadInTheFrameItIsMade()
		{
			ApplicationManager app = Booted.app;
			Time.fixedDeltaTime = 1f;
			FrameLoop.MoveMouse(Input.mousePosition + new Vector3(96f, 0f, 0f));
			FrameLoop.Step();
			Assert.Equal(96f / Screen.width, app.mouseDelta.x);
		}

		// Quit: the core and the managers are torn down and the quit is let through (ApplicationManager's
		// OnApplicationQuit no longer cancels it). The frame loop is not run into the quit itself: the program's own
		// MultiplayerConnector.OnApplicationQuit kills the process, which would end the test host.
		[Fact]
		public void ExitTearsDownTheCoreAndManagersAndLetsTheQuitThrough()
		{
			ApplicationManager app = Booted.app;
			Booted.StartMenu("Exit");
			FrameLoop.Step();
			Assert.True(app.isQuitting);
			Assert.False(Core.isCreated);
			Assert.True(app.modelController == null);
			Assert.True(Transmitter.instance == null);
			Assert.True(UIManager.instance == null);
			Assert.True(Booted.Get<bool>(app, "allowQuitting"));
		}

		// Fly a model, every frame: on a new install's first run, the set-up wizard finished with the transmitter plugged
		// in, the stick goes to the core; the core's state poses the loaded model and its turning parts, and the HUD (shown
		// with Q) shows the core's speed, step and input rates and head speed; a drone flown plays its sound.
		[Fact]
		public void StickReachesTheCoreAndTheCoreStatePosesTheModelAndFillsTheHud()
		{
			ApplicationManager app = Booted.app;
			Rewired.Joystick stick = Rewired.ReInput.controllers.AddJoystick("Test Tx", 8, 4);
			Hud hud = UIManager.instance.hud;
			try
			{
				SetupWizardDialog wizard = UIManager.instance.setupWizard;
				FrameLoop.Step();
				Booted.Click(wizard, "Buttons/First/Next");
				FrameLoop.Step();
				UnityEngine.UI.Dropdown devices = wizard.transform.Find("Transmitter/Devices").GetComponent<UnityEngine.UI.Dropdown>();
				devices.value = devices.options.FindIndex(o => o.text == "Test Tx");
				Booted.Click(wizard, "Buttons/Last/Finish");
				GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
				stick.SetAxisRaw(2, 0.5f);
				Assert.True(Booted.RunUntil(() => app.weldetroState.playerInputState.rawAxes[2] > 0.49f, 120));
				Assert.Equal(0.5f, CoreWorld.inputState.playerInputState.axes[2], 4);
				// The map a new install ships is the core's: the elevator channel (3) on axis 2.
				Assert.Equal(2, app.weldetroState.playerInputState.map[2]);
				Assert.Equal(0.5f, app.weldetroState.playerInputState.functions[2], 4);

				// The core flies the model to (1, 2, 3) at 10 m/s with its head at 1500 rpm and its head and tail rotor
				// moved (its axes: z mirrored).
				CoreWorld.model.position = new WeldetroVec(1f, 2f, 3f);
				CoreWorld.model.linearVelocity = new WeldetroVec(10f, 0f, 0f);
				CorePart("MainRotor", WeldetroVec.zero, 1500f);
				CorePart("RotatingGraphics", new WeldetroVec(0f, 0.2f, 0f), 0f);
				CorePart("TailRotor", new WeldetroVec(0f, 0.1f, 0.9f), 0f);
				app.speedUnits = ApplicationManager.ESpeedUnits.Mph;
				FrameLoop.PressKey(KeyCode.Q);
				Assert.True(Booted.RunUntil(() => hud.m_VelocityText.text == "22 mph", 30));
				Assert.Equal(new Vector3(1f, 2f, -3f), app.pilotObject.transform.position);
				Assert.Equal(new Vector3(1f, 2f, -3f), app.modelController.modelAvatar.transform.position);
				Assert.True(hud.dialog.visible);
				Assert.InRange(int.Parse(hud.m_PhysicsFpsText.text), 59, 60);
				Assert.InRange(int.Parse(Booted.Get<UnityEngine.UI.Text>(hud, "m_ControlsFpsText").text), 59, 60);
				Assert.Equal("1500", hud.m_RotorRPMText.text);
				Transform heli = app.modelController.modelAvatar.transform;
				Assert.Equal((new Vector3(0f, 0.2f, 0f), new Vector3(0f, 0.1f, -0.9f)), (heli.Find("RotatingGraphics").localPosition, heli.Find("TailRotor").localPosition));
				// The main rotor's sound plays from its head.
				WeldetroSoundEmitter rotorSound = Assert.Single(app.modelController.modelAvatar.rotors).soundEvent;
				Assert.True(rotorSound.IsPlaying() && rotorSound.gameObject == heli.Find("RotatingGraphics").gameObject);
				// The core hears the model from the view: the listener (the camera rig's) faces the model that the
				// pilot's eye follows.
				Assert.True(Booted.RunUntil(() => Vector3.Dot(new Vector3(CoreWorld.inputState.audioListenerState.forward.x, CoreWorld.inputState.audioListenerState.forward.y,
					CoreWorld.inputState.audioListenerState.forward.z), new Vector3(1f, 2f, -3f).normalized) > 0.999f, 300));

				// A runaway pose from the core is not taken: the pilot stays where it was.
				CoreWorld.model.position = new WeldetroVec(1f, 200000f, 3f);
				FrameLoop.Step();
				Assert.Equal(new Vector3(1f, 2f, -3f), app.pilotObject.transform.position);

				// The shipped drone, flown from the hangar: its multirotor controller plays its sound.
				Booted.PickModel("Drone", null, false);
				Assert.True(Booted.RunUntil(() => app.modelController.modelAvatar.modelSoundEvent.IsPlaying(), 10));
			}
			finally
			{
				Rewired.ReInput.controllers.RemoveJoystick(stick);
			}
		}

		// Build a model from its configuration: the shipped Heli's configured parts, by class, become the
		// components of the model the workbench loads.
		[Fact]
		public void ConfiguredPartsBecomeTheModelsComponents()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_WORK_BENCH);
			Model model = app.modelController.modelAvatar;
			DefaultModelComponent servo = Assert.Single(Booted.Get<DefaultModelComponent[]>(model, "m_Servos"));
			Assert.Same(model, servo.owner);
			Assert.Equal(Util.hashInt("Servo"), servo.hashReference);
			Assert.Equal(new[] { "Battery", "Boom", "Canopy", "Governor", "Gyro", "Main Blades", "MainRotor", "Motor Mount", "Pinion 13T", "PitchGauge",
				"Servo", "Servo Horn", "Weight" }, model.GetComponents().ConvertAll(c => c.name).OrderBy(n => n));
			Assert.Equal(RotorComponent.ERotorType.EROTOR_TYPE_MAIN, Assert.Single(model.rotors).rotorType);
		}

		// Scene objects as core physics bodies: the scenery's mesh colliders go to the core as its baked collision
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

			// A destroyed body leaves the core's world.
			Object.Destroy(crate);
			FrameLoop.Step();
			Assert.False(CoreWorld.rigidBodies.ContainsKey(dynamicBody.id));
			Assert.True(CoreWorld.rigidBodies.ContainsKey(kinematicBody.id));
		}

		// Drive a car: the shipped car, picked in the hangar, is loaded with its wheels, which the core poses; the
		// core flies it with the car's map (its steering, channel 2, stored on axis 5), and its engine rpm drives its nitro
		// muffler and its engine sound plays in flight.
		[Fact]
		public void CarWheelsAndMufflerFollowTheCore()
		{
			ApplicationManager app = Booted.app;
			DatabaseManager.instance.ExecuteQuery("UPDATE rx_map SET cmap = 5 WHERE type = 'car' AND value = 'Aileron'");
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT, "Car");
			Assert.True(Booted.RunUntil(() => app.weldetroState.playerInputState.map[1] == 5, 10));
			Model car = app.modelController.modelAvatar;
			Assert.Equal(Model.ModelType.E_MODEL_TYPE_CAR, car.modelType);
			Assert.True(JsonUtility.FromJson<weldetro.json.model_physics_setup_data>(CoreWorld.modelSetupData).flightData.isNitro);
			Assert.Equal(4, car.wheels.Length);
			Assert.Single(car.mufflers);
			CorePart("FourWheeledVehicle", WeldetroVec.zero, 20000f);
			CorePart("WheelLeftFront", new WeldetroVec(0.3f, 0f, 0.5f), 0f);
			Assert.True(Booted.RunUntil(() => car.mufflers[0].throttlePos == 100000f, 10));
			// Its engine sound (the car's emitter, which its prefab's sound set-up gives it) plays in flight.
			Assert.True(car.fourWheeledVehicle.soundEvent.IsPlaying());
			Assert.Equal(new Vector3(0.3f, 0f, -0.5f), car.wheels[0].wheelGameObject.transform.localPosition);
		}

		// In flight, a session hosted from the online menu (shown by the quick menu, it connects; its free flight panel's Create button in
		// flight opens the room at once), which another player joins and where that player makes its pilot (flying the model named).
		static (ModelController theirs, ModelController copy) HostWithAnotherPilot(ApplicationManager app, string model = null)
		{
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			Booted.QuickMenu("Online");
			OnlineMenu menu = UIManager.instance.onlineMenu;
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.isLobbyReady && MultiplayerConnector.insideLobby && menu.m_FreeFlyButton.gameObject.activeSelf, 60));
			Booted.Click(menu, "FreeFly");
			Booted.Click(menu, "CreateSession");
			Assert.True(Booted.RunUntil(() => MultiplayerConnector.inRoom, 60));
			return Booted.AnotherPilot(model);
		}

		// Remote players' models: joining the session makes the local networked pilot, which takes the model;
		// another player's pilot appears here, the model its controller data names is loaded onto it, with the name it
		// gives on the copy's label, and what that player's side writes (its controller's state and pose) reaches this
		// copy through the views' serialization and is played back.
		[Fact]
		public void RemotePlayersModelAppearsAndTakesTheStateItsSideWrites()
		{
			ApplicationManager app = Booted.app;
			(ModelController theirs, ModelController copy) = HostWithAnotherPilot(app, "Heli");
			Assert.True(app.pilotObject.GetComponent<PhotonView>().isMine);
			Assert.Same(app.pilotObject, app.modelController.gameObject);
			Assert.NotNull(app.modelController.modelAvatar);
			Assert.Equal(Heli, copy.modelAvatar.modelReferenceId);
			Assert.False(copy.photonView.isMine);

			// The name its controller data gives is shown on the copy's label.
			PhotonPlayer other = PhotonPlayer.Find(theirs.photonView.ownerId);
			weldetro.json.model_ctrl_network_data data = new weldetro.json.model_ctrl_network_data();
			theirs.modelControllerView.WriteNetworkData(ref data);
			data.multiplayerName = "Other pilot";
			PhotonNetwork.RaiseEventFrom(other, (byte)WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_CTRL_DATA, JsonUtility.ToJson(data));
			Assert.True(Booted.RunUntil(() => copy.playerNameObject.GetComponentInChildren<TextMesh>().text == "Other pilot", 30));

			theirs.transform.localPosition = new Vector3(4f, 5f, 6f);
			theirs.linearVelocity = new Vector3(1f, 2f, 3f);
			theirs.playerId = theirs.photonView.ownerId;
			Assert.True(Booted.RunUntil(() => copy.linearVelocity == new Vector3(1f, 2f, 3f), 30));
			Assert.Equal(theirs.playerId, copy.playerId);
			Assert.True(Booted.RunUntil(() => Vector3.Distance(copy.transform.localPosition, new Vector3(4f, 5f, 6f)) < 0.01f, 120));

			// Our controller data (an RPC to the others every 3 s) names our model on the other player's copy of our
			// pilot; our copy of theirs, with its model, asks that player for its set-up the same way.
			ModelController ours = app.modelController;
			PhotonView OtherGot(PhotonView view, string method) => PhotonNetwork.rpcsToOthers.LastOrDefault(r => r.receiver == other && r.method == method && r.view && r.view.viewID == view.viewID).view;
			Assert.True(Booted.RunUntil(() => OtherGot(ours.photonView, "OnPostModelDataRPC") && OtherGot(theirs.photonView, "RequestModelSetupRPC"), 1200));
			ModelController ourCopy = OtherGot(ours.photonView, "OnPostModelDataRPC").GetComponent<ModelController>();
			Assert.Equal(("Heli", ours.modelAvatar.modelReferenceId), (ourCopy.modelPrefabName, ourCopy.modelReferenceId));
		}

		// Reset of a plane flown by Unity's own physics (not the core): it is put 5 m above its start, at rest; the core's
		// model is left where it is.
		[Fact]
		public void ResetOfAUnityPhysicsPlaneLiftsItAboveTheStartAndLeavesTheCore()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			// The loaded model, its set-up (a copy) saying Unity's physics flies it.
			Model model = app.modelController.modelAvatar;
			model.referenceModelSetupData = Object.Instantiate(model.referenceModelSetupData);
			model.referenceModelSetupData.physicsType = Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP;
			Rigidbody body = app.modelController.GetComponent<Rigidbody>();
			body.velocity = new Vector3(0f, -20f, 0f);
			CoreWorld.model.position = new WeldetroVec(5f, 5f, 5f);
			FrameLoop.PressKey(KeyCode.Space);
			FrameLoop.Step();
			Assert.Equal(app.modelStartPosition + Vector3.up * 5f, app.modelController.transform.position);
			Assert.Equal(Vector3.zero, body.velocity);
			Assert.Equal(new WeldetroVec(5f, 5f, 5f), CoreWorld.model.position);
		}

		// Hotkeys: W switches between flight and workbench only on a qwerty keyboard, Z on azerty.
		[Fact]
		public void HotkeysFollowTheKeyboardLayout()
		{
			ApplicationManager app = Booted.app;
			GoTo(app, AppState.WELDETRO_STATE_FLIGHT);
			DatabaseManager.instance.SetSetting("keyboard", "azerty");
			FrameLoop.PressKey(KeyCode.W);
			Booted.RunUntil(() => false, 3);
			Assert.Equal(AppState.WELDETRO_STATE_FLIGHT, app.applicationState);

			FrameLoop.PressKey(KeyCode.Z);
			Assert.True(Booted.RunUntil(() => Booted.Loaded(AppState.WELDETRO_STATE_WORK_BENCH), 1200));
			Assert.Equal("Workbench_Room", SceneManager.GetActiveScene().name);
		}

		// Interpolation of remote models: a pose that is not finite goes out as the origin and no turn; received poses
		// are buffered newest first.
		[Fact]
		public void NonFinitePoseIsSentAsOriginAndReceivedPosesAreBufferedNewestFirst()
		{
			(ModelController theirs, ModelController copy) = HostWithAnotherPilot(Booted.app);
			ModelInterpolation receiver = copy.GetComponent<ModelInterpolation>();
			theirs.transform.localPosition = new Vector3(1f, 2f, 3f);
			theirs.linearVelocity = new Vector3(4f, 0f, 0f);
			Assert.True(Booted.RunUntil(() => receiver.m_BufferedState[0].pos == new Vector3(1f, 2f, 3f), 30));
			int received = receiver.m_TimestampCount;
			theirs.transform.localPosition = new Vector3(float.NaN, 2f, 3f);
			theirs.linearVelocity = new Vector3(float.PositiveInfinity, 0f, 0f);
			Assert.True(Booted.RunUntil(() => receiver.m_TimestampCount == received + 1, 30));
			Assert.Equal((Vector3.zero, Quaternion.identity, Vector3.zero), (receiver.m_BufferedState[0].pos, receiver.m_BufferedState[0].rot, receiver.m_BufferedState[0].vel));
			Assert.Equal((new Vector3(1f, 2f, 3f), new Vector3(4f, 0f, 0f)), (receiver.m_BufferedState[1].pos, receiver.m_BufferedState[1].vel));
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
			// Another model's curve point, which no upgrade step is for.
			db.ExecuteQuery("INSERT INTO virtual_tx (model_id, param, value) VALUES (930, 'thrPointRpm12', '55')");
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
			Assert.Equal("55", db.ExecuteQuery("SELECT value FROM virtual_tx WHERE model_id = 930 AND param = 'thrPointRpm12'").rows[0].GetFieldValue("value"));

			// A database without a level row gets one with the last level.
			db.ExecuteQuery("DELETE FROM sim_states WHERE param = 'dblevel'");
			db.UpdateDatabaseLevel();
			Assert.Equal("19", db.GetStateValue("dblevel"));
		}
	}
}
