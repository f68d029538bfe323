// Stand-in for the GLDebug asset (debug lines drawn with GL after the camera renders).
using System.Collections.Generic;
using UnityEngine;

public class GLDebug : MonoBehaviour
{
	private struct Line
	{
		public Vector3 start;
		public Vector3 end;
		public Color color;
		public float endTime;
	}

	public static GLDebug instance;

	// Whether the lines are drawn.
	public bool displayLines = true;

	private readonly List<Line> m_Lines = new List<Line>();

	private void Awake()
	{
		instance = this;
	}

	public static void DrawLine(Vector3 start, Vector3 end)
	{
		DrawLine(start, end, Color.white, 0f);
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		DrawLine(start, end, color, 0f);
	}

	// Queues a line for the next Render, kept for duration seconds (one frame when 0).
	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
	{
		if (instance == null || !instance.displayLines)
		{
			return;
		}
		instance.m_Lines.Add(new Line { start = start, end = end, color = color, endTime = Time.time + duration });
	}

	// Draws the queued lines and drops those whose time is over; the GL drawing itself has no renderer here.
	public void Render()
	{
		m_Lines.RemoveAll(line => line.endTime <= Time.time);
	}
}
