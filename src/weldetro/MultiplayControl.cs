/*
 * Shows and changes the Photon multiplayer session state. UpdateInfo shows the host panel and
 * player count to the master client, shows the client panel to other players, and hides the whole
 * control when not connected. Join and spectate set the application manager's spectator flag.
 * Leave exits the room, clears the auto-connect and online flags, and disconnects through
 * MultiplayerConnector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class MultiplayControl : MonoBehaviour
    {
        public GameObject m_ClientSessionPanel = null;
        public GameObject m_HostSessionPanel = null;
        public Text m_NumPlayersText = null;

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Nothing in this class calls this, so the panels change only when other code invokes it.
        /// </summary>
        public void UpdateInfo()
        {
            if (PhotonNetwork.connected)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    if (m_HostSessionPanel)
                    {
                        m_HostSessionPanel.SetActive(true);
                    }
                    if (m_ClientSessionPanel)
                    {
                        m_ClientSessionPanel.SetActive(false);
                    }


                    // Only the host's player count text is refreshed, and a client leaves it as
                    // last set.
                    if (m_NumPlayersText)
                    {
                        m_NumPlayersText.text = PhotonNetwork.countOfPlayers.ToString();
                    }
                }
                else
                {
                    if (m_HostSessionPanel)
                    {
                        m_HostSessionPanel.SetActive(false);
                    }
                    if (m_ClientSessionPanel)
                    {
                        m_ClientSessionPanel.SetActive(true);
                    }
                }
            }
            else
            {
                // The control deactivates its own GameObject and stays hidden until other code
                // activates it again.
                this.gameObject.SetActive(false);
            }
        }

        public void JoinSession()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                // The flag is written only when it differs, so any work behind its setter runs
                // only on an actual change. SpectateSession does the same in reverse.
                if (appManager.enableSpectatorMode == true)
                {
                    appManager.enableSpectatorMode = false;
                }
            }
        }

        public void SpectateSession()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                if (appManager.enableSpectatorMode == false)
                {
                    appManager.enableSpectatorMode = true;
                }
            }
        }

        public void LeaveSession()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                // The room is left first, and both flags are cleared before the connector's
                // Disconnect runs.
                PhotonNetwork.LeaveRoom(true);

                // disconnects from all multiplayer server
                appManager.autoConnect = false;

                appManager.isOnline = false;

                MultiplayerConnector.Instance.Disconnect();
            }
        }

    }
}
