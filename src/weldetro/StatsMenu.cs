/*
 * Shows the player's name, crash count and current model name, refreshed each time the menu is
 * enabled; the close button returns to the start menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using weldetro.json;

namespace weldetro
{
    public class StatsMenu : UIDialog
    {
        [SerializeField]
        private Text m_PlayerNameText;
        [SerializeField]
        private Text m_NumCrashesText;
        [SerializeField]
        private Text m_CurrentModelText;

        public override void Start()
        {
        }
        public override void Update()
        {
        }

        /// <summary>
        /// Runs Setup on every enable, so the figures are current each time the menu opens.
        /// </summary>
        public void OnEnable()
        {
            Setup();
        }

        public void OnClickClose()
        {
            try
            {
                UIStateManager uiManager = UIStateManager.instance;
                uiManager.ShowStartMenu();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The player name comes from PlayerPrefs and is empty if never set. The model id is taken
        /// from the last model_id row in sim_states, or is 0 with none. Its configured_models row
        /// supplies the name: the last one if there are several, and "Unknown" if there is none. An
        /// exception is logged and leaves the remaining texts as they were.
        /// </summary>
        void Setup()
        {
            try
            {
                DatabaseManager databaseManager = DatabaseManager.instance;
                StatsManager statsManager = StatsManager.instance;
                m_PlayerNameText.text = PlayerPrefs.GetString("playerName");
                m_NumCrashesText.text = statsManager.numCrashes.ToString();

                int modelId = 0;
                string query = "select * from sim_states where param='model_id'";
                weldetro.json.query dbQuery = databaseManager.ExecuteQuery(query);
                foreach (weldetro.json.rows row in dbQuery.rows)
                {
                    modelId = Util.GetFieldValueAsInt(row, "value");
                }

                string modelQuery = "select * from configured_models where id='" + modelId + "'";
                weldetro.json.query defaultModelsQuery = databaseManager.ExecuteQuery(modelQuery);
                if (defaultModelsQuery.rows.Count > 0)
                {
                    foreach (weldetro.json.rows row in defaultModelsQuery.rows)
                    {
                        string modelName = Util.GetFieldValue(row, "name");
                        m_CurrentModelText.text = modelName;
                    }
                }
                else
                {
                    m_CurrentModelText.text = "Unknown";
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
