/*
 * Battery configuration panel with one switch backed by the applied "FlEqEmulateBattery" attrib of
 * the selected configured model. Setup reads the attrib with isInitialising set, so a switch
 * change raised while loading is not marked dirty. A user change sets m_IsDirty, and on disable a
 * dirty panel writes "yes" or "no" back to the applied row.
 */
using System;
using weldetro.json;
using UnityEngine;
using UnityEngine.UI;
using JsonUtility = UnityEngine.JsonUtility;

namespace weldetro
{
    public class ComponentConfigBattery : ComponentConfigPanel
    {
        [SerializeField]
        private SettingsSwitch m_EmulationEnabledSwitch;


        /// <summary>
        /// Set only by user changes outside Setup, and cleared once OnDisable has attempted the
        /// write.
        /// </summary>
        [SerializeField]
        private bool m_IsDirty;

        public ComponentConfigBattery()
        {
        }

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            if (m_IsDirty)
            {
                try
                {
                    ApplicationManager app = ApplicationManager.instance;
                   // The switch state is stored as "yes" or "no", the same values Setup compares
                   // against.
                   String emulationEnabled = m_EmulationEnabledSwitch.isOn ? "yes" : "no";

                   string state = "true";
                   string title = "FlEqEmulateBattery";
                   int currentselectedcomponent = app.selectedComponentRowId;
                   // Only the already applied row is updated. If no such row exists, nothing is
                   // written.
                   string attribUpdateQuery = "update attribs set value = '" + emulationEnabled + "' where applied = '" + state + "' AND title = '" + title + "' AND " +
                       "configured_model_id = '" + currentselectedcomponent + "' AND model_id = (select value from sim_states where param = 'model_id')";

                    app.ExecuteQuery(attribUpdateQuery);
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
                // Cleared even if the update threw, so a failed write is not retried on the next
                // disable.
                m_IsDirty = false;
            }
        }

        public override void Setup()
        {
            try
            {
                this.isInitialising = true;
                ApplicationManager app = ApplicationManager.instance;
                int currentselectedcomponent = app.selectedComponentRowId;
                String query = "SELECT value as emulateBattery FROM attribs WHERE title = 'FlEqEmulateBattery' AND applied = 'true' AND configured_model_id = " +
                    "'" + currentselectedcomponent + "' AND model_id = (select value from sim_states where param = 'model_id')";
                var queryData = app.ExecuteQuery(query);
                if (queryData != null)
                {

                    // With several rows, the last one sets the switch. With no rows, the switch
                    // keeps its current state.
                    foreach (weldetro.json.rows row in queryData.rows)
                    {
                        String emulateBattery = Util.GetFieldValue(row, "emulateBattery");
                        // Any value other than "yes", including an empty one, switches emulation
                        // off.
                        if (emulateBattery == "yes")
                        {
                            m_EmulationEnabledSwitch.isOn = true;
                        }
                        else
                        {
                            m_EmulationEnabledSwitch.isOn = false;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // Cleared in finally so an exception during loading does not leave later user
                // changes ignored.
                this.isInitialising = false;
            }
        }

        public void OnEmulationEnabledValueChanged()
        {
            if (this.isInitialising)
                return;

            m_IsDirty = true;
        }
    }
}
