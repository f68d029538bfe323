/*
 * Builds, indexes and maintains the parts of a model: engines, batteries, servos and servo horns
 * are created from rows of configured component data, and a plane also picks up a canopy by child
 * name. The Setup*FromConfiguredModelData methods load each row's field pairs into a Properties
 * bag and pick rows by lowercased substrings of config_type or class. They then resize or reuse
 * the matching array and call Setup on each slot. GetComponentDictionary gathers every component
 * array into one dictionary keyed by hash values, and m_ModelComponents caches it; most lookup
 * methods rebuild that cache only when it is empty. Scene loads and unloads and OnDestroy are
 * passed on to each component, and the render LOD, selection and shader settings are applied from
 * stored settings and the application state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using weldetro;
using ThreadPriority = System.Threading.ThreadPriority;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using File = System.IO.File;

namespace weldetro
{
    public partial class Model : MonoBehaviour
    {
        /// <summary>
        /// the controller for this model
        /// </summary>
        public ModelController modelController
        {
            get
            {
                return m_ModelController;
            }
            set
            {
                // The setter only stores the value; nothing else in this file reacts to a new
                // controller.
                m_ModelController = value;
            }
        }

        /// <summary>
        /// setup engines using the config from the setup script
        /// </summary>
        /// <param name="configuredModelData"></param>
        public void SetupEnginesFromConfiguredModelData(json.configured_model_data configuredModelData)
        {
            // Holds name and reference pairs in the order they are found; that order becomes the
            // slot order in m_Engines.
            List<ModelComponentData> data = new List<ModelComponentData>();
            // First pass: every row of the single componentQuery is considered, whatever its
            // class.
            foreach (json.rows row in configuredModelData.componentQuery.rows)
            {
                // A fresh Properties bag per row keeps one row's fields from leaking into the
                // next.
                Properties properties = new Properties();
                foreach (json.field field in row.fieldPairs)
                {
                    properties.SetPropertyValue(field.name, field.value);
                }

                string configClass = properties.GetPropertyValue("class");
                // Lowercasing makes the substring tests below ignore case, so "Engine" and
                // "ELECTRIC_MOTOR" both match.
                configClass = configClass.ToLower();

                string configType = properties.GetPropertyValue("config_type");
                configType = configType.ToLower();

                string name = properties.GetPropertyValue("name");
                string reference = properties.GetPropertyValue("scenenode");

                // This is a substring match, not an equality test. For example, config_type
                // "Electric Motor" becomes "electric motor", which contains "motor", so the row is
                // taken with both its name and its scenenode reference.
                if (configType.Contains("engine") == true || configType.Contains("motor") == true) {
                    ModelComponentData modeldata = new ModelComponentData();
                    modeldata.name = name;
                    modeldata.reference = reference;
                    data.Add(modeldata);
                }
            }

            // Second pass: rows from every query in componentQueries, appended after the first
            // pass's entries.
            foreach (json.query query in configuredModelData.componentQueries)
            {
                foreach (json.rows row in query.rows)
                {
                    Properties properties = new Properties();
                    foreach (json.field field in row.fieldPairs)
                    {
                        properties.SetPropertyValue(field.name, field.value);
                    }

                    string configClass = properties.GetPropertyValue("class");
                    configClass = configClass.ToLower();

                    string configType = properties.GetPropertyValue("config_type");
                    configType = configType.ToLower();

                    // After lowercasing, only rows whose class is exactly "default" take part
                    // here; "Default" matches, "default_engine" does not.
                    if (configClass == "default")
                    {
                        string name = properties.GetPropertyValue("name");
                        string reference = properties.GetPropertyValue("scenenode");
                        // Only "engine" is tested in this pass; a row whose type mentions only
                        // "motor" is not taken from these queries.
                        if (configType.Contains("engine") == true) {
                            ModelComponentData modeldata = new ModelComponentData();
                            // Rows found in this pass carry only the reference; the entry's name
                            // is not assigned.
                            modeldata.reference = reference;
                            data.Add(modeldata);
                        }
                    }
                }
            }

            // The array is reallocated only when the count changes. With an unchanged count the
            // existing component objects are kept and set up again. For example, three old engines
            // and three new rows reuse all three objects; four rows give a new array of four empty
            // slots.
            if (m_Engines == null || m_Engines.Length != data.Count) {
                m_Engines = new EngineComponent[data.Count];
            }

            // data.Count equals m_Engines.Length at this point, so i stays inside the array for
            // every entry.
            int i = 0;
            foreach (var d in data) {

                // Each slot is written through m_Engines[i] directly; an empty slot in a freshly
                // allocated array is filled with a new component first.
                if (m_Engines[i] == null) {
                    m_Engines[i] = new EngineComponent();
                }
                // owner, name and reference are overwritten on each call, so a reused component
                // takes the new row's values.
                m_Engines[i].owner = this;
                m_Engines[i].name = d.name;
                m_Engines[i].reference = d.reference;

                // The game object name is the scenenode reference itself, not the display name.
                string gameObjectName = d.reference;
                m_Engines[i].gameObjectName = gameObjectName;
                // Setup is called only after owner, name, reference and gameObjectName have been
                // assigned on this pass.
                m_Engines[i].Setup();
                i++;
            }
        }

        /// <summary>
        /// setup batteries using the config from the setup script
        /// </summary>
        /// <param name="configuredModelData"></param>
        public void SetupBatteriesFromConfiguredModelData(json.configured_model_data configuredModelData)
        {
            // Collects battery rows in discovery order; that order becomes the slot order in
            // m_Batteries.
            List<ModelComponentData> data = new List<ModelComponentData>();
            // First pass over the single componentQuery, taking rows of any class.
            foreach (json.rows row in configuredModelData.componentQuery.rows)
            {
                Properties properties = new Properties();
                foreach (json.field field in row.fieldPairs)
                {
                    properties.SetPropertyValue(field.name, field.value);
                }

                string configClass = properties.GetPropertyValue("class");
                configClass = configClass.ToLower();

                string configType = properties.GetPropertyValue("config_type");
                // Lowercasing lets "LiPo Battery" become "lipo battery" so the "battery" test
                // below matches it.
                configType = configType.ToLower();

                string name = properties.GetPropertyValue("name");
                string reference = properties.GetPropertyValue("scenenode");

                // Any config_type containing "battery" is taken, carrying both name and scenenode
                // reference.
                if (configType.Contains("battery") == true) {
                    ModelComponentData modeldata = new ModelComponentData();
                    modeldata.name = name;
                    modeldata.reference = reference;
                    data.Add(modeldata);
                }
            }

            // Second pass over componentQueries; matching rows are appended after the first pass's
            // entries.
            foreach (json.query query in configuredModelData.componentQueries)
            {
                foreach (json.rows row in query.rows)
                {
                    Properties properties = new Properties();
                    foreach (json.field field in row.fieldPairs)
                    {
                        properties.SetPropertyValue(field.name, field.value);
                    }

                    string configClass = properties.GetPropertyValue("class");
                    configClass = configClass.ToLower();

                    string configType = properties.GetPropertyValue("config_type");
                    configType = configType.ToLower();

                    // Only rows whose lowercased class equals "default" are looked at here.
                    if (configClass == "default")
                    {
                        string name = properties.GetPropertyValue("name");
                        string reference = properties.GetPropertyValue("scenenode");
                        if (configType.Contains("battery") == true) {
                            ModelComponentData modeldata = new ModelComponentData();
                            // Rows from this pass set only the reference; the entry's name is not
                            // assigned.
                            modeldata.reference = reference;
                            data.Add(modeldata);
                        }
                    }
                }
            }

            // Same reuse rule as the engines: a new array only when the count differs, otherwise
            // existing objects are updated in place.
            if (m_Batteries == null || m_Batteries.Length != data.Count) {
                // Batteries are stored as DefaultModelComponent.
                m_Batteries = new DefaultModelComponent[data.Count];
            }

            int i = 0;
            foreach (var d in data) {
                if (m_Batteries[i] == null) {
                    m_Batteries[i] = new DefaultModelComponent();
                }
                m_Batteries[i].owner = this;
                m_Batteries[i].name = d.name;
                m_Batteries[i].reference = d.reference;

                string gameObjectName = d.reference;
                m_Batteries[i].gameObjectName = gameObjectName;
                // Setup runs once all of owner, name, reference and gameObjectName are in place.
                m_Batteries[i].Setup();
                i++;
            }
        }

        /// <summary>
        /// setup servos using the config from the simulator output
        /// </summary>
        /// <param name="configuredModelData"></param>
        public void SetupServosFromConfiguredModelData(json.configured_model_data configuredModelData)
        {
            // Collects servo rows in discovery order; the list order fixes the slot order in
            // m_Servos.
            List<ModelComponentData> data = new List<ModelComponentData>();
            foreach (json.rows row in configuredModelData.componentQuery.rows)
            {
                Properties properties = new Properties();
                foreach (json.field field in row.fieldPairs)
                {
                    properties.SetPropertyValue(field.name, field.value);
                }

                string configClass = properties.GetPropertyValue("class");
                configClass = configClass.ToLower();

                string configType = properties.GetPropertyValue("config_type");
                // Lowercasing makes the "servo" and "servohorn" substring tests below ignore case.
                configType = configType.ToLower();

                string name = properties.GetPropertyValue("name");
                string reference = properties.GetPropertyValue("scenenode");

                // "servo" is also part of "servohorn", so the second test keeps horns out. For
                // example, "servo_tail" is taken, while "servohorn_left" contains both and is
                // skipped.
                if (configType.Contains("servo") == true && configType.Contains("servohorn") == false) {
                    ModelComponentData modeldata = new ModelComponentData();
                    modeldata.name = name;
                    modeldata.reference = reference;
                    data.Add(modeldata);
                }
            }

            // Second pass over componentQueries, appending after the first pass's entries.
            foreach (json.query query in configuredModelData.componentQueries)
            {
                foreach (json.rows row in query.rows)
                {
                    Properties properties = new Properties();
                    foreach (json.field field in row.fieldPairs)
                    {
                        properties.SetPropertyValue(field.name, field.value);
                    }

                    string configClass = properties.GetPropertyValue("class");
                    configClass = configClass.ToLower();

                    string configType = properties.GetPropertyValue("config_type");
                    configType = configType.ToLower();

                    // In this pass the test is made on the class value rather than config_type,
                    // and no "default" class check applies. The same horn exclusion is used.
                    if (configClass.Contains("servo") == true && configClass.Contains("servohorn") == false)
                    {
                        string name = properties.GetPropertyValue("name");
                        string reference = properties.GetPropertyValue("scenenode");

                        // Both name and reference are copied for servos found in this pass.
                        ModelComponentData modeldata = new ModelComponentData();
                        modeldata.name = name;
                        modeldata.reference = reference;
                        data.Add(modeldata);
                    }
                }
            }

            // A new array only when the count changes; same-sized data reuses and reconfigures the
            // existing objects.
            if (m_Servos == null || m_Servos.Length != data.Count) {
                m_Servos = new DefaultModelComponent[data.Count];
            }

            int i = 0;
            foreach (var d in data) {
                if (m_Servos[i] == null) {
                    m_Servos[i] = new DefaultModelComponent();
                }
                m_Servos[i].owner = this;
                m_Servos[i].name = d.name;
                m_Servos[i].reference = d.reference;

                string gameObjectName = d.reference;
                m_Servos[i].gameObjectName = gameObjectName;
                // Setup follows the assignment of owner, name, reference and gameObjectName.
                m_Servos[i].Setup();
                i++;
            }
        }

        /// <summary>
        /// setup servo horn using the config from the simulator output
        /// </summary>
        /// <param name="configuredModelData"></param>
        public void SetupServoHornsFromConfiguredModelData(json.configured_model_data configuredModelData)
        {
            // Collects servo horn rows; list order fixes the slot order in m_ServoHorns.
            List<ModelComponentData> data = new List<ModelComponentData>();
            foreach (json.rows row in configuredModelData.componentQuery.rows)
            {
                Properties properties = new Properties();
                foreach (json.field field in row.fieldPairs)
                {
                    properties.SetPropertyValue(field.name, field.value);
                }

                string configClass = properties.GetPropertyValue("class");
                configClass = configClass.ToLower();

                string configType = properties.GetPropertyValue("config_type");
                configType = configType.ToLower();

                string name = properties.GetPropertyValue("name");
                string reference = properties.GetPropertyValue("scenenode");

                // Any config_type containing "servohorn" is taken, for example "ServoHorn_Rudder"
                // lowercased to "servohorn_rudder".
                if (configType.Contains("servohorn") == true) {
                    ModelComponentData modeldata = new ModelComponentData();
                    modeldata.name = name;
                    modeldata.reference = reference;
                    data.Add(modeldata);
                }
            }

            // Second pass over componentQueries, appending after the first pass's entries.
            foreach (json.query query in configuredModelData.componentQueries)
            {
                foreach (json.rows row in query.rows)
                {
                    Properties properties = new Properties();
                    foreach (json.field field in row.fieldPairs)
                    {
                        properties.SetPropertyValue(field.name, field.value);
                    }

                    string configClass = properties.GetPropertyValue("class");
                    configClass = configClass.ToLower();

                    string configType = properties.GetPropertyValue("config_type");
                    configType = configType.ToLower();

                    // This pass tests the class value, with no "default" class requirement.
                    if (configClass.Contains("servohorn") == true) {
                        string name = properties.GetPropertyValue("name");
                        string reference = properties.GetPropertyValue("scenenode");
                        ModelComponentData modeldata = new ModelComponentData();
                        // Horns found in this pass get only the reference; the entry's name is not
                        // assigned.
                        modeldata.reference = reference;
                        data.Add(modeldata);
                    }
                }
            }

            // A new array only when the count changes; otherwise the existing horn objects are
            // updated and set up again.
            if (m_ServoHorns == null || m_ServoHorns.Length != data.Count) {
                m_ServoHorns = new DefaultModelComponent[data.Count];
            }

            int i = 0;
            foreach (var d in data) {
                if (m_ServoHorns[i] == null) {
                    m_ServoHorns[i] = new DefaultModelComponent();
                }
                m_ServoHorns[i].owner = this;
                m_ServoHorns[i].name = d.name;
                m_ServoHorns[i].reference = d.reference;

                string gameObjectName = d.reference;
                m_ServoHorns[i].gameObjectName = gameObjectName;
                // Setup is called after all four fields are assigned.
                m_ServoHorns[i].Setup();
                i++;
            }
        }

        /// <summary>
        /// The rotor name and pitch gauge reference lists are emptied before SetupComponentsFromDB
        /// runs. On planes, a canopy is then attached from a child object.
        /// </summary>
        public void SetConfiguredModelData(json.configured_model_data configuredModelData)
        {
            try {
                m_RotorNames.Clear();
                m_PitchGaugeReferences.Clear();

                // Any exception from here on skips the rest of the method, including the canopy
                // search; the catch only logs.
                SetupComponentsFromDB();

                // The canopy search applies only to plane models; other model types leave canopy
                // as it is.
                if (modelType == ModelType.E_MODEL_TYPE_PLANE) {
                    // Both capitalisations are tried as child names.
                    string[] canopyObjects = new string[] {
                        "Canopy",
                        "canopy"
                    };

                    // Every name that is found updates the same canopy object. If both children
                    // exist, the later name ("canopy") decides the reference and canopyObject.
                    foreach (var canopyObject in canopyObjects) {
                        GameObject fuelpipeGameObject = Util.FindChildByName(gameObject, canopyObject);
                        if (fuelpipeGameObject) {
                            // The canopy component is created only once and then reused on later
                            // calls.
                            if (canopy == null) {
                                canopy = new CanopyComponent();
                            }

                            canopy.name = "Canopy";
                            canopy.reference = fuelpipeGameObject.name;
                            canopy.canopyObject = fuelpipeGameObject;
                            // canopyReference mirrors the found game object's name, alongside
                            // canopy.reference.
                            canopyReference = fuelpipeGameObject.name;
                            canopy.owner = this;
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Only the stack trace is logged, not the exception message.
                Debug.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies incoming per-component data by matching each entry's hashName against the keys
        /// of the cached component dictionary.
        /// </summary>
        public void SetModelData(json.model_data data)
        {
            foreach (weldetro.json.component_data componentdata in data.components)
            {
                // HasComponentById builds the cache if it is empty. Entries whose id is not a key
                // are skipped without notice.
                if (HasComponentById(componentdata.hashName) == true) {
                    ModelComponent modelComponent = GetComponentById(componentdata.hashName);
                    // GetComponentById can still give null for a key whose stored value is null,
                    // so the result is checked before use.
                    if (modelComponent != null) {
                        modelComponent.SetComponentData(componentdata);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call; the cached m_ModelComponents is neither read nor
        /// changed here.
        /// </summary>
        public Dictionary<int, ModelComponent> GetComponentDictionary()
        {
            // Entries are written with the indexer, so a later entry with the same key replaces an
            // earlier one. The order of the blocks below decides which component wins a shared
            // key.
            Dictionary<int, ModelComponent> modelComponentsDict = new Dictionary<int, ModelComponent>();

            // Rotors and mufflers are keyed by hashName; every other group below is keyed by
            // hashReference.
            if (m_Rotors != null) {
                for (int i = 0; i < m_Rotors.Length; i++) {
                    ModelComponent modelComponent = m_Rotors[i];
                    // Elements of this array and the other arrays without a null check must be
                    // non-null, or reading the hash throws.
                    modelComponentsDict[modelComponent.hashName] = modelComponent;
                }
            }
            if (mufflers != null) {
                for (int i = 0; i < mufflers.Length; i++) {
                    ModelComponent modelComponent = mufflers[i];
                    modelComponentsDict[modelComponent.hashName] = modelComponent;
                }
            }
            if (m_Engines != null) {
                for (int i = 0; i < m_Engines.Length; i++) {
                    ModelComponent modelComponent = m_Engines[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Batteries != null) {
                for (int i = 0; i < m_Batteries.Length; i++) {
                    ModelComponent modelComponent = m_Batteries[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Servos != null) {
                for (int i = 0; i < m_Servos.Length; i++) {
                    ModelComponent modelComponent = m_Servos[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_ServoHorns != null) {
                for (int i = 0; i < m_ServoHorns.Length; i++) {
                    ModelComponent modelComponent = m_ServoHorns[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            // m_Components may hold null slots; those are left out.
            if (m_Components != null) {
                for (int i = 0; i < m_Components.Length; i++) {
                    ModelComponent modelComponent = m_Components[i];
                    if (modelComponent != null) {
                        modelComponentsDict[modelComponent.hashReference] = modelComponent;
                    }
                }
            }
            if (m_GlowRopes != null) {
                for (int i = 0; i < m_GlowRopes.Length; i++) {
                    ModelComponent modelComponent = m_GlowRopes[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_PitchGaugeComponents != null) {
                for (int i = 0; i < m_PitchGaugeComponents.Length; i++) {
                    ModelComponent modelComponent = m_PitchGaugeComponents[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            // The canopy, ground light and four-wheeled vehicle are single components, each added
            // only when set.
            if (m_Canopy != null) {
                modelComponentsDict[m_Canopy.hashReference] = m_Canopy;
            }
            if (m_GroundLight != null) {
                modelComponentsDict[m_GroundLight.hashReference] = m_GroundLight;
            }

            if (fourWheeledVehicle != null) {
                modelComponentsDict[fourWheeledVehicle.hashReference] = fourWheeledVehicle;
            }
            // Wheels are keyed by hashReference like most groups.
            if (m_Wheels != null) {
                for (int i = 0; i < m_Wheels.Length; i++) {
                    ModelComponent modelComponent = m_Wheels[i];
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }

            if (m_BodyParts != null) {
                foreach (BodyShell modelComponent in m_BodyParts) {
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Fuselages != null) {
                foreach (Fuselage modelComponent in m_Fuselages) {
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            // Engines were already added above under the same key, so this pass puts the same
            // objects back under the same keys.
            if (m_Engines != null) {
                foreach (EngineComponent modelComponent in m_Engines) {
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Weapons != null) {
                foreach (ModelComponentWeapon modelComponent in m_Weapons) {
                    modelComponentsDict[modelComponent.hashReference] = modelComponent;
                }
            }

            // The multi-rotor controller is included only when the model type is multi-rotor, even
            // if the field is set on another type.
            if (modelType == ModelType.E_MODEL_TYPE_MULTI_ROTOR) {
                if (m_MultiRotorCtrl != null) {
                    modelComponentsDict[m_MultiRotorCtrl.hashReference] = m_MultiRotorCtrl;
                }
            }

            return modelComponentsDict;
        }

        /// <summary>
        /// Replaces the cache with a fresh snapshot. Components created or replaced afterwards are
        /// not seen by the cached lookups until this runs again.
        /// </summary>
        public void BuildComponentDictionary()
        {
            m_ModelComponents = GetComponentDictionary();
        }

        /// <summary>
        /// get all components and store in a dictionary by reference
        /// </summary>
        public void BuildComponentsByReferenceDictionary()
        {
            if (m_Rotors != null) {
                for (int i = 0; i < m_Rotors.Length; i++) {
                    RotorComponent modelComponent = m_Rotors[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (mufflers != null) {
                for (int i = 0; i < mufflers.Length; i++) {
                    MufflerComponent modelComponent = mufflers[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Engines != null) {
                for (int i = 0; i < m_Engines.Length; i++) {
                    ModelComponent modelComponent = m_Engines[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Batteries != null) {
                for (int i = 0; i < m_Batteries.Length; i++) {
                    ModelComponent modelComponent = m_Batteries[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Servos != null) {
                for (int i = 0; i < m_Servos.Length; i++) {
                    ModelComponent modelComponent = m_Servos[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_ServoHorns != null) {
                for (int i = 0; i < m_ServoHorns.Length; i++) {
                    ModelComponent modelComponent = m_ServoHorns[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            // Unlike GetComponentDictionary, this loop does not skip null slots in m_Components,
            // so each slot must be set before this is called.
            if (m_Components != null) {
                for (int i = 0; i < m_Components.Length; i++) {
                    ModelComponent modelComponent = m_Components[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_GlowRopes != null) {
                for (int i = 0; i < m_GlowRopes.Length; i++) {
                    ModelComponent modelComponent = m_GlowRopes[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_PitchGaugeComponents != null) {
                for (int i = 0; i < m_PitchGaugeComponents.Length; i++) {
                    ModelComponent modelComponent = m_PitchGaugeComponents[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
            if (m_Canopy != null) {
                m_ModelComponentsByReference[m_Canopy.hashReference] = m_Canopy;
            }
            if (m_GroundLight != null) {
                m_ModelComponentsByReference[m_GroundLight.hashReference] = m_GroundLight;
            }
            if (m_Wheels != null) {
                for (int i = 0; i < m_Wheels.Length; i++) {
                    ModelComponent modelComponent = m_Wheels[i];
                    m_ModelComponentsByReference[modelComponent.hashReference] = modelComponent;
                }
            }
        }

        /// <summary>
        /// Builds a fresh dictionary each time and returns its values, so components sharing a key
        /// appear only once.
        /// </summary>
        public List<ModelComponent> GetComponents()
        {
            Dictionary<int, ModelComponent> modelComponentsDict = GetComponentDictionary();
            return new List<ModelComponent>(modelComponentsDict.Values);
        }

        /// <summary>
        /// The id must match the key used in the dictionary: hashName for rotors and mufflers,
        /// hashReference for the others.
        /// </summary>
        public bool HasComponentById(int componentId)
        {
            // The cache is built only when empty; a non-empty but outdated cache is used as it
            // stands.
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            ModelComponent modelComponent;
            if (m_ModelComponents.TryGetValue(componentId, out modelComponent) == true) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first component in dictionary enumeration order that is a T, or null if none
        /// is.
        /// </summary>
        public T GetModelComponentByType<T>() where T : ModelComponent
        {
            Dictionary<int, ModelComponent> modelComponents = GetComponentDictionary();
            foreach (ModelComponent modelComponent in modelComponents.Values) {
                // The "as" cast also matches subclasses of T.
                T typedComponent = modelComponent as T;
                if (typedComponent != null) {
                    return typedComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every component assignable to T, or an empty array when none match; the
        /// dictionary is rebuilt on each call.
        /// </summary>
        public T[] GetModelComponentsByType<T>() where T : ModelComponent
        {
            List<T> typedComponents = new List<T>();

            Dictionary<int, ModelComponent> modelComponents = GetComponentDictionary();
            foreach (ModelComponent modelComponent in modelComponents.Values) {
                T typedComponent = modelComponent as T;
                if (typedComponent != null) {
                    typedComponents.Add(typedComponent);
                }
            }

            return typedComponents.ToArray();
        }

        /// <summary>
        /// Linear scan of the cached values with an exact, case-sensitive name comparison; the
        /// first match is returned.
        /// </summary>
        public ModelComponent GetComponentByName(string name)
        {
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            foreach (ModelComponent modelComponent in m_ModelComponents.Values) {
                if (modelComponent.name == name) {
                    return modelComponent;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans by hashName, even though most entries are keyed by hashReference; the first match
        /// is returned.
        /// </summary>
        public ModelComponent GetComponentByHashName(int hashName)
        {
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            /// find the component
            foreach (ModelComponent modelComponent in m_ModelComponents.Values) {
                if (modelComponent.hashName == hashName) {
                    return modelComponent;
                }
            }

            return null;
        }

        /// <summary>
        /// A direct key lookup in the cache, so the id must match the key used in
        /// GetComponentDictionary.
        /// </summary>
        public ModelComponent GetComponentById(int componentId)
        {
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            // On a miss, TryGetValue sets modelComponent to null, so null is returned in that
            // case.
            ModelComponent modelComponent;
            if (m_ModelComponents.TryGetValue(componentId, out modelComponent) == true) {
                return modelComponent;
            }
            return modelComponent;
        }

        /// <summary>
        /// Linear scan comparing each cached component's hashReference; the first match is
        /// returned, otherwise null.
        /// </summary>
        public ModelComponent GetComponentByReference(int reference)
        {
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            /// find the component
            foreach (ModelComponent modelComponent in m_ModelComponents.Values) {
                if (modelComponent.hashReference == reference) {
                    return modelComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact string comparison against each cached component's reference; the first match is
        /// returned, otherwise null.
        /// </summary>
        public ModelComponent GetComponentByReference(string reference)
        {
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            /// find the component
            foreach (ModelComponent modelComponent in m_ModelComponents.Values) {
                if (modelComponent.reference == reference) {
                    return modelComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the cached values for a matching configId; the first match is returned, otherwise
        /// null.
        /// </summary>
        public ModelComponent GetComponentByConfigId(int configId)
        {
            if (m_ModelComponents.Count == 0) {
                BuildComponentDictionary();
            }

            /// find the component
            foreach (ModelComponent modelComponent in m_ModelComponents.Values) {
                if (modelComponent.configId == configId) {
                    return modelComponent;
                }
            }
            return null;
        }

        public ModelType GetModelType()
        {
            return m_ModelType;
        }

        void Awake()
        {
        }

        /// <summary>
        /// The static events are unsubscribed first, so the scene and menu handlers no longer reach
        /// this destroyed model.
        /// </summary>
        void OnDestroy()
        {
            try {
                ApplicationManager.sceneLoaded -= SceneWasLoaded;
                UIManager.enterFullscreenMenu -= OnEnterFullscreenMenu;
                UIManager.leaveFullscreenMenu -= OnLeaveFullscreenMenu;

                // A fresh dictionary is built rather than using the cache, so components set up
                // after the last cache build are also destroyed.
                var modelComponents = GetComponentDictionary();
                foreach (ModelComponent modelComponent in modelComponents.Values) {
                    if (modelComponent != null) {
                        modelComponent.OnDestroy();
                    }
                }

                // Everything runs inside one try, so an exception in any step skips all the steps
                // after it.
                DestroyLodMaterials();

                WeldetroSoundEmitter[] audioSources = GetComponents<WeldetroSoundEmitter>();
                foreach (WeldetroSoundEmitter audioSource in audioSources) {
                    audioSource.Stop();
                }

                // GetComponentsInChildren also returns components on this object itself, so
                // emitters on the root are stopped a second time here.
                audioSources = GetComponentsInChildren<WeldetroSoundEmitter>();
                foreach (WeldetroSoundEmitter audioSource in audioSources) {
                    audioSource.Stop();
                }

                LoadingManager loadingManager = LoadingManager.instance;
                // The loading manager is checked because it may be gone during teardown.
                if (loadingManager) {
                    loadingManager.RemoveModel(this);
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        public void SceneUnloaded(Scene scene)
        {
            try {
                // Each scene unload builds a fresh list, so every component currently in the
                // arrays is notified.
                List<ModelComponent> modelComponents = GetComponents();
                foreach (ModelComponent modelComponent in modelComponents) {
                    modelComponent.SceneUnloaded(scene);
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Runs the model-level setup first (quality, LOD, component config, selection), then
        /// passes the scene event to each component.
        /// </summary>
        public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try {
                if (isSkeletonView == true) {
                    isSkeletonView = false;
                }
                SetupQuality();
                SetupMeshLOD();
                UpdateComponentConfigFromSetup();
                // SetupSelectables reads m_ModelComponents directly and does not build it, so an
                // empty cache leaves every selectable disabled.
                SetupSelectables();

                // The component list is built fresh from the arrays, independent of the cache.
                List<ModelComponent> modelComponents = GetComponents();
                foreach (ModelComponent modelComponent in modelComponents) {
                    modelComponent.SceneWasLoaded(scene, loadSceneMode);
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Nothing changes when there is no ApplicationManager instance.
        /// </summary>
        void SetupMeshLOD()
        {
            try {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager) {
                    // The LOD list is rebuilt from scratch on each call from this object and its
                    // children.
                    m_WeldetroLODs.Clear();
                    WeldetroLOD[] weldetroLODs = GetComponentsInChildren<WeldetroLOD>();
                    if (weldetroLODs != null) {
                        m_WeldetroLODs.AddRange(weldetroLODs);
                    }
                    WeldetroLOD weldetrotLOD = GetComponent<WeldetroLOD>();
                    if (weldetrotLOD) {
                        m_WeldetroLODs.Add(weldetrotLOD);
                    }

                    DatabaseManager databaseManager = DatabaseManager.instance;
                    // The database setting, with a default of true, is the base value. A stored
                    // PlayerPrefs value overrides it: 1 means on, any other number means off. For
                    // example, database true with a stored 0 gives false.
                    bool gpu_optimisations = databaseManager.GetSettingAsBool("gpu_optimisations", true);
                    if (PlayerPrefs.HasKey("gpu_optimisations") == true) {
                        gpu_optimisations = PlayerPrefs.GetInt("gpu_optimisations", 1) != 1 ? false : true;
                    }

                    // The work bench state always turns the optimisations off, whatever the stored
                    // settings say.
                    if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH) {
                        gpu_optimisations = false;
                    }

                    // On: the LOD group is enabled and the combined mesh is shown. Off: both are
                    // disabled.
                    if (gpu_optimisations == true) {
                        LODGroup lodGroup = gameObject.GetComponent<LODGroup>();
                        if (lodGroup) {
                            lodGroup.enabled = true;
                        }

                        if (combinedMesh) {
                            combinedMesh.SetActive(true);
                        }
                    }
                    else {
                        LODGroup lodGroup = gameObject.GetComponent<LODGroup>();
                        if (lodGroup) {
                            lodGroup.enabled = false;
                        }

                        if (combinedMesh) {
                            combinedMesh.SetActive(false);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Sets owner and calls Init on every rotor and muffler and on the canopy. Every array
        /// element must be non-null.
        /// </summary>
        public void SetupInitNetwork()
        {
            if (m_Rotors != null) {
                for (int i = 0; i < m_Rotors.Length; i++) {
                    RotorComponent rotorComponent = m_Rotors[i];
                    rotorComponent.owner = this;
                    rotorComponent.Init();
                }
            }
            if (mufflers != null) {
                for (int i = 0; i < mufflers.Length; i++) {
                    MufflerComponent muffler = mufflers[i];
                    muffler.owner = this;
                    muffler.Init();
                }
            }

            if (m_Canopy != null) {
                m_Canopy.owner = this;
                m_Canopy.Init();
            }
        }

        public void SetupShaderReplacement(GameObject go, bool cascade)
        {
            try {
                if (go) {
                    Renderer[] renderers = go.GetComponents<Renderer>();
                    foreach (Renderer renderer in renderers) {
                        foreach (Material material in renderer.sharedMaterials) {
                            if (material && material.shader) {
                                if (material.shader.name.Contains("Rotor") || material.shader.name.Contains("rotor") ||
                                    material.shader.name.Contains("Prop") || material.shader.name.Contains("prop") ||
                                    material.shader.name.Contains("GUI") || material.shader.name.Contains("Particles") ||
                                    material.shader.name.Contains("Glass") || material.shader.name.Contains("Uber") ||
                                    material.shader.name.Contains("UBER")) {
                                    continue;
                                }
                            }
                        }
                    }

                    // With cascade set, the same walk recurses into each child returned by
                    // Util.GetChildren, and so on down the hierarchy.
                    if (cascade == true) {
                        List<GameObject> gameObjects = Util.GetChildren(go);
                        foreach (GameObject child in gameObjects) {
                            SetupShaderReplacement(child, cascade);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The Odin Inspector button attribute lets this method be run from the inspector.
        /// </summary>
        [ButtonAttribute]
        public void SetupShaderFeatures()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            // Picks the material setup by render quality: high and ultra high get the full
            // features, medium gets diffuse-metallic, and low and ultra low get diffuse only. Any
            // other value leaves the materials unchanged.
            switch (applicationManager.renderQuality) {
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH: {
                        PRIBETRO.FBMaterialUtil.SetupShaderFeatures(gameObject, true);
                        break;
                    }
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM: {
                        PRIBETRO.FBMaterialUtil.SetupShaderFeaturesDiffuseMetallic(gameObject, true);
                        break;
                    }
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW: {
                        PRIBETRO.FBMaterialUtil.SetupShaderFeaturesDiffuse(gameObject, true);
                        break;
                    }
            }
        }

        /// <summary>
        /// is this component selectable in the scenes
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsSelectable(string name)
        {
            // Exact name match against the setup data's component configs; true on the first
            // match.
            ModelComponentConfig[] configArray = referenceModelSetupData.GetModelComponentData();
            foreach (ModelComponentConfig config in configArray) {
                if (config.gameObjectName == name) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// setup which parts of the model can be selected
        /// </summary>
        void SetupSelectables()
        {
            // Works in three steps: listed exclusions are disabled, then every selectable under
            // the model is disabled, then the components' own selectables and their children are
            // enabled again.
            try {

                for (int i = 0; i < m_SelectionExclusion.Length; i++) {
                    string name = m_SelectionExclusion[i];
                    GameObject excludedObject = Util.FindChildByName(gameObject, name);
                    if (excludedObject) {
                        Selectable selectable = excludedObject.GetComponent<Selectable>();
                        if (selectable) {
                            selectable.selectionEnabled = false;
                        }
                    }
                }

                Selectable[] selectables = gameObject.GetComponentsInChildren<Selectable>();
                foreach (Selectable selectable in selectables) {
                    if (selectable) {
                        selectable.selectionEnabled = false;
                    }
                }

                // Each component has its own try, so one failing component does not stop the
                // others.
                foreach (ModelComponent modelComponent in m_ModelComponents.Values) {
                    try {
                        if (modelComponent == null)
                            continue;

                        Selectable[] componentSelectables = modelComponent.GetSelectables();
                        foreach (Selectable componentSelectable in componentSelectables) {
                            // Only selectables that are still disabled are claimed. For example,
                            // if two components share a selectable, the first one enumerated
                            // enables it and sets its ownerId, and the second skips it.
                            if (componentSelectable && componentSelectable.selectionEnabled == false) {
                                Selectable[] childSelectables = componentSelectable.gameObject.GetComponentsInChildren<Selectable>();
                                foreach (Selectable selectable in childSelectables) {
                                    selectable.selectionEnabled = true;
                                    // ownerId holds the component's hashName, which
                                    // GetComponentByHashName can use to find the component again.
                                    selectable.ownerId = modelComponent.hashName;
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        Debug.LogException(ex);
                    }
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// setup the crash sound event for the model type
        /// </summary>
        private void SetupCrashSoundEvent()
        {
            // Nothing is set up when no crash sound event is assigned.
            if (crashSoundEvent) {
                // The car crash event is the default and stays for any model type not listed
                // below.
                string crash_sound_event = "event:/Crash/Car/Crash";

                switch (modelType) {
                    case Model.ModelType.E_MODEL_TYPE_HELICOPTER: {
                            crash_sound_event = "event:/Crash/Heli/Crash";
                            break;
                        }
                    case Model.ModelType.E_MODEL_TYPE_PLANE: {
                            crash_sound_event = "event:/Crash/Plane/Crash";
                            break;
                        }
                    case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR: {
                            crash_sound_event = "event:/Crash/Drone/Crash";
                            break;
                        }
                }

                // The event path is assigned before SetupData is called.
                crashSoundEvent.Event = crash_sound_event;
                crashSoundEvent.SetupData();
            }
        }
    }
}
