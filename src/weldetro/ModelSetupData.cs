/*
 * Describes one configurable model as a ScriptableObject asset: its type, size, name, flags, tags,
 * thumbnail placement, a reference id and an embedded model_data. SetupModelData writes fixed car
 * defaults into model_data, reusing or creating a FourWheeledVehicle component found through
 * GetComponentDataByName. ReadDatabase uses the reference id to query model objects, constraints
 * and configured components, and builds a ModelComponentConfig with properties for each row.
 * ToJson and WriteDatabase both take their component list from GetModelComponentData. Most methods
 * wrap their work in try/catch and log exceptions instead of passing them on, returning null or
 * false where a result is expected.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using weldetro.json;

namespace weldetro
{
    [Serializable]
    public class ModelSetupData : ScriptableObject
    {
        /// <summary>
        /// Private fields marked SerializeField are still saved in the asset by Unity; code outside
        /// reaches them only through the matching properties.
        /// </summary>
        [SerializeField] private Model.ModelPhysicsType m_PhysicsType;
        /// <summary>
        /// ContainsTag checks these strings. If the array is null, ContainsTag logs the exception
        /// and reports false.
        /// </summary>
        public String[] m_Tags;
        public ModelSetupData m_TemplateModelSetup;
        public bool m_IsNitro;
        [SerializeField] private bool m_UseMufflerExitOverride;
        /// <summary>
        /// Row id in configured_models. ReadDatabase puts it into every query it builds, and
        /// WriteDatabase copies it onto each component config as modelConfigId.
        /// </summary>
        [SerializeField] private int m_ReferenceId;
        public float m_ThumbnailZoom;
        /// <summary>
        /// The setup switches test this value. Only E_MODEL_TYPE_CAR in SetupModelData writes any
        /// data. ToJson stores it as its integer value.
        /// </summary>
        public Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;
        /// <summary>
        /// Starts as E_SIZE_UNKNOWN until it is set. ToJson does not write it.
        /// </summary>
        [SerializeField] private Model.ModelSize m_ModelSize = Model.ModelSize.E_SIZE_UNKNOWN;
        /// <summary>
        /// SetupModelData copies this into model_data's name for car models.
        /// </summary>
        public string m_ModelName = "Model";
        [SerializeField] private bool m_IsEnabled = true;
        public bool m_HasCanopy = true;
        [SerializeField] private bool m_HasBodyShell = true;
        [SerializeField] private string m_ResourceName = String.Empty;
        [SerializeField] private string m_ImageName = String.Empty;
        /// <summary>
        /// With zero position, zero rotation and unit scale, the thumbnail placement starts as the
        /// identity transform. None of these three fields is written by ToJson.
        /// </summary>
        public Vector3 m_ThumbnailPosition = Vector3.zero;
        public Vector3 m_ThumbnailRotation = Vector3.zero;
        public Vector3 m_ThumbnailScale = Vector3.one;
        [SerializeField] private String m_ThumbResource = String.Empty;
        /// <summary>
        /// Created together with the asset, so modelData is not null unless the setter assigns
        /// null.
        /// </summary>
        [SerializeField] private model_data m_ModelData = new model_data();
        
        public Model.ModelSize modelSize
        {
            get
            {
                return m_ModelSize;
            }

            set
            {
                m_ModelSize = value;
            }
        }

        public bool useMufflerExitOverride
        {
            get
            {
                return m_UseMufflerExitOverride;
            }

            set
            {
                m_UseMufflerExitOverride = value;
            }
        }

        public String modelName
        {
            get
            {
                return m_ModelName;
            }

            set
            {
                m_ModelName = value;
            }
        }

        public Model.ModelPhysicsType physicsType {
            get
            {
                return m_PhysicsType;
            }

            set
            {
                m_PhysicsType = value;
            }
        }


        public String resourceName
        {
            get
            {
                return m_ResourceName;
            }

            set
            {
                m_ResourceName = value;
            }
        }

        public bool isEnabled {
            get
            {
                return m_IsEnabled;
            }

            set
            {
                m_IsEnabled = value;
            }
        }

        public bool hasCanopy {
            get
            {
                return m_HasCanopy;
            }

            set
            {
                m_HasCanopy = value;
            }
        }

        public bool hasBodyShell {
            get
            {
                return m_HasBodyShell;
            }

            set
            {
                m_HasBodyShell = value;
            }
        }

        public bool isNitro {
            get
            {
                return m_IsNitro;
            }

            set
            {
                m_IsNitro = value;
            }
        }

        public String imageName {
            get
            {
                return m_ImageName;
            }

            set
            {
                m_ImageName = value;
            }
        }

        public Model.ModelType modelType
        {
            get
            {
                return m_ModelType;
            }

            set
            {
                m_ModelType = value;
            }
        }

        public int referenceId
        {
            get
            {
                return m_ReferenceId;
            }

            set
            {
                m_ReferenceId = value;
            }
        }

        public model_data modelData
        {
            get
            {
                return m_ModelData;
            }

            set
            {
                m_ModelData = value;
            }
        }

        public Sprite thumbnail {
            get {
                return null;
            }
        }

        public String thumbResource {
            get
            {
                return m_ThumbResource;
            }

            set
            {
                m_ThumbResource = value;
            }
        }

        public GameObject prefab {
            get {
                return null;
            }
        }

        public void SetupDefaults()
        {
            switch (m_ModelType)
            {
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    {
                  
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
               
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    {
                 
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_CAR:
                    {
                      
                    }
                    break;
                }
        }

        public void SetupUsingTags()
        {
            switch (m_ModelType)
            {
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    {
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    {
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_CAR:
                    {
                    }
                    break;
            }
        }

        public void UpdateSetup()
        {
            try
            {
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

        }

        /// <summary>
        /// Scans m_Tags in order and returns true at the first exact, case-sensitive match. It
        /// returns false when there is no match, when the array is empty, or when the scan throws.
        /// </summary>
        public bool ContainsTag (string tagContained)
        {
            try
            {
                // A null m_Tags makes this foreach throw; the catch below logs the message and
                // stack trace, and the method falls through to false.
                foreach(string tag in m_Tags)
                {
                    if(tagContained == tag)
                    {
                        return true;
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message + " " + e.StackTrace);
            }

            return false;
        }

        //Find and return  a ModelComponentConfig in the ModelSetupData by name
        public ModelComponentConfig FindComponentConfigByName(String name)
        {
            // The first config in array order whose name equals the argument is returned. Later
            // configs with the same name are never reached, and null is returned when none match.
            ModelComponentConfig[] componentConfigs = this.GetModelComponentData();

            foreach (ModelComponentConfig container in componentConfigs)
            {
                if (container.name == name)
                {
                    return container;
                }
            }
            return null;
        }

        /// <summary>
        /// ToArray returns a new array on every call, so a caller that changes the array does not
        /// change this setup. The method returns null only when building the array throws, after
        /// logging the error.
        /// </summary>
        public ModelComponentConfig[] GetModelComponentData()
        {
            try
            {
                    List<ModelComponentConfig> componentDataList = new List<ModelComponentConfig>();
                    return componentDataList.ToArray();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return null;
        }

        public void CopyTemplateSetup()
        {
	

            try
            {

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public component_data GetComponentDataByName(String name)
        {
            try
            {
                // Compares the name against each component's ident and returns the first exact
                // match. A null modelData or a null components list throws inside the try; the
                // exception is logged and the result is null, the same as no match.
                foreach (component_data componentData in this.modelData.components)
                {
                    if (componentData.ident == name)
                    {
                        return componentData;
                    }

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return null;
        }
        //Setups up a vehicle using hard coded defaults based on category and other settings :
        public void SetupModelData()
        {
            // Uses the modelType property, which reads m_ModelType. Types without a case are left
            // unchanged.
            switch (this.modelType)
            {
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    {
                        
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    {
                        
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_CAR:
                    {
                        // From here on, every value in the FourWheeledVehicle entry is overwritten
                        // on each call, so any hand edits to those fields are lost when this runs
                        // again.
                        model_data md = this.modelData;
                        //set defaults for regular carmodels
                        md.name = this.modelName;
                        //Set base line data

                        String fourWheeledVehicleIdent = "FourWheeledVehicle";

                        // Looking the entry up first makes repeated calls update the same
                        // FourWheeledVehicle component instead of adding a second one. A new entry
                        // is created and appended only when no ident matches.
                        component_data fourWheeledVehicleData = this.GetComponentDataByName(fourWheeledVehicleIdent);
                        if (fourWheeledVehicleData == null)
                        {
                            fourWheeledVehicleData = new component_data();
                            fourWheeledVehicleData.ident = fourWheeledVehicleIdent;
                            md.components.Add(fourWheeledVehicleData);
                        }

                        if (fourWheeledVehicleData != null)
                        {
                            // Fixed damping defaults, applied whether the entry was just created
                            // or already existed.
                            fourWheeledVehicleData.fourWheeledVehicleData.angularDamping = 3.45f;
                            fourWheeledVehicleData.fourWheeledVehicleData.linearDamping = 0.01f;

                            // The same mass value feeds both the stored mass and the inertia
                            // formula below, so both stay consistent when this number changes.
                            float mass = 3.37f;
                            fourWheeledVehicleData.fourWheeledVehicleData.mass = mass;
                            fourWheeledVehicleData.fourWheeledVehicleData.wheelMass = 0.005f;

                            vec4 chassisDims = new vec4(0.2f, 0.15f, 0.3f);
                            // The inertia and the centre of gravity below are both derived from
                            // these dimensions (x 0.2, y 0.15, z 0.3), so changing them moves
                            // both.
                            fourWheeledVehicleData.fourWheeledVehicleData.chassisDims = chassisDims;
                            //http://scienceworld.wolfram.com/physics/MomentofInertia.html
                            vec4 MOI = new vec4(
                                (chassisDims.y * chassisDims.y + chassisDims.z * chassisDims.z) * mass / 12.0f,
                                (chassisDims.x * chassisDims.x + chassisDims.z * chassisDims.z) * mass / 12.0f,
                                (chassisDims.x * chassisDims.x + chassisDims.y * chassisDims.y) * mass / 12.0f
                            );
                            // Each axis uses the solid-box formula mass times the sum of the other
                            // two squared dimensions over 12. With mass 3.37 this gives about x
                            // 0.0316, y 0.0365 and z 0.0176, and the scaling turns y into about
                            // 0.0292.
                            MOI.y *= 0.8f; //reducing MOI in Y axis to have vehicle turn more. Might need further reducing in future.
                            fourWheeledVehicleData.fourWheeledVehicleData.moi = MOI;
                            // Centre of gravity: 0 on x, half the chassis height down on y
                            // (-0.075), and 5% of the z dimension along z (0.015).
                            vec4 cogPosition = new vec4(0.0f, -chassisDims.y * 0.5f, chassisDims.z * 0.05f);
                            fourWheeledVehicleData.fourWheeledVehicleData.cogLocalTransform.position = cogPosition;
                            // The world position is set to the same value as the local one;
                            // nothing in this method transforms it.
                            fourWheeledVehicleData.fourWheeledVehicleData.cogWorldTransform.position = cogPosition;
                            // Fixed constants, overwritten on every call like the other values in
                            // this block.
                            fourWheeledVehicleData.fourWheeledVehicleData.centreBias = 1.3f;
                            fourWheeledVehicleData.fourWheeledVehicleData.frontBias = 2.0f;
                            fourWheeledVehicleData.fourWheeledVehicleData.rearBias = 2.0f;
                            fourWheeledVehicleData.fourWheeledVehicleData.frontRearSplit = 0.5f;

                            // Copies the asset's nitro flag so the vehicle data follows whatever
                            // isNitro holds at the time of the call.
                            fourWheeledVehicleData.fourWheeledVehicleData.isNitro = this.isNitro;

                            // Pads the wheel list up to four default wheels and never removes any.
                            // For example, one existing wheel gets three new ones. With six wheels
                            // the condition is true but the loop does not run, so all six are
                            // kept. Existing wheels are never reset.
                            int NumWheelsWanted = 4;
                            int numWheelsDefault = fourWheeledVehicleData.fourWheeledVehicleData.wheels.Count;
                            if (numWheelsDefault != NumWheelsWanted)
                            {
                                for (int i = numWheelsDefault; i < NumWheelsWanted; i++)
                                {
                                    four_wheeled_vehicle_wheel_data wheelData = new four_wheeled_vehicle_wheel_data();
                                    fourWheeledVehicleData.fourWheeledVehicleData.wheels.Add(wheelData);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        public model_setup_data ToJson()
        {
            try
            {
                model_setup_data data = new model_setup_data();

                // Only these scalar fields are copied. Model size, physics type, tags, muffler
                // override and thumbnail placement are not part of the result.
                data.modelType = (int) this.modelType;
                data.modelName = this.modelName;
                data.isNitro = this.isNitro;
                data.hasCanopy = this.hasCanopy;
                data.hasBodyShell = this.hasBodyShell;
                data.resourceName = this.resourceName;
                data.imageName = this.imageName;
                data.referenceId = this.referenceId;

                // Each config adds its own JSON form, in the order GetModelComponentData returns
                // them. An exception from any config, or a null array, is logged and the whole
                // method returns null.
                ModelComponentConfig[] componentConfigs = this.GetModelComponentData();
                foreach (ModelComponentConfig componentConfig in componentConfigs)
                {
                    model_component_config_data componnetData = componentConfig.ToJson();
                    data.componentConfigData.Add(componnetData);
                }

                return data;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return null;
        }

        public void CreateThumbnail()
        {
            try
            {
             
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

        }

        public void WriteDatabase()
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;


                // Every config gets its id in one pass before the second pass writes any of them.
                // An exception during a write is logged and stops the configs after it from being
                // written.
                ModelComponentConfig[] cfgs = this.GetModelComponentData();
                //make sure model config id is set :
                foreach (ModelComponentConfig cfg in cfgs)
                {
                    // Overwrites whatever modelConfigId each config had, so every config is linked
                    // to this setup's reference id.
                    cfg.modelConfigId = this.referenceId;
                }

                foreach (ModelComponentConfig cfg in cfgs)
                {
                    cfg.WriteDatabase();
                }
             }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

        }

        public void ReadDatabase()
        {
            try
            {
                // Captured once here and concatenated into every query below.
                int referenceId = this.referenceId;
                //Read in RefDB model component configurations

                List<String> componentQueries = new List<string>();

                // When playing, the tables are prefixed with the refdb schema; in the editor the
                // same tables are named without a prefix.
                bool IsPlaying = Application.isPlaying;
                if (IsPlaying)
                {
                    // The queries run in list order: rigidbodies, swashplates, control surfaces,
                    // then constraints grouped as Primary, Secondary, any other group except Tool,
                    // and Lastly, and finally the remaining Component-group objects other than
                    // rigidbodies. Each query finds the model through
                    // configured_models.ref_model_row_id.
                    componentQueries.Add("select * from refdb.model_objects where class  = 'rigidbody' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    //include swashplates :
                    componentQueries.Add("select * from refdb.model_objects where class  = 'swashplate' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    componentQueries.Add("select * from refdb.model_objects where class  = 'controlsurface' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    //Ordered constraints by group type(Constraint types) or the order of the appearance in git model file :
                    componentQueries.Add("select * from refdb.model_objects where class  = 'constraint' and group_type='Primary' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");
                    componentQueries.Add("select * from refdb.model_objects where class  = 'constraint' and group_type='Secondary' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");
                    // Catches any constraint group not named in the other constraint queries. Tool
                    // constraints match no query at all. A NULL group_type also matches none,
                    // because comparing NULL with != is not true in SQL.
                    componentQueries.Add("select * from refdb.model_objects where class  = 'constraint' and group_type!='Tool' and group_type!='Primary' and group_type!='Secondary' and group_type!='Lastly' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");
                    componentQueries.Add("select * from refdb.model_objects where class  = 'constraint' and group_type='Lastly' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    // Rigidbodies are excluded here because the first query has already read them.
                    componentQueries.Add("select * from refdb.model_objects where group_type = 'Component' and class!='rigidbody' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                }
                else
                {
                    componentQueries.Add("select * from model_objects where class  = 'rigidbody' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    //include swashplates :
                    componentQueries.Add("select * from model_objects where class  = 'swashplate' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    componentQueries.Add("select * from model_objects where class  = 'controlsurface' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    //Ordered constraints by group type(Constraint types) or the order of the appearance in git model file :
                    componentQueries.Add("select * from model_objects where class  = 'constraint' and group_type='Primary' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");
                    componentQueries.Add("select * from model_objects where class  = 'constraint' and group_type='Secondary' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");
                    componentQueries.Add("select * from model_objects where class  = 'constraint' and group_type!='Tool' and group_type!='Primary' and group_type!='Secondary' and group_type!='Lastly' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");
                    componentQueries.Add("select * from model_objects where class  = 'constraint' and group_type='Lastly' and model_id = (select ref_model_row_id from configured_models where id = " + referenceId + ")");

                    // Unlike the other queries, this one compares model_id with referenceId
                    // directly instead of going through configured_models.
                    componentQueries.Add("select * from model_objects where group_type = 'Component' and class!='rigidbody' and model_id = " + referenceId);
                }
                // Configs are created in query order and then row order, which keeps the
                // constraint grouping listed above.
                foreach (String componentQuery in componentQueries)
                {

                    query _mcr = PluginManager.ExecuteQueryEditorRefDB(componentQuery);
                    foreach (rows _mcrRow in _mcr.rows)
                    {
                        //create a ComponentConfig structure for each component. 
                        String refId = Util.GetFieldValue(_mcrRow, "id");

                        String modelObjectClass = Util.GetFieldValue(_mcrRow, "class");
                        String ident = Util.GetFieldValue(_mcrRow, "ident");
                        String objectGroupType = Util.GetFieldValue(_mcrRow, "group_type");
                        String modelObjectSceneNode = Util.GetFieldValue(_mcrRow, "scenenode");


                        ModelComponentConfig config = new ModelComponentConfig();
                        config.name = ident;
                        // int.Parse throws if the id is not numeric. The outer catch then logs the
                        // exception, and every row and query after it is skipped.
                        config.id = int.Parse(refId);
                        config.gameObjectName = modelObjectSceneNode;
                        config.className = modelObjectClass;
                        config.groupType = objectGroupType;
                        config.modelSetupData = this;

                        // A second query for each object: each object_attributes row becomes one
                        // property, set from its name and its raw value string.
                        String objectAttributeQuery = "select * from object_attributes where object_id = " + config.id;
                        query _listOfAttribs = PluginManager.ExecuteQueryEditorRefDB(objectAttributeQuery);
                        foreach (rows _attribRow in _listOfAttribs.rows)
                        {
                            String name = Util.GetFieldValue(_attribRow, "name");
                            String prop_value_string = Util.GetFieldValue(_attribRow, "value");
                            config.properties.SetPropertyValue(name, prop_value_string);
                        }
                    }
                }

                //finally lets check for RefDB model attributes :

                {

                    // Both branches below assign the same query text, so this part of the read
                    // does not change with IsPlaying.
                    String configuredModelComponentAttributesQueryForType = string.Empty;
                    if (IsPlaying)
                    {
                    // Selects configured_models rows inside referenceId's lft to rght range.
                    // Because between is inclusive, the model's own row is included if it
                    // qualifies. A row also needs a ref_component_id and an applied 'class'
                    // attribute with one of the listed values, which comes back as the column
                    // class.
                    configuredModelComponentAttributesQueryForType = "select cm.*, a.value as 'class' from configured_models as cm, attribs as a where cm.lft between (select lft from configured_models where id = " + referenceId + " ) and (select rght from configured_models where id = " + referenceId + ") and cm.ref_component_id not null and a.configured_model_id = cm.id and a.title = 'class' and a.applied = 'true' and (a.value = 'default' or a.value = 'muffler' or a.value = 'mainblades'  or a.value = 'servo' or a.value = 'servohorn' or a.value = 'gyro' or a.value = 'govenor'  or a.value = 'receiver' or a.value = 'weight' or a.value = 'scheme' or a.value = 'glowrope' or a.value = 'modellight')";
                    }
                    else
                    {
                    configuredModelComponentAttributesQueryForType = "select cm.*, a.value as 'class' from configured_models as cm, attribs as a where cm.lft between (select lft from configured_models where id = " + referenceId + " ) and (select rght from configured_models where id = " + referenceId + ") and cm.ref_component_id not null and a.configured_model_id = cm.id and a.title = 'class' and a.applied = 'true' and (a.value = 'default' or a.value = 'muffler' or a.value = 'mainblades'  or a.value = 'servo' or a.value = 'servohorn' or a.value = 'gyro' or a.value = 'govenor'  or a.value = 'receiver' or a.value = 'weight' or a.value = 'scheme' or a.value = 'glowrope' or a.value = 'modellight')";
                    }
                    {
                        //First query model configuration of a configured model - so that we can get a list of components inside of it with ref id's -  we shall then fetch a ComponenetConfig structure of it.
                        query _cmcr = PluginManager.ExecuteQueryEditorRefDB(configuredModelComponentAttributesQueryForType);
                        foreach (rows _cmcrRow in _cmcr.rows)
                        {
                            // This is the configured_models row id, not a model_objects id as in
                            // the loop above.
                            String id = Util.GetFieldValue(_cmcrRow, "id");

                            String ref_component_id = Util.GetFieldValue(_cmcrRow, "ref_component_id");

                            String modelComponentAttributeClass = Util.GetFieldValue(_cmcrRow, "class");

                            String ident = Util.GetFieldValue(_cmcrRow, "ident");
                            String objectGroupType = Util.GetFieldValue(_cmcrRow, "group_type");
                            String modelObjectSceneNode = Util.GetFieldValue(_cmcrRow, "scenenode");




                            //create a ComponentConfig structure for the component. 
                            ModelComponentConfig config = new ModelComponentConfig();
                            config.name = ident;
                            // A non-numeric id throws here as well, ending the read through the
                            // outer catch.
                            config.id = int.Parse(id);
                            config.gameObjectName = modelObjectSceneNode;
                            config.groupType = objectGroupType;
                            config.modelSetupData = this;

                            //get list of attributes for component
                            int refComponentId;
                            // An empty or non-numeric ref_component_id skips the attribute lookup,
                            // and the config keeps no properties instead of the read failing.
                            if (int.TryParse(ref_component_id, out refComponentId))
                            {
                                // These attributes come from ref_attribs and are keyed by title,
                                // while the model objects above use object_attributes keyed by
                                // name.
                                String componentAttributeQuery = "select * from ref_attribs where ref_component_id = " + refComponentId;
                                query _listOfAttribs = PluginManager.ExecuteQueryEditorRefDB(componentAttributeQuery);

                                foreach (rows _attribRow in _listOfAttribs.rows)
                                {

                                    String title = Util.GetFieldValue(_attribRow, "title");
                                    String prop_value_string = Util.GetFieldValue(_attribRow, "value");

                                    config.properties.SetPropertyValue(title, prop_value_string);
                                }
                            }
                        }
                    }


                }

            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
    }
}
