/*
 * Shows the flight buttons for the loaded model's kind, with one group each for helicopter, plane,
 * multi-rotor and car, and hides the other three. The type is read from the application's model
 * avatar. The groups are refreshed whenever the panel is enabled and whenever ApplicationManager
 * raises modelLoaded.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;




using json = weldetro.json;

namespace weldetro
{
    public class FlightPanel : MonoBehaviour
    {
        public FlightPanelButtons m_HeliButtons;

        public FlightPanelButtons m_PlaneButtons;

        public FlightPanelButtons m_DroneButtons;

        public FlightPanelButtons m_CarButtons;

        public string[] m_DialogToggles;

        public Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;

        // Use this for initialization
        void Start()
        {
            // The subscription lasts from Start to OnDestroy, so OnModelLoad also runs while the
            // panel is disabled.
            ApplicationManager.modelLoaded += OnModelLoad;
        }

        void OnDestroy()
        {
            ApplicationManager.modelLoaded -= OnModelLoad;
        }

        /// <summary>
        /// In Unity, OnEnable runs before Start, so the first refresh comes from here rather than
        /// from the model-load event.
        /// </summary>
        void OnEnable()
        {
            SetupModelType();
            ShowUI();
        }

        void HideUI(GameObject ui)
        {
            if (ui && ui.activeInHierarchy)
            {
                ui.SetActive(false);
            }
        }

        void ShowUI(GameObject ui)
        {
            if (ui && !ui.activeInHierarchy)
            {
                ui.SetActive(true);
            }
        }

        void OnModelLoad(int val)
        {
            SetupModelType();
            ShowUI();
        }
		
		/// <summary>
		/// Any link in the chain may be missing. If one is, m_ModelType keeps its previous value,
		/// which starts as E_MODEL_TYPE_UNKNOWN.
		/// </summary>
		void SetupModelType()
		{
			var app = ApplicationManager.instance;
			if(app)
			{
				var mc = app.modelController;
				if(mc)
				{
					var model = mc.modelAvatar;
					if(model)
					{
						m_ModelType = model.modelType;
					}
				}
			}			
		}

        void ShowUI()
        {
            // A type without a case, such as E_MODEL_TYPE_UNKNOWN, leaves every group as it is.
            switch (m_ModelType)
            {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:

                    ShowUI(m_HeliButtons.gameObject);
                    HideUI(m_PlaneButtons.gameObject);
                    HideUI(m_DroneButtons.gameObject);
                    HideUI(m_CarButtons.gameObject);

                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:

                    HideUI(m_HeliButtons.gameObject);
                    ShowUI(m_PlaneButtons.gameObject);
                    HideUI(m_DroneButtons.gameObject);
                    HideUI(m_CarButtons.gameObject);

					break;
				
				case Model.ModelType.E_MODEL_TYPE_CAR:

                    HideUI(m_HeliButtons.gameObject);
                    HideUI(m_PlaneButtons.gameObject);
                    HideUI(m_DroneButtons.gameObject);
                    ShowUI(m_CarButtons.gameObject);
					
					break;                
				
				case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:

                    HideUI(m_HeliButtons.gameObject);
                    HideUI(m_PlaneButtons.gameObject);
                    ShowUI(m_DroneButtons.gameObject);
                    HideUI(m_CarButtons.gameObject);
					
					break;

            } // end switch
        }

    }
}
