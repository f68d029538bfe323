/*
 * Keeps a chat panel's Photon chat connection in step with the multiplayer session. OnEnable
 * connects at once with a stored player name. Update then rechecks every ten seconds and connects
 * with PhotonNetwork.playerName once the multiplayer connector is in a room and the chat is still
 * offline.
 */
using UnityEngine.UI;

namespace weldetro
{
   public class ChatDialog : UIDialog
   {
	 private float m_ConnectCheckTime;
	 
	 [UnityEngine.SerializeField]
	 private PhotonChatUI.Chat m_Chat;
		 public PhotonChatUI.Chat chat
		 {
			 get { return m_Chat; }
         set { m_Chat = value; }
		 }
		
		[UnityEngine.SerializeField]
	 private PhotonChatUI.ChatUI m_ChatUI;
		 public PhotonChatUI.ChatUI chatUI
		 {
			 get { return m_ChatUI; }
         set { m_ChatUI = value; }
		 }

    [UnityEngine.SerializeField]
    private UnityEngine.Vector2 m_FlightModePosition = UnityEngine.Vector2.zero;

    [UnityEngine.SerializeField]
    private UnityEngine.Vector2 m_WorkbenchPosition = UnityEngine.Vector2.zero;

        public override void Start() {}

       public override void Update()
       {
		   // m_ConnectCheckTime starts at zero, so the first frame runs a check. After that it
		   // holds the game time of the next check.
		   if (m_ConnectCheckTime < UnityEngine.Time.time)
		   {
			   string playerName = PhotonNetwork.playerName;
			   UnityEngine.Debug.Log("ChatDialog.Update: isConnected=" + m_ChatUI.isConnected +
			   " inRoom=" + MultiplayerConnector.inRoom + 
			   " timeSinceLevel=" + UnityEngine.Time.timeSinceLevelLoad + 
			   " playerName=" + playerName);

			   // Checks within the first 10 s after a level load only log, so the first connect
			   // attempt comes from a later check.
			   if (UnityEngine.Time.timeSinceLevelLoad > 10.0f &&
				   MultiplayerConnector.isConnected &&
				   MultiplayerConnector.inRoom &&
				   !m_ChatUI.isConnected)
			   {
				   if (!string.IsNullOrEmpty(playerName))
				   {
					   UnityEngine.Debug.Log("ChatDialog: Versuche Connect mit: " + playerName);
               m_ChatUI.Connect(playerName);
				   }
				   else
				   {
					   UnityEngine.Debug.Log("ChatDialog: playerName ist leer!");
				   }
			   }

			   // Rescheduled whether or not a connect was tried, so a chat that is still offline
			   // is tried again about ten seconds later.
			   m_ConnectCheckTime = UnityEngine.Time.time + 10.0f;
		   }
       }

		public void UpdateVisibility()
		{
			if (!MultiplayerConnector.isConnected)
			{
				gameObject.SetActive(false);
			}
		}

		public void UpdateConnect()
		{
	         
		}

      private void SetupPosition()
      {
    }

      public void OnLevelWasLoaded(int level)
      {
         SetupPosition();
      }

      private void OnEnable()
      {
         ApplicationManager app = ApplicationManager.instance;
         // Name fallback order: ApplicationManager.playerName, then the "playerName" preference,
         // then "Untitled" when that preference is unset.
         if (chatUI && !chatUI.isConnected)
         {
            if (!string.IsNullOrEmpty(app.playerName))
            {
               chatUI.Connect(app.playerName);
            }
            else
            {
               string playerName = UnityEngine.PlayerPrefs.GetString("playerName", "Untitled");
               chatUI.Connect(playerName);
            }
         }
      }
   }
}
