/*
 * Edits three coefficient curves (cl, cd, cm), each shown in its own LineChart tab. SetData takes
 * a flat list of quadruples, scales each value by 50 and pushes one ChartData2D per curve to the
 * charts; GetData reverses that scaling. m_TabIndex (0, 1 or 2) chooses the data set that every
 * edit touches. Clicking a point loads its value into a slider, and slider changes write back to
 * that cell. A right-button drag in OnGUI draws a selection box; when the drag ends, the
 * overlapping chart points are collected, and the translate and scale arrow buttons then shift or
 * multiply them.
 */
using UnityEngine;
using System;
using CP.ProChart;


namespace weldetro{
public class AirFoilCurve:MonoBehaviour
{
	[SerializeField] ArrowButtons m_TranslateButtons;
	[SerializeField] ArrowButtons m_ScaleButtons;

	/// <summary>
	/// Curve data sets indexed [row, column]; SetData fills only row 0, with one column per point.
	/// </summary>
	[SerializeField] ChartData2D m_clDataSet = null;
	[SerializeField] ChartData2D m_cdDataSet = null;
	[SerializeField] ChartData2D m_cmDataSet = null;
	[SerializeField] private int m_TabIndex = 0;
	[SerializeField] private System.Collections.Generic.List<LineChart> m_Charts = new System.Collections.Generic.List<LineChart>();
	[SerializeField] float SelectionBoxOffsetX;
	[SerializeField] float SelectionBoxWidth;
	[SerializeField] float SelectionBoxOffsetY;
	[SerializeField] float SelectionBoxHeight;

	[SerializeField] SettingsSlider m_ValueSlider;
	[SerializeField] SettingsSlider m_TranslateSlider;
	[SerializeField] SettingsSlider m_ScaleSlider;


	/// <summary>
	/// Scaled first value of each quadruple; its Count sets how many points GetData reads back.
	/// </summary>
	[SerializeField] System.Collections.Generic.List<float> m_oPoints = new System.Collections.Generic.List<float>();
	[SerializeField] System.Collections.Generic.List<float> m_clPoints = new System.Collections.Generic.List<float>();
	[SerializeField] System.Collections.Generic.List<float> m_cdPoints = new System.Collections.Generic.List<float>();
	[SerializeField] System.Collections.Generic.List<float> m_cmPoints = new System.Collections.Generic.List<float>();
	/// <summary>
	/// Selected cell, with -1 meaning nothing is selected; Update disables the value slider while
	/// either is -1.
	/// </summary>
	[SerializeField] int row = -1;
	[SerializeField] int column = -1;
	[SerializeField] int overRow = -1;
	[SerializeField] int overColumn = -1;
	
	[SerializeField] GameObject m_Content;

	[SerializeField] TabButtonsUI m_GraphTab;

	/// <summary>
	/// Factor between file values and chart values: SetData multiplies and GetData divides, so a
	/// stored 0.02 appears on the chart as 1.
	/// </summary>
	private float m_ValueMultiplier = 50;
	[SerializeField] private float m_ZoomLevel = 1;

	public bool isInitialising { get{return m_IsInitialising;} set{m_IsInitialising = value;}}
	
	/// <summary>
	/// True while OnSelectDelegate pushes a value into the slider, so OnValueSliderChanged returns
	/// early if it is called during that time.
	/// </summary>
	[SerializeField] protected bool m_IsInitialising;
	
	[SerializeField] protected bool dragging;
	/// <summary>
	/// IMGUI mouse positions, with y counted from the top of the screen; set in OnGUI while the
	/// right button is active.
	/// </summary>
	[SerializeField] protected Vector3 startPos = Vector3.zero;
	[SerializeField] protected Vector3 currentPos = Vector3.zero;
	[SerializeField] protected bool m_IsMouseDown;
	[SerializeField] protected bool m_DebugGraph;
	/// <summary>
	/// Indices into the active chart's points list, filled by UpdateSelectedPoints and read by the
	/// arrow-button handlers.
	/// </summary>
	[SerializeField] protected System.Collections.Generic.List<int> m_SelectedPoints = new System.Collections.Generic.List<int>();

