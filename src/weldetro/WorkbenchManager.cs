/*
 * Persistent singleton that, after each scene load, shows the component selector when the
 * application is in the work bench state and a model avatar exists, hiding the HTML dialog named
 * component_selector, and deactivates the selector in any other state. The static instance is
 * whichever object ran Awake last; Awake and Start both mark it to survive scene loads.
 */
using UnityEngine;

namespace weldetro
{
	// -------------------------------------------------------------------------
	// -------------------------------------------------------------------------
	public class WorkbenchManager : MonoBehaviour
	{
		private static WorkbenchManager _instance;
		
		public ComponentSelector	m_ComponentSelector;
		
		
		// -------------------------------------------------------------------------
		public static WorkbenchManager instance
		{
			get
			{
				return _instance;
			}
		}


		// -------------------------------------------------------------------------
		void Awake ()
		{		
			_instance = this;
			
			// Make this persistent
			DontDestroyOnLoad(this);
		}
		
		// -------------------------------------------------------------------------
		void Start() 
		{
			// Make this persistent
			DontDestroyOnLoad(this);
		}

		// -------------------------------------------------------------------------
		void UpdateComponentSelectVisibility()
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			if (appMgr != null)
			{
				// Nothing changes when the state is work bench but no model avatar exists yet.
				if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
				{
					Model modelAvatar = appMgr.modelController.modelAvatar;
					if (modelAvatar != null)
					{
						if (m_ComponentSelector.gameObject.activeInHierarchy == false)
						{
							m_ComponentSelector.gameObject.SetActive(true);
						}
						
						UIManager uiMngr = UIManager.instance;
						if (uiMngr != null)
						{
							// The HTML dialog is hidden whenever the scene selector is shown, so
							// the two are not visible together.
							HtmlDialog htmlDialog = uiMngr.GetHtmlDialog("component_selector");
							if (htmlDialog != null)
							{
								htmlDialog.Hide();
							}
						}
					}
				}
				else
				{
					if (m_ComponentSelector.gameObject.activeInHierarchy == true)
					{
						m_ComponentSelector.gameObject.SetActive(false);
					}
				}
			}
		}

		// -------------------------------------------------------------------------
		void Update()
		{	
		}
		
		// -------------------------------------------------------------------------
		public void OnLevelWasLoaded(int level)
		{
			// Unity invokes this after a scene loads; visibility is only re-evaluated here,
			// because Update does nothing.
			UpdateComponentSelectVisibility();
		}		
		
	}
}
