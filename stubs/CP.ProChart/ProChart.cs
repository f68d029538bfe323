// Stand-in for the ProChart package's 2D data set and line chart (CP.ProChart); chart drawing is not in this repository.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CP.ProChart
{
	// Values by row (data series) and column (point); reading an unset cell gives 0, writing grows the table.
	[Serializable]
	public class ChartData2D
	{
		private readonly List<List<float>> m_Rows = new List<List<float>>();

		internal int Rows { get { return m_Rows.Count; } }

		internal int Columns(int row) { return m_Rows[row].Count; }

		public float this[int row, int column]
		{
			get
			{
				if (row < m_Rows.Count && column < m_Rows[row].Count)
				{
					return m_Rows[row][column];
				}
				return 0f;
			}
			set
			{
				while (m_Rows.Count <= row)
				{
					m_Rows.Add(new List<float>());
				}
				List<float> values = m_Rows[row];
				while (values.Count <= column)
				{
					values.Add(0f);
				}
				values[column] = value;
			}
		}
	}

	// Draws each row of its data set as a line over the chart's rectangle, columns spread evenly from left to
	// right and values scaled between the smallest and largest of the set; the drawing itself has no renderer
	// here, but the points are laid out for picking.
	public class LineChart : MaskableGraphic
	{
		public delegate void OnSelectDelegate(int row, int column);
		public delegate void OnOverDelegate(int row, int column);

		// A drawn point: its cell in the data set and the rectangle it covers in the chart's local space.
		public class ActivePoint
		{
			public int row;
			public int column;
			public Rect rect;
		}

		// Side of the square a point covers, in chart units.
		private const float k_PointSize = 10f;

		// Raised when the user clicks a point, and when the pointer moves over one.
		public OnSelectDelegate onSelectDelegate;
		public OnOverDelegate onOverDelegate;

		// Whether the user may select points.
		public bool Interactable { get; set; } = true;

		public List<ActivePoint> points { get; } = new List<ActivePoint>();

		private ChartData2D m_Values;
		private ActivePoint m_Over;

		// The point under the mouse: the pointer moving onto it raises over, a left click on it select.
		private void Update()
		{
			Vector2 local;
			Camera cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
			if (!Interactable || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, cam, out local))
			{
				return;
			}
			ActivePoint over = points.Find(p => p.rect.Contains(local));
			if (over != null && over != m_Over && onOverDelegate != null)
			{
				onOverDelegate(over.row, over.column);
			}
			m_Over = over;
			if (over != null && Input.GetMouseButtonDown(0) && onSelectDelegate != null)
			{
				onSelectDelegate(over.row, over.column);
			}
		}

		// The data set the chart draws.
		public void SetValues(ref ChartData2D values)
		{
			m_Values = values;
			LayOutPoints();
		}

		private void LayOutPoints()
		{
			points.Clear();
			if (m_Values == null)
			{
				return;
			}
			float min = float.MaxValue, max = float.MinValue;
			int columns = 0;
			for (int row = 0; row < m_Values.Rows; row++)
			{
				columns = Math.Max(columns, m_Values.Columns(row));
				for (int column = 0; column < m_Values.Columns(row); column++)
				{
					min = Math.Min(min, m_Values[row, column]);
					max = Math.Max(max, m_Values[row, column]);
				}
			}
			Rect area = rectTransform.rect;
			for (int row = 0; row < m_Values.Rows; row++)
			{
				for (int column = 0; column < m_Values.Columns(row); column++)
				{
					float u = columns > 1 ? (float)column / (columns - 1) : 0.5f;
					float v = max > min ? (m_Values[row, column] - min) / (max - min) : 0.5f;
					var center = new Vector2(area.xMin + u * area.width, area.yMin + v * area.height);
					points.Add(new ActivePoint
					{
						row = row,
						column = column,
						rect = new Rect(center.x - k_PointSize * 0.5f, center.y - k_PointSize * 0.5f, k_PointSize, k_PointSize)
					});
				}
			}
		}
	}
}
