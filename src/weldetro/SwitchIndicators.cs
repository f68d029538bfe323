/*
 * Shows switch states as colored indicators on one vehicle-type panel at a time. SwitchIndicators
 * reads the loaded model's type, hides the heli, plane, car and drone panels and shows the one
 * that matches. It also refreshes the battery panel every 0.3 s and sends JSON status only to the
 * matching panel. Each SwitchIndicatorsPanel polls the shared switch data every 0.2 s during work
 * bench or flight, casts each integer to an IndicatorStates value and stores it on a
 * SwitchIndicator. The SwitchIndicator then recolors its image every frame. For a helicopter, a
 * panel shows either its RPM indicators or its Norm and Idle pair, depending on the mode value.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;

namespace weldetro
{

    /// <summary>
    /// Holds one indicator's state. The owning panel writes the state and Update turns it into an
    /// image color, so a change shows on the next frame.
    /// </summary>
    public class SwitchIndicator : MonoBehaviour
    {
		
		[SerializeField] private Image m_Panel;
		[SerializeField] private Text m_Text;
		/// <summary>
		/// Stays IND_RED until the owning panel first writes a value.
		/// </summary>
		[SerializeField] private SwitchIndicators.IndicatorStates m_State = SwitchIndicators.IndicatorStates.IND_RED;
		[SerializeField] private string m_SwitchName = string.Empty;

		 public Image panel{ get { return m_Panel; } set { m_Panel = value; } }
        public Text text{ get { return m_Text; } set { m_Text = value; } }
        public SwitchIndicators.IndicatorStates state{ get { return m_State; } set { m_State = value; } }
        public string switchName { get { return m_SwitchName; } set { m_SwitchName = value; } }

		void Start()
		{
			
		}

		void Update()
		{
			// The color is applied every frame rather than in the setter, so a state written
			// before the image is assigned still shows once it is. A cast integer outside the four
			// members matches no case and leaves the previous color.
			switch(m_State)
			{
				case SwitchIndicators.IndicatorStates.IND_DISABLED:
					if (panel){ panel.color = Color.gray; }
					break;
					
				case SwitchIndicators.IndicatorStates.IND_RED:
					if (panel){ panel.color = Color.red; }
					break;
					
				case SwitchIndicators.IndicatorStates.IND_ORANGE:
					if (panel){ panel.color = Color.blue; }
					break;
					
				case SwitchIndicators.IndicatorStates.IND_GREEN:
					if (panel){ panel.color = Color.green; }
					break;
					
			}	
		}
		
				
    }



    public class SwitchIndicators : UIDialog
    {
		/// <summary>
		/// The members take the values 0 to 3 in declaration order, and SetState casts raw integers
		/// straight to this enum, so the order must stay aligned with those integers. For example,
		/// 3 gives IND_GREEN and 1 gives IND_RED.
		/// </summary>
		public enum IndicatorStates
		{
			IND_DISABLED,
			IND_RED,
			IND_ORANGE,
			IND_GREEN,
		}
		
		public SwitchIndicatorsPanel m_HeliPanel;
		public SwitchIndicatorsPanel m_PlanePanel;
		public SwitchIndicatorsPanel m_DronePanel;
		public SwitchIndicatorsPanel m_CarPanel;
		public SwitchIndicatorsPanel m_BoatPanel;
		public SwitchIndicatorsPanel m_TruckPanel;

		public BatteryPanel m_BatteryPanel;
		
		/// <summary>
		/// Time.time after which Update next reads switch data. Starting at 0 makes the first
		/// Update read at once.
		/// </summary>
		[SerializeField] public float m_NextUpdateTime = 0.0f;
		/// <summary>
		/// Keeps the last type seen, so when no model is loaded the panel choice falls back to the
		/// previous type.
		/// </summary>
		public Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;
		 
        public override void Start()
        {
            base.Start();

            // The handler is subscribed to a static event and removed in OnDestroy, so the event
            // holds no reference to a destroyed dialog.
            ApplicationManager.modelLoaded += OnModelLoaded;
        }
        
		public override void OnDestroy()
		{
			ApplicationManager.modelLoaded -= OnModelLoaded;
			
			base.OnDestroy();
		}
		
		
		/// <summary>
		/// Reads the model type, hides four panels and shows the one that matches. Any type without
		/// a case below leaves all four hidden. Exceptions are caught and logged here.
		/// </summary>
		private void SetupModelPanel()
		{
			try
			{
				ApplicationManager ApplicationMgr = ApplicationManager.instance;
				if (ApplicationMgr)
				{
					Model Model = ApplicationMgr.modelController.modelAvatar;
					if (Model)
					{
						m_ModelType = Model.modelType;
					}
				}
				
				// Hide all panels
				if (m_HeliPanel) { m_HeliPanel.gameObject.SetActive(false); }
				if (m_PlanePanel) { m_PlanePanel.gameObject.SetActive(false); }
				if (m_CarPanel) { m_CarPanel.gameObject.SetActive(false); }
				if (m_DronePanel) { m_DronePanel.gameObject.SetActive(false); }
				
				switch(m_ModelType)
				{
					case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
						if (m_HeliPanel) { m_HeliPanel.gameObject.SetActive(true); }
						break;
					
					case Model.ModelType.E_MODEL_TYPE_PLANE:
						if (m_PlanePanel) { m_PlanePanel.gameObject.SetActive(true); }
						break;
						
					case Model.ModelType.E_MODEL_TYPE_CAR:
						if (m_CarPanel) { m_CarPanel.gameObject.SetActive(true); }
						break;
						
					case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
						if (m_DronePanel) { m_DronePanel.gameObject.SetActive(true); }
						break;
				}
			}
			catch (System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}

		/// <summary>
		/// The argument is not used; only the fact that a model loaded matters.
		/// </summary>
		private void OnModelLoaded(int val)
		{
			SetupModelPanel();
		}
		
		/// <summary>
		/// Re-selects the panel each time the dialog is enabled, in case the model changed while it
		/// was hidden.
		/// </summary>
		private void OnEnable()
		{
			try 
			{
				SetupModelPanel();
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
		
		private void OnBecameVisible()
		{
			try 
			{
				SetupModelPanel();
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
		
		/// <summary>
		/// Re-selects the panel after a scene load.
		/// </summary>
		private void OnLevelWasLoaded(int level)
		{
			try 
			{
				SetupModelPanel();
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}

		public override void Update()
		{
			// The interval is measured in Time.time, so it follows scaled game time.
			if (m_NextUpdateTime < Time.time)
			{
				ApplicationManager ApplicationMgr = ApplicationManager.instance;
				
				WeldetroSwitchIndicatorsData SwitchData = ApplicationMgr.weldetroState.switchIndicatorsData;
																			
				if (m_BatteryPanel)
				{
					m_BatteryPanel.SetBatteryPower(SwitchData.batteryState);
				}
				
				m_NextUpdateTime = Time.time + 0.3f; 	// 300 MS
			}
		}
		
		
		/// <summary>
		/// Updates the battery first, then re-reads the model type so the data goes only to the
		/// panel for the current type.
		/// </summary>
		public void SetStatusFromJson(weldetro.json.switch_indicators_data data)
		{
			if (m_BatteryPanel)
			{
				m_BatteryPanel.SetBatteryPower(data.batteryState);
			}
			
			ApplicationManager ApplicationMgr = ApplicationManager.instance;
			if (ApplicationMgr)
			{
				Model Model = ApplicationMgr.modelController.modelAvatar;
				if (Model)
				{
					m_ModelType = Model.modelType;
				}
			}
			
			switch(m_ModelType)
			{
				case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
					if (m_HeliPanel) { m_HeliPanel.SetStatusFromJson(data); }
					break;
				
				case Model.ModelType.E_MODEL_TYPE_PLANE:
					if (m_PlanePanel) { m_PlanePanel.SetStatusFromJson(data); }
					break;
					
				case Model.ModelType.E_MODEL_TYPE_CAR:
					if (m_CarPanel) { m_CarPanel.SetStatusFromJson(data); }
					break;
					
				case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
					if (m_DronePanel) { m_DronePanel.SetStatusFromJson(data); }
					break;
			}
		}
		
    }

    /// <summary>
    /// One vehicle's set of indicators. Update copies polled switch values into them, and
    /// SetupNormalMode decides whether the RPM list or Norm and Idle are visible.
    /// </summary>
    public class SwitchIndicatorsPanel : MonoBehaviour
    {
		[SerializeField] private SwitchIndicator m_Norm;
		[SerializeField] private SwitchIndicator m_Idle;
		[SerializeField] private SwitchIndicator m_Hold;
		[SerializeField] private SwitchIndicator m_DR;
		[SerializeField] private SwitchIndicator m_Bail;
		[SerializeField] private SwitchIndicator m_Mode;
		[SerializeField] private SwitchIndicator m_Acro;
		[SerializeField] private SwitchIndicator m_Horizon;
		[SerializeField] private SwitchIndicator m_Angle;
		[SerializeField] private SwitchIndicator m_Air;
		[SerializeField] private SwitchIndicator m_Adapter;
		[SerializeField] private SwitchIndicator m_Tx;

		/// <summary>
		/// Update writes these only when the list has exactly three entries, in the order rpm1,
		/// rpm2, rpm3.
		/// </summary>
		[SerializeField] List<SwitchIndicator> m_RPM = new List<SwitchIndicator>();

        /// <summary>
        /// Always change this through normalMode, so that visibility is updated when the value
        /// changes.
        /// </summary>
        [SerializeField] private bool m_NormalMode = false;
		[SerializeField] public float m_NextUpdateTime = 0.0f;
		/// <summary>
		/// For a helicopter in normal mode: hides the RPM indicators and shows Norm and Idle. For a
		/// helicopter otherwise: the reverse. For any other model: hides all three groups. Nothing
		/// changes when no controller or model exists. Each SetActive call is guarded so it only
		/// runs when the active state actually differs.
		/// </summary>
		private void SetupNormalMode()
		{
			try
			{	
				ApplicationManager ApplicationMgr = ApplicationManager.instance;
					
				ModelController ModelCtrl = ApplicationMgr.modelController;
				if (ModelCtrl)
				{
					Model Model = ModelCtrl.modelAvatar;
					if (Model)
					{
						if (Model.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
						{
							if (m_NormalMode)
							{		
								foreach(SwitchIndicator RPM in m_RPM)
								{
									if (RPM)
									{
										if (RPM.gameObject.GetActive())
										{
											RPM.gameObject.SetActive(false);
										}
									}
								}
							
								if (m_Norm)
								{
									if (!m_Norm.gameObject.GetActive())
									{
										m_Norm.gameObject.SetActive(true);
									}
								}
								
								if (m_Idle)
								{
									if (!m_Idle.gameObject.GetActive())
									{
										m_Idle.gameObject.SetActive(true);
									}
								}
							}
							else
							{
								foreach(SwitchIndicator RPM in m_RPM)
								{
									if (RPM)
									{
										if (!RPM.gameObject.GetActive())
										{
											RPM.gameObject.SetActive(true);
										}
									}
								}
							
								if (m_Norm)
								{
									if (m_Norm.gameObject.GetActive())
									{
										m_Norm.gameObject.SetActive(false);
									}
								}
								
								if (m_Idle)
								{
									if (m_Idle.gameObject.GetActive())
									{
										m_Idle.gameObject.SetActive(false);
									}
								}
							}
						}
						else
						{
							foreach(SwitchIndicator RPM in m_RPM)
							{
								if (RPM)
								{
									if (RPM.gameObject.GetActive())
									{
										RPM.gameObject.SetActive(false);
									}
								}
							}
							
							if (m_Norm)
							{
								if (m_Norm.gameObject.GetActive())
								{
									m_Norm.gameObject.SetActive(false);
								}
							}
							
							if (m_Idle)
							{
								if (m_Idle.gameObject.GetActive())
								{
									m_Idle.gameObject.SetActive(false);
								}
							}
						}
					}
				}	
			}
			catch (System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
    
        public bool normalMode
        {
            get { return m_NormalMode; }
            // SetupNormalMode runs only on an actual change, so Update can assign this every 0.2 s
            // without reapplying visibility each time.
            set 
            { 
                if (m_NormalMode != value) 
                { 
                    m_NormalMode = value; 								
					SetupNormalMode();
                }
            }
        }
		
		/// <summary>
		/// The argument is not used.
		/// </summary>
		private void OnModelLoaded(int val)
		{
			try
			{
				SetupNormalMode();
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
		
        /// <summary>
        /// Subscribes for later model loads, then applies visibility at once for a model that may
        /// already be present.
        /// </summary>
        void Start() 
        { 
			ApplicationManager.modelReady += OnModelLoaded;
			
			SetupNormalMode();
        }
		
		private void Update()
		{
			try 
			{
				if (m_NextUpdateTime < Time.time)
				{
					ApplicationManager ApplicationMgr = ApplicationManager.instance;	
					
					// Outside these two states the indicators keep their last values, but the
					// timer below still advances.
					if (ApplicationMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH
						|| ApplicationMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
					{
						WeldetroState State = ApplicationMgr.weldetroState;
															
						WeldetroSwitchIndicatorsData SwitchData = State.switchIndicatorsData;																

						// A mode of 1 means normal mode. A mode of 0 writes the three RPM values;
						// any other value writes Norm and Idle instead.
						normalMode = SwitchData.mode == 1;
						if (SwitchData.mode == 0)
						{
							if (m_RPM.Count == 3)
							{
								SetState(m_RPM[0],  SwitchData.rpm1);
								SetState(m_RPM[1],  SwitchData.rpm2);
								SetState(m_RPM[2],  SwitchData.rpm3);
							}
						}
						else
						{
							SetState(m_Norm,  	SwitchData.norm);
							SetState(m_Idle,  	SwitchData.idle);
						}
						
						SetState(m_Acro,  	SwitchData.acroMode);
						SetState(m_Horizon, SwitchData.horizonMode);
						SetState(m_Angle,   SwitchData.angleMode);
						SetState(m_Air,   	SwitchData.airMode);
						
						SetState(m_Hold, 	SwitchData.hold);
						// A dualRate of 1 stays 1 (IND_RED); any other value becomes 3
						// (IND_GREEN). For example, 0 and 2 both show green.
						SetState(m_DR,   	(SwitchData.dualRate != 1 ? 3 : 1));
						
						SetState(m_Bail, 	SwitchData.bail);
						SetState(m_Mode,	SwitchData.bailMode);
						
						SetState(m_Adapter,	SwitchData.adapter);
						
						// When tx is 1, the value is replaced by joystick presence: 3 (green) if
						// at least one joystick is listed, otherwise 1 (red). Any other tx value
						// is cast directly.
						if (SwitchData.tx == 1)
						{
							WeldetroInputManager InputMgr = WeldetroInputManager.instance;
							
							List<Joystick> Joysticks = InputMgr.joysticks;
							if (Joysticks.Count > 0)
							{
								SetState(m_Tx,  3);
							}
							else
							{
								SetState(m_Tx,  1);
							}
						}
						else
						{
							SetState(m_Tx,  SwitchData.tx);
						}
					}
					
					m_NextUpdateTime = Time.time + 0.2f; 	// 200 MS
				}
			}
			catch (System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
		
		/// <summary>
		/// Casts with no range check. A null indicator is skipped, so unassigned slots are allowed.
		/// </summary>
		private void SetState(SwitchIndicator switchIndicator, int value)
		{
			if (switchIndicator)
			{
				switchIndicator.state = (SwitchIndicators.IndicatorStates)value;
			}			
		}
		
		/// <summary>
		/// Writes the JSON values directly, without the dualRate and tx remapping that Update
		/// applies. While in work bench or flight, the next Update overwrites hold, dual rate,
		/// bail, mode, adapter and tx.
		/// </summary>
		public void SetStatusFromJson(weldetro.json.switch_indicators_data data)
		{				
			try 
			{				
				SetState(m_Norm,  		data.norm);
				SetState(m_Idle,  		data.idle);			
				SetState(m_Hold, 		data.hold);
				SetState(m_DR,   		data.dualRate);				
				SetState(m_Bail, 		data.bail);
				SetState(m_Mode,		data.bailMode);				
				SetState(m_Adapter,		data.adapter);
				SetState(m_Tx,  		data.tx);
			}
			catch (System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
		
		
		/// <summary>
		/// Re-applies visibility after a scene load.
		/// </summary>
		private void OnLevelWasLoaded(int level)
		{
			try 
			{
				SetupNormalMode();
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
    }

}
