/*
 * Configures a servo's operating voltage. Setup rebuilds the voltage dropdown with a 4.8V, 6V or
 * 8V option for each speed attribute of the selected component whose value is not "--", then
 * selects the option that matches the stored Voltage attrib. Choosing an option writes the
 * matching Voltage text, such as "6.0V", straight to the attribs table. isInitialising blocks that
 * write while Setup changes the dropdown.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigServo : ComponentConfigPanel
    {          
        [SerializeField]
        Dropdown m_VoltageDropdown;

        public override void Setup()
        {
            isInitialising                                      = true;

            ApplicationManager appManager                       = ApplicationManager.instance;

            int id                                              = appManager.selectedComponentRowId;

            // Populate voltages from the datamodel.

            if (m_VoltageDropdown)
            { 
                // Cleared before refilling so repeated Setup calls do not duplicate options.
                m_VoltageDropdown.options.Clear();

                int index                                       = 0;

                weldetro.json.query queryResult                  = getComponentInformationQuery();

                if (queryResult != null)
                {
                    // Rows arrive sorted by title, so options appear in the order 4.8V, 6V, 8V for
                    // the speed titles present; other titles in the result are ignored.
                    foreach (weldetro.json.rows r in queryResult.rows)
                    {
                        string title                            = Util.GetFieldValue(r, "title");

                        string value                            = Util.GetFieldValue(r, "value");

                        switch (title)
                        {
                            case "Speed 4.8V":
                                {
                                    // "--" marks a speed with no value, so no option is offered
                                    // for that voltage.
                                    if (value != "--")
                                    {
                                        m_VoltageDropdown.options.Add(new Dropdown.OptionData("4.8V"));
                                    }
                                }
                                break;
                            case "Speed 6V":
                                {
                                    if (value != "--")
                                    {
                                        m_VoltageDropdown.options.Add(new Dropdown.OptionData("6V"));
                                    }
                                }
                                break;

                            case "Speed 8V":
                                {
                                    if (value != "--")
                                    {
                                        m_VoltageDropdown.options.Add(new Dropdown.OptionData("8V"));
                                    }
                                }
                                break;
                        }
                    }
                }

                // Preselects the first option when any exist; index is still 0 at this point.
                if (index < m_VoltageDropdown.options.Count)
                {
                    m_VoltageDropdown.captionText.text                  = m_VoltageDropdown.options[index].text;

                    m_VoltageDropdown.value                             = index;

                }
            }

            // Select the voltage from the config.
            string query                                        = "SELECT (SELECT channel FROM configured_models WHERE id = '" + id.ToString() + "') as virtualChannel, (SELECT id FROM configured_models WHERE lft = (SELECT lft + 1 FROM configured_models WHERE id = '" + id.ToString() + "')) as servo_horn_cm_id,(SELECT value FROM attribs WHERE configured_model_id = '" + id.ToString() + "' AND title = 'Voltage') as voltage";


            // Of the three columns returned, the loop below reads only voltage.
            weldetro.json.query queryResult2                     = appManager.ExecuteQuery(query);

            if (queryResult2 != null)
            { 
                foreach (weldetro.json.rows r in queryResult2.rows)
                {
                    string voltage              = Util.GetFieldValue(r, "voltage");

                    // Counts options so that the position of the matching one can be selected.
                    int index = 0;

                    foreach (Dropdown.OptionData op in m_VoltageDropdown.options)
                    { 
                        // Maps the stored text to an option label: text containing 4.8 gives 4.8V,
                        // 6.0 gives 6V, 8.0 gives 8V, and anything else falls back to 4.8V. A
                        // stored "6.0V" therefore selects the 6V option wherever it sits in the
                        // list.
                        string s = "4.8V";

                        if (voltage.Contains("4.8"))
                        {
                            s = "4.8V";
                        }
                        else if (voltage.Contains("6.0"))
                        { 
                            s = "6V";
                        }
                        else if (voltage.Contains("8.0"))
                        { 
                            s = "8V";
                        }

                        // With no match, the first-option preselection made above stays in place.
                        if (s == op.text)
                        {
                            m_VoltageDropdown.captionText.text  = m_VoltageDropdown.options[index].text;

                            m_VoltageDropdown.value             = index;
                        }

                        index++;
                    }
                }
            }

            isInitialising      = false;
        }

        /// <summary>
        /// Translates the selected label back to the stored form and writes it for the selected
        /// component.
        /// </summary>
        public void OnClickServoVoltage(int val)
        {
            if (isInitialising)
            {
                return;
            }

            ApplicationManager appManager           = ApplicationManager.instance;

            string voltage                          = "4.8V";

            // 6V becomes "6.0V" and 8V becomes "8.0V", the forms Setup finds with Contains("6.0")
            // and Contains("8.0"); any other label keeps 4.8V.
            switch (m_VoltageDropdown.options[m_VoltageDropdown.value].text)
            {
                case "4.8V":
                    {
                        voltage = "4.8V";
                    }
                    break;
                case "6V":
                    {
                        voltage = "6.0V";
                    }
                    break;
                case "8V":
                    {
                        voltage = "8.0V";
                    }
                    break;
            }

            string applied                          = "true";

            string title                            = "Voltage";

            int id                                  = appManager.selectedComponentRowId;

            // Matches rows by title and selected component only, with no applied or model_id
            // condition, and runs through the synchronous ExecuteQuery.
            string query                            = "UPDATE attribs SET value = '" + voltage + "' WHERE title='Voltage' AND configured_model_id = '" + id.ToString() + "'";

            appManager.ExecuteQuery(query);
      }
    }
}
