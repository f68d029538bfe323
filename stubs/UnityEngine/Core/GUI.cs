// Stand-in for Unity's immediate mode GUI: Event, GUI, GUILayout, GUIUtility, GUISkin, GUIStyle (engine not in this repository).
// Nothing is drawn. OnGUI runs once per input event of the frame (keys and mouse buttons held through
// FrameLoop.PressKey) and once for Repaint; Event.current is that event.

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Used = 12
	}

	public sealed class Event
	{
		internal static Event s_Current;

		public static Event current
		{
			get { return s_Current; }
		}

		public EventType type { get; set; }

		public EventType rawType
		{
			get { return type; }
		}

		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public Vector2 mousePosition { get; set; }
		public char character { get; set; }
		public Vector2 delta { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }

		public bool isMouse
		{
			get
			{
				return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove
					|| type == EventType.MouseDrag;
			}
		}
	}

	public class GUIStyle
	{
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle();
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUI
	{
		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null)
					s_Skin = ScriptableObject.CreateInstance<GUISkin>();
				return s_Skin;
			}
		}

		public static void Box(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text)
		{
		}
	}

	public class GUIUtility
	{
		// The clipboard; there is no system clipboard here, so it is kept in memory.
		public static string systemCopyBuffer { get; set; } = "";
	}

	public class GUILayout
	{
		public static void BeginArea(Rect screenRect, GUIStyle style)
		{
		}

		public static void EndArea()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static void Space(float pixels)
		{
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}
	}
}