	/// <summary>
	/// Subscribes to every chart's select and hover callbacks, to tab changes and to both
	/// arrow-button groups, and starts on the cl tab.
	/// </summary>
	private void Start()
	{
		foreach( LineChart chart in m_Charts)
		{	
        	chart.onSelectDelegate += new LineChart.OnSelectDelegate( OnSelectDelegate );
        	chart.onOverDelegate += new LineChart.OnOverDelegate( OnOverDelegate );
		}

		m_GraphTab.panelActivated += new UnityEngine.Events.UnityAction<int>(OnTabActivated);
		m_TabIndex = 0;

		
		m_TranslateButtons.buttonPressed += new UnityEngine.Events.UnityAction<ArrowButtons.ArrowButton>(TranslatePressed);
		m_ScaleButtons.buttonPressed += new UnityEngine.Events.UnityAction<ArrowButtons.ArrowButton>(ScalePressed);
		
	}

	private void Update()
	{
		if(m_ValueSlider)
		{
			if(row == -1 || column == -1)
			{
				m_ValueSlider.enable = false;
			}
		}

		// Records each frame whether the right mouse button is held.
		m_IsMouseDown = Input.GetMouseButton(1);
	}

	/// <summary>
	/// Stores the clicked cell and shows its value in the slider. The flag is cleared after the
	/// catch, so an exception does not leave slider edits blocked. A tab index outside 0 to 2
	/// leaves the slider enabled but showing its old value.
	/// </summary>
	public void OnSelectDelegate( int row, int column )
	{
		isInitialising = true;
		try
		{
			this.row = row;
			this.column = column;
			m_ValueSlider.enable = true;
			switch( m_TabIndex )
			{
				case 0:
					float val0 = m_clDataSet[row, column];
					m_ValueSlider.SetValue(val0);
				break;
				case 1:
					float val1 = m_cdDataSet[row, column];
					m_ValueSlider.SetValue(val1);
				break;
				case 2:
					float val2 = m_cmDataSet[row, column];
					m_ValueSlider.SetValue(val2);
				break;
			}

		}catch(Exception e)
		{
			Debug.LogException(e);
		}
		
		isInitialising = false;
	}

	public void OnOverDelegate( int row, int column )
	{
	}

	/// <summary>
	/// Interleaves o, cl, cd and cm for each point, dividing each by 50. Values are read from row 0
	/// of the data sets, so slider and arrow edits are included: if m_oPoints[0] is 50 and cl cell
	/// (0,0) is 25, the list starts 1, 0.5. On an exception, the list built so far is returned.
	/// </summary>
	public System.Collections.Generic.List<float> GetData()
	{
		System.Collections.Generic.List<float> data = new System.Collections.Generic.List<float>();
		try
		{
			
			for(int i = 0; i < m_oPoints.Count; i++)
			{
				float o = m_oPoints[i]/m_ValueMultiplier;
				float cl = m_clDataSet[0,i]/m_ValueMultiplier;
				float cd = m_cdDataSet[0,i]/m_ValueMultiplier;
				float cm = m_cmDataSet[0,i]/m_ValueMultiplier;

				data.Add(o);
				data.Add(cl);
				data.Add(cd);
				data.Add(cm);
			}
		}catch(Exception e)
		{
			Debug.LogException(e);
		}

		return data;
	}

	/// <summary>
	/// Splits data into groups of four. For example, [0.1, 0.5, 0.02, -0.1] becomes o=5, cl=25,
	/// cd=1 and cm=-5. Each curve is then rebuilt in row 0 of a fresh ChartData2D and handed to the
	/// charts in order cl, cd, cm, which needs at least three charts in m_Charts.
	/// </summary>
	public void SetData(System.Collections.Generic.List<float> data)
	{
		int cnt = data.Count/4;
		m_oPoints.Clear();
		m_clPoints.Clear();
		m_cdPoints.Clear();
		m_cmPoints.Clear();

		// Pads each list with zeros so the loop below can assign by index.
		m_oPoints.AddRange(new float[cnt]);
		m_clPoints.AddRange(new float[cnt]);
		m_cdPoints.AddRange(new float[cnt]);
		m_cmPoints.AddRange(new float[cnt]);
		
		int index = 0;

		for(int i = 0; i < data.Count; i+=4)
		{
			
			m_oPoints[index] = (float)(data[i]*m_ValueMultiplier);
			m_clPoints[index] = (float)(data[i+1]*m_ValueMultiplier);
			m_cdPoints[index] = (float)(data[i+2]*m_ValueMultiplier);
			m_cmPoints[index] = (float)(data[i+3]*m_ValueMultiplier);
			index++;
		}

		m_clDataSet = new ChartData2D();
		m_cdDataSet = new ChartData2D();
		m_cmDataSet = new ChartData2D();

		for(int i = 0; i < m_clPoints.Count; i++)
		{
			m_clDataSet[0,i] = m_clPoints[i];
		}

		for(int i = 0; i < m_cdPoints.Count; i++)
		{
			m_cdDataSet[0,i] = m_cdPoints[i];
		}

		for(int i = 0; i < m_cmPoints.Count; i++)
		{
			m_cmDataSet[0,i] = m_cmPoints[i];
		}

		m_Charts[0].SetValues( ref m_clDataSet );
		m_Charts[1].SetValues( ref m_cdDataSet );
		m_Charts[2].SetValues( ref m_cmDataSet );
		
		// The old point indices and box refer to the previous charts, so both are cleared.
		m_SelectedPoints.Clear();
		SelectionBoxWidth = 0;
		SelectionBoxHeight = 0;
	}


