/*
 * Holds one component's setup as a Unity asset: names and paths, a component type, a set of plain
 * string fields, thumbnail settings and a Properties bag of string attributes. The type chooses
 * which default attribute set RefreshDefaultAttributes and GetDefaultAttributes build. UpdateSetup
 * either takes those defaults or merges them with attributes already held. WriteDatabase and
 * ReadDatabase copy the fields and attributes to and from the ref_components and ref_attribs
 * tables through PluginManager, keyed by m_Id. ReadDatabase leaves the fields and m_Properties
 * ready for a later UpdateSetup or WriteDatabase, and Capture saves a small PNG of the main
 * camera's view.
 */
using System.IO;
using UnityEngine;
using System;

namespace weldetro
{
    [Serializable]
    public class ModelComponentSetup : ScriptableObject
    {
        /// <summary>
        /// Row key in ref_components. ReadDatabase and the update branch of WriteDatabase use it as
        /// is, while the insert branch of WriteDatabase replaces it with the id of the newly added
        /// row.
        /// </summary>
        [SerializeField] int m_Id;
        [SerializeField] private string m_SetupName = string.Empty;
        [SerializeField] private string m_SetupPath = string.Empty;
        [SerializeField] private string m_SetupResourcePath = string.Empty;
        [SerializeField] private string m_ClassName = string.Empty;
        [SerializeField] private string m_Label = string.Empty;
        [SerializeField] private string m_Resource = string.Empty;
        [SerializeField] private string m_Make = string.Empty;
        [SerializeField] private string m_Type = string.Empty;
        [SerializeField] private string m_Parent = string.Empty;
        /// <summary>
        /// Chooses the branch taken in each switch below. A type with no case, such as DEFAULT,
        /// gets an empty attribute set.
        /// </summary>
        [SerializeField] private ModelComponent.EModelComponentType m_ModelComponentType = ModelComponent.EModelComponentType.DEFAULT;
        [SerializeField] private string m_ThumbResource = string.Empty;
        [SerializeField] Sprite m_Thumbnail;
        [SerializeField] float m_ThumbnailZoom;
        [SerializeField] Vector3 m_ThumbnailPosition = Vector3.zero;
        [SerializeField] Vector3 m_ThumbnailRotation = Vector3.zero;
        [SerializeField] Vector3 m_ThumbnailScale = Vector3.one;
        [SerializeField] Vector3 m_CameraSpherical = new Vector3(1f, 0f, 0f);
        /// <summary>
        /// Attribute bag shared by UpdateSetup, WriteDatabase and ReadDatabase. Its keys are the
        /// attribute titles stored in ref_attribs, and every value is a string.
        /// </summary>
        [SerializeField] Properties m_Properties = new Properties();

        public ModelComponentSetup() { }

        public string className { get { return m_ClassName; } set { m_ClassName = value; } }
        public string resource { get { return m_Resource; } set { m_Resource = value; } }
        public int id { get { return m_Id; } set { m_Id = value; } }
        public string setupName { get { return m_SetupName; } set { m_SetupName = value; } }
        public string setupPath { get { return m_SetupPath; } set { m_SetupPath = value; } }
        public string setupResourcePath { get { return m_SetupResourcePath; } set { m_SetupResourcePath = value; } }
        public string thumbResource { get { return m_ThumbResource; } set { m_ThumbResource = value; } }
        public string label { get { return m_Label; } set { m_Label = value; } }
        public ModelComponent.EModelComponentType modelComponentType { get { return m_ModelComponentType; } set { m_ModelComponentType = value; } }
        public Sprite thumbnail { get { return m_Thumbnail; } set { m_Thumbnail = value; } }

        public GameObject prefab
        {
            get
            {
                return null;
            }
        }


        public void SetupDefaults()
        {

        }

