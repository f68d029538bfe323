/*
 * Defines a MonoBehaviour that sends a "createModelShape" plugin event when it starts, and a
 * serializable config for one model component (motor, prop, weapon or body shell). The usual order
 * is UpdateSetup, then WriteDatabase. UpdateSetup gives the config an id, fills in default names
 * from its type and componentIndex, and builds its Properties bag. WriteDatabase then stores the
 * config as a model_objects row plus one object_attributes row per property, using SQL strings
 * that it builds itself. Setting className also sets componentType for the two multirotor class
 * names.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;


namespace weldetro
{
    public class ModelComponentCollisionData : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // The event goes to the ApplicationManager singleton with a freshly constructed
            // PluginEvent, so it carries no component data.
            ApplicationManager manager = ApplicationManager.instance;
            PluginEvent ev = new PluginEvent();
            manager.SendPluginEvent("createModelShape", ev);

        }
        // Update is called once per frame
        void Update()
        {

        }
    }
    /// <summary>
    /// A value of -1 in the id fields below marks an id that has not been assigned yet.
    /// </summary>
    [System.Serializable]
    public class ModelComponentConfig
    {
        [SerializeField]
        string m_Name = string.Empty;
        [SerializeField]
        string m_Label = string.Empty;
        [SerializeField]
        ModelComponent.EModelComponentType m_ComponentType;
        [SerializeField]
        int m_Id = -1;
        [SerializeField]
        int m_ConfigId = -1;
        [SerializeField]
        int m_ModelConfigId = -1;
        /// <summary>
        /// Used as a suffix in generated names: for example, index 2 gives "DroneMotor2", "Motor2"
        /// and "PropRotor2".
        /// </summary>
        [SerializeField]
        int m_ComponentIndex = -1;
        [SerializeField]
        bool m_IsConfigurable = true;
        [SerializeField]
        string m_ClassName = string.Empty;
        [SerializeField]
        string m_GroupType = string.Empty;
        [SerializeField]
        string m_GameObjectName = string.Empty;

        [SerializeField]
        ModelSetupData m_ModelSetupData;

        [SerializeField]
        Properties m_Properties = new Properties();

        public int id { get { return m_Id; } set { m_Id = value; } }
        /// <summary>
        /// Only the two exact spellings of each name match, so other casings or unknown names leave
        /// componentType unchanged.
        /// </summary>
        public void SetTypeFromClassName(string value)
        {
            if (value == "MultiRotorProp" || value== "multirotorprop")
            {
                componentType = ModelComponent.EModelComponentType.PROP_MULTIROTOR;
            }
            else if (value == "MultiRotorMotor" || value == "multirotormotor")
            {
                componentType = ModelComponent.EModelComponentType.MOTOR_MULTIROTOR;
            }
        }
        public string className
        {
            get { return m_ClassName; }
            // Keeps the type in step with the class name; for example, "Weapon" matches neither
            // case, so a WEAPON type stays as it is.
            set { m_ClassName = value; SetTypeFromClassName(value); }
        }

        public string groupType { get { return m_GroupType; } set { m_GroupType = value; } }

        public int configId { get { return m_ConfigId; } set { m_ConfigId = value; } }

        public int modelConfigId { get { return m_ModelConfigId; } set { m_ModelConfigId = value; } }

        public ModelComponent.EModelComponentType componentType { get { return m_ComponentType; } set { m_ComponentType = value; } }

        public string name { get { return m_Name; } set { m_Name = value; } }

        public string label { get { return m_Label; } set { m_Label = value; } }

        public string thumbResource { get { return string.Empty; } }

        public string gameObjectName { get { return m_GameObjectName; } set { m_GameObjectName = value; } }
        public Properties properties { get { return m_Properties; } set { m_Properties = value; } }

        public int componentIndex { get { return m_ComponentIndex; } set { m_ComponentIndex= value; } }

        public ModelSetupData modelSetupData
        {

            get
            {
                return m_ModelSetupData;
            }
            set
            {
                m_ModelSetupData = value;

            }
        }
        /// <summary>
        /// Defaults are filled before GetProperties runs, because GetProperties reads
        /// gameObjectName and componentIndex. If either step throws, only the stack trace is logged
        /// and setup stops partway.
        /// </summary>
        public void UpdateSetup()
        {
            try
            {
                if (m_Id == -1)
                {
                    Guid g = Guid.NewGuid();
                    // The hash of a new Guid gives a random 32-bit int, which can be negative.
                    // WriteDatabase replaces it with the database key when it inserts a row.
                    m_Id = g.GetHashCode();
                }
                UpdateComponentProperties();
                properties = GetProperties();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.StackTrace);
            }

        }

        /// <summary>
        /// Only the id is copied, converted to its decimal string.
        /// </summary>
        public weldetro.json.model_component_config_data ToJson()
        {
            weldetro.json.model_component_config_data configData = new weldetro.json.model_component_config_data();
            configData.id = id.ToString();
            return configData;
        }

        /// <summary>
        /// Props and body shells are left untouched. Motors keep a non-empty name and label, but
        /// their className, groupType and gameObjectName are always overwritten. Weapons also keep
        /// an existing gameObjectName.
        /// </summary>
        public void UpdateComponentProperties()
        {
            switch (m_ComponentType)
            {
                case ModelComponent.EModelComponentType.PROP:
                case ModelComponent.EModelComponentType.PROP_MULTIROTOR:
                    break;
                case ModelComponent.EModelComponentType.BODY_SHELL:
                    break;
                case ModelComponent.EModelComponentType.MOTOR_MULTIROTOR:
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "DroneMotor" + componentIndex;
                    }

                    if (string.IsNullOrEmpty(label))
                    {
                        label = "DroneMotor" + componentIndex;
                    }
                    // Setting this through the property also runs SetTypeFromClassName, which
                    // re-confirms MOTOR_MULTIROTOR.
                    className = "MultiRotorMotor";
                    groupType = "Component";
                    gameObjectName = "Motor" + componentIndex;
                    break;
                case ModelComponent.EModelComponentType.WEAPON:
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "Weapon" + componentIndex;
                    }

                    if (string.IsNullOrEmpty(label))
                    {
                        label = "Weapon" + componentIndex;
                    }
                    className = "Weapon";
                    groupType = "Component";
                    if (string.IsNullOrEmpty(gameObjectName))
                    {
                        gameObjectName = "Weapon" + componentIndex;
                    }
                    break;
            }
        }
        /// <summary>
        /// Writes into the object returned by the properties getter and returns that same value,
        /// which UpdateSetup assigns back.
        /// </summary>
        public Properties GetProperties()
        {
            Properties properties = this.properties;
            switch (m_ComponentType)
            {
                case ModelComponent.EModelComponentType.MOTOR_MULTIROTOR:
                    if (string.IsNullOrEmpty(gameObjectName))
                    {
                        gameObjectName = "Motor" + componentIndex;
                    }
                    properties.SetPropertyValue("scenenode", gameObjectName);
                    properties.SetPropertyValue("selectable", "true");
                    // A stored prop name is kept only if modelSetupData has a component config
                    // with that name. For example, at index 1 an unknown "PropRotor7" becomes
                    // "PropRotor1".
                    if (!properties.HasPropertyValue("prop"))
                    {
                        properties.SetPropertyValue("prop", "PropRotor" + componentIndex);
                    }
                    else
                    {
                        string propValue = properties.GetPropertyValue("prop");
                        // When modelSetupData tests false, the stored name cannot be checked, so
                        // it falls back to the default.
                        if (modelSetupData)
                        {
                            ModelComponentConfig sceneComponent = modelSetupData.FindComponentConfigByName(propValue);
                            if (sceneComponent == null)
                            {
                                properties.SetPropertyValue("prop", "PropRotor" + componentIndex);
                            }
                        }
                        else
                        {
                            properties.SetPropertyValue("prop", "PropRotor" + componentIndex);
                        }
                    }
                    properties.SetPropertyValue("componentindex", componentIndex.ToString());
                    break;

                    case ModelComponent.EModelComponentType.WEAPON:
                    if (string.IsNullOrEmpty(gameObjectName))
                    {
                        gameObjectName = "Weapon" + componentIndex;
                    }
                    properties.SetPropertyValue("scenenode", gameObjectName);
                    // Every call resets the weapon's local position and rotation to zero, whatever
                    // was stored before.
                    properties.SetPropertyValue("localPosition", "0.0, 0.0, 0.0");
                    properties.SetPropertyValue("localRotation", "0.0, 0.0, 0.0");
                    properties.SetPropertyValue("componentindex", componentIndex.ToString());
                    break;
            }
            return properties;
        }
        public void ReadDatabase()
        {
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example,
        /// O'Hare becomes O''Hare. A null value is returned unchanged.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Looks up the row by id, then either inserts a new object with its attributes or updates
        /// the existing one. Any exception is logged, and queries that already ran stay applied.
        /// </summary>
        public void WriteDatabase()
        {

            try
            {
                string query = "select * from model_objects where id = " + id;
                int configId = modelConfigId;
                //check if it already exists in database.
                weldetro.json.query result = PluginManager.ExecuteQueryEditorRefDB(query);
                bool bExists = result.rows.Count > 0;
                if (!bExists)
                {
                    // The NULL first column lets the database assign the key, and the last column
                    // is written as an empty string.
                    query = "INSERT INTO model_objects  VALUES(NULL, " + configId + ", '" + EscapeSql(className) + "', '" + EscapeSql(name) + "', '" + EscapeSql(groupType) + "', '')";
                    PluginManager.ExecuteQueryEditorRefDB(query);

                    // Reads back the row with the highest id to learn the key it was just given.
                    // This replaces the Guid-derived id used for the lookup above.
                    result = PluginManager.ExecuteQueryEditorRefDB("SELECT * FROM model_objects ORDER BY ID DESC LIMIT 1");
                    foreach (weldetro.json.rows row in result.rows)
                    {
                        int index = Util.GetFieldValueAsInt(row, "id");
                        id = index;
                    }
                    // Clears any attributes under the new key before writing one row per property.
                    query = "DELETE FROM `object_attributes` WHERE `object_id`= " + id + ";";
                    PluginManager.ExecuteQueryEditorRefDB(query);
                    List<weldetro.Property> props = properties.GetPropertiesAsList();
                    foreach (weldetro.Property prop in props)
                    {
                        query = "INSERT INTO object_attributes  VALUES(NULL, " + id + ", '" + EscapeSql(prop.name) + "', '" + EscapeSql(prop.value) + "')";
                        PluginManager.ExecuteQueryEditorRefDB(query);
                    }
                }
                else
                {
                    // Class, ident and group_type are each written by a separate UPDATE.
                    query = "UPDATE `model_objects` SET `class`= '" + EscapeSql(className) + "' WHERE id = " + id;
                    PluginManager.ExecuteQueryEditorRefDB(query);
                    query = "UPDATE `model_objects` SET `ident`= '" + EscapeSql(name) + "' WHERE id = " + id;
                    PluginManager.ExecuteQueryEditorRefDB(query);
                    query = "UPDATE `model_objects` SET `group_type`= '" + EscapeSql(groupType) + "' WHERE id = " + id;
                    PluginManager.ExecuteQueryEditorRefDB(query);
                    query = "DELETE FROM `object_attributes` WHERE `object_id`= " + id + ";";
                    PluginManager.ExecuteQueryEditorRefDB(query);
                    List<weldetro.Property> props = properties.GetPropertiesAsList();
                    foreach (weldetro.Property prop in props)
                    {
                        // For each property, a row with that name for this object is updated if
                        // one is found; otherwise a new row is inserted.
                        query = "select * from object_attributes where name = '" + EscapeSql(prop.name) + "' and object_id = " + id;
                        weldetro.json.query found = PluginManager.ExecuteQueryEditorRefDB(query);
                        if (found.rows.Count > 0)
                        {
                            query = "UPDATE `object_attributes` SET `value`= '" + EscapeSql(prop.value) + "' WHERE name = '" + EscapeSql(prop.name) + "'";
                            PluginManager.ExecuteQueryEditorRefDB(query);
                        }
                        else
                        {
                            query = "INSERT INTO object_attributes  VALUES(NULL, " + id + ", '" + EscapeSql(prop.name) + "', '" + EscapeSql(prop.value) + "')";
                            PluginManager.ExecuteQueryEditorRefDB(query);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Logs the full exception text, including its message and stack trace.
                Debug.LogError(ex.ToString());
            }
        }
    }
}