	/// <summary>
	/// The val argument is ignored; the slider's integer value goes into the selected cell of the
	/// active tab's data set.
	/// </summary>
	public void OnValueSliderChanged(int val)
	{
		if(isInitialising)return;
		
		int value = m_ValueSlider.GetValueAsInt();
		switch( m_TabIndex )
		{
			case 0:
				m_clDataSet[row, column] = value;
			break;
			case 1:
				m_cdDataSet[row, column] = value;
			break;
			case 2:
				m_cmDataSet[row, column] = value;
			break;
		}
	}

	/// <summary>
	/// Clears the cell, hover and box selection, disables the slider, and leaves only the chart at
	/// index val interactable. An index outside m_Charts throws at the last step and is logged.
	/// </summary>
	public void OnTabActivated(int val)
	{
		try
		{
			
			
			this.row = -1; 
			this.column = -1; 
			this.overRow = -1; 
			this.overColumn = -1;
		
			m_ValueSlider.enable = false;
			m_TabIndex = val;
			m_SelectedPoints.Clear();
			SelectionBoxWidth = 0;
			SelectionBoxHeight = 0;
			foreach( LineChart chart in m_Charts)
			{	
				chart.Interactable = false;
			}

			m_Charts[m_TabIndex].Interactable = true;
		}catch(Exception e)
		{
			Debug.LogException(e);
		}
	}



	/// <summary>
	/// Turns the drag rectangle into a set of chart point indices. IMGUI y is flipped with
	/// Screen.height into screen coordinates, and the corners are swapped so start holds the
	/// minimum. For example, with a height of 600, GUI points (100,50) and (40,80) become (100,550)
	/// and (40,520), then (40,520) and (100,550).
	/// </summary>
	protected void UpdateSelectedPoints()
	{
		m_SelectedPoints.Clear();

		LineChart chart = m_Charts[m_TabIndex];
		
		Vector2 start = new Vector2( startPos.x, UnityEngine.Screen.height-startPos.y );
		Vector2 current = new Vector2( currentPos.x, UnityEngine.Screen.height-currentPos.y );

		float val = 0;
		if( start.x > current.x ) 
		{
			val = start.x;
			start.x = current.x;
			current.x = val;
		}
		
		if( start.y > current.y ) 
		{
			val = start.y;
			start.y = current.y;
			current.y = val;
		}

		
		// An overlay canvas needs a null camera for RectTransformUtility; other render modes use
		// the canvas's world camera.
		Camera cam = chart.canvas.renderMode  == RenderMode.ScreenSpaceOverlay ? null : chart.canvas.worldCamera;
		Vector2 start2;
		Vector2 current2;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(chart.rectTransform, start, cam, out start2);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(chart.rectTransform, current, cam, out current2);
		
		Vector2 diff = current2-start2;
		Rect selRect = new Rect(start2.x, start2.y, diff.x, diff.y);

		// A point is selected when its rect overlaps the selection rect in chart-local space;
		// indices are added from last to first.
		for(int i = chart.points.Count-1; i >= 0; i--)
		{
			LineChart.ActivePoint pt = chart.points[i];
			if(selRect.Overlaps( pt.rect ))
			{
				m_SelectedPoints.Add(i);
			}
		}

		
		
		
	}
	