        /// <summary>
        /// Builds a new Properties from the current field values plus fixed literals for the chosen
        /// type, without touching m_Properties. UpdateSetup uses it as the base when attributes are
        /// already loaded.
        /// </summary>
        public Properties RefreshDefaultAttributes()
        {
            Properties properties = new Properties();

            switch (m_ModelComponentType)
            {
                case ModelComponent.EModelComponentType.PROP:
                    {
                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                    }
                    break;

                case ModelComponent.EModelComponentType.PROP_MULTIROTOR:
                    {
                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                        // The numeric defaults are stored as strings, exactly as written here, so
                        // anything reading them must parse them itself.
                        properties.SetPropertyValue("FlEqPropDiameter", "6");
                        properties.SetPropertyValue("FlEqPropPitch", "4");
                        properties.SetPropertyValue("FlEqPropNumBlades", "2");
                        properties.SetPropertyValue("FlEqPropCuffChord", "15");
                        properties.SetPropertyValue("FlEqPropTipChord", "12");
                        properties.SetPropertyValue("FlEqPropDensity", "1.2");
                        properties.SetPropertyValue("FlEqPropDucted", "false");
                        properties.SetPropertyValue("FlEqPropFolding", "false");
                        properties.SetPropertyValue("FlEqPropCd0", "0.03");
                        properties.SetPropertyValue("FlEqPropClMin", "-0.8");
                        properties.SetPropertyValue("FlEqPropClMax", "0.8");
                        properties.SetPropertyValue("FlEqPropCdBydCl2", "0.025");
                        properties.SetPropertyValue("FlEqPropReverseRotn", "false");
                        properties.SetPropertyValue("FlEqPropDownThrust", "-90");
                        properties.SetPropertyValue("FlEqPropSideThrust", "0");
                        properties.SetPropertyValue("FlEqPropdClByAlpha", "6.0");
                    }
                    break;

                case ModelComponent.EModelComponentType.BODY_SHELL:
                    {
                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                        // Starts empty for a body shell, so no stored list is assumed until one is
                        // loaded or set.
                        properties.SetPropertyValue("visible_objects", string.Empty);
                    }
                    break;
                case ModelComponent.EModelComponentType.MOTOR_MULTIROTOR:
                    {

                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                        // The same "2300" literal is written under both KV and FlEqMotorKV, so
                        // changing one default without the other makes them disagree.
                        properties.SetPropertyValue("KV", "2300");
                        properties.SetPropertyValue("parent", m_Parent);

                       properties.SetPropertyValue("FlEqMotorMoI", "0.0000036");
                       properties.SetPropertyValue("FlEqMotorKV", "2300");
                       properties.SetPropertyValue("FlEqMotorEfficiency", "0.8");
                       properties.SetPropertyValue("FlEqMotorNoLoadCurrent", "0.5");
                       properties.SetPropertyValue("FlEqMotorR", "0.42");
                       properties.SetPropertyValue("Scene", "emax2204.scene");
                       properties.SetPropertyValue("FlEqMotorILimit", "12");
                       properties.SetPropertyValue("FlEqMotorWeight", "0.025");
                    }
                    break;
            }
            return properties;
        }

