/*
 * Shows and edits five-point curves for the current model, stored as param/value rows in
 * virtual_tx, on three or four ProChart line charts chosen by m_GraphType. Setup runs on every
 * enable: it reads the rows into point lists and ChartData2D sets and hands them to the charts.
 * Selecting a point stores its row and column and loads its value into m_ValueSlider. Moving the
 * slider changes the first active chart's data set and queues a write, which Update flushes every
 * three seconds and OnDisable flushes at once. isInitialising is held true while code sets
 * widgets, so slider callbacks raised then are ignored.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine.UI;
using CP.ProChart;

namespace weldetro
{
	public class VtxGraph : MonoBehaviour
	{
		#region Types
		/// <summary>
		/// Picks the param prefix (thr or pit) and the chart layout: the normal modes use three
		/// charts and the RPM modes use four. Count is handled by no switch in this class, so a
		/// graph set to it wires, loads and edits no curve.
		/// </summary>
		public enum VtxGraphType
		{
			ThrottleNormalMode,
			ThrottleRpmMode,
			PitchNormalMode,
			PitchRpmMode,
			Count
		}
		#endregion

		#region Properties
		/// <summary>
		/// True while Setup or a select handler is writing into widgets; OnValueSliderChanged
		/// returns early while it is set.
		/// </summary>
		public bool isInitialising 
		{ 
			get
			{
				return m_IsInitialising;
			}
			set
			{
				m_IsInitialising = value;
			}
		}
		#endregion

		#region Methods
		
		/// <summary>
		/// Wires chart callbacks by index, so m_LineCharts must hold at least three charts in the
		/// normal modes and four in the RPM modes. A shorter list throws; the exception is logged
		/// and the tab subscription after it is skipped.
		/// </summary>
		void Start()
		{
            try
            {
                switch (m_GraphType)
                {
                    case VtxGraphType.ThrottleNormalMode:
                    case VtxGraphType.PitchNormalMode:
                        // Charts 0, 1 and 2 hold the plain, i and h curves; the over handlers
                        // registered here have empty bodies.
                        m_LineCharts[0].onSelectDelegate += this.OnSelectDelegate;
                        m_LineCharts[0].onOverDelegate += this.OnOverDelegate;
                        m_LineCharts[1].onSelectDelegate += this.OnSelectDelegateI;
                        m_LineCharts[1].onOverDelegate += this.OnOverDelegateI;
                        m_LineCharts[2].onSelectDelegate += this.OnSelectDelegateH;
                        m_LineCharts[2].onOverDelegate += this.OnOverDelegateH;
                        break;
                    case VtxGraphType.ThrottleRpmMode:
                    case VtxGraphType.PitchRpmMode:
                        // In the RPM modes, charts 0 to 2 show the three RPM curves and chart 3
                        // shows the h curve, using the same m_hDataSet as the normal modes.
                        m_LineCharts[0].onSelectDelegate += this.OnSelectDelegateRpm1;
                        m_LineCharts[1].onSelectDelegate += this.OnSelectDelegateRpm2;
                        m_LineCharts[2].onSelectDelegate += this.OnSelectDelegateRpm3;
                        m_LineCharts[3].onSelectDelegate += this.OnSelectDelegateH;
                        m_LineCharts[3].onOverDelegate += this.OnOverDelegateH;
                        break;
                }

                // Switching tabs clears the selection through OnTabActivated.
                m_GraphTab.panelActivated += OnTabActivated;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void Update()
        {
            if (m_ValueSlider)
            {
                // row and column are -1 whenever no point is selected (initially and after
                // OnTabActivated), so the slider stays disabled until a point is picked.
                if(row == -1 || column == -1)
                {
                    m_ValueSlider.enable = false;
                }
            }

            // Batches slider edits: the queue is written at most once every three seconds rather
            // than on every slider step, and only when something was queued.
            if (m_NextUpdateTime < Time.time)
            {
                if(m_IsDirty)
                {
                    WriteQueuedEdits();
                }

                m_NextUpdateTime = Time.time + 3.0f;
            }
        }

        /// <summary>
        /// Reloads from the database each time the graph is shown, so a changed model_id or values
        /// written elsewhere are picked up.
        /// </summary>
        void OnEnable()
        {
            Setup();
        }

        /// <summary>
        /// Writes the queued edits when the graph is hidden, while the model they were made for is
        /// still the current one.
        /// </summary>
        void OnDisable()
        {
            WriteQueuedEdits();
        }

        /// <summary>
        /// Runs SetProperty for each queued edit in queue order. The queue is a list, not keyed by
        /// name, so dragging one point through 10, 20 and 30 writes all three and the row ends at
        /// 30. SetProperty catches its own failures, so the loop always finishes, and clearing
        /// afterwards keeps the next flush from writing the same edits again.
        /// </summary>
        void WriteQueuedEdits()
        {
	        foreach( KeyValuePair<string, int> prop in m_ValueList )
	        {
	            SetProperty(prop.Key, prop.Value);
	        }

            m_ValueList.Clear();

	        m_IsDirty = false;
        }

        /// <summary>
        /// Rebuilds all point lists and data sets from the current model's rows. A param with no
        /// row keeps the value 0, and only the curves of the current m_GraphType are read; the
        /// other curves stay all zero.
        /// </summary>
        public void Setup()
        {
            isInitialising = true;

            try
            {
                ApplicationManager app = ApplicationManager.instance;
                // Local arrays collect the values so rows can arrive in any order; an index is set
                // only when its exact param name is seen.
                int[] points = {0, 0, 0, 0, 0};
                int[] ipoints = {0, 0, 0, 0, 0};
                int[] hpoints = {0, 0, 0, 0, 0};

                m_Points.Clear();
                m_iPoints.Clear();
                m_hPoints.Clear();

                m_RpmPoints1.Clear();
                m_RpmPoints2.Clear();
                m_RpmPoints3.Clear();

                // The RPM lists are written by index below, so they are refilled with five zeros
                // first.
                m_RpmPoints1.AddRange(new int[] {0, 0, 0, 0, 0});
                m_RpmPoints2.AddRange(new int[] {0, 0, 0, 0, 0});
                m_RpmPoints3.AddRange(new int[] {0, 0, 0, 0, 0});

                
                // The subquery limits rows to the model whose id is stored under model_id in
                // sim_states.
                string query = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
                json.query q = app.ExecuteQuery(query);
                              
                foreach( json.rows row in q.rows )
                {
                    string param = Util.GetFieldValue(row, "param");
                    string value = Util.GetFieldValue(row, "value");

                    switch (m_GraphType)
                    {
                        case VtxGraphType.ThrottleNormalMode:
                            {
                                // Names are matched exactly, so thrPoint3 fills only points[3] and
                                // thrPointi3 with value 40 gives ipoints[3] = 40. A value that
                                // int.Parse rejects throws to the outer catch and ends the load:
                                // later rows are skipped, no chart is updated, and m_Points,
                                // m_iPoints and m_hPoints stay empty.
                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "thrPoint" + i)
                                    {
                                        points[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "thrPointi" + i)
                                    {
                                        ipoints[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "thrPointh" + i)
                                    {
                                        hpoints[i] = int.Parse(value);
                                    }
                                }
                                
                                break;
                            }

                        case VtxGraphType.ThrottleRpmMode:
                            {
                                for (int i = 0; i < 5; ++i)
                                {
                                    // The point index follows the curve number, so thrPointRpm12
                                    // is point 2 of curve 1.
                                    if (param == "thrPointRpm1" + i)
                                    {
                                        m_RpmPoints1[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "thrPointRpm2" + i)
                                    {
                                        m_RpmPoints2[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "thrPointRpm3" + i)
                                    {
                                        m_RpmPoints3[i] = int.Parse(value);
                                    }
                                }

                                // The h curve reads the same thrPointh names as
                                // ThrottleNormalMode, so both throttle modes edit the same stored
                                // values.
                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "thrPointh" + i)
                                    {
                                        hpoints[i] = int.Parse(value);
                                    }
                                }

                                break;
                            }

                        // Same layout as the throttle cases, with the pit prefix.
                        case VtxGraphType.PitchNormalMode:
                            {
                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPoint" + i)
                                    {
                                        points[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPointi" + i)
                                    {
                                        ipoints[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPointh" + i)
                                    {
                                        hpoints[i] = int.Parse(value);
                                    }
                                }

                                break;
                            }

                        case VtxGraphType.PitchRpmMode:
                            {
                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPointRpm1" + i)
                                    {
                                        m_RpmPoints1[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPointRpm2" + i)
                                    {
                                        m_RpmPoints2[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPointRpm3" + i)
                                    {
                                        m_RpmPoints3[i] = int.Parse(value);
                                    }
                                }

                                for (int i = 0; i < 5; ++i)
                                {
                                    if (param == "pitPointh" + i)
                                    {
                                        hpoints[i] = int.Parse(value);
                                    }
                                }

                                break;
                            }
                    }

                }

                // Copies the collected values into the lists cleared above; OnValueSliderChanged
                // later keeps these lists in step with the data sets.
                m_Points.AddRange(points);
                m_iPoints.AddRange(ipoints);
                m_hPoints.AddRange(hpoints);

                // New data set objects are created on every load and handed to the charts below.
                m_DataSet = new ChartData2D();
                m_iDataSet = new ChartData2D();
                m_hDataSet = new ChartData2D();

                m_RpmDataSet1 = new ChartData2D();
                m_RpmDataSet2 = new ChartData2D();
                m_RpmDataSet3 = new ChartData2D();

                
                // Each curve is a single series in row 0 with five points in columns 0 to 4; the
                // select handlers read values back using the row and column the chart reports.
                for(int i = 0; i < 5; ++i)
                {
                    m_DataSet[0, i] = points[i];
                }

                for(int i = 0; i < 5; ++i)
                {
                    m_iDataSet[0, i] = m_iPoints[i];
                }

                for(int i = 0; i < 5; ++i)
                {
                    m_hDataSet[0, i] = m_hPoints[i];
                }

                for (int i = 0; i < 5; ++i)
                {
                    m_RpmDataSet1[0, i] = m_RpmPoints1[i];
                }

                for (int i = 0; i < 5; ++i)
                {
                    m_RpmDataSet2[0, i] = m_RpmPoints2[i];
                }

                for (int i = 0; i < 5; ++i)
                {
                    m_RpmDataSet3[0, i] = m_RpmPoints3[i];
                }
                

                // Only the data sets of the current mode are given to charts; the others are built
                // but not shown.
                switch (m_GraphType)
                {
                    case VtxGraphType.ThrottleNormalMode:
                    case VtxGraphType.PitchNormalMode:
                        m_LineCharts[0].SetValues(ref m_DataSet);
                        m_LineCharts[1].SetValues(ref m_iDataSet);
                        m_LineCharts[2].SetValues(ref m_hDataSet);
                        break;
                    case VtxGraphType.ThrottleRpmMode:
                    case VtxGraphType.PitchRpmMode:
                        m_LineCharts[0].SetValues(ref m_RpmDataSet1);
                        m_LineCharts[1].SetValues(ref m_RpmDataSet2);
                        m_LineCharts[2].SetValues(ref m_RpmDataSet3);
                        m_LineCharts[3].SetValues(ref m_hDataSet);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            // Cleared even after a logged failure, so slider edits are accepted again.
            isInitialising = false;
        }

        /// <summary>
        /// Runs when a point on chart 0 in a normal mode is selected. It remembers the point for
        /// OnValueSliderChanged, enables the slider and moves the slider to the stored value.
        /// isInitialising is set around this, so if SetValue raises the slider's change callback,
        /// no edit is queued.
        /// </summary>
        public void OnSelectDelegate(int row, int column)
        {
            isInitialising = true;

            try
            {
                this.row = row;
                this.column = column;

                m_ValueSlider.enable = true;

                float val = m_DataSet[row, column];

                m_ValueSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        public void OnOverDelegate(int row, int column)
        {
        }

        /// <summary>
        /// Same as OnSelectDelegate, but reads from m_iDataSet (chart 1 in the normal modes).
        /// </summary>
        public void OnSelectDelegateI(int row, int column)
        {
            isInitialising = true;

            try
            {
                this.row = row;
                this.column = column;

                m_ValueSlider.enable = true;

                float val = m_iDataSet[row, column];

                m_ValueSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        public void OnOverDelegateI(int row, int column)
        {
        }
    
        /// <summary>
        /// Registered for chart 2 in the normal modes and for chart 3 in the RPM modes; both charts
        /// show m_hDataSet.
        /// </summary>
        public void OnSelectDelegateH(int row, int column)
        {
            isInitialising = true;

            try
            {
                this.row = row;
                this.column = column;

                m_ValueSlider.enable = true;

                float val = m_hDataSet[row, column];

                m_ValueSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        public void OnOverDelegateH(int row, int column)
        {
        }

        /// <summary>
        /// Same as OnSelectDelegate, but reads from m_RpmDataSet1 (chart 0 in the RPM modes).
        /// </summary>
        public void OnSelectDelegateRpm1(int row, int column)
        {
            isInitialising = true;

            try
            {
                this.row = row;
                this.column = column;

                m_ValueSlider.enable = true;

                float val = m_RpmDataSet1[row, column];

                m_ValueSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        /// <summary>
        /// Reads from m_RpmDataSet2 (chart 1 in the RPM modes).
        /// </summary>
        public void OnSelectDelegateRpm2(int row, int column)
        {
            isInitialising = true;

            try
            {
                this.row = row;
                this.column = column;

                m_ValueSlider.enable = true;

                float val = m_RpmDataSet2[row, column];

                m_ValueSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        /// <summary>
        /// Reads from m_RpmDataSet3 (chart 2 in the RPM modes).
        /// </summary>
        public void OnSelectDelegateRpm3(int row, int column)
        {
            isInitialising = true;

            try
            {
                this.row = row;
                this.column = column;

                m_ValueSlider.enable = true;

                float val = m_RpmDataSet3[row, column];

                m_ValueSlider.SetValue(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        /// <summary>
        /// The val argument is ignored; the value is read back from the slider as an int. The curve
        /// edited is the first chart, in index order, whose GameObject is active, rather than the
        /// chart whose select handler ran. Example: in ThrottleNormalMode with only chart 1 active,
        /// column 2 and slider value 55 set m_iDataSet[0, 2] and m_iPoints[2] to 55 and queue
        /// thrPointi2 = 55.
        /// </summary>
        public void OnValueSliderChanged( int val )
        {
            try
            {
                // Ignores callbacks raised while Setup or a select handler is setting the slider.
                if (isInitialising) return;

                int v = m_ValueSlider.GetValueAsInt();
                
                switch (m_GraphType){
                    case VtxGraphType.ThrottleNormalMode:
                        if( m_LineCharts[0].gameObject.activeSelf )
                        {
                            // The data set, the cached list and the queued write are all updated,
                            // so the chart, the list and the database agree once the queue is
                            // flushed.
                            m_DataSet[row, column] = v;
                            m_Points[column] = v;
                            UpdateProperty("thrPoint"+column, v);
                        }
                        else if( m_LineCharts[1].gameObject.activeSelf )
                        {
                            m_iDataSet[row, column] = v;
                            m_iPoints[column] = v;
                            UpdateProperty("thrPointi"+column, v);
                        }
                        else if( m_LineCharts[2].gameObject.activeSelf )
                        {
                            m_hDataSet[row, column] = v;
                            m_hPoints[column] = v;
                            UpdateProperty("thrPointh"+column, v);
                        }
                        break;

                    case VtxGraphType.PitchNormalMode:
                        if( m_LineCharts[0].gameObject.activeSelf )
                        {
                            m_DataSet[row, column] = v;
                            m_Points[column] = v;
                            UpdateProperty("pitPoint"+column, v);
                        }
                        else if( m_LineCharts[1].gameObject.activeSelf )
                        {
                            m_iDataSet[row, column] = v;
                            m_iPoints[column] = v;
                            UpdateProperty("pitPointi"+column, v);
                        }
                        else if( m_LineCharts[2].gameObject.activeSelf )
                        {
                            m_hDataSet[row, column] = v;
                            m_hPoints[column] = v;
                            UpdateProperty("pitPointh"+column, v);
                        }
                        break;

                    // The RPM modes check four charts; chart 3 edits the shared h curve under the
                    // same prefix as the RPM curves.
                    case VtxGraphType.ThrottleRpmMode:
                        if( m_LineCharts[0].gameObject.activeSelf )
                        {
                            m_RpmDataSet1[row, column] = v;
                            m_RpmPoints1[column] = v;
                            UpdateProperty("thrPointRpm1"+column, v);
                        }
                        else if( m_LineCharts[1].gameObject.activeSelf )
                        {
                            m_RpmDataSet2[row, column] = v;
                            m_RpmPoints2[column] = v;
                            UpdateProperty("thrPointRpm2"+column, v);
                        }
                        else if( m_LineCharts[2].gameObject.activeSelf )
                        {
                            m_RpmDataSet3[row, column] = v;
                            m_RpmPoints3[column] = v;
                            UpdateProperty("thrPointRpm3"+column, v);
                        }
                        else if( m_LineCharts[3].gameObject.activeSelf )
                        {
                            m_hDataSet[row, column] = v;
                            m_hPoints[column] = v;
                            UpdateProperty("thrPointh"+column, v);
                        }
                        break;

                    case VtxGraphType.PitchRpmMode:
                        if( m_LineCharts[0].gameObject.activeSelf )
                        {
                            m_RpmDataSet1[row, column] = v;
                            m_RpmPoints1[column] = v;
                            UpdateProperty("pitPointRpm1"+column, v);
                        }
                        else if( m_LineCharts[1].gameObject.activeSelf )
                        {
                            m_RpmDataSet2[row, column] = v;
                            m_RpmPoints2[column] = v;
                            UpdateProperty("pitPointRpm2"+column, v);
                        }
                        else if( m_LineCharts[2].gameObject.activeSelf )
                        {
                            m_RpmDataSet3[row, column] = v;
                            m_RpmPoints3[column] = v;
                            UpdateProperty("pitPointRpm3"+column, v);
                        }
                        else if( m_LineCharts[3].gameObject.activeSelf )
                        {
                            m_hDataSet[row, column] = v;
                            m_hPoints[column] = v;
                            UpdateProperty("pitPointh"+column, v);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the edit is dropped without being queued.
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Clears the selection when a tab panel is activated; with row and column at -1, Update
        /// also keeps the slider disabled. The val argument is not used.
        /// </summary>
        public void OnTabActivated( int val )
        {
            try
            {
                row = -1;
                column = -1;
                overRow = -1;
                overColumn = -1;
                m_ValueSlider.enable = false;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Queues an edit instead of writing it; Update or OnDisable writes the queue later.
        /// Repeated names are all kept, in order.
        /// </summary>
        public void UpdateProperty( string name, int value )
        {
            try
            {
                m_ValueList.Add(new KeyValuePair<string, int>(name, value));

                m_IsDirty = true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

        }

        /// <summary>
        /// Writes one value to the current model's row in virtual_tx, then sends a vtxUpdate plugin
        /// event with the name and the value as text. The event is sent even if no row matches the
        /// name. Failures are logged, not thrown.
        /// </summary>
        public void SetProperty( string name, int value )
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;

                string query = "UPDATE virtual_tx SET value = '" + value + "' WHERE param='" + EscapeSql(name) + "' AND model_id = (select value from sim_states where param='model_id')";
                app.ExecuteQuery(query);

                PluginEvent e = new PluginEvent();

                e.arg1 = name;
                e.arg2 = value.ToString();

                app.SendPluginEvent("vtxUpdate", e);                
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b inside the quoted SQL literal; null stays
        /// null.
        /// </summary>
        static string EscapeSql( string text )
        {
            return text == null ? null : text.Replace("'", "''");
        }
		#endregion
		
		#region Fields
		[SerializeField]
        protected VtxGraphType m_GraphType;
        [SerializeField]
        protected bool m_IsInitialising;
        /// <summary>
        /// Cached point values per curve, five each after Setup, kept in step with the data sets by
        /// OnValueSliderChanged.
        /// </summary>
        [SerializeField]
        List<int>   m_Points = new List<int>();
        [SerializeField]
        List<int>   m_iPoints = new List<int>();
        [SerializeField]
        List<int>   m_hPoints = new List<int>();
        [SerializeField]
        List<int>   m_RpmPoints1 = new List<int>();
        [SerializeField]
        List<int>   m_RpmPoints2 = new List<int>();
        [SerializeField]
        List<int>   m_RpmPoints3 = new List<int>();
        /// <summary>
        /// Data sets given to the charts; each holds one row of five columns.
        /// </summary>
        [SerializeField]
        ChartData2D m_DataSet;
        [SerializeField]
        ChartData2D m_iDataSet;
        [SerializeField]
        ChartData2D m_hDataSet;
        [SerializeField]
        ChartData2D m_RpmDataSet1;
        [SerializeField]
        ChartData2D m_RpmDataSet2;
        [SerializeField]
        ChartData2D m_RpmDataSet3;
        /// <summary>
        /// Charts by index: 0 to 2 in the normal modes and 0 to 3 in the RPM modes, as wired in
        /// Start.
        /// </summary>
        [SerializeField]
        List<LineChart> m_LineCharts = new List<LineChart>();
        [SerializeField]
        SettingsSlider m_ValueSlider;
        /// <summary>
        /// Pending (param, value) edits, not serialized; UpdateProperty fills the list and
        /// WriteQueuedEdits empties it.
        /// </summary>
        List<KeyValuePair<string, int>> m_ValueList = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Set when an edit is queued; Update flushes only while it is true.
        /// </summary>
        [SerializeField]
        bool m_IsDirty;
        /// <summary>
        /// The Time.time after which Update may flush again.
        /// </summary>
        [SerializeField]
        float m_NextUpdateTime;

        [SerializeField]
        TabButtonsUI m_GraphTab;
        /// <summary>
        /// The point chosen by the last select handler; -1 means nothing is selected.
        /// </summary>
        [SerializeField]
        int row = -1;
        [SerializeField]
        int column = -1;
        [SerializeField]
        int overRow = -1;
        [SerializeField]
        int overColumn = -1;


		#endregion
    }
}
