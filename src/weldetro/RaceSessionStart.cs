/*
 * Every frame, shows either the host or the client control panel, depending on race mode and
 * multiplayer room state, and hides both outside race mode.
 */
using UnityEngine;
using UnityEngine.UI;

using weldetro;

namespace weldetro {
	public class RaceSessionStart : UIDialog {
		[SerializeField]
		private GameObject m_HostControls;

		[SerializeField]
		private GameObject m_ClientControls;

		private void HideUI(GameObject ui){
			if (ui) {
				ui.SetActive(false);
			}
		}

		private void ShowUI(GameObject ui){
			if (ui) {
				ui.SetActive(true);
			}
		}

		public override void Start(){
		}

		public override void Update(){
			ApplicationManager am = ApplicationManager.instance;
			if (am) {
				if (am.isRaceMode) {
					if (MultiplayerConnector.inRoom) {
						if (MultiplayerConnector.isHost) {
							ShowUI (m_HostControls);
							HideUI (m_ClientControls);
						} else {
							HideUI (m_HostControls);
							ShowUI (m_ClientControls);
						}
					} else {
						// Outside a multiplayer room the local player gets the host controls.
						ShowUI (m_HostControls);
						HideUI (m_ClientControls);
					}
				} else {
					// Both panels must be assigned here, because they are deactivated without the
					// null check that HideUI applies.
					m_HostControls.gameObject.SetActive (false);
					m_ClientControls.gameObject.SetActive (false);
				}
			}
		}

		void OnEnable(){
		}

		/// <summary>
		/// Clearing race mode makes the next Update hide both panels.
		/// </summary>
		public void OnClickExitRace(){
			ApplicationManager am = ApplicationManager.instance;
			if (am) {
				am.isRaceMode = false;
			}
		}
	}
}
