/*
 * Builds this model's runtime component objects from database rows, in one of two ways.
 * SetupComponentsFromDB runs its own queries against the reference database. It sorts each
 * returned row into a per-type bucket of Properties, then turns each bucket into typed component
 * arrays on the Model. SetupComponentsFromConfiguredModelData does the same job from query results
 * that are passed in already fetched: it sorts rows into ModelComponentData buckets and hands them
 * to createFromMap, which fills the same arrays. Both paths collect an engine name first and apply
 * it to mufflers afterwards, so every row has to be read before any muffler is set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;
using weldetro;

namespace weldetro
{
    public partial class Model : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds every component array of this model from the database in four phases. Phase one
        /// reads the configured-model tree and its reference attributes. Phase two reads the model
        /// objects and their attributes. Phase three turns each type bucket into components. Phase
        /// four runs PostSetup on everything through the component dictionary. Each row and each
        /// type bucket has its own try/catch, so one bad row or one failing Setup is logged and
        /// skipped while the rest still load. Any other failure is logged by the outer catch, and
        /// the method returns without rethrowing.
        /// </summary>
        public void SetupComponentsFromDB()
        {
            try {
                int modelId_l = modelId;

                // Nested-set subtree selection: a row is taken when its lft lies between the lft
                // and rght of the row whose id is modelId. For example, if the model row has lft
                // 10 and rght 40, every descendant whose lft is 10..40 is included, and so is the
                // model row itself. Only rows that have a reference component and an applied
                // 'class' attribute from the listed values are returned. That attribute is exposed
                // as the 'class' column.
                string query = "select cm.*, a.value as 'class' " +
                                "from refdb.configured_models as cm, refdb.attribs as a " +
                                "where cm.lft between (select lft from refdb.configured_models where id = " + modelId_l + " ) " +
                                "and (select rght from refdb.configured_models where id = " + modelId_l + ") " +
                                "and cm.ref_component_id not null " +
                                "and a.configured_model_id = cm.id and a.title = 'class' and a.applied = 'true' " +
                                "and (a.value = 'default' or a.value = 'muffler' or a.value = 'mainblades' or a.value = 'bodyshell' " +
                                " or a.value = 'servo' or a.value = 'servohorn' or a.value = 'gyro' or a.value = 'govenor' " +
                                " or a.value = 'receiver' or a.value = 'weight' or a.value = 'scheme' or a.value = 'glowrope' or a.value = 'modellight' or a.value = 'fuselage')";

                // Maps each component type to the Properties rows sorted into it. The switch
                // further down walks this map.
                Dictionary<ModelComponent.EModelComponentType, List<Properties>> modelConfigurationPropertiesMap = new Dictionary<ModelComponent.EModelComponentType, List<Properties>>();

                // Pre-creates an empty list for the enum values 0..35. Without this, indexing a
                // missing key would make the Dictionary indexer throw KeyNotFoundException. The
                // per-row catch would then log that and drop the row.
                for (int i = 0; i < 36; ++i) {
                    ModelComponent.EModelComponentType key = (ModelComponent.EModelComponentType)i;

                    modelConfigurationPropertiesMap[key] = new List<Properties>();
                }

                // Filled from the ident of an 'engine' class row in phase two. Because the muffler
                // case runs only after both query loops, it sees the final value. If several
                // engine rows appear, the last one wins.
                string engineName = string.Empty;

                weldetro.json.query q = PluginManager.ExecuteQueryEditor(query);

                foreach (weldetro.json.rows row in q.rows) {
                    try {
                        Properties p = new Properties();

                        // Copies every column of the row into the property bag. This includes the
                        // aliased 'class' column, which is read back just below.
                        foreach (var field in row.fieldPairs) {
                            p.SetPropertyValue(field.name, field.value);
                        }

                        // class and config_type are lowercased so that later substring tests can
                        // compare against lowercase literals. An empty or missing value is left as
                        // it is.
                        string class_name = p.GetPropertyValue("class");
                        if (!string.IsNullOrEmpty(class_name)) {
                            class_name = class_name.ToLower();
                        }

                        string config_type = p.GetPropertyValue("config_type");
                        if (!string.IsNullOrEmpty(config_type)) {
                            config_type = config_type.ToLower();
                        }

                        string id = p.GetPropertyValue("id");
                        // Int32.Parse throws on a missing or non-numeric id. The row is then
                        // logged by the catch below and skipped before it reaches any bucket.
                        int id_as_int = Int32.Parse(id);

                        string ref_component_id = p.GetPropertyValue("ref_component_id");
                        string ref_model_row_id = p.GetPropertyValue("ref_model_row_id");
                        string name = p.GetPropertyValue("name");
                        string scenenode = p.GetPropertyValue("scenenode");

                        int ref_component_id_as_int;
                        // The extra ref_attribs lookup runs only when ref_component_id parses as
                        // an integer. The reference attributes are then written into the same bag
                        // after the row's own columns, using each attribute's title as the key.
                        if (!string.IsNullOrEmpty(ref_component_id) && Int32.TryParse(ref_component_id, out ref_component_id_as_int)) {
                            string ref_attribs_query = "select * from refdb.ref_attribs where ref_component_id = " + ref_component_id_as_int;

                            weldetro.json.query current_query = PluginManager.ExecuteQueryEditor(ref_attribs_query);

                            foreach (weldetro.json.rows row_l in current_query.rows) {
                                string title = Util.GetFieldValue(row_l, "title");
                                string value = Util.GetFieldValue(row_l, "value");

                                p.SetPropertyValue(title, value);
                            }
                        }

                        // The type mapped from config_type is only used by the final else branch.
                        // Engine, motor and pinion rows bypass it.
                        ModelComponent.EModelComponentType type = ModelComponent.GetComponentFromConfig(config_type);

                        // Engine, motor and pinion rows are parked in the DEFAULT bucket. They
                        // become plain DefaultModelComponents after the switch loop, not
                        // EngineComponents. EngineComponents in this path come only from phase
                        // two.
                        if (config_type.Contains("engine") || config_type.Contains("Engine") || config_type.Contains("motor")) {
                            modelConfigurationPropertiesMap[ModelComponent.EModelComponentType.DEFAULT].Add(p);
                        }
                        else if (config_type.Contains("pinion") || config_type.Contains("Pinion")) {
                            modelConfigurationPropertiesMap[ModelComponent.EModelComponentType.DEFAULT].Add(p);
                        }
                        else {
                            modelConfigurationPropertiesMap[type].Add(p);
                        }
                    }
                    catch (Exception ex) {
                        Debug.LogException(ex);

                        continue;
                    }
                }

                // Phase two: the model's own objects. Their attributes are stored in a separate
                // name/value table keyed by object id.
                query = "select * from refdb.model_objects where model_id = " + modelId.ToString();

                q = PluginManager.ExecuteQueryEditor(query);

                foreach (weldetro.json.rows row in q.rows) {
                    try {
                        Properties p = new Properties();

                        foreach (var field in row.fieldPairs) {
                            p.SetPropertyValue(field.name, field.value);
                        }

                        string model_object_id = p.GetPropertyValue("id");

                        // The object id is inserted as a quoted string literal with single quotes
                        // doubled. A null id becomes an empty literal.
                        query = "select * from refdb.object_attributes where object_id = '" + (model_object_id ?? string.Empty).Replace("'", "''") + "'";

                        weldetro.json.query q2 = PluginManager.ExecuteQueryEditor(query);

                        foreach (weldetro.json.rows inner_row in q2.rows) {
                            string name = Util.GetFieldValue(inner_row, "name");
                            string value = Util.GetFieldValue(inner_row, "value");

                            // Object attributes are written into the bag after the object's
                            // columns, under each attribute's name.
                            p.SetPropertyValue(name, value);
                        }

                        // No null check here, unlike phase one. If GetPropertyValue yields null
                        // for class or config_type, ToLower throws and the row is logged and
                        // skipped.
                        string class_name = p.GetPropertyValue("class");
                        class_name = class_name.ToLower();

                        string config_type = p.GetPropertyValue("config_type");
                        config_type = config_type.ToLower();

                        string ident = p.GetPropertyValue("ident");

                        string scenenode = p.GetPropertyValue("scenenode");

                        // Worked out before the skips below. For 'engine' the result is ignored,
                        // because those rows go to the ENGINE bucket directly.
                        ModelComponent.EModelComponentType type = ModelComponent.GetComponentFromClassName(class_name);

                        // Muffler and engine_data objects from this table are never bucketed. Any
                        // mufflers in the muffler case therefore come from whatever type phase one
                        // mapped a row to.
                        if (class_name == "muffler") {
                            continue;
                        }

                        if (class_name == "engine_data") {
                            continue;
                        }

                        // The ident of an engine object names the engine for the muffler setup in
                        // phase three.
                        if (class_name == "engine") {
                            engineName = ident;
                            modelConfigurationPropertiesMap[ModelComponent.EModelComponentType.ENGINE].Add(p);
                        }
                        else if (class_name == "pitchgauge") {
                            // The gauge ident is recorded in m_PitchGaugeReferences as well as
                            // being bucketed. This method only appends to that list; it never
                            // clears it.
                            string key = p.GetPropertyValue("ident");

                            m_PitchGaugeReferences.Add(key);

                            modelConfigurationPropertiesMap[type].Add(p);
                        }
                        else {
                            modelConfigurationPropertiesMap[type].Add(p);
                        }
                    }
                    catch (Exception ex) {
                        Debug.LogException(ex);

                        continue;
                    }
                }

                // Phase three: one pass over every type bucket. Each case that builds an array
                // follows the same pattern: reuse or resize the array, then create, own, set up
                // and store one component per Properties entry, in bucket order.
                foreach (KeyValuePair<ModelComponent.EModelComponentType, List<Properties>> kvp in modelConfigurationPropertiesMap) {
                    ModelComponent.EModelComponentType type = kvp.Key;

                    // Per-type guard. If one component's Setup throws, the rest of that type's
                    // entries are skipped, and their array slots keep whatever they held before.
                    // The other types still load.
                    try {
                    switch (type) {
                        case ModelComponent.EModelComponentType.BATTERY:
                            // The array is reallocated only when it is null or its length differs
                            // from the bucket count. An array of the same length is overwritten in
                            // place. Every slot 0..Count-1 is rewritten, so no stale entries
                            // remain after a successful pass. An empty bucket leaves a zero-length
                            // array.
                            if (m_Batteries == null || m_Batteries.Length != kvp.Value.Count) {
                                m_Batteries = new DefaultModelComponent[kvp.Value.Count];
                            }

                            int counter_battery = 0;

                            foreach (Properties props in kvp.Value) {
                                DefaultModelComponent component = new DefaultModelComponent();

                                component.owner = this;
                                component.Setup(props);

                                m_Batteries[counter_battery] = component;

                                counter_battery += 1;
                            }

                            break;

                        // The braces give this case its own scope, so its counter and loop
                        // variables do not clash with names in other cases.
                        case ModelComponent.EModelComponentType.BODY_SHELL:
                        {
                            if (m_BodyParts == null || m_BodyParts.Length != kvp.Value.Count) {
                                m_BodyParts = new BodyShell[kvp.Value.Count];
                            }

                            int counter_body_part = 0;

                            foreach (Properties props in kvp.Value) {
                                BodyShell bodyShell = new BodyShell();

                                bodyShell.owner = this;
                                bodyShell.Setup(props);

                                m_BodyParts[counter_body_part] = bodyShell;

                                counter_body_part += 1;
                            }
                        }
                            break;
                        case ModelComponent.EModelComponentType.FUSELAGE:
                        {
                            if (m_Fuselages == null || m_Fuselages.Length != kvp.Value.Count) {
                                m_Fuselages = new Fuselage[kvp.Value.Count];
                            }

                            int counter_fuselage_part = 0;

                            foreach (Properties props in kvp.Value) {
                                Fuselage fuselage = new Fuselage();

                                fuselage.owner = this;
                                fuselage.Setup(props);

                                m_Fuselages[counter_fuselage_part] = fuselage;

                                counter_fuselage_part += 1;
                            }
                        }
                        break;
                        // Only a single canopy field exists. Each entry replaces the previous one,
                        // so with three entries the third wins. An empty bucket leaves the
                        // existing m_Canopy untouched.
                        case ModelComponent.EModelComponentType.CANOPY:
                            foreach (Properties props in kvp.Value) {
                                m_Canopy = new CanopyComponent();

                                m_Canopy.owner = this;
                                m_Canopy.Setup(props);
                            }

                            break;

                        // Constraint rows are collected but no component is built for them here.
                        case ModelComponent.EModelComponentType.CONSTRAINT:
                            break;

                        // DEFAULT is deliberately skipped in the switch and built after the loop,
                        // from the same bucket.
                        case ModelComponent.EModelComponentType.DEFAULT:
                            break;

                        case ModelComponent.EModelComponentType.ENGINE:
                            if (m_Engines == null || m_Engines.Length != kvp.Value.Count) {
                                m_Engines = new EngineComponent[kvp.Value.Count];
                            }

                            int counter_engine = 0;

                            foreach (Properties props in kvp.Value) {
                                EngineComponent component = new EngineComponent();

                                component.owner = this;
                                component.Setup(props);

                                m_Engines[counter_engine] = component;

                                counter_engine += 1;
                            }

                            break;

                        case ModelComponent.EModelComponentType.GLOWROPE:
                        {
                            if (m_GlowRopes == null || m_GlowRopes.Length != kvp.Value.Count) {
                                m_GlowRopes = new GlowRopeComponent[kvp.Value.Count];
                            }

                            int counter_glow_rope = 0;

                            foreach (Properties props in kvp.Value) {
                                GlowRopeComponent component = new GlowRopeComponent();

                                component.owner = this;
                                component.Setup(props);

                                m_GlowRopes[counter_glow_rope] = component;

                                counter_glow_rope += 1;
                            }
                        }
                            break;

                        // Same last-entry-wins rule as the canopy. An empty bucket keeps the
                        // previous ground light.
                        case ModelComponent.EModelComponentType.GROUNDLIGHT:
                            foreach (Properties props in kvp.Value) {
                                m_GroundLight = new GroundLightComponent();

                                m_GroundLight.owner = this;
                                m_GroundLight.Setup(props);
                            }

                            break;

                        case ModelComponent.EModelComponentType.MUFFLER:
                        {
                            if (m_Mufflers == null || m_Mufflers.Length != kvp.Value.Count) {
                                m_Mufflers = new MufflerComponent[kvp.Value.Count];
                            }

                            int counter_muffler = 0;

                            foreach (Properties props in kvp.Value) {
                                MufflerComponent component = new MufflerComponent();

                                component.owner = this;

                                // The engine name is written into the muffler's properties before
                                // Setup, so Setup can read it under the key EngineName.
                                props.SetPropertyValue("EngineName", engineName);

                                component.Setup(props);

                                m_Mufflers[counter_muffler] = component;

                                counter_muffler += 1;
                            }
                        }

                            break;

                        case ModelComponent.EModelComponentType.PITCHGAUGE:
                        {
                            if (m_PitchGaugeComponents == null || m_PitchGaugeComponents.Length != kvp.Value.Count) {
                                m_PitchGaugeComponents = new PitchGaugeComponent[kvp.Value.Count];
                            }

                            int counter_pitch_gauge = 0;

                            foreach (Properties props in kvp.Value) {
                                PitchGaugeComponent component = new PitchGaugeComponent();

                                component.owner = this;
                                component.Setup(props);

                                m_PitchGaugeComponents[counter_pitch_gauge] = component;

                                counter_pitch_gauge += 1;
                            }
                        }
                            break;

                        case ModelComponent.EModelComponentType.ROTOR:
                            // ROTOR and PROP_MULTIROTOR both fill m_Rotors. The modelType gates
                            // are opposites, so exactly one of them writes for a given model.
                            // Dictionary enumeration order therefore cannot make one overwrite the
                            // other.
                            if (modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR) {
                                if (m_Rotors == null || m_Rotors.Length != kvp.Value.Count) {
                                    m_Rotors = new RotorComponent[kvp.Value.Count];
                                }

                                int counter_rotor = 0;

                                foreach (Properties props in kvp.Value) {
                                    RotorComponent component = new RotorComponent();

                                    component.owner = this;
                                    component.Setup(props);

                                    m_Rotors[counter_rotor] = component;

                                    counter_rotor += 1;
                                }
                            }
                            break;

                        case ModelComponent.EModelComponentType.PROP_MULTIROTOR:
                            // A multirotor takes its rotors from the PROP_MULTIROTOR bucket. Any
                            // other model type takes them from ROTOR.
                            if (modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR) {
                                if (m_Rotors == null || m_Rotors.Length != kvp.Value.Count) {
                                    m_Rotors = new RotorComponent[kvp.Value.Count];
                                }

                                int counter_rotor_multirotor_prop = 0;

                                foreach (Properties props in kvp.Value) {
                                    RotorComponent component = new RotorComponent();

                                    component.owner = this;
                                    component.Setup(props);

                                    m_Rotors[counter_rotor_multirotor_prop] = component;

                                    counter_rotor_multirotor_prop += 1;
                                }
                            }
                            break;

                        case ModelComponent.EModelComponentType.SERVO:
                            if (m_Servos == null || m_Servos.Length != kvp.Value.Count) {
                                m_Servos = new DefaultModelComponent[kvp.Value.Count];
                            }

                            int counter_servo = 0;

                            foreach (Properties props in kvp.Value) {
                                DefaultModelComponent component = new DefaultModelComponent();

                                component.owner = this;
                                component.Setup(props);

                                m_Servos[counter_servo] = component;

                                counter_servo += 1;
                            }

                            break;

                        case ModelComponent.EModelComponentType.SERVO_HORN:
                            if (m_ServoHorns == null || m_ServoHorns.Length != kvp.Value.Count) {
                                m_ServoHorns = new DefaultModelComponent[kvp.Value.Count];
                            }

                            int counter_servo_horn = 0;

                            foreach (Properties props in kvp.Value) {
                                DefaultModelComponent component = new DefaultModelComponent();

                                component.owner = this;
                                component.Setup(props);

                                m_ServoHorns[counter_servo_horn] = component;

                                counter_servo_horn += 1;
                            }
                            break;
                            

                        case ModelComponent.EModelComponentType.WEAPON:
                            if (m_Weapons == null || m_Weapons.Length != kvp.Value.Count) {
                                m_Weapons = new ModelComponentWeapon[kvp.Value.Count];
                            }

                            int counter_weapon = 0;

                            foreach (Properties props in kvp.Value) {
                                ModelComponentWeapon component = new ModelComponentWeapon();

                                component.owner = this;
                                component.Setup(props);

                                m_Weapons[counter_weapon] = component;

                                counter_weapon += 1;
                            }
                            break;
                    }
                    } catch(Exception exception) {
                        Debug.LogException(exception);
                    }
                }

                List<Properties> _p;
                // DEFAULT components are built here, after the switch, using the same
                // reuse-or-resize rule. This includes the engine and pinion rows from phase one.
                if (modelConfigurationPropertiesMap.TryGetValue(ModelComponent.EModelComponentType.DEFAULT, out _p)) {
                    if (m_Components == null || m_Components.Length != _p.Count) {
                        m_Components = new DefaultModelComponent[_p.Count];
                    }

                    int counter_component = 0;

                    foreach (Properties props in _p) {
                        DefaultModelComponent component = new DefaultModelComponent();

                        component.owner = this;
                        component.Setup(props);

                        m_Components[counter_component] = component;

                        counter_component += 1;
                    }
                }

                // The dictionary is rebuilt only after every array has been refilled.
                // GetComponentDictionary then reflects the components created above.
                BuildComponentDictionary();

                Dictionary<int, ModelComponent> dictionary = GetComponentDictionary();
                // PostSetup runs only once every component of every type has finished Setup. A
                // component's PostSetup can therefore look up its siblings.
                foreach (ModelComponent component in dictionary.Values) {
                    component.PostSetup();
                }
            } catch(Exception exception) {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Turns pre-sorted ModelComponentData buckets into the Model's component arrays. It sets
        /// name, reference and gameObjectName on each component before calling its parameterless
        /// Setup. engineName is passed to mufflers. configuredModelData supplies extra per-id
        /// properties for rotors and pitch gauges. Each bucket has its own try/catch, which logs
        /// the stack trace and continues with the next type. No PostSetup or component dictionary
        /// step runs here.
        /// </summary>
        private void createFromMap(Dictionary<ModelComponent.EModelComponentType, List<ModelComponentData>> modelComponentDataMap, string engineName, json.configured_model_data configuredModelData)
        {
            foreach (KeyValuePair<ModelComponent.EModelComponentType, List<ModelComponentData>> kvp in modelComponentDataMap) {
                try {
                ModelComponent.EModelComponentType type = kvp.Key;

                switch (type) {
                    case ModelComponent.EModelComponentType.BATTERY:
                        // Same reuse-or-resize rule as in SetupComponentsFromDB. The array is
                        // reallocated only when it is null or its length differs from the bucket
                        // count.
                        if (m_Batteries == null || m_Batteries.Length != kvp.Value.Count) {
                            m_Batteries = new DefaultModelComponent[kvp.Value.Count];
                        }

                        int counterBattery = 0;
                        
                        foreach (ModelComponentData data in kvp.Value) {
                            m_Batteries[counterBattery] = new DefaultModelComponent();

                            m_Batteries[counterBattery].owner = this;
                            // Batteries take gameObjectName from data.name, while the other types
                            // use data.reference. From SetupComponentsFromConfiguredModelData both
                            // hold the same scenenode, so the result is the same.
                            m_Batteries[counterBattery].name = data.name;
                            m_Batteries[counterBattery].reference = data.reference;
                            string refStr = data.name;
                            m_Batteries[counterBattery].gameObjectName = refStr;

                            m_Batteries[counterBattery].Setup();

                            counterBattery += 1;
                        }
                        break;
                        
                    case ModelComponent.EModelComponentType.CANOPY:
                        // The canopy is always replaced with a fresh instance, even when the
                        // bucket is empty. It is only named and set up when at least one entry
                        // exists, and only the first entry is used.
                        m_Canopy = new CanopyComponent();
                        
                        if (kvp.Value.Count > 0)
                        {
                            ModelComponentData data = kvp.Value[0];

                            m_Canopy.name = data.name;
                            m_Canopy.reference = data.reference;
                            string refStr = data.reference;
                            m_Canopy.gameObjectName = refStr;

                            m_Canopy.owner = this;
                            m_Canopy.Setup();
                        }
                        
                        break;
                            
                    case ModelComponent.EModelComponentType.DEFAULT:
                        if (m_Components == null || m_Components.Length != kvp.Value.Count) {
                            m_Components = new DefaultModelComponent[kvp.Value.Count];
                        }

                        int counterComponent = 0;
                        
                        foreach (ModelComponentData data in kvp.Value) {
                            m_Components[counterComponent] = new DefaultModelComponent();
                            m_Components[counterComponent].owner = this;
                            // Default components are named by data.className, not data.name.
                            m_Components[counterComponent].name = data.className;
                            m_Components[counterComponent].reference = data.reference;
                            
                            // gameObjectName is assigned only when there is a non-empty reference.
                            // Otherwise it keeps whatever value DefaultModelComponent starts with.
                            if( !string.IsNullOrEmpty( data.reference ) )
                            {
                                string refStr = data.reference;
                                m_Components[counterComponent].gameObjectName = refStr;
                            }
                            
                            m_Components[counterComponent].Setup();
                            counterComponent += 1;
                        }
                            
                        break;

                        case ModelComponent.EModelComponentType.ENGINE:
                            if (m_Engines == null || m_Engines.Length != kvp.Value.Count) {
                                m_Engines = new EngineComponent[kvp.Value.Count];
                            }

                            int counterEngine = 0;

                            foreach (ModelComponentData data in kvp.Value) {
                                m_Engines[counterEngine] = new EngineComponent();

                                m_Engines[counterEngine].owner = this;
                                m_Engines[counterEngine].name = data.name;
                                m_Engines[counterEngine].reference = data.reference;
                                string refStr = data.reference;
                                m_Engines[counterEngine].gameObjectName = refStr;

                                m_Engines[counterEngine].Setup();

                                counterEngine += 1;
                            }

                            break;

                    case ModelComponent.EModelComponentType.GLOWROPE:
                        if (m_GlowRopes == null || m_GlowRopes.Length != kvp.Value.Count) {
                            m_GlowRopes = new GlowRopeComponent[kvp.Value.Count];
                        }

                        int counterGlowRope = 0;

                        foreach (ModelComponentData data in kvp.Value) {
                            m_GlowRopes[counterGlowRope] = new GlowRopeComponent();

                            m_GlowRopes[counterGlowRope].owner = this;
                            m_GlowRopes[counterGlowRope].name = data.name;
                            m_GlowRopes[counterGlowRope].reference = data.reference;
                            string refStr = data.reference;
                            m_GlowRopes[counterGlowRope].gameObjectName = refStr;

                            m_GlowRopes[counterGlowRope].Setup();

                            counterGlowRope += 1;
                        }
                        break;
                            
                    case ModelComponent.EModelComponentType.GROUNDLIGHT:
                        // Same handling as the canopy: a new instance is always created, and only
                        // the first entry configures it.
                        m_GroundLight = new GroundLightComponent();
                        
                        if (kvp.Value.Count > 0)
                        {
                            ModelComponentData data = kvp.Value[0];

                            m_GroundLight.name = data.name;
                            m_GroundLight.reference = data.reference;
                            string refStr = m_GroundLight.reference;
                            m_GroundLight.gameObjectName = refStr;

                            m_GroundLight.owner = this;
                            m_GroundLight.Setup();
                        }
                        
                        break;
                        
                    // Rotors are the only type here that reads extra per-id properties. If
                    // GetPropertiesFromModelData returns null, the rotor is set up with just name
                    // and reference, and with no gameObjectName, rotor type or node references.
                    case ModelComponent.EModelComponentType.ROTOR:
                        if (m_Rotors == null || m_Rotors.Length != kvp.Value.Count) {
                            m_Rotors = new RotorComponent[kvp.Value.Count];
                        }

                        int counterRotor = 0;

                        foreach (ModelComponentData data in kvp.Value) {
                            m_Rotors[counterRotor] = new RotorComponent();

                            m_Rotors[counterRotor].owner = this;
                            m_Rotors[counterRotor].name = data.name;
                            m_Rotors[counterRotor].reference = data.reference;

                            // data.id is set from the row's id column in
                            // SetupComponentsFromConfiguredModelData. It stays at its default when
                            // that column was empty.
                            Properties props = GetPropertiesFromModelData(configuredModelData, data.id);

                            if (props != null) {
                                string dynamicNodeValue = props.GetPropertyValue("scenenode");

                                m_Rotors[counterRotor].gameObjectName = dynamicNodeValue;

                                string config_type = data.configType;

                                // For planes and multirotors, a missing config type is treated as
                                // "prop". That keeps the Contains checks below away from a null
                                // value.
                                if (string.IsNullOrEmpty(config_type) &&
                                   (modelType == Model.ModelType.E_MODEL_TYPE_PLANE || modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)) {
                                    config_type = "prop";
                                }

                                // Order matters: "MainRotorCtrls" contains "MainRotor". Checking
                                // it first means a name such as "HeliMainRotorCtrls" ends up
                                // UNKNOWN and does not become MAIN.
                                if (config_type == "MainRotorCtrls" || data.name.Contains("MainRotorCtrls")) {
                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_UNKNOWN;
                                }
                                else if (config_type == "MainRotor" || data.name.Contains("MainRotor")) {
                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_MAIN;
                                }
                                else if (config_type == "TailRotor" || data.name.Contains("TailRotor")) {
                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_TAIL;
                                }
                                else if (config_type == "Flybar" || data.name.Contains("Flybar")) {
                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_FLYBAR;
                                }
                                else if (config_type == "Prop" || config_type.Contains("prop") || config_type.Contains("Prop")) {
                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_PROP;
                                }
                                else {
                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_UNKNOWN;
                                }

                                // For planes and multirotors the rotor type is forced to PROP
                                // whatever the branch above chose, and a single static node is
                                // used. Other models collect blade nodes instead.
                                if (modelType == Model.ModelType.E_MODEL_TYPE_PLANE || modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR) {
                                    string staticObject = props.GetPropertyValue("staticnode");

                                    m_Rotors[counterRotor].m_StaticObjectReferences.Add(staticObject);

                                    m_Rotors[counterRotor].rotorType = RotorComponent.ERotorType.EROTOR_TYPE_PROP;
                                }
                                else {
                                    string staticObject0 = props.GetPropertyValue("bladenode0");
                                    string staticObject1 = props.GetPropertyValue("bladenode1");

                                    if (!string.IsNullOrEmpty(staticObject0)) {
                                        m_Rotors[counterRotor].m_StaticObjectReferences.Add(staticObject0);
                                    }

                                    if (!string.IsNullOrEmpty(staticObject1)) {
                                        m_Rotors[counterRotor].m_StaticObjectReferences.Add(staticObject1);
                                    }

                                    // bladenodes is a semicolon-separated list. For example,
                                    // "bladeA; bladeB" adds "bladeA" and "bladeB" after trimming.
                                    // An empty string still splits into one empty entry, and that
                                    // entry is added.
                                    string staticObjectNamesList = props.GetPropertyValue("bladenodes");
                                    string[] staticObjectNames = staticObjectNamesList.Split(';');

                                    foreach (string currentObjName in staticObjectNames) {
                                        m_Rotors[counterRotor].m_StaticObjectReferences.Add(currentObjName.Trim());
                                    }
                                }

                                string dynamicObject = props.GetPropertyValue("dynamicnode");

                                // Each rotor gets exactly one dynamic node reference, taken from
                                // dynamicnode.
                                m_Rotors[counterRotor].m_DynamicObjectReferences.Add(dynamicObject);

                                // Faded references replace the rotor's existing list with every
                                // 'fadedentities' value found for this id.
                                m_Rotors[counterRotor].m_FadedObjectReferences = GetPropertyValues(configuredModelData, data.id, "fadedentities");
                            }

                            m_Rotors[counterRotor].Setup();

                            counterRotor += 1;
                        }

                        break;

                    case ModelComponent.EModelComponentType.SERVO:
                        if (m_Servos == null || m_Servos.Length != kvp.Value.Count) {
                            m_Servos = new DefaultModelComponent[kvp.Value.Count];
                        }

                        int counterServo = 0;

                        foreach (ModelComponentData data in kvp.Value) {
                            m_Servos[counterServo] = new DefaultModelComponent();

                            m_Servos[counterServo].owner = this;
                            m_Servos[counterServo].name = data.name;
                            m_Servos[counterServo].reference = data.reference;
                            string refStr = data.reference;
                            m_Servos[counterServo].gameObjectName = refStr;

                            m_Servos[counterServo].Setup();

                            counterServo += 1;
                        }
                        break;
                            
                    case ModelComponent.EModelComponentType.SERVO_HORN:
                        if (m_ServoHorns == null || m_ServoHorns.Length != kvp.Value.Count) {
                            m_ServoHorns = new DefaultModelComponent[kvp.Value.Count];
                        }

                        int counterServoHorn = 0;
                            
                        foreach (ModelComponentData data in kvp.Value) {
                            m_ServoHorns[counterServoHorn] = new DefaultModelComponent();
                            m_ServoHorns[counterServoHorn].owner = this;
                            m_ServoHorns[counterServoHorn].name = data.name;
                            m_ServoHorns[counterServoHorn].reference = data.reference;
                            string refStr = data.reference;
                            m_ServoHorns[counterServoHorn].gameObjectName = refStr;
                            m_ServoHorns[counterServoHorn].Setup();
                            counterServoHorn += 1;
                        }
                        break;
                    // Muffler and pitch gauge are handled in this nested switch. Any other type
                    // with no case, including types whose bucket is empty, falls through to the
                    // break and creates nothing.
                    default:
                        switch (type) {
                        case ModelComponent.EModelComponentType.MUFFLER:
                            // Mufflers are stored in the field named mufflers, with the same
                            // reuse-or-resize rule.
                            if (mufflers == null || mufflers.Length != kvp.Value.Count) {
                                mufflers = new MufflerComponent[kvp.Value.Count];
                            }

                            int counterMuffler = 0;

                            foreach (ModelComponentData data in kvp.Value) {
                                mufflers[counterMuffler] = new MufflerComponent();

                                mufflers[counterMuffler].owner = this;
                                mufflers[counterMuffler].name = data.name;
                                mufflers[counterMuffler].reference = data.reference;
                                string refStr = data.reference;
                                mufflers[counterMuffler].gameObjectName = refStr;
                                // engineName is the last engine ident seen by the caller, or empty
                                // when no engine row was found.
                                mufflers[counterMuffler].engineName = engineName;

                                mufflers[counterMuffler].Setup();

                                counterMuffler += 1;
                            }
                            break;

                        case ModelComponent.EModelComponentType.PITCHGAUGE:
                        {
                            if (m_PitchGaugeComponents == null || m_PitchGaugeComponents.Length != kvp.Value.Count) {
                                m_PitchGaugeComponents = new PitchGaugeComponent[kvp.Value.Count];
                            }

                            int counterPitchGauge = 0;

                            foreach (ModelComponentData data in kvp.Value) {
                                m_PitchGaugeComponents[counterPitchGauge] = new PitchGaugeComponent();

                                m_PitchGaugeComponents[counterPitchGauge].owner = this;
                                m_PitchGaugeComponents[counterPitchGauge].name = data.name;
                                m_PitchGaugeComponents[counterPitchGauge].reference = data.reference;

                                // When per-id properties exist, the gauge's reference and
                                // gameObjectName both switch to its scenenode, replacing the
                                // reference copied from data.
                                Properties props = GetPropertiesFromModelData(configuredModelData, data.id);

                                if (props != null) {
                                    string dynamicNodeValue = props.GetPropertyValue("scenenode");

                                    m_PitchGaugeComponents[counterPitchGauge].reference = dynamicNodeValue;
                                    string refStr = dynamicNodeValue;
                                    m_PitchGaugeComponents[counterPitchGauge].gameObjectName = refStr;
                                }

                                m_PitchGaugeComponents[counterPitchGauge].Setup();

                                counterPitchGauge += 1;
                            }
                        }
                            break;
                        }

                        break;
                    }
                }
                catch (System.Exception exception) {
                    Debug.LogError(exception.StackTrace);

                    continue;
                }
            }
        }

        /// <summary>
        /// Builds components from query results that were fetched in advance, in two sorting phases
        /// followed by createFromMap. componentQuery rows are routed by config_type substrings.
        /// componentQueries rows are routed by exact class names and also supply the engine name
        /// and the canopy reference. Failures are logged per row, and the whole method ends in a
        /// catch-all. Nothing is rethrown.
        /// </summary>
        public void SetupComponentsFromConfiguredModelData(weldetro.json.configured_model_data configuredModelData)
        {
            try
            {
                Dictionary<ModelComponent.EModelComponentType, List<ModelComponentData>> modelComponentDataMap = new Dictionary<ModelComponent.EModelComponentType, List<ModelComponentData>>();
                // Same pre-fill as in SetupComponentsFromDB, so that indexing any type 0..35
                // cannot throw KeyNotFoundException.
                for (int i = 0; i < 36; ++i)
                {
                    ModelComponent.EModelComponentType key = (ModelComponent.EModelComponentType)i;

                    modelComponentDataMap[key] = new List<ModelComponentData>();
                }

                // Set from the ident of a class 'engine' row in componentQueries. It is only used
                // later, by createFromMap, for mufflers.
                string engineName = string.Empty;
                // Phase one: component rows. Their scenenode serves as both the name and the
                // reference of the data, and the full property bag is kept with them.
                foreach (weldetro.json.rows row in configuredModelData.componentQuery.rows)
                {
                    try
                    {
                        Properties p = new Properties();

                        foreach (var field in row.fieldPairs)
                        {
                            p.SetPropertyValue(field.name, field.value);
                        }

                        string className = p.GetPropertyValue("class");
                        if (!string.IsNullOrEmpty(className))
                        {
                            className = className.ToLower();
                        }

                        string config_type = p.GetPropertyValue("config_type");
                        if (!string.IsNullOrEmpty(config_type))
                        {
                            config_type = config_type.ToLower();
                        }

                        string name = p.GetPropertyValue("name");
                        string scenenode = p.GetPropertyValue("scenenode");

                        ModelComponentData data = new ModelComponentData();

                        data.name = scenenode;
                        data.reference = scenenode;
                        data.properties = p;

                        // The first matching test wins, so the order decides the bucket. For
                        // example, config_type "enginemount" goes to ENGINE before any later test
                        // runs. "servohorn_l" fails the servo test because it contains
                        // "servohorn", and lands in SERVO_HORN.
                        if (config_type.Contains("engine") || config_type.Contains("motor"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.ENGINE].Add( data );
                        }
                        else if (config_type.Contains("battery"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.BATTERY].Add(data);
                        }
                        else if (config_type.Contains("servo") && !config_type.Contains("servohorn"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.SERVO].Add(data);
                        }
                        else if (config_type.Contains("servohorn"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.SERVO_HORN].Add(data);
                        }
                        else if (className == "muffler")
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.MUFFLER].Add(data);
                        }
                        else if (config_type.Contains("pitchgauge"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.PITCHGAUGE].Add(data);
                        }
                        else if (config_type.Contains("canopy"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.CANOPY].Add(data);
                        }
                        else if (className.Contains("glowrope"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.GLOWROPE].Add(data);
                        }
                        else if (className.Contains("modellight"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.GROUNDLIGHT].Add(data);
                        }
                        else if (config_type.Contains("flybarless") || config_type.Contains("receiver") || config_type.Contains("esc") ||
                                 config_type.Contains("dampeners") || config_type.Contains("pinion") || config_type.Contains("fuel") ||
                                 config_type.Contains("governor"))
                        {
                            modelComponentDataMap[ModelComponent.EModelComponentType.DEFAULT].Add(data);
                        }
                        else {
                            Debug.LogWarningFormat("Component {0} not added: {1}", name, config_type);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex.Message + " trace: " + ex.StackTrace);
                    }
                }

                // Phase two: object rows from every query in componentQueries. These carry ident
                // and scenenode, and the numeric id that createFromMap uses to look up per-id
                // properties.
                foreach (weldetro.json.query q in configuredModelData.componentQueries)
                {
                    foreach (weldetro.json.rows row in q.rows)
                    {
                        try
                        {
                            Properties p = new Properties();

                            foreach (var field in row.fieldPairs)
                            {
                                p.SetPropertyValue(field.name, field.value);
                            }

                            string id = p.GetPropertyValue("id");

                            string className = p.GetPropertyValue("class");
                            className = className.ToLower();

                            string config_type = p.GetPropertyValue("config_type");
                            config_type = config_type.ToLower();

                            string ident = p.GetPropertyValue("ident");
                            string scenenode = p.GetPropertyValue("scenenode");

                            ModelComponentData data = new ModelComponentData();
                            // The id is parsed only when it is non-empty. A non-numeric id throws,
                            // and the row is logged and skipped.
                            if (id.Length > 0)
                            {
                                data.id = Int32.Parse(id);
                            }
                            data.name = ident;
                            data.reference = scenenode;
                            data.configType = config_type;

                            // Muffler object rows are recognised but add nothing. Mufflers come
                            // only from phase one.
                            if (className == "muffler")
                            {
                            }
                            else if (className == "engine")
                            {
                                engineName = ident;
                            }
                            else if (className == "rotor")
                            {
                                modelComponentDataMap[ModelComponent.EModelComponentType.ROTOR].Add(data);
                            }
                            else if (className == "multirotorprop")
                            {
                                modelComponentDataMap[ModelComponent.EModelComponentType.ROTOR].Add(data);
                            }
                            else if (className == "pitchgauge")
                            {
                                string key = p.GetPropertyValue("ident");

                                m_PitchGaugeReferences.Add(key);

                                modelComponentDataMap[ModelComponent.EModelComponentType.PITCHGAUGE].Add(data);
                            }
                            else if (className == "flybarctrl")
                            {
                                string rotorKey = p.GetPropertyValue("ident");

                                modelComponentDataMap[ModelComponent.EModelComponentType.DEFAULT].Add(data);
                            }
                            else if (className == "canopy") {
                                string rotorKey = p.GetPropertyValue("ident");

                                canopyReference = rotorKey;
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError(ex.Message + " trace: " + ex.StackTrace);
                            continue;
                        }
                    }
                }

                // Runs after both phases, so engineName and every bucket are complete before any
                // component is set up.
                createFromMap(modelComponentDataMap, engineName, configuredModelData);
            }
            catch (System.Exception exception) {
                Debug.LogError(exception.StackTrace);
            }
        }
    }
}
