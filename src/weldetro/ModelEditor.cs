/*
 * Editor dialog for one object's joint limits, keyed by the name or id typed into an input field.
 * TextUpdate hashes that text, looks up the matching component data through PluginManager and
 * shows its three values. OnClickReload writes the typed limits to the database only when the key
 * is numeric, then always asks the plugin to reload the component.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ModelEditor : UIDialog
    {
        [SerializeField]
        private MaterialUI.DialogSimpleList m_ConstraintList = null;
        [SerializeField]
        private Text m_PropertiesText = null;
        [SerializeField]
        private Text m_AngularLimitsText = null;
        /// <summary>
        /// TextUpdate replaces this with the input field text each time it runs. OnClickReload uses
        /// whatever value the last TextUpdate left.
        /// </summary>
        [SerializeField]
        private string m_SelectedObject = "D6.028";
        [SerializeField]
        private InputField m_SelectedObjectText = null;

		// Use this for initialization
		void Start ()
        {
            
		}

        public void TextUpdate()
        {
            if (m_SelectedObjectText)
            {
                m_SelectedObject = m_SelectedObjectText.text;
            }

            ApplicationManager applicationManager = ApplicationManager.instance;
            PluginManager pluginManager = PluginManager.instance;

            // The lookup key is the hash of the text, so TextUpdate works with any name.
            // OnClickReload's database step needs the text itself to parse as an integer.
            int nameHash = Util.hashInt(m_SelectedObject);

            WeldetroComponentData ccd = default(WeldetroComponentData);
            if (pluginManager.GetComponentDataById(nameHash, ref ccd))
            {
                if (m_PropertiesText)
                {
                    m_PropertiesText.text =
                        "Twist: " + ccd.value1 +
                        "\n SwingY: " + ccd.value2 +
                        "\n SwingZ: " + ccd.value3;
                }
            }
        }

        void OnEnable()
        {
            
        }

        public void OnClickReload()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            DatabaseManager databaseManager = DatabaseManager.instance;

            int object_id = 0;
            string resultText;
            string[] parts;

            // A non-numeric key, such as a name, skips the database write but still falls through
            // to the reload event.
            if (int.TryParse(m_SelectedObject, out object_id))
            {

                resultText = m_AngularLimitsText.text;
                parts = resultText.Split(' ');

                bool allNumeric = true;
                foreach (string part in parts)
                {
                    float partValue;
                    if (!float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out partValue))
                    {
                        allNumeric = false;
                    }
                }

                // The limits text must split on single spaces into exactly three invariant-culture
                // floats, e.g. "30 45 45". "30  45 45" splits into four parts, one of them empty,
                // and is rejected.
                if (parts.Length == 3 && allNumeric)
                {
                    string str = "UPDATE refdb.object_attributes SET `value`= \'" + resultText + "\' WHERE object_id=\'" + object_id + "\' and name=\'alimits\';";

                    databaseManager.ExecuteQuery(str);
                }
            }

            PluginEvent pluginEvent = new PluginEvent();
            pluginEvent.arg1 = m_SelectedObject;
            applicationManager.SendPluginEvent("reloadComponent", pluginEvent);
        }

        public void OnClickUpdate()
        {
            TextUpdate();
        }
    }
}
