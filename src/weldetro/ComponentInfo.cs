/*
 * Fills a scroll view with one row per attribute of the selected component. The attributes are the
 * applied ones from attribs, or, when isReferenceComponent is set, those from refdb.ref_attribs.
 * Setup queries a fixed set of titles and passes each row through formatProperties to rename
 * titles and add units. It drops empty and "--" values and hands the rest to SetupFromProperties,
 * which clears the content, resizes it and instantiates one prefab per property. Setup runs on
 * enable, on becoming visible and on every assignment to selectedComponentId, so the reference
 * flag and config type should be set before the id.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
    /// <summary>
    /// A MonoBehaviour which contains a list of component info for the currently selected component.
    /// </summary>
	public class ComponentInfo : MonoBehaviour
	{
        [SerializeField]
        private GameObject m_ComponentItemPrefab;
        [SerializeField]
        private GameObject m_ScrollContent;
        [SerializeField]
        private int m_SelectedComponentId = 0;
        [SerializeField]
        private bool m_IsReferenceComponent = false;
        /// <summary>
        /// Row backgrounds cycle through this list by row index, so two colours give alternating
        /// rows.
        /// </summary>
        [SerializeField]
        private List<Color> m_Colors = new List<Color>();
        /// <summary>
        /// Decides the Capacity unit in formatProperties.
        /// </summary>
        [SerializeField]
        private string m_CurrentConfigType = string.Empty;

        // Properties
        public int selectedComponentId
        {
            get { return m_SelectedComponentId; }
            // Assigning the id reloads the list at once from the database.
            set { m_SelectedComponentId = value; Setup(); }
        }

        public string currentConfigType
        {
            get { return m_CurrentConfigType; }
            set { m_CurrentConfigType = value; }
        }

        public bool isReferenceComponent
        {
            get { return m_IsReferenceComponent; }
            set { m_IsReferenceComponent = value; }
        }

        // Methods

        void Start() { }

        void Update() { }

        void OnEnable() 
        {
            Setup();
        }

        void OnBecameVisible() 
        {
            Setup();
        }

        /// <summary>
        /// Performs any additional formatting required for the properties, ie adding units, etc..
        /// </summary>
        private KeyValuePair<string,string> formatProperties(string title, string value)
        {
            if(title == "FlightWeight")
            {
                title = "Weight";
                value += " Kg";
            }

            // Engine config types get cubic centimetres, everything else milliamp-hours, e.g.
            // "2200" becomes "2200 mAh".
            if(title == "Capacity")
            {
                if(currentConfigType == "WBfixedwingengine" || currentConfigType == "WBengine")
                {
                    value += " cc";
                }
                else
                {
                    value += " mAh";
                }
            }

            if(title == "Voltage")
            {
                // Strips any V before adding one, so "11.1V" and "11.1" both become "11.1V".
                value = value.Replace("V", string.Empty) + "V";
            }

            if(title == "Label1")
            {
                title = "Fuel";
            }

            if(title == "KV")
            {
                value += " KV";
            }
            
            // Servo
            if(title == "Speed 4.8V" && value != "--")
            {
                // "--" placeholders get no unit; Setup drops them anyway.
                value += " sec/60°";
            }
            if(title == "Speed 6V" && value != "--")
            {
                value += " sec/60°";
            }
            if(title == "Speed 8V" && value != "--")
            {
                value += " sec/60°";
            }
            
            // Same rule for torque: "3.5" becomes "3.5 kg/cm".
            if(title == "Torque 4.8V" && value != "--")
            {
                value += " kg/cm";
            }
            if(title == "Torque 6V" && value != "--")
            {
                value += " kg/cm";
            }
            if(title == "Torque 8V" && value != "--")
            {
                value += " kg/cm";
            }

            if(title == "FlEqPinionGearTeeth")
            {
                title = "Pinion Teeth";
            }
           
            return new KeyValuePair<string, string>(title, value);
        }

        /// <summary>
        /// Reads data from database and calls SetupFromProperties()
        /// </summary>
        public void Setup()
        {
            ApplicationManager appMgr = ApplicationManager.instance;
            
            Properties properties = new Properties();

            string sql = string.Empty;
            // Configured components use only applied attributes; reference components have no
            // applied filter and are keyed by ref_component_id.
            if(!m_IsReferenceComponent)
            {
                sql = "SELECT title, value FROM attribs "
                    + "WHERE applied = 'true' AND title IN ('Make','Model','Capacity','Voltage','Weight','Chemistry','FlightWeight','Length','FlEqPinionGearTeeth',"
                    + "'Type','Label1','Speed 4.8V','Speed 6V','Speed 8V','Torque 4.8V','Torque 6V','Torque 8V','Colour','Size','KV') "
                    + "AND configured_model_id = '" + selectedComponentId + "'";
            }
            else
            {
                sql = "SELECT title, value FROM refdb.ref_attribs "
                    + "WHERE title IN ('Make','Model','Capacity','Voltage','Weight','Chemistry','FlightWeight','Length','FlEqPinionGearTeeth',"
                    + "'Type','Label1','Speed 4.8V','Speed 6V','Speed 8V','Torque 4.8V','Torque 6V','Torque 8V','Colour','Size','KV') "
                    + "AND ref_component_id = '" + selectedComponentId + "'";
            }

            query q = appMgr.ExecuteQuery(sql);

            foreach(weldetro.json.rows row in q.rows)
            {
                string rowType = Util.GetFieldValue(row, "title");
                string rowValue = Util.GetFieldValue(row, "value");

                KeyValuePair<string, string> pair = formatProperties(rowType, rowValue);

                // Tests the raw value, not the formatted one, so an empty Capacity is dropped
                // rather than shown as " mAh".
                if(!string.IsNullOrEmpty(rowValue) && rowValue != "--")
                {
                    properties.SetPropertyValue(pair.Key, pair.Value);
                }
            }

            SetupFromProperties(properties);
        }

        /// <summary>
        /// Sets up the ScrollView content with items representing each attribute on the component.
        /// </summary>
        public void SetupFromProperties(Properties properties)
        {
            ApplicationManager appMgr = ApplicationManager.instance;

            if(!m_ComponentItemPrefab)
            {
                Debug.LogError("No ComponentItem prefab set.");
                return;
            }

            if(!m_ScrollContent)
            {
                Debug.LogError("No ScrollContent prefab set.");
                return;
            }
         
            // Removes rows from earlier calls so repeated Setup calls do not stack items.
            Util.DestroyAllChildren(m_ScrollContent);

            Vector2 prefabSize = Vector2.zero;
            RectTransform prefabRect = m_ComponentItemPrefab.GetComponent<RectTransform>();
            if(prefabRect)
            {
                prefabSize = prefabRect.sizeDelta;
            }

            int numProps = properties.count;
            Vector2 contentSize = Vector2.zero;
            RectTransform contentrectTransform = m_ScrollContent.GetComponent<RectTransform>();
            if(contentrectTransform)
            {
                contentSize = contentrectTransform.sizeDelta;
                // Height leaves room for one extra row, with 20 units per row of slack, e.g. 5
                // properties and a 40-high prefab give 6 * 60 = 360.
                contentSize.y = (numProps + 1) * (prefabSize.y + 20.0f);
                contentrectTransform.sizeDelta = contentSize;
            }

            int count = 0;
            List<Property> properyList = properties.GetPropertiesAsList();
            foreach(Property prop in properyList)
            {                
                GameObject item = Instantiate(m_ComponentItemPrefab);
                if(item)
                {
                    RectTransform itemRect = item.GetComponent<RectTransform>();
                    if(itemRect)
                    {
                        // Rows stack downward by the prefab height alone, so the third row (count
                        // 2) of a 40-high prefab sits at y -80.
                        itemRect.anchoredPosition = new Vector2(0.0f, count * -prefabSize.y);
                        // Passing false keeps the anchored position set above instead of
                        // preserving world position.
                        itemRect.transform.SetParent(m_ScrollContent.transform, false);
                    }

                    ComponentInfoItem itemGUI = item.GetComponent<ComponentInfoItem>();
                    if(itemGUI)
                    {
                        // Modulo wraps the colour index, e.g. with 3 colours row 4 uses colour 1.
                        Color itemColor = m_Colors[count % m_Colors.Count];

                        itemGUI.SetPanelColor(itemColor);
                        itemGUI.SetTitleText(prop.name);
                        itemGUI.SetValueText(prop.value);                            
                    }
                }

                count++;
            }            
        }
    }
}
