// Stand-in for Unity's UnityEngine.Debug (engine not in this repository): messages go to the console (stdout).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object s_Lock = new object();

		static void Write(string message)
		{
			lock (s_Lock)
				Console.Out.WriteLine(message);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(Text(message));
		}

		/// <summary>
		/// Warnings and errors print just as Log does and any context is ignored, where Unity keeps
		/// each message's log type and links the context in the editor.
		/// </summary>
		public static void LogWarning(object message)
		{
			Write(Text(message));
		}

		public static void LogWarning(object message, Object context)
		{
			Write(Text(message));
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(Text(message));
		}

		public static void LogError(object message, Object context)
		{
			Write(Text(message));
		}

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().FullName + ": " + exception.Message);
			if (exception.StackTrace != null)
				lock (s_Lock)
					Console.Out.WriteLine(exception.StackTrace);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		// Pauses the editor; there is no editor.
		public static void Break()
		{
		}
	}
}
