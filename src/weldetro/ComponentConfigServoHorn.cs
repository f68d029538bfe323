/*
 * Shows the ball position stored for the selected servo horn in a dropdown, writes the user's
 * choice back to the attribs table and then sends a "changeComponent" plugin event. Setup raises
 * isInitialising while it sets the dropdown, and the change handler returns early while that flag
 * is set. This stops the value just read from being written straight back. Dropdown option indexes
 * match m_BallPositionValues positions one to one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
    /// <summary>
    /// A subclass of the ComponentConfigPanel that sets up configuration for a servo horn.
    /// </summary>
	public class ComponentConfigServoHorn : ComponentConfigPanel
	{
        [SerializeField]
        private Dropdown m_ServoHornBallDropdown;

        /// <summary>
        /// Stored attribute strings, indexed by dropdown option, so option 2 reads and writes
        /// "Outer"; the order must match the dropdown's options.
        /// </summary>
        [SerializeField]
        private List<string> m_BallPositionValues = new List<string>() { "Inner", "Middle", "Outer" };

        [SerializeField]
        private List<string> m_BallPositionLabels = new List<string>() { "Inner Hole", "Middle Hole", "Outer Hole" };

        /// <summary>
        /// Reads selected info from the database and updates UI
        /// </summary>
        public override void Setup()
        {
            // Setting the dropdown value below fires OnServoHornBallDropdownChange, which must see
            // this flag and skip the database update.
            isInitialising = true;

            ApplicationManager appMgr = ApplicationManager.instance;

            int selectedComponentId = appMgr.selectedComponentRowId;

            // Yields one row: channel and id of the configured_models row whose lft is one less
            // than the selected component's lft, plus the selected component's 'Ball Position'
            // value; only ballPosition is read below.
            string sql = "SELECT (SELECT channel FROM configured_models "
                + "WHERE lft = (SELECT lft - 1 FROM configured_models WHERE id = '" + selectedComponentId.ToString() + "')) as virtualChannel, "
                + "(SELECT id FROM configured_models "
                + "WHERE lft = (SELECT lft - 1 FROM configured_models WHERE id = '" + selectedComponentId.ToString() + "')) as servo_cm_id,"
                + "(SELECT value FROM attribs WHERE title = 'Ball Position' "
                + "AND configured_model_id = '" + selectedComponentId.ToString() + "') as ballPosition";

            query q = appMgr.ExecuteQuery(sql);

            if(q != null)
            {
                foreach(weldetro.json.rows row in q.rows)
                {
                    string ballPosition = Util.GetFieldValue(row, "ballPosition");

                    // Maps the stored string back to its option index, e.g. "Middle" gives 1.
                    m_ServoHornBallDropdown.value = m_BallPositionValues.IndexOf(ballPosition);
                    // Copies the option text for that index into the caption so the closed
                    // dropdown shows the loaded choice.
                    m_ServoHornBallDropdown.captionText.text = m_ServoHornBallDropdown.options[m_ServoHornBallDropdown.value].text;
                }
            }

            isInitialising = false;
        }

        /// <summary>
        /// Event handler for when the dropdown value changes
        /// </summary>
        public void OnServoHornBallDropdownChange(int val)
        {
            if(isInitialising)
                return;

            ApplicationManager appMgr = ApplicationManager.instance;
            int modelId = appMgr.selectedComponentRowId;

            // Turns the dropdown index into the stored string, so index 0 writes "Inner".
            string ballPosition = m_BallPositionValues[m_ServoHornBallDropdown.value];

            // update attrib
            string sql = "UPDATE attribs SET value = '" + (ballPosition ?? string.Empty).Replace("'", "''") + "' WHERE title='Ball Position' " +
                "AND configured_model_id = '" + modelId.ToString() + "'";

            appMgr.ExecuteQuery(sql);

            // notify plugin
            PluginEvent evnt = new PluginEvent();
            // The plugin receives the component row id as text; arg2 is always "true" here.
            evnt.arg1 = modelId.ToString();
            evnt.arg2 = "true";
            appMgr.SendPluginEvent("changeComponent", evnt);
        }
	}
}
