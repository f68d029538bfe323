/*
 * A heads-up display that writes frame rate, physics and controls rates, speed and rotor RPM from
 * ApplicationManager's weldetroState.stats into Text fields. The fields refresh at most once every
 * 0.2 seconds. Each frame it also reads the current model avatar's type, showing the rotor RPM
 * widget for helicopters and planes and hiding it for cars and multi-rotors.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
public class Hud : UIDialog
{
    public Text m_FpsText;
	public Text m_PhysicsFpsText;

    [SerializeField]
    private Text m_ControlsFpsText;

	public Text m_VelocityText;
    public Text m_RotorRPMText;	

    public GameObject m_RotorRPM;

    public float m_NextUpdate = 0f;

    public float fps;

	public Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;

	public float m_UpdateInterval = 5.0f;

    public override void Start()
    {
	
    }

	/// <summary>
	/// Null-tolerant, so an unassigned m_RotorRPM is simply ignored.
	/// </summary>
	private void HideUI(GameObject ui)
	{
		if (ui) 
		{
			ui.SetActive(false);
		}
	}

	private void ShowUI(GameObject ui)
	{
		if (ui) 
		{
			ui.SetActive(true);
		}
	}

    public void UpdateInfo()
    {
        // Fields refresh only once m_NextUpdate has passed. The timer advances even when
        // ApplicationManager is missing, so the lookups are retried at most every 0.2 seconds.
        if (m_NextUpdate < Time.time)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                if (m_FpsText)
                {
                    // A smoothDeltaTime of 0.0167 gives 59.88, which is truncated to 59.
                    int fps = (int)(1.0f / Time.smoothDeltaTime);
                    m_FpsText.text = fps.ToString();
                }

                if (m_PhysicsFpsText) 
				{
					int fps = (int)applicationManager.weldetroState.stats.physicsFPS;
					m_PhysicsFpsText.text = fps.ToString();
				}

                if (m_ControlsFpsText)
                {
                    int fps = (int)(applicationManager.weldetroState.stats.controlsFPS);
                    m_ControlsFpsText.text = fps.ToString();
                }

                if (m_VelocityText)
                {
                    // Speed units other than the two handled here leave the text unchanged.
                    switch (applicationManager.speedUnits)
                    {
                        case ApplicationManager.ESpeedUnits.Mph:
                            {
                                int velocityInKilometersPerHour = (int)(applicationManager.weldetroState.stats.velocityMPH);
                                m_VelocityText.text = velocityInKilometersPerHour.ToString() + " mph";
                                break;
                            }
                        case ApplicationManager.ESpeedUnits.Kmh:
                            {
                                // Stats hold mph, so 60 mph × 1.60934 = 96.56, shown as "96 km/h".
                                int velocityInKilometersPerHour = (int)(applicationManager.weldetroState.stats.velocityMPH * 1.60934f);
                                m_VelocityText.text = velocityInKilometersPerHour.ToString() + " km/h";
                            }
                            break;
                    }
                }

                if (m_RotorRPMText)
                {
                    int rotorRpm = (int)(applicationManager.weldetroState.stats.rotorRPM);
                    m_RotorRPMText.text = rotorRpm.ToString();
                }
            }

            m_NextUpdate = Time.time + 0.2f;

        }


    }

    public override void Update()
    {
        UpdateInfo();

        ApplicationManager applicationManager = ApplicationManager.instance;
        if (applicationManager)
        {
            ModelController modelController = applicationManager.modelController;
            if (modelController)
            {
				Model model = modelController.modelAvatar;
				if (model) 
				{
                    // m_ModelType keeps the last type seen when there is no manager, controller or
                    // avatar, so the widget keeps its state.
                    m_ModelType = model.modelType;
				}
            }
        }

        // E_MODEL_TYPE_UNKNOWN and any type not listed leave m_RotorRPM as it is.
        switch (m_ModelType)
        {
            case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                ShowUI(m_RotorRPM);
                break;
            case Model.ModelType.E_MODEL_TYPE_PLANE:
                ShowUI(m_RotorRPM);
                break;
            case Model.ModelType.E_MODEL_TYPE_CAR:
                HideUI(m_RotorRPM);
                break;
            case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                HideUI(m_RotorRPM);
                break;
        }
    }
}
}
