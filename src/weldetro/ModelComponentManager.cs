/*
 * Builds and owns a model's runtime components from reference-database rows, then gives other code
 * lookup, lifecycle, networking and change handling over them. SetupComponentsFromDB runs the
 * queries and groups each row's properties by component type. It then creates typed component
 * objects into the serialized arrays, fills the m_ModelComponents cache and calls PostSetup on
 * each entry. Most lookups and broadcast callbacks read that cache and rebuild it lazily when it
 * is empty. The ToJson path for helicopters and planes reads m_ModelComponentsByReference, which
 * only BuildComponentsByReferenceDictionary (run from OnReset) fills. Setup must run before the
 * cache is rebuilt for the four-wheeled vehicle and multirotor controller to appear in it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using weldetro.json;

namespace weldetro {
    /// <summary>
    /// Unity component that sits beside the owning Model and its ModelController and keeps all of
    /// that model's parts. The typed arrays hold the parts themselves, and the dictionaries are
    /// indexes built from those arrays.
    /// </summary>
    public class ModelComponentManager : MonoBehaviour {
        private Model m_Owner = null; // Parent model script holding this component.
        /// <summary>
        /// Source of the PhotonView used by the network read and write methods and of the ModelHue
        /// that ChangeComponent reapplies. It must be assigned before those methods run.
        /// </summary>
        private ModelController m_ModelController = null;
        [HeaderAttribute("Components")]
        [SerializeField] CanopyComponent m_Canopy = null;
        [SerializeField] BodyShell[] m_BodyParts = null;
        [SerializeField] GroundLightComponent m_GroundLight = null;
        [SerializeField] EngineComponent[] m_Engines = null;
        [SerializeField] DefaultModelComponent[] m_Batteries = null;
        [SerializeField] DefaultModelComponent[] m_Servos = null;
        [SerializeField] DefaultModelComponent[] m_ServoHorns = null;
        [SerializeField] DefaultModelComponent[] m_Components = null;
        [SerializeField] RotorComponent[] m_Rotors = null;
        [SerializeField] MufflerComponent[] m_Mufflers = null;
        [SerializeField] GlowRopeComponent[] m_GlowRopes = null;
        [SerializeField] PitchGaugeComponent[] m_PitchGaugeComponents = null;
        [SerializeField] MultiRotorCtrl m_MultiRotorCtrl = null;
        [SerializeField] FourWheeledVehicle m_FourWheeledVehicle = null;
        [SerializeField] ModelComponentWeapon[] m_Weapons = null;
        [SerializeField] ModelWheel[] m_Wheels = null;
        [SerializeField] RotorComponent m_MainRotor = null;
        [SerializeField] ModelConstraint[] m_Constraints = null;
        [SerializeField] ModelComponentConfig[] m_ModelComponentConfig = null;
        /// <summary>
        /// Nothing in this class reads or writes this list.
        /// </summary>
        [SerializeField] private List<string> m_RotorNames = new List<string>();
        /// <summary>
        /// SetupComponentsFromDB appends to this list and never clears it, so running setup twice
        /// adds each pitch gauge ident a second time.
        /// </summary>
        [SerializeField] private List<string> m_PitchGaugeReferences = new List<string>();
        [SerializeField] private string m_CanopyReference = "Canopy";
        /// <summary>
        /// Cache from component key to component, produced by GetComponentDictionary. Rotors and
        /// mufflers are keyed by hashName and all other parts by hashReference. When two parts
        /// share a key, the later one in build order replaces the earlier.
        /// </summary>
        [SerializeField] private Dictionary<int, ModelComponent> m_ModelComponents = new Dictionary<int, ModelComponent>();
        /// <summary>
        /// Index keyed by hashReference for every part type, rotors and mufflers included. It is
        /// added to and never cleared, so entries from earlier builds stay until a part with the
        /// same key overwrites them.
        /// </summary>
        [SerializeField] private Dictionary<int, ModelComponent> m_ModelComponentsByReference = new Dictionary<int, ModelComponent>();
        /// <summary>
        /// Last known serializable data per component, keyed by the hashName passed to
        /// ChangeComponent(int, component_data).
        /// </summary>
        [SerializeField] private Dictionary<int, component_data> m_ModelComponentDataByReference = new Dictionary<int, component_data>();
        /// <summary>
        /// Component data keyed by hashName and by objectReferenceHash, written through
        /// SetComponentDataById and emptied by ClearComponentData.
        /// </summary>
        [SerializeField] FixedSizeHashTable<int, WeldetroComponentData> m_ComponentDataById = new FixedSizeHashTable<int, WeldetroComponentData>(20000);
        /// <summary>
        /// Component data lists grouped by class id, read through GetComponentDataByClass.
        /// </summary>
        [SerializeField] Dictionary<int, List<WeldetroComponentData>> m_ComponentDataByClass = new Dictionary<int, List<WeldetroComponentData>>();
        [SerializeField] List<GameObject> m_ConstraintObjects = new List<GameObject>();
        /// <summary>
        /// Hash of the literal name, computed once when the instance is created so that callers can
        /// compare against it without hashing again.
        /// </summary>
        public int RotatingGraphics_Hash = WeldetroStringUtil.Hash("RotatingGraphics");

        public Model owner {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        public ModelController modelController {
            get { return m_ModelController; }
            set { m_ModelController = value; }
        }

        public Dictionary<int, component_data> modelComponentDataByReference {
            get { return m_ModelComponentDataByReference; }
            set { m_ModelComponentDataByReference = value; }
        }

        public Dictionary<int, List<WeldetroComponentData>> componentDataByClass {
            get { return m_ComponentDataByClass; }
            set { m_ComponentDataByClass = value; }
        }

        public ModelComponentConfig[] modelComponentConfig {
            get { return m_ModelComponentConfig; }
            set { m_ModelComponentConfig = value; }
        }

        public Dictionary<int, ModelComponent> modelComponents {
            get { return m_ModelComponents; }
            set { m_ModelComponents = value; }
        }

        public GlowRopeComponent[] glowRopes {
            get { return m_GlowRopes; }
            set { m_GlowRopes = value; }
        }

        public string canopyReference {
            get { return m_CanopyReference; }
            set { m_CanopyReference = value; }
        }

        public EngineComponent[] engines {
            get { return m_Engines; }
            set { m_Engines = value; }
        }
        public RotorComponent[] rotors {
            get { return m_Rotors; }
            set { m_Rotors = value; }
        }
        
        public MufflerComponent[] mufflers {
             get { return m_Mufflers; }
             set { m_Mufflers = value; }
        }

        public FourWheeledVehicle fourWheeledVehicle {
            get { return m_FourWheeledVehicle; }
            set { m_FourWheeledVehicle = value; }
        }

        public ModelComponentWeapon[] weapons {
            get { return m_Weapons; }
            set { m_Weapons = value; }
        }
        public RotorComponent mainRotor {
            get { return m_MainRotor; }
            set { m_MainRotor = value; }
        }
        public ModelConstraint[] constraints {
            get { return m_Constraints; }
            set { m_Constraints = value; }
        }
        public MultiRotorCtrl multiRotorCtrl {
            get { return m_MultiRotorCtrl; }
            set { m_MultiRotorCtrl = value; }
        }

        public CanopyComponent canopy {
            get { return m_Canopy; }
            set { m_Canopy = value; }
        }
        public GroundLightComponent groundLight {
            get { return m_GroundLight; }
            set { m_GroundLight = value; }
        }
        public ModelWheel[] wheels {
            get { return m_Wheels; }
            set { m_Wheels = value; }
        }

        /// <summary>
        /// Photon reads stream values in the order they were written. The writing and reading
        /// branches therefore visit rotors, mufflers and wheels in the same order, and each part
        /// makes the same calls in both branches. Adding or reordering a part here must be done in
        /// both branches, or every value after the change is read into the wrong field.
        /// </summary>
        public void SerializeView(PhotonStream stream, PhotonMessageInfo info) {
            // Both branches pass the same stream and info to each part, so each part decides from
            // the stream itself whether it writes or reads.
            if (stream.isWriting) {
                foreach(RotorComponent rotor in m_Rotors) {
                    rotor.SerializeView(stream, info);
                }

                foreach(MufflerComponent muffler in m_Mufflers) {
                    muffler.SerializeView(stream, info);
                }

                foreach(ModelWheel wheel in m_Wheels) {
                    wheel.SerializeView(stream, info);
                }
            } else {
                foreach(RotorComponent rotor in m_Rotors) {
                    rotor.SerializeView(stream, info);
                }

                foreach(MufflerComponent muffler in m_Mufflers) {
                    muffler.SerializeView(stream, info);
                }
                
                foreach(ModelWheel wheel in m_Wheels) {
                    wheel.SerializeView(stream, info);
                }
            }
        }

        /// <summary>
        /// Stamps the model's PhotonView id on the shared packet and lets each rotor and muffler
        /// add its own state. Without a PhotonView nothing is written, and the packet's viewId is
        /// left as it was.
        /// </summary>
        public void WriteNetworkData(model_network_data data) {
            var photonView = modelController.photonView;
            if(photonView) {
                // ReadNetworkData compares this id on the receiving side, so the id must be set
                // before the parts write into the packet.
                data.viewId = photonView.viewID;

                foreach (RotorComponent rotor in m_Rotors) {
                    rotor.WriteNetworkData(data);
                }

                foreach (MufflerComponent muffler in m_Mufflers) {
                    muffler.WriteNetworkData(data);
                }
            }
        }

        /// <summary>
        /// Applies a packet only when its viewId equals this model's PhotonView id. For example, a
        /// packet stamped 1001 is ignored by a model whose view id is 2002. Rotors and mufflers
        /// read in the same order used in WriteNetworkData.
        /// </summary>
        public void ReadNetworkData(model_network_data data) {
            var photonView = modelController.photonView;
            if(photonView && data.viewId == photonView.viewID) {
                foreach (RotorComponent rotor in m_Rotors) {
                    rotor.ReadNetworkData(data);
                }

                foreach (MufflerComponent muffler in m_Mufflers) {
                    muffler.ReadNetworkData(data);
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the values of m_ModelComponentDataByReference. Callers can
        /// add or remove list entries without changing the dictionary, but the entries are the same
        /// component_data values that are stored.
        /// </summary>
        public List<component_data> GetComponentData() {
            List<component_data> result = new List<component_data>();
            foreach(component_data data in m_ModelComponentDataByReference.Values) {
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Never returns null. A missing id returns a freshly made component_data, so callers
        /// cannot tell a missing id from an empty record by the return value alone.
        /// </summary>
        public component_data GetComponentData(int id) {
            component_data data;
            if(m_ModelComponentDataByReference.TryGetValue(id, out data)) {
                return data;
            }

	        return new component_data();
        }

        /// <summary>
        /// Inserts the record or replaces the one already stored under the id. The indexer does not
        /// throw on duplicates.
        /// </summary>
        public void ChangeComponent(int id, component_data data) {
            m_ModelComponentDataByReference[id] = data;
        }

        /// <summary>
        /// Loads every part of the model from the reference database in three stages. First,
        /// configured-model rows inside this model's subtree are grouped by component type. Second,
        /// model object rows are grouped by their class. Third, each group becomes typed component
        /// objects, and then the cache is built and PostSetup runs. A failure inside one row or one
        /// type group is logged and skipped. The outer catch stops the whole load only for failures
        /// outside those inner blocks.
        /// </summary>
        public void SetupComponentsFromDB() {
            try {
                var modelId = owner.modelId;
                // Selects configured-model rows whose lft lies between this model's lft and rght,
                // which is its subtree in a nested-set tree. Rows must have a reference component
                // and an applied class attribute with one of the listed values. The attribute
                // value comes back as the extra column named class.
                var query_string = "select cm.*, a.value as 'class' " +
                "from refdb.configured_models as cm, refdb.attribs as a " +
                "where cm.lft between (select lft from refdb.configured_models where id = " + modelId + " ) and (select rght from refdb.configured_models where id = " + modelId + ") " +
                "and cm.ref_component_id not null " +
                "and a.configured_model_id = cm.id and a.title = 'class' and a.applied = 'true' and (a.value = 'default' or a.value = 'muffler' or a.value = 'mainblades' or a.value = 'bodyshell'  or a.value = 'servo' or a.value = 'servohorn' or a.value = 'gyro' or a.value = 'govenor'  or a.value = 'receiver' or a.value = 'weight' or a.value = 'scheme' or a.value = 'glowrope' or a.value = 'modellight')";
                // Property sets for each component type, filled by both query loops and turned
                // into objects in the switch below.
                Dictionary<ModelComponent.EModelComponentType,List<Properties>> componentJsons = new Dictionary<ModelComponent.EModelComponentType, List<Properties>>();
                
                // Puts an empty list under each of the first 36 enum values so that later code can
                // index componentJsons directly. A type value outside that range makes the indexer
                // throw, and that row is logged and skipped.
                for(int i = 0; i < 36; ++i)
                {
                    ModelComponent.EModelComponentType e_type = (ModelComponent.EModelComponentType)i;
                    componentJsons[e_type] = new List<Properties>();
                }

                // Holds the ident of the last engine found among the model objects. Every muffler
                // later receives it as its EngineName property.
                string sEngineName = string.Empty;
                var result = PluginManager.ExecuteQueryEditor(query_string);
                foreach (var i in result.rows) {
                    try {
                        Properties properties = new Properties();
                        // Copies every column of the row into the property set under the column's
                        // own name.
                        foreach (var j in i.fieldPairs) {
                            properties.SetPropertyValue(j.name, j.value);
                        }

                        // Lower-cases the class and config type so that later matching does not
                        // depend on how the database stores their case.
                        string cl = properties.GetPropertyValue("class");
                        if(!string.IsNullOrEmpty(cl))
                            cl = cl.ToLower();
                        string config_type = properties.GetPropertyValue("config_type");
                        if(!string.IsNullOrEmpty(config_type))
                            config_type = config_type.ToLower();
                        
                        string sId = properties.GetPropertyValue("id");
                        // int.Parse throws on a missing or non-numeric id, which drops this row
                        // through the per-row catch.
                        int iId = int.Parse(sId);
                        string sRefCompId = properties.GetPropertyValue("ref_component_id");
                        string sRefModelRowId = properties.GetPropertyValue("ref_model_row_id");
                        string sName = properties.GetPropertyValue("name");
                        string sScenenode = properties.GetPropertyValue("scenenode");
                        
                        int iRefCompId;
                        // Reference attributes are added to the same property set after the row's
                        // own columns, so one set carries both the configured values and the
                        // reference values of the part.
                        if(!string.IsNullOrEmpty(sRefCompId) && int.TryParse(sRefCompId, out iRefCompId)) {
                            string query_string2 = $"select * from refdb.ref_attribs where ref_component_id = {iRefCompId}";
                            var result2 = PluginManager.ExecuteQueryEditor(query_string2);
                            foreach(var i2 in result2.rows) {
                                var title2 = Util.GetFieldValue(i2, "title");
                                var value2 = Util.GetFieldValue(i2, "value");

                                properties.SetPropertyValue(title2, value2);
                            }
                        }
                    
                        // The mapped type is used only when the config type names no engine, motor
                        // or pinion.
                        ModelComponent.EModelComponentType component_type = ModelComponent.GetComponentFromConfig(config_type);

                        // Engine, motor and pinion rows from this query go to the DEFAULT group
                        // and become plain components instead of engines. A missing config_type
                        // reaches Contains as null and throws, so that row is logged and skipped.
                        if(config_type.Contains("engine") || config_type.Contains("Engine") || config_type.Contains("motor")) {
                            componentJsons[ModelComponent.EModelComponentType.DEFAULT].Add(properties);
                        } else if(config_type.Contains("pinion") || config_type.Contains("Pinion")) {
                            componentJsons[ModelComponent.EModelComponentType.DEFAULT].Add(properties);
                        } else {
                            componentJsons[component_type].Add(properties);
                        }
                    }
                    catch(Exception e) {
                        Debug.LogException(e);
                        continue;
                    }
                }

                // Second stage: loads the model's object rows and the name/value attributes
                // attached to each object.
                query_string = $"select * from refdb.model_objects where model_id = {modelId}";
                result = PluginManager.ExecuteQueryEditor(query_string);
                foreach(var i in result.rows) {
                    try{
                        Properties properties = new Properties();
                        foreach(var j in i.fieldPairs) {
                            properties.SetPropertyValue(j.name, j.value);
                        }
                        
                        var sObjectId = properties.GetPropertyValue("id");
                        // Single quotes in the id are doubled so that the value stays inside the
                        // quoted SQL literal. A null id produces an empty literal.
                        var query_string2 = "select * from refdb.object_attributes where object_id = '" + (sObjectId == null ? null : sObjectId.Replace("'", "''")) + "'";

                        var result2 = PluginManager.ExecuteQueryEditor(query_string2);
                        foreach(var i2 in result2.rows) {
                            var name = Util.GetFieldValue(i2, "name");
                            var value = Util.GetFieldValue(i2, "value");

                            properties.SetPropertyValue(name, value);
                        }

                        string cl = properties.GetPropertyValue("class");
                        // A row without a class or config_type throws here on ToLower and is
                        // skipped through the catch below.
                        cl = cl.ToLower();

                        string config_type = properties.GetPropertyValue("config_type");
                        config_type = config_type.ToLower();
                        
                        #region Scenenode.
                        string sIdent = properties.GetPropertyValue("ident");
                        string sScenenode = properties.GetPropertyValue("scenenode");
                        #endregion

                        // Class names are mapped to component types here, while the first stage
                        // used config types.
                        ModelComponent.EModelComponentType em_type = ModelComponent.GetComponentFromClassName(cl);
                        // Muffler object rows are dropped and go into no group.
                        if(cl == "muffler") {

                        } else if(cl == "engine") {
                            // Engine rows always go to the ENGINE group, whatever
                            // GetComponentFromClassName returns, and they update the engine name
                            // handed to mufflers. With two engine objects, the second one's ident
                            // is the one kept.
                            sEngineName = sIdent;
                            componentJsons[ModelComponent.EModelComponentType.ENGINE].Add(properties);
                        } else if(cl == "pitchgauge") {
                            string ident = properties.GetPropertyValue("ident");
                            m_PitchGaugeReferences.Add(ident);
                            componentJsons[em_type].Add(properties);
                        } else {
                            componentJsons[em_type].Add(properties);
                        }
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }

                // Third stage: each type group becomes objects of the matching class. Every object
                // gets owner set before Setup so that Setup can reach the model. An exception in
                // one group is logged and the remaining groups are still built.
                foreach(var kvp in componentJsons) {
                    try {
                        var type = kvp.Key;
                        switch(type) {
                            case ModelComponent.EModelComponentType.BATTERY: {
                                // An array whose length already matches is reused, but every slot
                                // still receives a new instance, so no old component survives a
                                // reload.
                                if(m_Batteries == null || m_Batteries.Length != kvp.Value.Count) {
                                    m_Batteries = new DefaultModelComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    DefaultModelComponent p = new DefaultModelComponent();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_Batteries[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.BODY_SHELL: {
                                if(m_BodyParts == null || m_BodyParts.Length != kvp.Value.Count) {
                                    m_BodyParts = new BodyShell[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    BodyShell p = new BodyShell();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_BodyParts[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            // Only one canopy is kept. With several canopy rows, each one replaces
                            // the previous, and the last row decides the canopy.
                            case ModelComponent.EModelComponentType.CANOPY: {
                                foreach(var j in kvp.Value) {
                                    m_Canopy = new CanopyComponent();
                                    m_Canopy.owner = this.owner;
                                    m_Canopy.Setup(j);
                                }
                                break;
                            }
                            // Constraints go into a list and are stored as a new array. A group
                            // with no rows leaves m_Constraints as an empty array.
                            case ModelComponent.EModelComponentType.CONSTRAINT: {
                                List<ModelConstraint> constraints = new List<ModelConstraint>();
                                foreach(var j in kvp.Value) {
                                    ModelConstraint data = new ModelConstraint();
                                    data.owner = this.owner;
                                    
                                    // The ident becomes both name and reference before Setup runs.
                                    // A constraint with no ident keeps whatever name and reference
                                    // its constructor gives it.
                                    var sIdent = j.GetPropertyValue("ident");
                                    if(!string.IsNullOrEmpty(sIdent)) {
                                        data.name = sIdent;
                                        data.reference = sIdent;
                                    }

                                    data.Setup(j);

                                    constraints.Add(data);
                                }
                                m_Constraints = constraints.ToArray();
                                break;
                            }
                            // The DEFAULT group is built after this loop, into m_Components.
                            case ModelComponent.EModelComponentType.DEFAULT: {
                                break;
                            }
                            case ModelComponent.EModelComponentType.ENGINE: {
                                if(m_Engines == null || m_Engines.Length != kvp.Value.Count) {
                                    m_Engines = new EngineComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    EngineComponent p = new EngineComponent();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_Engines[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.GLOWROPE: {
                                if(m_GlowRopes == null || m_GlowRopes.Length != kvp.Value.Count) {
                                    m_GlowRopes = new GlowRopeComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    GlowRopeComponent p = new GlowRopeComponent();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_GlowRopes[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            // As with the canopy, the last ground light row wins.
                            case ModelComponent.EModelComponentType.GROUNDLIGHT: {
                                foreach(var j in kvp.Value) {
                                    m_GroundLight = new GroundLightComponent();
                                    m_GroundLight.owner = this.owner;
                                    m_GroundLight.Setup(j);
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.MUFFLER: {
                                if(m_Mufflers == null || m_Mufflers.Length != kvp.Value.Count) {
                                    m_Mufflers = new MufflerComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    MufflerComponent p = new MufflerComponent();
                                    p.owner = this.owner;
                                    // Written into the row's properties before Setup so that each
                                    // muffler can read the engine ident gathered in the second
                                    // stage. It is empty if no engine object was found.
                                    j.SetPropertyValue("EngineName", sEngineName);
                                    p.Setup(j);
                                    m_Mufflers[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.PITCHGAUGE: {
                                if(m_PitchGaugeComponents == null || m_PitchGaugeComponents.Length != kvp.Value.Count) {
                                    m_PitchGaugeComponents = new PitchGaugeComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    PitchGaugeComponent data = new PitchGaugeComponent();
                                    data.owner = this.owner;
                                    data.Setup(j);
                                    m_PitchGaugeComponents[i] = data;
                                    ++i;
                                }
                                break;
                            }
                            // ROTOR and PROP_MULTIROTOR both fill m_Rotors, and the model type
                            // decides which one runs. For example, a helicopter with two ROTOR
                            // rows gets two rotors, and its PROP_MULTIROTOR group is ignored. If
                            // the active group has no rows, m_Rotors becomes an empty array.
                            case ModelComponent.EModelComponentType.ROTOR: {
                                if(owner.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR) {
                                    if(m_Rotors == null || m_Rotors.Length != kvp.Value.Count) {
                                        m_Rotors = new RotorComponent[kvp.Value.Count];
                                    }

                                    int i = 0;
                                    foreach(var j in kvp.Value) {
                                        RotorComponent p = new RotorComponent();
                                        p.owner = this.owner;
                                        p.Setup(j);
                                        m_Rotors[i] = p;
                                        ++i;
                                    }
                                }
                                break;
                            }
                            // The multirotor counterpart of the ROTOR case. Only multirotor models
                            // take their rotors from this group.
                            case ModelComponent.EModelComponentType.PROP_MULTIROTOR: {
                                if(owner.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR) {
                                    if(m_Rotors == null || m_Rotors.Length != kvp.Value.Count) {
                                        m_Rotors = new RotorComponent[kvp.Value.Count];
                                    }

                                    int i = 0;
                                    foreach(var j in kvp.Value) {
                                        RotorComponent p = new RotorComponent();
                                        p.owner = this.owner;
                                        p.Setup(j);
                                        m_Rotors[i] = p;
                                        ++i;
                                    }
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.SERVO: {
                                if(m_Servos == null || m_Servos.Length != kvp.Value.Count) {
                                    m_Servos = new DefaultModelComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    DefaultModelComponent p = new DefaultModelComponent();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_Servos[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.SERVO_HORN: {
                                if(m_ServoHorns == null || m_ServoHorns.Length != kvp.Value.Count) {
                                    m_ServoHorns = new DefaultModelComponent[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    DefaultModelComponent p = new DefaultModelComponent();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_ServoHorns[i] = p;
                                    ++i;
                                }
                                break;
                            }
                            case ModelComponent.EModelComponentType.WEAPON: {
                                if(m_Weapons == null || m_Weapons.Length != kvp.Value.Count) {
                                    m_Weapons = new ModelComponentWeapon[kvp.Value.Count];
                                }

                                int i = 0;
                                foreach(var j in kvp.Value) {
                                    ModelComponentWeapon p = new ModelComponentWeapon();
                                    p.owner = this.owner;
                                    p.Setup(j);
                                    m_Weapons[i] = p;
                                    ++i;
                                }
                                break;
                            }
                        }

                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
                
                {
                    // Build the Components Array.
                    List<Properties> defaultList;
                    // The DEFAULT group holds first-stage rows with no dedicated type plus the
                    // engine, motor and pinion rows sent here on purpose. All of them become
                    // DefaultModelComponent instances.
                    if(componentJsons.TryGetValue(ModelComponent.EModelComponentType.DEFAULT, out defaultList)) {
                        if(m_Components == null || m_Components.Length != defaultList.Count) {
                            m_Components = new DefaultModelComponent[defaultList.Count];
                        }

                        int i = 0;
                        foreach(var j in defaultList) {
                            DefaultModelComponent p = new DefaultModelComponent();
                            p.owner = this.owner;
                            p.Setup(j);
                            m_Components[i] = p;
                            ++i;
                        }
                    }

                    // The cache must be filled before PostSetup, since PostSetup may look up
                    // sibling components through this manager.
                    BuildComponentDictionary();

                    // PostSetup runs on a freshly built dictionary with the same keys. A part
                    // whose key was overwritten by another part gets no PostSetup call.
                    Dictionary<int, ModelComponent> componentDictionary = GetComponentDictionary();
                    foreach(var component in componentDictionary.Values) {
                        component.PostSetup();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Builds a new dictionary from the current arrays on every call, and does not touch the
        /// cache. Rotors and mufflers use hashName as key and the rest use hashReference. Because
        /// the indexer overwrites, a later part in this order replaces an earlier one with the same
        /// key. Null arrays are skipped. The multirotor controller is added only for multirotor
        /// models, while a non-null four-wheeled vehicle is added for any model type.
        /// </summary>
        public Dictionary<int, ModelComponent> GetComponentDictionary() {
            Dictionary<int, ModelComponent> result = new Dictionary<int, ModelComponent>();
            if(m_Rotors != null) {
                for(int i = 0; i < m_Rotors.Length; ++i) {
                    RotorComponent s = m_Rotors[i];
                    result[s.hashName] = s;
                }
            }
            if(mufflers != null) {
                for(int i = 0; i < mufflers.Length; ++i) {
                    MufflerComponent s = mufflers[i];
                    result[s.hashName] = s;
                }
            }
            if(m_Engines != null) {
                for(int i = 0; i < m_Engines.Length; ++i) {
                    ModelComponent s = m_Engines[i];
                    result[s.hashReference] = s;
                }
            }
            if(m_Batteries != null) {
                for(int i = 0; i < m_Batteries.Length; ++i) {
                    ModelComponent s = m_Batteries[i];
                    result[s.hashReference] = s;
                }
            }
            if(m_Servos != null) {
                for(int i = 0; i < m_Servos.Length; ++i) {
                    ModelComponent s = m_Servos[i];
                    result[s.hashReference] = s;
                }
            }
            if(m_ServoHorns != null) {
                for(int i = 0; i < m_ServoHorns.Length; ++i) {
                    ModelComponent s = m_ServoHorns[i];
                    result[s.hashReference] = s;
                }
            }
            if(m_Components != null) {
                for(int i = 0; i < m_Components.Length; ++i) {
                    ModelComponent s = m_Components[i];
                    result[s.hashReference] = s;
                }
            }
            if(m_GlowRopes != null) {
                for(int i = 0; i < m_GlowRopes.Length; ++i) {
                    ModelComponent s = m_GlowRopes[i];
                    result[s.hashReference] = s;
                }
            }
			if(m_PitchGaugeComponents != null) {
                for(int i = 0; i < m_PitchGaugeComponents.Length; ++i) {
                    ModelComponent s = m_PitchGaugeComponents[i];
                    result[s.hashReference] = s;
                }
            }
			if(m_Canopy != null) {
                result[m_Canopy.hashReference] = m_Canopy;
            }
            if(m_GroundLight != null) {
                result[m_GroundLight.hashReference] = m_GroundLight;
            }
            if(fourWheeledVehicle != null) {
                result[fourWheeledVehicle.hashReference] = fourWheeledVehicle;
            }
            if(m_Wheels != null) {
                for(int i = 0; i < m_Wheels.Length; ++i) {
                    ModelComponent s = m_Wheels[i];
                    result[s.hashReference] = s;
                }
            }
            if(m_BodyParts != null) {
                foreach(var bodypart in m_BodyParts) {
                    result[bodypart.hashReference] = bodypart;
                }
            }
            // Engines are written again here with the same hashReference keys, which replaces them
            // in the same slots. They also replace any other part added since that shares one of
            // those keys.
            if(m_Engines != null) {
                foreach(var s in m_Engines) {
                    result[s.hashReference] = s;
                }
            }
            if(m_Weapons != null) {
                foreach(var s in m_Weapons) {
                    result[s.hashReference] = s;
                }
            }
            // Reads owner.modelType, so owner must be assigned before this method runs.
            if(owner.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR && m_MultiRotorCtrl != null) {
                result[m_MultiRotorCtrl.hashReference] = m_MultiRotorCtrl;
            }

            return result;
        }

        /// <summary>
        /// Replaces the cache with a new build. Callers that already hold the old dictionary keep
        /// the old contents.
        /// </summary>
        public void BuildComponentDictionary() {
            m_ModelComponents = GetComponentDictionary();
        }

        /// <summary>
        /// Adds every part under its hashReference, rotors and mufflers included. Body parts,
        /// weapons, the four-wheeled vehicle and the multirotor controller are left out. The
        /// dictionary is never cleared first, so a part removed from the arrays stays indexed.
        /// </summary>
        public void BuildComponentsByReferenceDictionary() {
			if(m_Rotors != null) {
                for(int i = 0; i < m_Rotors.Length; ++i) {
                    RotorComponent s = m_Rotors[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(mufflers != null) {
                for(int i = 0; i < mufflers.Length; ++i) {
                    MufflerComponent s = mufflers[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_Engines != null) {
                for(int i = 0; i < m_Engines.Length; ++i) {
                    ModelComponent s = m_Engines[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_Batteries != null) {
                for(int i = 0; i < m_Batteries.Length; ++i) {
                    ModelComponent s = m_Batteries[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_Servos != null) {
                for(int i = 0; i < m_Servos.Length; ++i) {
                    ModelComponent s = m_Servos[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_ServoHorns != null) {
                for(int i = 0; i < m_ServoHorns.Length; ++i) {
                    ModelComponent s = m_ServoHorns[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_Components != null) {
                for(int i = 0; i < m_Components.Length; ++i) {
                    ModelComponent s = m_Components[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_GlowRopes != null) {
                for(int i = 0; i < m_GlowRopes.Length; ++i) {
                    ModelComponent s = m_GlowRopes[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_PitchGaugeComponents != null) {
                for(int i = 0; i < m_PitchGaugeComponents.Length; ++i) {
                    ModelComponent s = m_PitchGaugeComponents[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
            if(m_Canopy != null) {
                m_ModelComponentsByReference[m_Canopy.hashReference] = m_Canopy;
            }
            if(m_GroundLight != null) {
                m_ModelComponentsByReference[m_GroundLight.hashReference] = m_GroundLight;
            }
            if(m_Wheels != null) {
                for(int i = 0; i < m_Wheels.Length; ++i) {
                    ModelComponent s = m_Wheels[i];
                    m_ModelComponentsByReference[s.hashReference] = s;
                }
            }
        }

        /// <summary>
        /// Returns the values of a fresh dictionary build, so it follows the arrays as they are now
        /// rather than the cache.
        /// </summary>
        public List<ModelComponent> GetComponents() {
            Dictionary<int, ModelComponent> componentDict = GetComponentDictionary();

            return new List<ModelComponent>(componentDict.Values);
        }

        /// <summary>
        /// An empty cache is rebuilt first. A model that really has no parts is therefore rebuilt
        /// on every call. The id is matched against the cache key, so it must be the key used for
        /// that part type.
        /// </summary>
        public bool HasComponentById(int componentId) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();
            ModelComponent component;
            if(m_ModelComponents.TryGetValue(componentId, out component)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear scan over the cache comparing name exactly and case-sensitively. The first match
        /// in dictionary order is returned, or null if none matches.
        /// </summary>
        public ModelComponent GetComponentByName(string name) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();

            foreach(var component in m_ModelComponents.Values) {
                if(component.name == name) {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies saved component data to parts whose cache key equals the entry's hashName. For a
        /// part keyed by hashReference, the saved hashName must hold that reference hash to be
        /// found. Entries with no match are skipped without notice.
        /// </summary>
        public void SetModelData(model_data data) {
            foreach(component_data component in data.components) {
                if(HasComponentById(component.hashName)) {
                    var modelComponent = GetComponentById(component.hashName);
                    if(modelComponent != null) {
                        modelComponent.SetComponentData(component);
                    }
                }
            }
        }
        
        /// <summary>
        /// Scans by the hashName property and not by the cache key. This finds parts that are
        /// stored under hashReference when their hashName is the one asked for.
        /// </summary>
        public ModelComponent GetComponentByHashName(int hashName) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();

            foreach(var component in m_ModelComponents.Values) {
                if(component.hashName == hashName) {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Direct key lookup. TryGetValue leaves component null on a miss, so a missing id returns
        /// null.
        /// </summary>
        public ModelComponent GetComponentById(int componentId) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();

            ModelComponent component;
            if(m_ModelComponents.TryGetValue(componentId, out component)) {
                return component;
            }
        
            return component;
        }

        /// <summary>
        /// Linear scan on hashReference, which also finds rotors and mufflers even though they are
        /// stored under hashName.
        /// </summary>
        public ModelComponent GetComponentByReference(int reference) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();
            foreach(KeyValuePair<int, ModelComponent> kvp in m_ModelComponents) {
                ModelComponent component = kvp.Value;
                if(component.hashReference == reference) {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// String variant of the reference lookup. The comparison is exact and case-sensitive.
        /// </summary>
        public ModelComponent GetComponentByReference(string reference) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();
            foreach(var component in m_ModelComponents.Values) {
                if(component.reference == reference) {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first cached part whose configId matches, or null.
        /// </summary>
        public ModelComponent GetComponentByConfigId(int configId) {
            if(m_ModelComponents.Count == 0) BuildComponentDictionary();
            foreach(var component in m_ModelComponents.Values) {
                if(component.configId == configId) {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Passes the scene event to every part in a fresh dictionary build. An exception thrown by
        /// one part is logged and stops the calls to the parts after it.
        /// </summary>
        public void SceneUnloaded(Scene scene) {
            try {
                List<ModelComponent> componentDictionary = GetComponents();
                foreach(var component in componentDictionary) {
                    component.SceneUnloaded(scene);
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode) {
            try {
                List<ModelComponent> componentDictionary = GetComponents();
                foreach(var component in componentDictionary) {
                    component.SceneWasLoaded(scene, loadSceneMode);
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Scans only the default components for the reference BoomMesh. It throws if m_Components
        /// was never assigned.
        /// </summary>
        public ModelComponent GetBoomComponent() {
            foreach(var component in m_Components) {
                if(component.reference == "BoomMesh") {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Gathers the objects used for hue by model type. Helicopters use the canopy and boom
        /// objects, while cars and multirotors use every body part. Any other type returns an empty
        /// list. The car and multirotor cases expect m_BodyParts to be non-null.
        /// </summary>
        public List<GameObject> GetHueObjects() {
            List<GameObject> result = new List<GameObject>();
            switch(owner.modelType) {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER: {

                    var canopy = this.canopy;
                    if(canopy != null) {
                        var o = new List<GameObject>(canopy.GetGameObjects());
                        result.AddRange(o);
                    }

                    var boom = GetBoomComponent();
                    if(boom != null) {
                        var o = new List<GameObject>(boom.GetGameObjects());
                        result.AddRange(o);
                    }

                    break;
                } case Model.ModelType.E_MODEL_TYPE_CAR: {
                    foreach(var bodypart in m_BodyParts) {
                        var o = new List<GameObject>(bodypart.GetGameObjects());
                        result.AddRange(o);
                    }
                    
                    break;
                } case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR: {
                    foreach(var bodypart in m_BodyParts) {
                        var o = new List<GameObject>(bodypart.GetGameObjects());
                        result.AddRange(o);
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// This broadcast and the scene-load broadcasts below read the cache directly without a
        /// rebuild, so parts added after the last build get no call.
        /// </summary>
        public void OnFunctionActivate(int functionId, bool bActive) {
            foreach(var kvp in m_ModelComponents) {
                kvp.Value.OnFunctionActivate(functionId, bActive);
            }
        }

        public virtual void OnSceneLoadStart() {
            foreach(var kvp in m_ModelComponents) {
                kvp.Value.OnSceneLoadStart();
            }
        }

        public virtual void OnSceneLoadEnd() {
            foreach(var kvp in m_ModelComponents) {
                kvp.Value.OnSceneLoadEnd();
            }
        }
        
		/// <summary>
		/// Only engines receive enable and disable. Other parts do not get these calls from this
		/// manager.
		/// </summary>
		public virtual void OnEnable()
        {
            if(m_Engines != null) {
                foreach(var engine in m_Engines) {
                    engine.OnEnable();
                }
            }
        }

        public virtual void OnDisable()
        {
            if(m_Engines != null) {
                foreach(var engine in m_Engines) {
                    engine.OnDisable();
                }
            }
        }

        /// <summary>
        /// Connects input for every weapon. A failure in one weapon is logged and skips the weapons
        /// after it.
        /// </summary>
        public void SetupInput() {
            try {
                if(m_Weapons != null) {
                    foreach(var weapon in m_Weapons) {
                        weapon.SetupInput();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Null entries are skipped, since the array can hold empty slots while it is being edited.
        /// </summary>
        public void OnValidate() {
            try {
                if(m_Constraints != null) {
                    foreach(ModelConstraint constraint in m_Constraints) {
                        if(constraint != null)
                            constraint.OnValidate();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Unlike OnValidate, this loop has no null check or catch, so a null entry or a failing
        /// write stops the loop and the exception reaches the caller.
        /// </summary>
        public void WriteToDatabase() {
            if(m_Constraints != null) {
                foreach(ModelConstraint constraint in m_Constraints) {
                    constraint.WriteToDatabase();
                }
            }
        }

        /// <summary>
        /// Only default components get UpdateSetup, and m_Components must be non-null.
        /// </summary>
        public virtual void UpdateSetup() {
            foreach(var component in m_Components) {
                component.UpdateSetup();
            }
        }

        /// <summary>
        /// Empties both component data indexes. The dictionary is cleared in place, so anyone
        /// holding it through componentDataByClass sees it empty.
        /// </summary>
        private void ClearComponentData() {
            m_ComponentDataById.Clear();
            componentDataByClass.Clear();
        }

        /// <summary>
        /// Never returns null. An unknown class id returns a new empty list, so adding to that list
        /// does not store anything.
        /// </summary>
        public List<WeldetroComponentData> GetComponentDataByClass(int classId) {
            List<WeldetroComponentData> data;
            if(componentDataByClass.TryGetValue(classId, out data)) {
                return data;
            }

            return new List<WeldetroComponentData>();
        }

        /// <summary>
        /// Stores the data under hashName when it is nonzero, and also under objectReferenceHash
        /// when that differs from hashName. For example, hashName 5 with reference 7 gives two
        /// entries, 5 with 5 gives one, and 0 with 42 gives only 42. When both are 0, nothing is
        /// stored.
        /// </summary>
        public void SetComponentDataById(ref WeldetroComponentData componentData) {
            if(componentData.hashName != 0) {
                m_ComponentDataById[componentData.hashName] = componentData;
            }
            if(componentData.hashName != componentData.objectReferenceHash) {
                m_ComponentDataById[componentData.objectReferenceHash] = componentData;
            }
        }

        /// <summary>
        /// Menu, flight and workbench transitions go to every cached part that is not null. The
        /// loop sits inside one try, so a part that throws stops the calls to the parts after it.
        /// </summary>
        public void OnEnterFullscreenMenu() {
            try {
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnEnterFullscreenMenu();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public void OnLeaveFullscreenMenu() {
            try {
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnLeaveFullscreenMenu();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public void OnEnterFlightState(Model.ModelFlightStates state) {
            try {
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnEnterFlightState(state);
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public void OnLeaveFlightState(Model.ModelFlightStates state) {
            try {
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnLeaveFlightState(state);
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public virtual void OnEnterWorkbenchState(Model.ModelWorkbenchStates state) {
            try {
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnEnterWorkbenchState(state);
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public virtual void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state) {
            try {
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnLeaveWorkbenchState(state);
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Rebuilds both indexes from the current arrays before the reset so that every part in
        /// them is reached. This is also the place that fills the by-reference index ToJson needs.
        /// </summary>
        public void OnReset() {
            try {
                BuildComponentDictionary();
                BuildComponentsByReferenceDictionary();
                foreach(var component in m_ModelComponents.Values) {
                    if(component != null) {
                        component.OnReset();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Finds the part to reload in four steps: the cache by hashName, the reference index by
        /// hashName, the cache by hashed ident, and the reference index by hashed ident. The first
        /// hit reloads the part and stores the data under hashName, even when the match came from
        /// the ident. A hashName of 0 skips everything.
        /// </summary>
        public void ComponentReload(component_data componentData) {
            if(componentData.hashName != 0) {
                ModelComponent modelComponent;

                if(modelComponents.TryGetValue(componentData.hashName, out modelComponent)) {
                    modelComponent.Reload(componentData);
                    ChangeComponent(componentData.hashName, componentData);
                } else if(m_ModelComponentsByReference.TryGetValue(componentData.hashName, out modelComponent)) {
                    modelComponent.Reload(componentData);
                    ChangeComponent(componentData.hashName, componentData);
                } else {
                    int idHash = Util.hashInt(componentData.ident);
                    if(modelComponents.TryGetValue(idHash, out modelComponent)) {
                        modelComponent.Reload(componentData);
                        ChangeComponent(componentData.hashName, componentData);
                    } else if(m_ModelComponentsByReference.TryGetValue(idHash, out modelComponent)) {
                        modelComponent.Reload(componentData);
                        ChangeComponent(componentData.hashName, componentData);
                    }
                }
            }
        }

        /// <summary>
        /// Only multirotor models set up collision here, through their controller. Every other type
        /// does nothing.
        /// </summary>
        public void SetupCollision() {
            switch(owner.modelType) {
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR: {
                    if(multiRotorCtrl != null) {
                        multiRotorCtrl.SetupCollision();
                    }
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns -1 when no config has that game object name. Configs are checked in array order
        /// and the first match wins.
        /// </summary>
        private int GetConfigIdByGameObjectName(string name) {
            foreach(var config in modelComponentConfig) {
                if(config.gameObjectName == name) {
                    return config.id;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns null on a miss. Callers treat null as nothing to do.
        /// </summary>
        public ModelComponentConfig GetConfigById(int id) {
            foreach(var config in modelComponentConfig) {
                if(config.id == id) {
                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers a real component whose cache key is the hash of the config name and lets that
        /// component handle the setup data. A missing config does nothing. A config with no name, a
        /// zero hash or no matching component falls back to replacing the scene object directly.
        /// </summary>
        public virtual void SetComponentDataFromSetupData(int configId, string path, bool bSaveSetup) {
            var config = GetConfigById(configId);
            if(config != null) {
                if(!String.IsNullOrEmpty(config.name)) {
                    int idHash = Util.hashInt(config.name);
                    if(idHash != 0) {
                        ModelComponent modelComponent = GetComponentById(idHash);
                        if(modelComponent != null) {
                            modelComponent.SetComponentDataFromSetupData(configId, path, bSaveSetup);
                            return;
                        }
                    }
                }
                
                SetDefaultComponentDataFromSetupData(configId, path, bSaveSetup);
            }
        }

        /// <summary>
        /// Replaces the visual content of the child named by the config. The child's own mesh parts
        /// and all of its children are destroyed, and then an instance of the setup asset's prefab
        /// is placed under it. Unity's Destroy takes effect at the end of the frame, so the old
        /// objects are still present during this call. Nothing changes if the child is missing, and
        /// if the asset fails to load, the old content is still removed.
        /// </summary>
        public void SetDefaultComponentDataFromSetupData(int configId, string path, bool bSaveSetup) {
            var config = GetConfigById(configId);
            if(config != null) {
                var parent = Util.FindChildByName(gameObject, config.gameObjectName);
                if(parent) {

                    // Clear child data.
                    var meshFilter = parent.GetComponent<MeshFilter>();
                    if(meshFilter) {
                        Destroy(meshFilter);
                    }
                    var meshRenderer = parent.GetComponent<MeshRenderer>();
                    if(meshRenderer) {
                        Destroy(meshRenderer);
                    }
                    Util.DestroyAllChildren(parent);

                    ModelComponentSetup data = Resources.Load<ModelComponentSetup>(path);
                    if(data) {
                        var go = GameObject.Instantiate(data.prefab);
                        // Passing false keeps the prefab's local position, rotation and scale
                        // relative to the parent instead of its world placement.
                        go.transform.SetParent(parent.transform, false);

                        // The root needs a Selectable, since its reference and config id are
                        // copied to each child. Each child also receives a new Selectable carrying
                        // those values.
                        var selectable = go.GetComponent<Selectable>();
                        if(!selectable) {
                            selectable = go.AddComponent<Selectable>();
                        }
                        var children = Util.GetAllChildren(go);
                        foreach(var child in children) {
                            var childSelectable = child.AddComponent<Selectable>();
                            childSelectable.objectReference = selectable.objectReference;
                            childSelectable.componentConfigId = selectable.componentConfigId;
                        }
                    }
                }
            }
        }

        #region Change Functions.
        /// <summary>
        /// Resolves the target part by the cache key hashName, then by the hashed ident, then by a
        /// name equal to the ident or a lower-cased name equal to it. A match gets the data, has
        /// the data stored and refreshes its quality. With no match, or with a zero hashName, an
        /// ident containing a listed keyword goes to the owner's default change handler. The
        /// finally block reapplies the hue preset even after an exception.
        /// </summary>
        public virtual void ChangeComponent(component_data componentData) {
            try {
                // Ident keywords that send a change to the owner when no component matches. Each
                // keyword is also tried in lower case.
                List<string> objectsToSetup = new List<string>();
                objectsToSetup.Add("Fuel");
                objectsToSetup.Add("Spinner");
                objectsToSetup.Add("Tank");
                objectsToSetup.Add("Glow");

                var appManager = ApplicationManager.instance;
                if(componentData.hashName != 0) {
                    ModelComponent modelComponent;
                    if(modelComponents.TryGetValue(componentData.hashName, out modelComponent) == false) {
                        int idHash = Util.hashInt(componentData.ident);
                        if(modelComponents.TryGetValue(idHash, out modelComponent)) {

                        } else {
                            foreach(var component in modelComponents.Values) {
                                if(component.name == componentData.ident || component.name.ToLower() == componentData.ident) {
                                    modelComponent = component;
                                    break;
                                }
                            }
                        }
                    }

                    if(modelComponent != null) {
                        modelComponent.SetComponentData(componentData);
                        ChangeComponent(componentData.hashName, componentData);
                        modelComponent.SetupQuality();
                    } else {
                        // Calls the handler once for each keyword found. An ident such as GlowFuel
                        // matches both Fuel and Glow and triggers two calls.
                        foreach(var setup in objectsToSetup) {
                            if(componentData.ident.Contains(setup) || componentData.ident.Contains(setup.ToLower())) {
                                owner.DefaultComponentChange(ref componentData, null);
                            }
                        }
                    }
                }
                else {
                    foreach(var setup in objectsToSetup) {
                        if(componentData.ident.Contains(setup) || componentData.ident.Contains(setup.ToLower())) {
                            owner.DefaultComponentChange(ref componentData, null);
                        }
                    }
                }
            } catch(Exception e) {
                // Only the stack trace is logged, without the message, and the exception goes no
                // further.
                Debug.LogError(e.StackTrace);
            } finally {
                if(modelController) {
                    var hue = modelController.GetComponent<ModelHue>();
                    if(hue) {
                        hue.ApplyPreset();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Calls OnDestroy on each part in a fresh dictionary build. Parts that share a key with a
        /// later part are replaced in that build and get no call.
        /// </summary>
        public void DestroyComponents() {
            Dictionary<int, ModelComponent> componentDictionary = GetComponentDictionary();
            foreach(KeyValuePair<int, ModelComponent> kvp in componentDictionary) {
                ModelComponent modelComponent = kvp.Value;
                if(modelComponent != null) {
                    modelComponent.OnDestroy();
                }
            }
        }

        /// <summary>
        /// Picks the main rotor after setup. If several rotors are of the main type, the last one
        /// in the array becomes mainRotor.
        /// </summary>
        void Start() {
            try {
                if(m_Rotors != null) {
                    foreach(var rotor in m_Rotors) {
                        switch(rotor.rotorType) {
                            case RotorComponent.ERotorType.EROTOR_TYPE_MAIN: {
                                m_MainRotor = rotor;
                                break;
                            }
                            default:
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Serializes the model by type. Helicopters and planes serialize every entry of the
        /// by-reference index, so that index must have been built, for example by OnReset. Cars
        /// serialize only their vehicle, and other types return an empty model_data.
        /// </summary>
        public model_data ToJson() {
            model_data result = new model_data();

            switch(owner.modelType) {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER: {
                    foreach(var kvp in m_ModelComponentsByReference) {
                        component_data componentData = kvp.Value.ToJson();
                        result.components.Add(componentData);
                    }
                    break;
                }
                case Model.ModelType.E_MODEL_TYPE_PLANE: {
                    foreach(var kvp in m_ModelComponentsByReference) {
                        component_data componentData = kvp.Value.ToJson();
                        result.components.Add(componentData);
                    }
                    break;
                }
                case Model.ModelType.E_MODEL_TYPE_CAR: {
                    if(fourWheeledVehicle != null) {
                        component_data componentData = fourWheeledVehicle.ToJson();
                        result.components.Add(componentData);
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Collects every descendant whose name contains D6, gives each one a ModelDebugObject if
        /// it has none, and replaces m_ConstraintObjects with the new list.
        /// </summary>
        private void SetupDebugObjects() {
            try {
                List<GameObject> result = new List<GameObject>();

                var children = Util.GetAllChildren(gameObject);
                foreach(var child in children) {
                    if(child.name.Contains("D6")) {
                        result.Add(child);
                        var debugObject = child.GetComponent<ModelDebugObject>();
                        if(!debugObject) {
                            debugObject = child.AddComponent<ModelDebugObject>();
                        }               
                    }
                }

                m_ConstraintObjects = result;
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Creates the type-specific controllers, which the database load never builds. Cars get a
        /// new vehicle and set up every wheel, so m_Wheels must be non-null. Multirotors get a new
        /// controller. These objects enter the cache only at the next rebuild, such as OnReset.
        /// </summary>
        public void Setup() {
            switch(owner.modelType) {
                case Model.ModelType.E_MODEL_TYPE_CAR: {
                    fourWheeledVehicle = new FourWheeledVehicle();
                    fourWheeledVehicle.owner = owner;
                    fourWheeledVehicle.Setup();
                    foreach(ModelWheel component in m_Wheels) {
                        component.owner = owner;
                        component.Setup();
                    }
                    break;
                }
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR: {
                    multiRotorCtrl = new MultiRotorCtrl();
                    multiRotorCtrl.owner = owner;
                    multiRotorCtrl.Setup();
                    break;
                }
            }
        }

        public void UpdateModel() {
        }

        /// <summary>
        /// Sets owner on each muffler again before its late update so that the muffler always
        /// refers to the current model. Null slots are skipped.
        /// </summary>
        public void UpdateModelLate() {
            if(mufflers != null) {
                for(int i = 0; i < m_Mufflers.Length; ++i) {
                    MufflerComponent c = m_Mufflers[i];
                    if(c != null) {
                        c.owner = owner;
                        c.OnLateUpdate();
                    }
                }
            }
        }

        public void UpdateModelFixed() {
        }

        /// <summary>
        /// Tells rotors and then mufflers that a change is starting. There are no null checks here,
        /// so both arrays must be assigned.
        /// </summary>
        public void OnComponentChangeStart(component_data componentData) {
            for(int i = 0; i < m_Rotors.Length; ++i) {
                RotorComponent component = m_Rotors[i];
                component.owner = owner;
                component.OnComponentChangeStart(componentData);
            }
            
            for(int i = 0; i < m_Mufflers.Length; ++i) {
                MufflerComponent component = m_Mufflers[i];
                component.owner = owner;
                component.OnComponentChangeStart(componentData);
            }
        }

        /// <summary>
        /// Sends the finished change to rotors, mufflers, servos and engines in that order, setting
        /// each part's owner first. All four arrays must be non-null, or the first null one throws
        /// and the parts after it get no call.
        /// </summary>
        public void OnComponentChange(component_data componentData) {
            for(int i = 0; i < m_Rotors.Length; ++i) {
                RotorComponent component = m_Rotors[i];
                component.owner = owner;
                component.OnComponentChange(componentData);
            }
            
            for(int i = 0; i < m_Mufflers.Length; ++i) {
                MufflerComponent component = m_Mufflers[i];
                component.owner = owner;
                component.OnComponentChange(componentData);
            }

            foreach(var component in m_Servos) {
                component.owner = owner;
                component.OnComponentChange(componentData);
            }

            foreach(var component in m_Engines) {
                component.owner = owner;
                component.OnComponentChange(componentData);
            }
        }
    }
}