        public void UpdateComponentAttributes()
        {
            Properties properties = new Properties();

            switch (m_ModelComponentType)
            {
                case ModelComponent.EModelComponentType.PROP:
                    {
                    }
                    break;

                case ModelComponent.EModelComponentType.PROP_MULTIROTOR:
                    {
                    }
                    break;

                case ModelComponent.EModelComponentType.BODY_SHELL:
                    {
                    }
                    break;
                case ModelComponent.EModelComponentType.MOTOR_MULTIROTOR:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Matches RefreshDefaultAttributes except that the PROP_MULTIROTOR case also writes
        /// "parent". UpdateSetup uses it only when m_Properties is empty.
        /// </summary>
        public Properties GetDefaultAttributes()
        {
            Properties properties = new Properties();

            switch (m_ModelComponentType)
            {
                case ModelComponent.EModelComponentType.PROP:
                    {
                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                    }
                    break;

                case ModelComponent.EModelComponentType.PROP_MULTIROTOR:
                    {
                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                        properties.SetPropertyValue("parent", m_Parent);

                        properties.SetPropertyValue("FlEqPropDiameter", "6");
                        properties.SetPropertyValue("FlEqPropPitch", "4");
                        properties.SetPropertyValue("FlEqPropNumBlades", "2");
                        properties.SetPropertyValue("FlEqPropCuffChord", "15");
                        properties.SetPropertyValue("FlEqPropTipChord", "12");
                        properties.SetPropertyValue("FlEqPropDensity", "1.2");
                        properties.SetPropertyValue("FlEqPropDucted", "false");
                        properties.SetPropertyValue("FlEqPropFolding", "false");
                        properties.SetPropertyValue("FlEqPropCd0", "0.03");
                        properties.SetPropertyValue("FlEqPropClMin", "-0.8");
                        properties.SetPropertyValue("FlEqPropClMax", "0.8");
                        properties.SetPropertyValue("FlEqPropCdBydCl2", "0.025");
                        properties.SetPropertyValue("FlEqPropReverseRotn", "false");
                        properties.SetPropertyValue("FlEqPropDownThrust", "-90");
                        properties.SetPropertyValue("FlEqPropSideThrust", "0");
                        properties.SetPropertyValue("FlEqPropdClByAlpha", "6.0");
                    }
                    break;

                case ModelComponent.EModelComponentType.BODY_SHELL:
                    {
                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                        properties.SetPropertyValue("visible_objects", string.Empty);
                    }
                    break;
                case ModelComponent.EModelComponentType.MOTOR_MULTIROTOR:
                    {

                        properties.SetPropertyValue("Make", m_Make);
                        properties.SetPropertyValue("Type", m_Type);
                        properties.SetPropertyValue("Image", thumbResource);
                        properties.SetPropertyValue("Resource", resource);
                        properties.SetPropertyValue("class", className);
                        properties.SetPropertyValue("Label", label);
                        properties.SetPropertyValue("KV", "2300");
                        properties.SetPropertyValue("parent", m_Parent);

                        properties.SetPropertyValue("FlEqMotorMoI", "0.0000036");
                        properties.SetPropertyValue("FlEqMotorKV", "2300");
                        properties.SetPropertyValue("FlEqMotorEfficiency", "0.8");
                        properties.SetPropertyValue("FlEqMotorNoLoadCurrent", "0.5");
                        properties.SetPropertyValue("FlEqMotorR", "0.42");
                        properties.SetPropertyValue("Scene", "emax2204.scene");
                        properties.SetPropertyValue("FlEqMotorILimit", "12");
                        properties.SetPropertyValue("FlEqMotorWeight", "0.025");
                    }
                    break;
            }
            return properties;
        }

        /// <summary>
        /// Brings the setup into a consistent state: it fills in the label, then rebuilds
        /// m_Properties. With no attributes it takes the defaults. With attributes present it takes
        /// the refreshed set and copies onto it every stored attribute whose key is not a field
        /// key.
        /// </summary>
        public void UpdateSetup()
        {
            // A null or empty label falls back to setupName. The label is set here, before the
            // attribute sets are built, so their "Label" entries carry the fallback value.
            if (string.IsNullOrEmpty(m_Label))
            {
                m_Label = setupName;
            }

            UpdateComponentAttributes();


            // When attributes are already present, values not held in fields are carried over
            // onto the rebuilt set so that loaded values are kept.
            if (m_Properties.count == 0)
                m_Properties = GetDefaultAttributes();
            else
            {
                var refreshed = RefreshDefaultAttributes();
                // These keys come from the fields, so their stored copies are skipped and the
                // field values win. For example, a stored "FlEqPropPitch"="5" replaces the default
                // "4", while a stored "Make" is ignored in favour of m_Make.
                var fieldKeys = new[] { "Make", "Type", "Image", "Resource", "class", "Label", "parent" };
                foreach (var p in m_Properties.GetPropertiesAsList())
                {
                    // Stored values are set after the defaults, so for any non-field key the
                    // loaded value is the one applied last.
                    if (Array.IndexOf(fieldKeys, p.name) < 0)
                        refreshed.SetPropertyValue(p.name, p.value);
                }
                m_Properties = refreshed;
            }
        }

        // Take a shot immediately
        public void Capture(string filename)
        {
            int width = 240;
            int height = 135;

            // Fixed 240 by 135 target with a 24-bit depth buffer. Main camera must exist, or the
            // next line throws.
            RenderTexture rt = new RenderTexture(width, height, 24);
            Camera.main.targetTexture = rt;
            Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
            Camera.main.Render();
            // ReadPixels reads from RenderTexture.active, so it has to point at rt before the
            // read.
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            // Clearing both references sends the camera back to its normal output and drops the
            // active target before rt is destroyed.
            Camera.main.targetTexture = null;
            RenderTexture.active = null;
            GameObject.Destroy(rt);
            byte[] bytes = screenShot.EncodeToPNG();
            // WriteAllBytes creates the file or overwrites an existing one at that path.
            File.WriteAllBytes(filename, bytes);
            Debug.Log(string.Format("Took screenshot to: {0}", filename));
        }

        public void CreateThumbnail()
        {

        }

        public void CopySetup()
        {

        }

        /// <summary>
        /// Copies only the name and path fields. The attributes, type and thumbnail settings are
        /// not included in the result.
        /// </summary>
        public json.model_component_setup_data ToJson()
        {
            json.model_component_setup_data setup = new json.model_component_setup_data();
            setup.setupName = setupName;
            setup.setupPath = setupPath;
            setup.setupResourcePath = setupResourcePath;
            return setup;
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal. For example,
        /// it's becomes it''s, and null comes back as null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public void WriteDatabase()
        {
            var title = label;

            // Copies the field values into the attribute bag first, so the rows written below
            // always match the fields, even if the bag held older values.
            m_Properties.SetPropertyValue("Make", m_Make);
            m_Properties.SetPropertyValue("Type", m_Type);
            m_Properties.SetPropertyValue("Image", thumbResource);
            m_Properties.SetPropertyValue("Resource", resource);
            m_Properties.SetPropertyValue("class", className);
            m_Properties.SetPropertyValue("Label", label);
            m_Properties.SetPropertyValue("parent", m_Parent);

            var q = "select * from refdb.ref_components where id = '" + id + "'";
            var query = PluginManager.ExecuteQueryEditor(q);
            // Uses a matching row for this id to choose between updating the existing component
            // and inserting a new one.
            if (query.rows.Count > 0)
            {
                var q2 = "UPDATE `ref_components` SET `title`='" + EscapeSql(title) + "' WHERE `id`= " + id + ";";
                PluginManager.ExecuteQueryEditorRefDB(q2);

                // Removes every attribute row for the component and then inserts one row per
                // current property. Keys dropped from m_Properties therefore disappear from the
                // table too.
                var q3 = "DELETE FROM `ref_attribs` WHERE `ref_component_id`= '" + id + "';";
                PluginManager.ExecuteQueryEditorRefDB(q3);

                var properties = m_Properties.GetPropertiesAsList();

                foreach (var p in properties)
                {
                    var q4 = "INSERT INTO `ref_attribs`(`id`,`title`,`value`,`ref_component_id`,`ref_component_title`) VALUES(NULL, '" + EscapeSql(p.name) + "', '" + EscapeSql(p.value) + "', '" +id + "', NULL);";
                    PluginManager.ExecuteQueryEditorRefDB(q4);
                }

            }
            else
            {
                // Inserts with NULL in the id column and a fixed type, reference and enabled
                // value. The new id is read back below.
                var q2 = "INSERT INTO `ref_components`(`id`,`type`,`title`,`ref_component`,`enabled`) VALUES(NULL, 'default', '" + EscapeSql(title) + "', '0', 'true');";
                PluginManager.ExecuteQueryEditorRefDB(q2);
                
                // Takes the row with the highest ID as the one just inserted. With LIMIT 1 the
                // loop runs at most once, and if nothing comes back id is left unchanged.
                var query2 = PluginManager.ExecuteQueryEditorRefDB("SELECT * FROM ref_components ORDER BY ID DESC LIMIT 1");

                foreach (var id2 in query2.rows)
                {
                    int IdValue = Util.GetFieldValueAsInt(id2, "id");
                    id = IdValue;
                }

                {
                    // Clears any attribute rows already filed under the new id before writing the
                    // current set.
                    var q3 = "DELETE FROM `ref_attribs` WHERE `ref_component_id`= '" + id + "';";
                    PluginManager.ExecuteQueryEditorRefDB(q3);
                }

                {
                    var properties = m_Properties.GetPropertiesAsList();

                    foreach (var p in properties)
                    {
                        var q4 = "INSERT INTO `ref_attribs`(`id`,`title`,`value`,`ref_component_id`,`ref_component_title`) VALUES(NULL, '" + EscapeSql(p.name) + "', '" + EscapeSql(p.value) + "', '" + id + "', NULL);";
                        PluginManager.ExecuteQueryEditorRefDB(q4);
                    }
                }
            }
        }

        public void ReadDatabase()
        {
            // Starts from an empty bag. If the component has no attribute rows, m_Properties stays
            // empty, and the next UpdateSetup falls back to GetDefaultAttributes.
            m_Properties.Clear();

            var q = "select * from refdb.ref_attribs where ref_component_id = '" + id + "'";
            var attrQuery = PluginManager.ExecuteQueryEditor(q);
            foreach (var a in attrQuery.rows)
            {
                var name = Util.GetFieldValue(a, "title");
                var value = Util.GetFieldValue(a, "value");

                m_Properties.SetPropertyValue(name, value);

                // Mirrors the field keys back into their fields; Image goes through the
                // thumbResource setter. If a title appears more than once, the last row read sets
                // both the field and the property.
                if (name == "Make")
                    m_Make = value;
                else if (name == "Type")
                    m_Type = value;
                else if (name == "Image")
                    thumbResource = value;
                else if (name == "Resource")
                    m_Resource = value;
                else if (name == "class")
                    m_ClassName = value;
                else if (name == "Label")
                    m_Label = value;
                else if (name == "parent")
                    m_Parent  = value;
            }
        }

        public void UpdateAtrributes()
        {

        }
    }
}
