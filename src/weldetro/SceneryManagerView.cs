/*
 * Keeps a multiplayer guest on the same scenery as the room. Update polls against a Time.time
 * deadline. On each check a guest refreshes the room state, compares the session's scenery id with
 * the id SceneryManager holds for the game state, and loads the session's scene when they differ.
 * The host instead refreshes the room state after each scene load, and that is the state guests
 * then read.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using weldetro.json;

namespace weldetro
{
    public class SceneryManagerView : MonoBehaviour
    {
        // Private Members
        [SerializeField]
        private float m_NextSceneCheck;


        // Methods
        public SceneryManagerView()
        {
        }

        void Start()
        {
            // Both static events are hooked here and unhooked in OnDestroy, so they stop calling
            // this view once it is destroyed.
            ApplicationManager.sceneUnloaded += SceneWasUnloaded;
            ApplicationManager.sceneLoaded += LevelWasLoaded;
        }

        void OnDestroy()
        {
            ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
            ApplicationManager.sceneLoaded -= LevelWasLoaded;
        }

        void Update()
        {
            // m_NextSceneCheck starts at 0, so polling begins once Time.time passes zero; each
            // branch below pushes it 10 or 20 seconds ahead.
            if (m_NextSceneCheck < Time.time)
            {
                if (MultiplayerConnector.inRoom)
                {
                    if (MultiplayerConnector.isHost == false)
                    {
                        ApplicationManager appl = ApplicationManager.instance;
                        SceneryManager sceneManager = SceneryManager.instance;

                        // A guest's session is read again from the room, whose scenery the host sets.
                        appl.UpdateCurrentRoomState();
                        session sessionJson = appl.currentSession;
                        if (sessionJson != null)
                        {
                            if (sceneManager.gameStateSceneId != sessionJson.sceneryId)
                            {
                                // A differing id of zero or below, like a null session, leaves the
                                // deadline unchanged, so the check repeats on the next frame.
                                if (sessionJson.sceneryId > 0)
                                {
                                    ApplicationManager.instance.LoadCurrentScene(sessionJson.sceneryId);

                                    // Give the current scene some seconds to load 
                                    m_NextSceneCheck = Time.time + 20;
                                }
                            }
                            else
                            {
                                m_NextSceneCheck = Time.time + 10;
                            }
                        }
                    }
                }
                else  // Not in multiplayer so can't change scene
                {
                    m_NextSceneCheck = Time.time + 10;
                }
            }
        }

        public void SceneWasUnloaded(Scene scene)
        {
      
        }

        public void LevelWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        { 
            if (MultiplayerConnector.isHost)
            {
                // The host's scenery is the room's, which its guests follow.
                ApplicationManager.instance.UpdateCurrentRoomState();
            }
        }
    }
}
