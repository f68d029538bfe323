// Stand-in for Unity's UnityEngine.Input and Touch (engine not in this repository).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Nothing is pressed unless FrameLoop.PressKey held a key for the frame; the mouse rests at the screen's corner
	// until FrameLoop.MoveMouse moves it; its wheel turns only in a frame FrameLoop.Scroll turns it.
	public static class Input
	{
		internal static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		internal static Vector3 s_MousePosition;
		internal static Vector2 s_PendingScroll;
		static Vector2 s_Scroll;
		static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Previous = new HashSet<KeyCode>();

		internal static void BeginFrame()
		{
			HashSet<KeyCode> t = s_Previous;
			s_Previous = s_Held;
			s_Held = t;
			s_Held.Clear();
			s_Held.UnionWith(s_Pending);
			s_Pending.Clear();
			s_Scroll = s_PendingScroll;
			s_PendingScroll = Vector2.zero;
		}

		internal static KeyCode[] PressedThisFrame()
		{
			List<KeyCode> list = new List<KeyCode>();
			foreach (KeyCode k in s_Held)
				if (!s_Previous.Contains(k))
					list.Add(k);
			return list.ToArray();
		}

		internal static KeyCode[] ReleasedThisFrame()
		{
			List<KeyCode> list = new List<KeyCode>();
			foreach (KeyCode k in s_Previous)
				if (!s_Held.Contains(k))
					list.Add(k);
			return list.ToArray();
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Held.Clear();
			s_Previous.Clear();
			s_MousePosition = Vector3.zero;
			s_PendingScroll = s_Scroll = Vector2.zero;
		}

		public static bool GetKey(KeyCode key)
		{
			return s_Held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Held.Contains(key) && !s_Previous.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			KeyCode key = KeyCode.Mouse0 + button;
			return !s_Held.Contains(key) && s_Previous.Contains(key);
		}

		public static float GetAxis(string axisName)
		{
			// Always 0 and any name is accepted, where Unity reads the configured axis and throws
			// an ArgumentException for a name not set up.
			return 0f;
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static Vector2 mouseScrollDelta
		{
			get { return s_Scroll; }
		}

		public static Touch[] touches
		{
			// No touches ever: each read returns a new empty array.
			get { return new Touch[0]; }
		}
	}
}