	/// <summary>
	/// A mouse event on button 1 (right) updates currentPos, and the first such event also sets
	/// startPos. A mouse event reporting any other button ends a drag and computes the selection.
	/// </summary>
	private void OnGUI()
	{
		Event e = Event.current;
	    if (e.isMouse)
	    {
	    	if(e.button == 1)
	    	{
	    		currentPos = Event.current.mousePosition;
	    		if(!dragging)
	    		{
	    			dragging = true;
	    			startPos = currentPos;
	    		}
	    	}else
	    	{
		    	if(dragging)
		    	{
		    		UpdateSelectedPoints();
		    		dragging = false;
		    	}
		    	
		    }
	    }


		// The box stays drawn after a drag until SetData or a tab change sets its size to zero.
		Rect sbr = new Rect(SelectionBoxOffsetX, SelectionBoxOffsetY, SelectionBoxWidth, SelectionBoxHeight);
		if( SelectionBoxWidth>0 && SelectionBoxHeight>0)
		{
			
			
			GUI.Box(sbr, "Selection box");
		}
		if ( dragging )
		{
				
			// Each axis picks its offset and size by the drag's sign, so the size is never
			// negative: start x 200 and current x 150 give offset 150 and width 50.
			if(currentPos.x-startPos.x >= 0)
			{
				SelectionBoxOffsetX = startPos.x;
				SelectionBoxWidth = currentPos.x-startPos.x;
			}

			if(currentPos.y-startPos.y >= 0)
			{
				SelectionBoxOffsetY = startPos.y;
				SelectionBoxHeight = currentPos.y-startPos.y;
			}


			if( currentPos.x-startPos.x < 0 )
			{
				SelectionBoxOffsetX = currentPos.x;
				SelectionBoxWidth = startPos.x-currentPos.x;
			}

			if( currentPos.y-startPos.y < 0 )
			{
				SelectionBoxOffsetY = currentPos.y;
				SelectionBoxHeight = startPos.y-currentPos.y;
			}
			
		}

	}

	/// <summary>
	/// UP and RIGHT add the translate slider value to each selected point's cell, while DOWN and
	/// LEFT subtract it. With a value of 2, DOWN turns 10 into 8.
	/// </summary>
	public void TranslatePressed(ArrowButtons.ArrowButton btn)
	{
		float value = m_TranslateSlider.GetValueAsFloat();
		float multiplier = 1;
		switch(btn)
		{
			case ArrowButtons.ArrowButton.UP: multiplier = value; break;
			case ArrowButtons.ArrowButton.DOWN: multiplier = -value; break;
			case ArrowButtons.ArrowButton.LEFT: multiplier = -value; break;
			case ArrowButtons.ArrowButton.RIGHT: multiplier = value; break;
		}

		foreach(int idx in m_SelectedPoints)
		{
			LineChart.ActivePoint pt = m_Charts[m_TabIndex].points[idx];
			switch( m_TabIndex )
			{
				case 0:
					float val0 = m_clDataSet[pt.row, pt.column];
					m_clDataSet[pt.row,pt.column] = (val0+multiplier);
				break;
				case 1:
					float val1 = m_cdDataSet[pt.row, pt.column];
					m_cdDataSet[pt.row,pt.column] = (val1+multiplier);
				break;
				case 2:
					float val2 = m_cmDataSet[pt.row, pt.column];
					m_cmDataSet[pt.row,pt.column] = (val2+multiplier);
				break;
			}
		}
	}

	/// <summary>
	/// Multiplies each selected cell by 1 plus or minus the scale slider value. With 0.1, UP turns
	/// 10 into 11 and DOWN turns it into 9.
	/// </summary>
	public void ScalePressed(ArrowButtons.ArrowButton btn)
	{
		float value = m_ScaleSlider.GetValueAsFloat();
		float multiplier = 1;
		switch(btn)
		{
			case ArrowButtons.ArrowButton.UP: multiplier = value; break;
			case ArrowButtons.ArrowButton.DOWN: multiplier = -value; break;
			case ArrowButtons.ArrowButton.LEFT: multiplier = -value; break;
			case ArrowButtons.ArrowButton.RIGHT: multiplier = value; break;
		}

		foreach(int idx in m_SelectedPoints)
		{
			LineChart.ActivePoint pt = m_Charts[m_TabIndex].points[idx];
			switch( m_TabIndex )
			{
				case 0:
					float val0 = m_clDataSet[pt.row, pt.column];
					m_clDataSet[pt.row,pt.column] = (val0*(1+multiplier));
				break;
				case 1:
					float val1 = m_cdDataSet[pt.row, pt.column];
					m_cdDataSet[pt.row,pt.column] = (val1*(1+multiplier));
				break;
				case 2:
					float val2 = m_cmDataSet[pt.row, pt.column];
					m_cmDataSet[pt.row,pt.column] = (val2*(1+multiplier));
				break;
			}
		}
	}
}

}
