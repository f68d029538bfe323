/*
 * Data settings panel with a reset-all-user-data action behind a confirmation box, plus a content
 * check. ResetAllUserData shows the box, subscribes to its static confirm and cancel events and
 * disables the reset button. OnConfirmEvent, OnCancelEvent and OnDisable each remove both handlers
 * and re-enable the button; OnDisable also hides the box. Confirming clears player prefs and
 * transmitter data, sends plugin events, updates the database level and reloads when not in the
 * start menu.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
	public class SystemSettingsData : MonoBehaviour
	{		
		[SerializeField] private Button m_ResetUserData = null;
		
		private void Start() 
        {
			Setup();
        }

		private void OnEnable()
        {	
			Setup();
        }
		
		private void Setup()
		{						
		}

		private void OnDisable()
		{
			UIManager UIMgr = UIManager.instance;
			
			UIMgr.messageBoxConfirm.gameObject.SetActive(false);
			
			// Removing a newly created UnityAction works because delegate removal matches by
			// target and method, not by instance.
			MessageBoxConfirm.ConfirmEvent -= new UnityAction(OnConfirmEvent);
			MessageBoxConfirm.CancelEvent -= new UnityAction(OnCancelEvent);
			
			m_ResetUserData.interactable = true;
		}

		public void DeleteAllModels()
        {
            
        }	

		public void ResetAllUserData()
        {
			UIManager UIMgr = UIManager.instance;
			
			UIMgr.messageBoxConfirm.gameObject.SetActive(true);
			
			UIMgr.messageBoxConfirm.SetMessageText("Are you sure you want to reset all user data? This will delete all customized models, transmitter profiles and settings. The simulator will be reset to factory defaults. This action can't be undone.");
			
			// Static events; both handlers remove themselves on confirm, cancel or close. The reset
			// button is disabled in the meantime so a second click cannot add a duplicate
			// subscription.
			MessageBoxConfirm.ConfirmEvent += new UnityAction(OnConfirmEvent);
			MessageBoxConfirm.CancelEvent += new UnityAction(OnCancelEvent);
			
			m_ResetUserData.interactable = false;
        }
		
		public void VerifyData()
		{
			UIManager UIMgr = UIManager.instance;
			
			PluginManager PluginMgr = PluginManager.instance;

			// Any non-zero result from VerifyContent counts as failure.
			if (PluginMgr.VerifyContent() != 0)
			{
				UIMgr.ShowInformation("Verification fail. Please verify your files via the steam client.", 5.0f);
			}
			else
			{
				UIMgr.ShowInformation("Files verified. Please also verify your files via the steam client.", 5.0f);
			}
		}
		
		public void OnConfirmEvent()
		{
			// Unsubscribes first, so the handlers do not stay attached while the reset steps below
			// run.
			MessageBoxConfirm.ConfirmEvent -= new UnityAction(OnConfirmEvent);
			MessageBoxConfirm.CancelEvent -= new UnityAction(OnCancelEvent);
			
			m_ResetUserData.interactable = true;
			
			
			UnityEngine.PlayerPrefs.DeleteAll();
			
			ApplicationManager ApplicationMgr = ApplicationManager.instance;
			
			Transmitter.instance.DeleteAll();
			
			// destroyModel is sent only outside the start menu, the same condition that guards the
			// reload at the end.
			if (ApplicationMgr.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU)
			{
				ApplicationMgr.SendPluginEvent("destroyModel", new PluginEvent());
			}

			ApplicationMgr.SendPluginEvent("ResetUserData", new PluginEvent());

			DatabaseManager DBMgr = DatabaseManager.instance;
			DBMgr.UpdateDatabaseLevel();

			DBMgr.SetSettingAsBool("firstrun", false);

			Setup();
			
			if (ApplicationMgr.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU)
			{
				LoadingManager.instance.Reload();
			}
		}

		public void OnCancelEvent()
		{
			MessageBoxConfirm.ConfirmEvent -= new UnityAction(OnConfirmEvent);
			MessageBoxConfirm.CancelEvent -= new UnityAction(OnCancelEvent);
			
			m_ResetUserData.interactable = true;
			
			Setup();
		}
	}
}
