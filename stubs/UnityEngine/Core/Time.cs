// Stand-in for Unity's UnityEngine.Time (engine not in this repository).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		internal static float s_Time;
		internal static float s_DeltaTime;
		internal static float s_UnscaledDeltaTime;
		internal static float s_SmoothDeltaTime;
		internal static float s_LevelLoadTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;

		// Length of one frame of the frame loop (the start may set it); 0 means real elapsed time.
		public static float captureDeltaTime { get; set; } = 1f / 60f;

		/// <summary>
		/// Always gives the frame time; Unity gives fixedTime when this is read inside FixedUpdate.
		/// </summary>
		public static float time
		{
			get { return s_Time; }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float smoothDeltaTime
		{
			get { return s_SmoothDeltaTime; }
		}

		public static float timeScale { get; set; } = 1f;

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_Clock.Elapsed.TotalSeconds; }
		}

		public static float timeSinceLevelLoad
		{
			get { return s_Time - s_LevelLoadTime; }
		}

		static double s_LastReal;

		internal static void Advance()
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			float dt = captureDeltaTime > 0f ? captureDeltaTime : (float)(now - s_LastReal);
			s_LastReal = now;
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_DeltaTime = dt * timeScale;
			s_Time += s_DeltaTime;
			s_SmoothDeltaTime = s_FrameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
		}

		internal static void Reset()
		{
			s_Time = s_DeltaTime = s_UnscaledDeltaTime = s_SmoothDeltaTime = s_LevelLoadTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			s_LastReal = s_Clock.Elapsed.TotalSeconds;
		}
	}
}
