// Stand-in for Unity's player loop: the driver the start (and tests) call to run frames (engine not in this repository).

namespace UnityEngine
{
	public static class FrameLoop
	{
		static float s_FixedAccumulator;

		// Runs one frame.
		public static void Step()
		{
			Time.Advance();
			Input.BeginFrame();
			Coroutines.TickOperations();
			EngineState.RunPendingStarts();
			s_FixedAccumulator += Time.deltaTime;
			while (Time.fixedDeltaTime > 0f && s_FixedAccumulator >= Time.fixedDeltaTime)
			{
				s_FixedAccumulator -= Time.fixedDeltaTime;
				Time.s_InFixedStep = true;
				EngineState.SendToAll("FixedUpdate");
				Coroutines.Resume(WaitPhase.Fixed);
				Time.s_InFixedStep = false;
			}
			EngineState.RunPendingStarts();
			EngineState.SendToAll("Update");
			Coroutines.RunInvokes();
			Coroutines.Resume(WaitPhase.Update);
			EngineState.SendToAll("LateUpdate");
			CullingGroup.Tick();
			foreach (KeyCode k in Input.PressedThisFrame())
				SendGUIEvent(k, true);
			foreach (KeyCode k in Input.ReleasedThisFrame())
				SendGUIEvent(k, false);
			SendGUIEvent(EventType.Repaint, KeyCode.None, 0);
			Coroutines.Resume(WaitPhase.EndOfFrame);
			EngineState.RunPendingDestroys();
		}

		static void SendGUIEvent(KeyCode key, bool down)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
				SendGUIEvent(down ? EventType.MouseDown : EventType.MouseUp, KeyCode.None, key - KeyCode.Mouse0);
			else
				SendGUIEvent(down ? EventType.KeyDown : EventType.KeyUp, key, 0);
		}

		static void SendGUIEvent(EventType type, KeyCode key, int button)
		{
			Event.s_Current = new Event
			{
				type = type,
				keyCode = key,
				button = button,
				mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y),
				shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift),
				control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
			};
			EngineState.SendToAll("OnGUI");
			Event.s_Current = null;
		}

		// Runs frames until Application.Quit() goes through or maxFrames have run; returns true if the application quit.
		// On quit, OnApplicationQuit is sent and then every object is destroyed, as Unity does at shutdown.
		public static bool Run(int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				Step();
				if (!Application.s_QuitRequested)
					continue;
				Application.s_QuitRequested = false;
				Application.s_QuitCancelled = false;
				EngineState.SendToEveryObject("OnApplicationQuit");
				if (Application.s_QuitCancelled)
					continue;
				PlayerPrefs.Save();
				EngineState.Clear();
				return true;
			}
			return false;
		}

		// Holds a key (or mouse button, KeyCode.Mouse0..) down during the next frame.
		public static void PressKey(KeyCode key)
		{
			Input.s_Pending.Add(key);
		}

		// Turns the mouse wheel during the next frame (up, away from the user, is positive y).
		public static void Scroll(float y)
		{
			Input.s_PendingScroll = new Vector2(0f, y);
		}

		// Moves the mouse to a screen position (pixels from the bottom left), where it stays.
		public static void MoveMouse(Vector3 position)
		{
			Input.s_MousePosition = position;
		}

		// Runs an editor set-up (a script's inspector button) on a scene being made, as Unity's editor runs it: the
		// objects it makes get no messages unless their scripts run in edit mode; they wake when the scene plays.
		public static void Edit(System.Action setup)
		{
			EngineState.s_Editing = true;
			try
			{
				setup();
			}
			finally
			{
				EngineState.s_Editing = false;
			}
		}

		// Names a layer, as the project's tag manager settings would (LayerMask.NameToLayer/LayerToName).
		public static void SetLayerName(int layer, string name)
		{
			LayerMask.SetName(layer, name);
		}

		// Destroys every object and clears the engine state (for tests).
		public static void Reset()
		{
			EngineState.Clear();
			Coroutines.Clear();
			Time.Reset();
			Input.Reset();
			AssetBundle.Clear();
			PlayerPrefs.Reset();
			SceneManagement.SceneManager.Reset();
			Application.s_QuitRequested = false;
			Application.s_QuitCancelled = false;
			s_FixedAccumulator = 0f;
			Random.InitState(0);
		}
	}
}
