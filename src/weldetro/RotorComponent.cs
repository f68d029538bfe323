/*
 * Drives one rotor of a model, which may be a main rotor, tail rotor, flybar or propeller. It
 * finds the rotor's scene objects by configured node names or fixed naming patterns: slow blade
 * meshes (static), an at-speed disc (dynamic) and hub parts (faded). It then prepares their
 * materials and selection data, and on each Update copies simulation values into rotation, RPM and
 * three fade levels that become disc shader parameters. Setup(Properties) classifies the rotor and
 * records node names, and Setup() then builds the object arrays by model type. Init, the material,
 * selection and update methods all read those arrays afterwards. Locally driven models read
 * component data, while network avatars receive values through Photon serialization or network
 * JSON and spin their graphics from an accumulated angle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using static UnityEngine.Object;
using PRIBETRO;

namespace weldetro
{
    /// <summary>
    /// Component for a single rotor. It keeps the object arrays built during setup, the per-frame
    /// values that drive the disc shader and the sound emitter that plays the rotor.
    /// </summary>
    [Serializable]
    public class RotorComponent : ModelComponent
    {

        // Static Constants
        static string staticMaterialAlphaName = "_Alpha";
        /// <summary>
        /// Shader name matched against each dynamic material in SetupMultiRotor. There, only
        /// materials using this shader get the initial opacity, specular and fade values.
        /// </summary>
        static string rotorAtSpeedShaderName = "AccuRC/rotorAtSpeedStandard";
        /// <summary>
        /// Shader property names. SetupMultiRotor and UpdateDynamicObjects write them on the shared
        /// materials of every dynamic renderer; _rpm is written only by UpdateDynamicObjects.
        /// </summary>
        static string dynamicRotorOpacityName = "_rotorOpacity";
        static string dynamicSpecularStrengthName = "_specularStrength";
        static string rotorMediumFadeName = "_rotorMediumFade";
        static string rotorFadeName = "_rotorFade";
        static string rpmName = "_rpm";
        /// <summary>
        /// Parameter names on the sound emitter. UpdateSound sets them from the smoothed RPM and
        /// blade-attack values.
        /// </summary>
        static string m_RpmParamName = "rpm";
        static string m_CollectiveParamName = "collective";
        /// <summary>
        /// Name hashes, computed once when the type is initialized. UpdateNetworkAvatarAnimation
        /// hashes each object's name and compares it with these to choose how that object is
        /// rotated.
        /// </summary>
        static int RotatingGraphicsHash = WeldetroStringUtil.Hash("RotatingGraphics");
        static int TailRotorHash = WeldetroStringUtil.Hash("TailRotor");
        static int MainRotorAtSpeedHash = WeldetroStringUtil.Hash("MainRotorAtSpeed");
        static int TailRotorAtSpeedHash = WeldetroStringUtil.Hash("TailRotorAtSpeed");

        // Serialized Fields
        public GameObject m_RotatingGraphicsObject = null;
        /// <summary>
        /// Blade graphics of a main or tail rotor. Init fills it from a fixed child name when it is
        /// unset, and network avatars also rotate an object with that name.
        /// </summary>
        public GameObject m_RotatingBladeGraphicsObject = null;
        /// <summary>
        /// Blade meshes shown at low speed. In the helicopter path, slot i is found from
        /// m_StaticObjectReferences[i], and SetupSelectable relies on the same index pairing.
        /// </summary>
        public GameObject[] m_StaticObjects = null;
        /// <summary>
        /// At-speed disc objects. They are put on the RotorDisc layer with shadows off, and their
        /// shared materials receive the fade, opacity and RPM parameters on each Update.
        /// </summary>
        public GameObject[] m_DynamicObjects = null;
        /// <summary>
        /// Hub parts such as clips and grips. SetupHeli collects them from the whole model tree by
        /// lowercase name patterns and resets their shaders.
        /// </summary>
        public GameObject[] m_FadedObjects = null;
        public RotorComponentDynamic[] m_DynamicComponents = null;
        /// <summary>
        /// Node names filled by Setup(Properties) and resolved into objects by SetupHeli. Entries
        /// are appended, not replaced, so each repeated call grows the lists.
        /// </summary>
        public List<string> m_StaticObjectReferences = new List<string>();
        public List<string> m_DynamicObjectReferences = new List<string>();
        public List<string> m_FadedObjectReferences = new List<string>();

        /// <summary>
        /// Fade levels. They come from component data value1..3 when rotor-disc blur is enabled,
        /// are copied from the main rotor for flybar and unknown rotors, or are fixed at static 1,
        /// medium 0, dynamic 0. The dynamic value goes to _rotorFade and the medium value to
        /// _rotorMediumFade.
        /// </summary>
        public float m_DynamicAlpha = 1.0f;
        public float m_MediumAlpha = 1.0f;
        public float m_StaticAlpha = 0.0f;
        /// <summary>
        /// Constant shader inputs, written to the dynamic materials together with the fade values
        /// on every UpdateDynamicObjects.
        /// </summary>
        public float m_RotorOpacity = 0.3f;
        public float m_SpecularStrength = 0.3f;
        /// <summary>
        /// Rotor angle in radians: UpdatePropertiesFromComponentData stores the negated value4, and
        /// OnUpdate converts it with Rad2Deg before building a rotation.
        /// </summary>
        public float m_Rotation = 0.0f;
        /// <summary>
        /// Rotor speed from value5. On network avatars it is added as rpm * smoothDeltaTime to
        /// animationRotation, which is then treated as radians. For example, rpm 100 and dt 0.02
        /// advance the angle by 2 radians per frame.
        /// </summary>
        public float m_RPM = 0.0f;
        /// <summary>
        /// Smoothed copies of the RPM and blade attack that UpdateSound feeds to the emitter. They
        /// persist so that each frame damps from the previous value.
        /// </summary>
        float m_SoundRPM = 0.0f;
        float m_SoundBladeAttack = 0.0f;
        /// <summary>
        /// Display angle. OnUpdate stores it in degrees limited to [-360, 360], while the
        /// network-avatar path accumulates it in radians and negates it before converting to
        /// degrees.
        /// </summary>
        public float m_AnimationRotation = 0.0f;
        [SerializeField]
        Vector3 m_HalfExtents = Vector3.zero;
        /// <summary>
        /// Rest local rotation of the rotating graphics, captured in SetupHeli. OnUpdate multiplies
        /// it by the spin rotation so the spin happens about that rest frame's forward axis.
        /// </summary>
        public Quaternion m_RotationAxis = Quaternion.identity;
        public Quaternion m_AxisForRotatingBladeGraphics = Quaternion.identity;
        /// <summary>
        /// Stays UNKNOWN until Setup(Properties) classifies the rotor. Update, OnUpdate, the setup
        /// paths and sound selection all branch on this value.
        /// </summary>
        public ERotorType m_RotorType = ERotorType.EROTOR_TYPE_UNKNOWN;
        /// <summary>
        /// True only when component data iValue1 is exactly 1; any other value clears it.
        /// </summary>
        public bool m_IsBroken = false;
        [SerializeField]
        WeldetroSoundEmitter m_SoundEvent = null;
        /// <summary>
        /// Materials that SetupMaterials destroys and then clears before it reapplies static
        /// materials.
        /// </summary>
        public Dictionary<string, Material> m_StaticMaterials = new Dictionary<string, Material>();
        [SerializeField]
        string m_FoilDat = string.Empty;
        public string foilDat
        {
            get { return m_FoilDat; }
            set { m_FoilDat = value; }
        }
        public Quaternion rotationAxis
        {
            get { return m_RotationAxis; }
            set { m_RotationAxis = value; }
        }
        public float animationRotation
        {
            get { return m_AnimationRotation; }
            set { m_AnimationRotation = value; }
        }
        public GameObject rotatingGraphicsObject
        {
            get { return m_RotatingGraphicsObject; }
            set { m_RotatingGraphicsObject = value; }
        }
        public float rpm
        {
            get { return m_RPM; }
            set { m_RPM = value; }
        }
        public float soundRPM
        {
            get { return m_SoundRPM; }
            set { m_SoundRPM = value; }
        }
        public float soundBladeAttack
        {
            get { return m_SoundBladeAttack; }
            set { m_SoundBladeAttack = value; }
        }
        public float rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }
        public float dynamicAlpha
        {
            get { return m_DynamicAlpha; }
            set { m_DynamicAlpha = value; }
        }
        public float mediumAlpha
        {
            get { return m_MediumAlpha; }
            set { m_MediumAlpha = value; }
        }
        public float staticAlpha
        {
            get { return m_StaticAlpha; }
            set { m_StaticAlpha = value; }
        }
        public ERotorType rotorType
        {
            get { return m_RotorType; }
            set { m_RotorType = value; }
        }
        public bool isBroken
        {
            get { return m_IsBroken; }
            set { m_IsBroken = value; }
        }
        public WeldetroSoundEmitter soundEvent
        {
            get { return m_SoundEvent; }
            set { m_SoundEvent = value; }
        }
        //------------------------------------------------
        public enum ERotorType
        {
            EROTOR_TYPE_MAIN = 0,
            EROTOR_TYPE_TAIL,
            EROTOR_TYPE_FLYBAR,
            EROTOR_TYPE_PROP,
            EROTOR_TYPE_UNKNOWN,
        }
        //------------------------------------------------
        public override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The stream is positional, so the writer and the reader must serialize the same five
            // values in the same order: dynamic, medium and static alpha, then rotation, then rpm.
            // Each value passes through a local because Serialize takes a ref argument.
            if (stream.isWriting)
            {
                float fDynamicAlpha = dynamicAlpha;
                stream.Serialize(ref fDynamicAlpha);

                float fMediumAlpha = mediumAlpha;
                stream.Serialize(ref fMediumAlpha);

                float fStaticAlpha = staticAlpha;
                stream.Serialize(ref fStaticAlpha);

                float fRotation = rotation;
                stream.Serialize(ref fRotation);

                float fRPM = rpm;
                stream.Serialize(ref fRPM);
            }
            else
            {
                // On reading, each Serialize call fills the local from the stream, and the local
                // is then copied into the property. Adding a value means inserting it at the same
                // position in both branches.
                float fDynamicAlpha = 0.0f;
                stream.Serialize(ref fDynamicAlpha);
                dynamicAlpha = fDynamicAlpha;

                float fMediumAlpha = 0.0f;
                stream.Serialize(ref fMediumAlpha);
                mediumAlpha = fMediumAlpha;

                float fStaticAlpha = 0.0f;
                stream.Serialize(ref fStaticAlpha);
                staticAlpha = fStaticAlpha;

                float fRotation = 0.0f;
                stream.Serialize(ref fRotation);
                rotation = fRotation;

                float fRPM = rpm;
                stream.Serialize(ref fRPM);
                rpm = fRPM;
            }
        }
        //------------------------------------------------
        public override void WriteNetworkData(weldetro.json.model_network_data data)
        {
            // Writes one rotor entry keyed by hashName. ReadNetworkData on the receiving side
            // matches entries by that key, so hashName must already be set by SetupHeli or
            // SetupMultiRotor.
            json.rotor_network_data rotorsNetworkData = new json.rotor_network_data();

            rotorsNetworkData.hashName = hashName;
            rotorsNetworkData.dynamicAlpha = dynamicAlpha;
            rotorsNetworkData.mediumAlpha = mediumAlpha;
            rotorsNetworkData.staticAlpha = staticAlpha;
            rotorsNetworkData.rotation = rotation;
            rotorsNetworkData.rpm = rpm;

            data.rotors.Add(rotorsNetworkData);
        }
        //------------------------------------------------
        public override void ReadNetworkData(weldetro.json.model_network_data data)
        {
            // Every entry whose hashName equals this rotor's is applied, so with duplicate entries
            // the last one wins. With no match, the current values stay untouched.
            foreach (json.rotor_network_data rotorNetworkData in data.rotors)
            {
                if (rotorNetworkData.hashName == hashName)
                {
                    dynamicAlpha = rotorNetworkData.dynamicAlpha;
                    mediumAlpha = rotorNetworkData.mediumAlpha;
                    staticAlpha = rotorNetworkData.staticAlpha;
                    rotation = rotorNetworkData.rotation;
                    rpm = rotorNetworkData.rpm;
                }
            }
        }
        //------------------------------------------------
        public override void SetupShadowCasting()
        {
            // Turns shadows off on each dynamic object's own renderer and on every renderer below
            // it. The root renderer also appears in the GetComponentsInChildren result, so it is
            // set twice. m_DynamicObjects must be non-null before this runs.
            for (int i = 0; i < m_DynamicObjects.Length; i++)
            {
                GameObject dynamicObject = m_DynamicObjects[i];
                if (dynamicObject)
                {
                    Renderer dynamicObjectRenderer = dynamicObject.GetComponent<Renderer>();
                    if (dynamicObjectRenderer)
                    {
                        dynamicObjectRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }

                    Renderer[] dynamicObjectRenderers = dynamicObject.GetComponentsInChildren<Renderer>();
                    foreach (Renderer dynamicObjectChildRenderer in dynamicObjectRenderers)
                    {
                        if (dynamicObjectChildRenderer)
                        {
                            dynamicObjectChildRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        }
                    }
                }
            }
        }
        //------------------------------------------------
        private void SetupStaticObjectMaterials(GameObject staticObject, bool cascade)
        {
            // Adds a RotorComponentStatic to the object and configures it only when none exists
            // yet; an existing component is left as it is. useSharedMaterial becomes true only
            // when the owner's combined mesh is visible and the object is one of the combined
            // model objects. Any exception is logged as its stack trace, and the remaining work
            // for this object stops.
            try
            {
                if (staticObject)
                {
                    RotorComponentStatic rotorComponentStatic = staticObject.GetComponent<RotorComponentStatic>();
                    if (!rotorComponentStatic)
                    {
                        rotorComponentStatic = staticObject.AddComponent<RotorComponentStatic>();
                        rotorComponentStatic.owner = this;

                        if (owner.combinedMeshVisible)
                        {
                            if (owner.combinedModelObjects.FindElement(staticObject))
                            {
                                rotorComponentStatic.useSharedMaterial = true;
                            }
                            else
                            {
                                rotorComponentStatic.useSharedMaterial = false;
                            }
                        }
                        else
                        {
                            rotorComponentStatic.useSharedMaterial = false;
                        }

                        rotorComponentStatic.Setup();
                    }
                    // With cascade set, every object returned by Util.GetAllChildren is processed
                    // with cascade false, so recursion goes no deeper than this one call.
                    if (cascade)
                    {
                        List<GameObject> allChildren =
                            Util.GetAllChildren(staticObject);
                        foreach (GameObject child in allChildren)
                        {
                            SetupStaticObjectMaterials(child, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
        //------------------------------------------------
        private void SetupFadedObjectMaterials(GameObject fadedObjectChild)
        {
            // Returns early for any object that is also a static object, so those keep the setup
            // from SetupStaticObjectMaterials. Unlike that method, it sets owner and calls Setup
            // again even when the component already exists.
            try
            {
                foreach (GameObject staticObjectChild in m_StaticObjects)
                {
                    if (staticObjectChild == fadedObjectChild)
                    {
                        return;
                    }
                }

                LODManager lodManager = LODManager.instance;
                {
                    RotorComponentStatic rotorComponentStatic = fadedObjectChild.GetComponent<RotorComponentStatic>();
                    if (!rotorComponentStatic)
                    {
                        rotorComponentStatic = fadedObjectChild.AddComponent<RotorComponentStatic>();
                    }
                    rotorComponentStatic.owner = this;

                    if (owner.combinedMeshVisible)
                    {
                        if (owner.combinedModelObjects.FindElement(fadedObjectChild))
                        {
                            rotorComponentStatic.useSharedMaterial = true;
                        }
                        else
                        {
                            rotorComponentStatic.useSharedMaterial = false;
                        }
                    }
                    else
                    {
                        rotorComponentStatic.useSharedMaterial = false;
                    }

                    rotorComponentStatic.Setup();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
        //------------------------------------------------
        public override void OnToggleMesh(bool isVisible)
        {
            // The isVisible flag is not read. The owner's current combined-mesh state, read inside
            // SetupMaterials, decides the shared-material choice.
            SetupMaterials();
        }
        //------------------------------------------------
        private void SetupMaterials()
        {
            // Skips the control-linkage object, then destroys and clears cached static materials
            // and reruns static material setup, including children, for each non-null static
            // object. For a flybar, each dynamic renderer gets the FlybarStandard material from
            // the flybar bundle. Assigning through .material gives that renderer its own instance
            // rather than changing the shared asset.
            if (name.Contains("MainRotorCtrls"))
            {
                return;
            }

            ApplicationManager applicationManager = ApplicationManager.instance;
            foreach (Material staticMaterial in m_StaticMaterials.Values)
            {
                Util.Destroy(staticMaterial);
            }
            m_StaticMaterials.Clear();
            foreach (GameObject staticObject in m_StaticObjects)
            {
                if (!staticObject)
                {
                    continue;
                }

                SetupStaticObjectMaterials(staticObject, true);
            }
            foreach (GameObject dynamicObject in m_DynamicObjects)
            {
                if (!dynamicObject)
                {
                    continue;
                }

                if (rotorType == ERotorType.EROTOR_TYPE_FLYBAR)
                {
                    LoadingManager loadingManager = LoadingManager.instance;
                    {
                        AssetBundle assetBundle = loadingManager.LoadComponentBundle("flybar");
                        {
                            Material material = assetBundle.LoadAsset<Material>("FlybarStandard");
                            Renderer dynamicRenderer = dynamicObject.GetComponent<Renderer>();
                            if (dynamicRenderer)
                            {
                                dynamicRenderer.material = material;
                            }
                        }

                        continue;
                    }
                }
                else
                {
                    Renderer dynamicRenderer = dynamicObject.GetComponent<Renderer>();
                    if (dynamicRenderer)
                    {
                        Material[] materials = dynamicRenderer.materials;
                    }
                }
            }
        }
        //------------------------------------------------
        public override void Init()
        {
            // Main and tail rotors find their blade graphics by a fixed child name
            // (RotatingGraphics or TailRotor) when unset, and record its local rotation. Shadows
            // are switched off before materials are set up. Any exception is logged and stops the
            // remaining steps.
            try
            {
                if (m_RotorType == ERotorType.EROTOR_TYPE_MAIN ||
                    m_RotorType == ERotorType.EROTOR_TYPE_TAIL)
                {
                    if (m_RotatingBladeGraphicsObject == null)
                    {
                        if (m_RotorType == ERotorType.EROTOR_TYPE_MAIN)
                        {
                            m_RotatingBladeGraphicsObject =
                                Util.FindChildByName(owner.gameObject, "RotatingGraphics");
                        }
                        else
                        {
                            m_RotatingBladeGraphicsObject =
                                Util.FindChildByName(owner.gameObject, "TailRotor");
                        }
                    }

                    if (m_RotatingBladeGraphicsObject)
                    {
                        m_AxisForRotatingBladeGraphics =
                            m_RotatingBladeGraphicsObject.transform.localRotation;
                    }
                }

                SetupShadowCasting();
                SetupMaterials();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        public override void Setup()
        {
            // Base setup runs first, and then the model type chooses the builder. Planes reach an
            // empty method, and model types not listed are left unbuilt.
            base.Setup();
            switch (owner.modelType)
            {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                    SetupHeli();
                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    SetupPlane();
                    break;
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    SetupMultiRotor();
                    break;
            }
        }
        //------------------------------------------------
        public override void Setup(Properties properties)
        {
            // Reads the scene node and config type, classifies the rotor and appends the node
            // names, then calls Setup() to build objects from them. When config_type is empty on a
            // plane or multi-rotor it defaults to prop. SetupDataFromProperties runs even when
            // properties is null; only the block below is skipped.
            try
            {
                SetupDataFromProperties(properties);
                if (properties != null)
                {
                    string sceneNode =
                        properties.GetPropertyValue("scenenode");
                    gameObjectName = sceneNode;

                    string componentType =
                        properties.GetPropertyValue("config_type");
                    if (string.IsNullOrEmpty(componentType))
                    {
                        if (owner.modelType == Model.ModelType.E_MODEL_TYPE_PLANE)
                        {
                            componentType = "prop";
                        }
                        else if (owner.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                        {
                            componentType = "prop";
                        }
                    }
                    // Order matters: a name containing MainRotorCtrls also contains MainRotor, so
                    // it is tested first. For example, the name MainRotorCtrls gives UNKNOWN,
                    // while MainRotor gives MAIN. Config type and name substring are each enough
                    // to match a branch.
                    if (componentType == "MainRotorCtrls" ||
                        name.Contains("MainRotorCtrls"))
                    {
                        rotorType = ERotorType.EROTOR_TYPE_UNKNOWN;
                    }
                    else if (componentType == "MainRotor" ||
                        name.Contains("MainRotor"))
                    {
                        rotorType = ERotorType.EROTOR_TYPE_MAIN;
                    }
                    else if (componentType == "TailRotor" ||
                        name.Contains("TailRotor"))
                    {
                        rotorType = ERotorType.EROTOR_TYPE_TAIL;
                    }
                    else if (componentType == "Flybar" ||
                        name.Contains("Flybar"))
                    {
                        rotorType = ERotorType.EROTOR_TYPE_FLYBAR;
                    }
                    else if (componentType == "Prop" ||
                        componentType.Contains("prop") ||
                        componentType.Contains("Prop"))
                    {
                        rotorType = ERotorType.EROTOR_TYPE_PROP;
                    }
                    else
                    {
                        rotorType = ERotorType.EROTOR_TYPE_UNKNOWN;
                    }

                    // STATIC
                    if (owner.modelType == Model.ModelType.E_MODEL_TYPE_PLANE ||
                        owner.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                    {
                        // A plane or multi-rotor records exactly one static node, even when the
                        // property is empty. A helicopter records bladenode0 and bladenode1 only
                        // when they are non-empty, plus each entry of the semicolon list. For
                        // example, "BladeA; BladeB" yields BladeA and BladeB after trimming.
                        string staticNode = properties.GetPropertyValue("staticnode");
                        m_StaticObjectReferences.Add(staticNode);
                    }
                    else
                    {
                        string bladeNode0 = properties.GetPropertyValue("bladenode0");
                        string bladeNode1 = properties.GetPropertyValue("bladenode1");
                        if (!string.IsNullOrEmpty(bladeNode0))
                        {
                            m_StaticObjectReferences.Add(bladeNode0);
                        }
                        if (!string.IsNullOrEmpty(bladeNode1))
                        {
                            m_StaticObjectReferences.Add(bladeNode1);
                        }

                        string bladeNodes = properties.GetPropertyValue("bladenodes");
                        if (!string.IsNullOrEmpty(bladeNodes))
                        {
                            string[] bladeNodeList = bladeNodes.Split(';');
                            foreach (string blade in bladeNodeList)
                            {
                                m_StaticObjectReferences.Add(blade.Trim());
                            }
                        }
                    }

                    // DYNAMIC
                    {
                        // One dynamic node is always appended, even when the property is missing.
                        // SetupHeli later guards the lookup with the reference count.
                        string dynamicNode = properties.GetPropertyValue("dynamicnode");
                        m_DynamicObjectReferences.Add(dynamicNode);
                    }
                }

                // Planes and multi-rotors always end up as PROP, whatever the classification above
                // chose, unless an exception is thrown first.
                if (owner.modelType == Model.ModelType.E_MODEL_TYPE_PLANE ||
                    owner.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    rotorType = ERotorType.EROTOR_TYPE_PROP;
                }

                // Runs last so that the references and rotor type gathered above are in place
                // before the objects are built.
                Setup();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        private void SetupHeli()
        {
            try
            {
                // hashName derives from the component name. It keys component-data lookups and
                // network entries, so every rotor on a model needs a distinct name.
                hashName = Util.hashInt(name);

                {
                    // Looked up by name once, then assigned to static blade and hub materials
                    // further down.
                    Shader standardShader = Shader.Find("Fireblade/Standard");

                    rotatingGraphicsObject =
                        Util.FindChildByName(owner.gameObject, gameObjectName);
                    if (rotatingGraphicsObject)
                    {
                        m_RotationAxis = rotatingGraphicsObject.transform.localRotation;
                    }

                    // The array is sized from the reference list only when it is missing or empty,
                    // so slots that were already serialized keep their objects and positions.
                    if (m_StaticObjects == null ||
                        m_StaticObjects.Length == 0)
                    {
                        m_StaticObjects = new GameObject[m_StaticObjectReferences.Count];
                    }

                    // setup object for blade
                    for (int i = 0; i < m_StaticObjects.Length; i++)
                    {
                        // Each slot has its own try/catch, so one failing lookup is logged and the
                        // loop continues with the next slot.
                        try
                        {
                            GameObject staticObject = m_StaticObjects[i];
                            if (!staticObject)
                            {
                                string staticObjectRef = m_StaticObjectReferences[i];
                                {
                                    string loadAssetName = staticObjectRef;
                                    {
                                        // Lookup tries the exact reference first, then the same
                                        // name with dots replaced by underscores. For example,
                                        // blade.001 is retried as blade_001.
                                        staticObject = Util.FindChildByName(owner.gameObject, loadAssetName);
                                        if (!staticObject)
                                        {
                                            loadAssetName = staticObjectRef.Replace('.', '_');
                                            staticObject = Util.FindChildByName(owner.gameObject, loadAssetName);
                                        }
                                        if (staticObject)
                                        {
                                            m_StaticObjects[i] = staticObject;
                                            staticObject.SetActive(true);
                                        }

                                        if (staticObject)
                                        {
                                            // The Selectable keeps the reference as configured,
                                            // dots included, not the underscored name that
                                            // matched.
                                            Selectable s = staticObject.GetComponent<Selectable>();
                                            if (s)
                                            {
                                                s.objectReference = staticObjectRef;
                                            }
                                        }
                                    }
                                }
                            }

                            if (staticObject)
                            {
                                staticObject.SetActive(true);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.StackTrace);
                        }
                    }

                    // Guarantees at least one dynamic slot. Slots beyond the dynamic reference
                    // count are only processed when they already hold an object.
                    if (m_DynamicObjects == null || m_DynamicObjects.Length == 0)
                    {
                        m_DynamicObjects =
                            new GameObject[1];
                    }

                    // setup object for motion blur
                    for (int i = 0; i < m_DynamicObjects.Length; i++)
                    {
                        try
                        {
                            GameObject dynamicObject = m_DynamicObjects[i];
                            if (!dynamicObject && i < m_DynamicObjectReferences.Count)
                            {
                                string dynamicObjectRefRaw = m_DynamicObjectReferences[i];

                                string loadAssetName = string.Empty;
                                if (!string.IsNullOrEmpty(dynamicObjectRefRaw))
                                {
                                    loadAssetName = dynamicObjectRefRaw;
                                }

                                dynamicObject = Util.FindChildByName(m_Owner.gameObject, loadAssetName);
                                if (!dynamicObject)
                                {
                                    loadAssetName = dynamicObjectRefRaw.Replace('.', '_');
                                    dynamicObject = Util.FindChildByName(m_Owner.gameObject, loadAssetName);
                                }
                                if (dynamicObject)
                                {
                                    m_DynamicObjects[i] = dynamicObject;
                                }
                            }
                            if (dynamicObject)
                            {
                                // Disc objects go on the RotorDisc layer, and selection is turned
                                // off so clicks select the blades rather than the disc.
                                dynamicObject.layer = LayerMask.NameToLayer("RotorDisc");
                                dynamicObject.SetActive(true);

                                Selectable s = dynamicObject.GetComponent<Selectable>();
                                if (s)
                                {
                                    s.selectionEnabled = false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.StackTrace);
                        }
                    }

                    // setup material for blade struct
                    for (int i = 0; i < m_StaticObjects.Length; i++)
                    {
                        GameObject staticObject = m_StaticObjects[i];
                        if (staticObject)
                        {
                            Renderer staticRenderer = staticObject.GetComponent<Renderer>();
                            if (staticRenderer)
                            {
                                for (int j = 0; j < staticRenderer.sharedMaterials.Length; j++)
                                {
                                    Material material = staticRenderer.sharedMaterials[j];
                                    if (material)
                                    {
                                        material.shader = standardShader;
                                    }
                                }
                            }
                        }
                    }

                    // Builds hub-part name patterns for indices 1 to 5. For a main rotor, index 1
                    // adds mainclip1, mainbladecarrier_1, mainbladecarrier.1, grip1 and the rest,
                    // giving 60 patterns in all. A tail rotor gives 45 patterns, a flybar only
                    // flybar, and props none.
                    List<string> staticObjectNameList =
                        new List<string>();

                    if (rotorType ==
                        ERotorType.EROTOR_TYPE_MAIN)
                    {
                        int max = 5;
                        for (int i = 1; i <= max; i++)
                        {
                            staticObjectNameList.Add(
                                string.Concat("mainclip", i));
                            staticObjectNameList.Add(
                                string.Concat("mainbladeclip", i));
                            staticObjectNameList.Add(
                                string.Concat("mainbladegrip", i));
                            staticObjectNameList.Add(
                                string.Concat("mainbladerotorclip", i));
                            staticObjectNameList.Add(
                                string.Concat("mainbladecarrier_", i));
                            staticObjectNameList.Add(
                                string.Concat("mainbladecarrier.", i));
                            staticObjectNameList.Add(
                                string.Concat("mainrotorclip", i));
                            staticObjectNameList.Add(
                                string.Concat("main_rot_hold_f", i));
                            staticObjectNameList.Add(
                                string.Concat("grip", i));
                            staticObjectNameList.Add(
                                string.Concat("mnbldrotorclip", i));
                            staticObjectNameList.Add(
                                string.Concat("mainblade_clip", i));
                            staticObjectNameList.Add(
                                string.Concat("mainblade.clip", i));
                        }
                    }
                    else if (rotorType ==
                        ERotorType.EROTOR_TYPE_TAIL)
                    {
                        int max = 5;
                        for (int i = 1; i <= max; i++)
                        {

                            staticObjectNameList.Add(
                                string.Concat("tailclip", i));
                            staticObjectNameList.Add(
                                string.Concat("tailbladeclip", i));
                            staticObjectNameList.Add(
                                string.Concat("tailbladeholder", i));
                            staticObjectNameList.Add(
                                string.Concat("tailbladeholder_f", i));
                            staticObjectNameList.Add(
                                string.Concat("tailrotorholder_f", i));
                            staticObjectNameList.Add(
                                string.Concat("TailGrip", i));
                            staticObjectNameList.Add(
                                string.Concat("tailgrip", i));
                            staticObjectNameList.Add(
                                string.Concat("tail_clip", i));
                            staticObjectNameList.Add(
                                string.Concat("tail.clip", i));
                        }
                    }
                    else if (rotorType ==
                        ERotorType.EROTOR_TYPE_FLYBAR)
                    {
                        staticObjectNameList.Add("flybar");
                    }

                    List<GameObject> fadedObjectList =
                        new List<GameObject>();
                    List<GameObject> rotorChildren =
                        Util.GetAllChildren(owner.gameObject);

                    // Scans every descendant of the model. A main rotor skips any name containing
                    // tail, because a generic pattern would otherwise claim tail parts. For
                    // example, tailgrip1 contains grip1.
                    foreach (GameObject treeChild in rotorChildren)
                    {
                        if (rotorType ==
                            ERotorType.EROTOR_TYPE_MAIN &&
                            treeChild.name.ToLower().Contains("tail"))
                        {
                            continue;
                        }

                        // An exact lowercase match is tried first, then Util.Contains against the
                        // whole pattern list.
                        if (staticObjectNameList.FindElement(
                            treeChild.name.ToLower()))
                        {
                            fadedObjectList.Add(treeChild);
                        }
                        else if (Util.Contains(treeChild.name.ToLower(),
                            staticObjectNameList.ToArray()))
                        {
                            fadedObjectList.Add(treeChild);
                        }
                    }
                    m_FadedObjects = new GameObject[fadedObjectList.Count];
                    for (int i = 0; i < m_FadedObjects.Length; i++)
                    {
                        m_FadedObjects[i] = fadedObjectList[i];
                    }

                    // Feeds the box check in UpdateLogic, which only runs for multi-rotor models.
                    for (int i = 0; i < m_StaticObjects.Length; i++)
                    {
                        GameObject staticObject = m_StaticObjects[i];
                        if (staticObject)
                        {
                            Renderer staticRenderer = staticObject.GetComponent<Renderer>();
                            if (staticRenderer)
                            {
                                m_HalfExtents = staticRenderer.bounds.extents;
                            }
                            Renderer[] staticRenderers = staticObject.GetComponentsInChildren<Renderer>();
                            foreach (Renderer r in staticRenderers)
                            {
                                m_HalfExtents = r.bounds.extents * 2.0f;
                            }
                        }
                    }

                    string combinedFolderName = owner.GetCombinedFolderName();

                    // Faded objects are handled only when the object itself has a MeshRenderer.
                    // The child list also contains that root renderer, so it is visited twice.
                    // Every shared material found gets the standard shader.
                    foreach (GameObject fadedObject in m_FadedObjects)
                    {
                        MeshRenderer[] meshRenderers = fadedObject.GetComponentsInChildren<MeshRenderer>();
                        MeshRenderer fadedObjectMeshRenderer = fadedObject.GetComponent<MeshRenderer>();
                        if (fadedObjectMeshRenderer)
                        {
                            List<MeshRenderer> allMeshRenderers = new List<MeshRenderer>();
                            allMeshRenderers.Add(fadedObjectMeshRenderer);
                            allMeshRenderers.AddRange(meshRenderers);
                            foreach (MeshRenderer meshRenderer in allMeshRenderers)
                            {
                                if (meshRenderer)
                                {
                                    Material[] familyMaterials = meshRenderer.sharedMaterials;
                                    foreach (Material m in familyMaterials)
                                    {
                                        m.shader = standardShader;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        private void SetupPlane()
        {
        }
        //------------------------------------------------
        private void SetupMultiRotor()
        {
            try
            {
                hashName = Util.hashInt(name);

                rotatingGraphicsObject =
                    Util.FindChildByName(owner.gameObject, gameObjectName);

                // With lodCount 0, both arrays hold a single slot, and the loop runs once with i =
                // 0, so name suffixes use j = 1.
                int lodCount = 0;
                if (m_StaticObjects == null || m_StaticObjects.Length != lodCount + 1)
                {
                    m_StaticObjects = new GameObject[lodCount + 1];
                }

                int max = lodCount + 1;
                for (int i = 0; i < max; i++)
                {
                    // setup object for blade
                    int index = i;
                    GameObject staticObject = m_StaticObjects[index];
                    if (!staticObject)
                    {
                        GameObject staticObjectChild = null;
                        // Exact component names pick fixed child names, each with an underscore
                        // variant. For example, TailRotor looks for TailBlade1, then TailBlade_1,
                        // and PropRotor looks for PropStatic, then PropStatic_1. Any other name
                        // containing Prop takes the first descendant of the rotating graphics
                        // whose name contains Prop.
                        if (name == "PropRotor")
                        {
                            int j = i + 1;
                            string objectName = string.Concat("PropStatic");
                            string objectName2 = string.Concat("PropStatic_", j);

                            staticObjectChild = Util.FindChildByName(owner.gameObject, objectName);
                            if (!staticObjectChild)
                            {
                                staticObjectChild = Util.FindChildByName(owner.gameObject, objectName2);
                            }
                        }
                        else if (name == "TailRotor")
                        {
                            int j = i + 1;
                            string objectName = string.Concat("TailBlade", j);
                            string objectName2 = string.Concat("TailBlade_", j);
                            staticObjectChild = Util.FindChildByName(owner.gameObject, objectName);
                            if (!staticObjectChild)
                            {
                                staticObjectChild = Util.FindChildByName(owner.gameObject, objectName2);
                            }
                        }
                        else if (name == "Flybar")
                        {
                            int j = i + 1;
                            string objectName = string.Concat("Paddle", j);
                            string objectName2 = string.Concat("Paddle_", j);
                            staticObjectChild = Util.FindChildByName(owner.gameObject, objectName);
                            if (!staticObjectChild)
                            {
                                staticObjectChild = Util.FindChildByName(owner.gameObject, objectName2);
                            }
                        }
                        else if (name.Contains("Prop"))
                        {
                            if (rotatingGraphicsObject != null)
                            {
                                List<GameObject> gcs = Util.GetAllChildren(rotatingGraphicsObject);
                                foreach (GameObject gc in gcs)
                                {
                                    if (gc.name.Contains("Prop"))
                                    {
                                        staticObjectChild = gc;
                                        break;
                                    }
                                }
                            }
                        }
                        m_StaticObjects[index] = staticObjectChild;
                    }

                    // The Selectable is tagged with the component's name and made unselectable,
                    // and the slot is activated.
                    if (m_StaticObjects[index])
                    {
                        Selectable s = m_StaticObjects[index].GetComponent<Selectable>();
                        if (s)
                        {
                            s.objectReference = name;
                            s.selectionEnabled = false;
                        }
                        m_StaticObjects[index].SetActive(true);
                    }
                }

                // Reallocated only when missing or empty. The lookup loop below covers max slots,
                // but the material loop after it covers the whole array.
                if (m_DynamicObjects == null || m_DynamicObjects.Length == 0)
                {
                    m_DynamicObjects = new GameObject[lodCount + 1];
                }

                for (int i = 0; i < max; i++)
                {
                    int index = i;
                    if (m_DynamicObjects[index])
                    {
                        m_DynamicObjects[index].
                            layer = LayerMask.NameToLayer("RotorDisc");
                    }

                    // setup object for motion blur
                    if (!m_DynamicObjects[index])
                    {
                        GameObject dynamicObjectChild = null;
                        // Disc objects are found by fixed names: PropDynamic, TailRotorAtSpeed or
                        // Cylinder. Other prop names take the first rotating-graphics descendant
                        // containing PropDynamic.
                        if (name == "PropRotor")
                        {
                            dynamicObjectChild = Util.FindChildByName(owner.gameObject, "PropDynamic");
                        }
                        else if (name == "TailRotor")
                        {
                            dynamicObjectChild = Util.FindChildByName(owner.gameObject, "TailRotorAtSpeed");
                        }
                        else if (name == "Flybar")
                        {
                            dynamicObjectChild = Util.FindChildByName(owner.gameObject, "Cylinder");
                        }
                        else if (name.Contains("Prop"))
                        {
                            if (rotatingGraphicsObject != null)
                            {
                                List<GameObject> gcs = Util.GetAllChildren(rotatingGraphicsObject);
                                foreach (GameObject gc in gcs)
                                {
                                    if (gc.name.Contains("PropDynamic"))
                                    {
                                        dynamicObjectChild = gc;
                                        break;
                                    }
                                }
                            }
                        }
                        m_DynamicObjects[index] = dynamicObjectChild;
                    }

                    if (m_DynamicObjects[index])
                    {
                        m_DynamicObjects[index].SetActive(true);
                    }
                }

                for (int i = 0; i < m_DynamicObjects.Length; i++)
                {
                    GameObject dynamicObject = m_DynamicObjects[i];
                    if (dynamicObject)
                    {
                        Renderer dynamicRenderer =
                            dynamicObject.GetComponent<Renderer>();
                        if (dynamicRenderer)
                        {
                            dynamicRenderer.shadowCastingMode =
                                UnityEngine.Rendering.ShadowCastingMode.Off;

                            // Copies the shared materials into a new array and sets the initial
                            // disc parameters only on materials that use the at-speed shader. It
                            // then assigns the array back, so the materials themselves stay
                            // shared.
                            Material[] materials =
                                new Material[dynamicRenderer.sharedMaterials.Length];
                            for (int j = 0; j < dynamicRenderer.sharedMaterials.Length; j++)
                            {
                                materials[j] = dynamicRenderer.sharedMaterials[j];
                            }

                            for (int j = 0; j < materials.Length; j++)
                            {
                                if (materials[j])
                                {
                                    if (materials[j].shader.name == rotorAtSpeedShaderName)
                                    {
                                        materials[j].SetFloat(
                                            dynamicRotorOpacityName, m_RotorOpacity);
                                        materials[j].SetFloat(
                                            dynamicSpecularStrengthName, m_SpecularStrength);
                                        materials[j].SetFloat(
                                            rotorMediumFadeName, m_MediumAlpha);
                                        materials[j].SetFloat(
                                            rotorFadeName, m_DynamicAlpha);
                                    }
                                    dynamicRenderer.sharedMaterials = materials;
                                }
                            }
                        }

                        Selectable s = dynamicObject.GetComponent<Selectable>();
                        if (s)
                        {
                            s.objectReference = dynamicObject.name;
                            s.selectionEnabled = false;
                        }
                    }
                }

                if (rotatingGraphicsObject)
                {
                    Selectable s = rotatingGraphicsObject.GetComponent<Selectable>();
                    if (s)
                    {
                        s.objectReference = rotatingGraphicsObject.name;
                        s.selectionEnabled = false;
                    }
                }

                // For multi-rotors, the half extents come straight from renderer bounds, ending
                // with the last renderer visited. UpdateLogic uses this box for crash detection.
                for (int i = 0; i < m_StaticObjects.Length; i++)
                {
                    GameObject staticObject = m_StaticObjects[i];
                    if (staticObject)
                    {
                        Renderer staticRenderer = staticObject.GetComponent<Renderer>();
                        m_HalfExtents = staticRenderer.bounds.extents;
                        Renderer[] staticRenderers = staticObject.GetComponentsInChildren<Renderer>();
                        foreach (Renderer r in staticRenderers)
                        {
                            m_HalfExtents = r.bounds.extents;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, so the exception message is not shown.
                Debug.LogError(e.StackTrace);
            }
        }
        //------------------------------------------------
        void UpdateNetworkAvatarAnimation(GameObject dynamicObject)
        {
            // The object's name hash chooses the motion. RotatingGraphics, TailRotor and
            // MainRotorAtSpeed replace only the Z Euler angle with -animationRotation converted to
            // degrees; for example, 1.5708 becomes -90. TailRotorAtSpeed is set to the fixed pose
            // (0, 270, 0) and never spins. Other names spin only on models that are neither
            // helicopters nor planes. Every branch requires an ApplicationManager instance.
            int hash = WeldetroStringUtil.Hash(dynamicObject.name);
            if(hash == RotatingGraphicsHash)
            {
                ApplicationManager instance = ApplicationManager.instance;
                if (instance)
                {
                    Quaternion q = dynamicObject.transform.localRotation;
                    float rad = -animationRotation;
                    Vector3 euler = q.eulerAngles;
                    euler.z = rad * Mathf.Rad2Deg;
                    q.eulerAngles = euler;
                    dynamicObject.transform.localRotation = q;
                }
            }
            else if(hash == TailRotorHash)
            {
                ApplicationManager instance = ApplicationManager.instance;
                if (instance)
                {
                    Quaternion q = dynamicObject.transform.localRotation;
                    float rad = -animationRotation;
                    Vector3 euler = q.eulerAngles;
                    euler.z = rad * Mathf.Rad2Deg;
                    q.eulerAngles = euler;
                    dynamicObject.transform.localRotation = q;
                }
            }
            else if (hash == MainRotorAtSpeedHash)
            {
                ApplicationManager instance = ApplicationManager.instance;
                if (instance)
                {
                    Quaternion q = dynamicObject.transform.localRotation;
                    float rad = -animationRotation;
                    Vector3 euler = q.eulerAngles;
                    euler.z = rad * Mathf.Rad2Deg;
                    q.eulerAngles = euler;
                    dynamicObject.transform.localRotation = q;
                }
            }
            else if (hash == TailRotorAtSpeedHash)
            {
                ApplicationManager instance = ApplicationManager.instance;
                if (instance)
                {
                    Quaternion q = dynamicObject.transform.localRotation;
                    Vector3 euler = q.eulerAngles;
                    euler.x = 0.0f;
                    euler.y = 270.0f;
                    euler.z = 0.0f;
                    q.eulerAngles = euler;
                    dynamicObject.transform.localRotation = q;
                }
            }
            else if(owner.modelType != Model.ModelType.E_MODEL_TYPE_HELICOPTER &&
                owner.modelType != Model.ModelType.E_MODEL_TYPE_PLANE)
            {
                ApplicationManager instance = ApplicationManager.instance;
                if (instance)
                {
                    Quaternion q = dynamicObject.transform.localRotation;
                    float rad = -animationRotation;
                    Vector3 euler = q.eulerAngles;
                    euler.z = rad * Mathf.Rad2Deg;
                    q.eulerAngles = euler;
                    dynamicObject.transform.localRotation = q;
                }
            }
        }
        //-----------------------------------------
        void UpdateNetworkAvatarAnimation()
        {
            // Objects in the arrays are posed with the current angle, then the angle advances by
            // rpm times the smoothed frame time, and the named main or tail blade object is posed
            // with the new angle. The accumulated angle is never wrapped here; eulerAngles accepts
            // any value.
            foreach (var staticObject in m_StaticObjects)
            {
                if (staticObject)
                {
                    UpdateNetworkAvatarAnimation(staticObject);
                }
            }

            foreach (var dynamicObject in m_DynamicObjects)
            {
                if (dynamicObject)
                {
                    UpdateNetworkAvatarAnimation(dynamicObject);
                }
            }

            animationRotation += rpm * Time.smoothDeltaTime;

            switch (rotorType)
            {
                case ERotorType.EROTOR_TYPE_MAIN:
                    {
                        // Searched by name on every call, and for a main rotor this is the same
                        // name Init uses for the blade graphics.
                        GameObject mainBladeRotation =
                            Util.FindChildByName(owner.gameObject, "RotatingGraphics");
                        if (mainBladeRotation)
                        {
                            UpdateNetworkAvatarAnimation(mainBladeRotation);
                        }
                    }
                    break;
                case ERotorType.EROTOR_TYPE_TAIL:
                    {
                        GameObject tailBladeRotation =
                            Util.FindChildByName(owner.gameObject, "TailRotor");
                        if (tailBladeRotation)
                        {
                            UpdateNetworkAvatarAnimation(tailBladeRotation);
                        }
                    }
                    break;
                case ERotorType.EROTOR_TYPE_FLYBAR:
                    break;
                case ERotorType.EROTOR_TYPE_PROP:
                    break;
            }
        }
        //------------------------------------------------
        void UpdateDynamicObjects()
        {
            // Writes RPM, opacity, specular strength and both fades into every shared material of
            // every dynamic renderer. A null array is allowed. Because the materials are shared,
            // the last rotor updated in a frame sets what every renderer using them shows.
            if (m_DynamicObjects != null)
            {
                for (int i = 0; i < m_DynamicObjects.Length; i++)
                {
                    GameObject dynamicObject = m_DynamicObjects[i];
                    if (dynamicObject)
                    {
                        Renderer dynamicRenderer = dynamicObject.GetComponent<Renderer>();
                        if (dynamicRenderer)
                        {
                            for (int j = 0; j < dynamicRenderer.sharedMaterials.Length; j++)
                            {
                                Material dynamicMaterial = dynamicRenderer.sharedMaterials[j];
                                if (dynamicMaterial)
                                {
                                    dynamicMaterial.SetFloat(rpmName, rpm);
                                    dynamicMaterial.SetFloat(dynamicRotorOpacityName, m_RotorOpacity);
                                    dynamicMaterial.SetFloat(dynamicSpecularStrengthName, m_SpecularStrength);
                                    dynamicMaterial.SetFloat(rotorMediumFadeName, m_MediumAlpha);
                                    dynamicMaterial.SetFloat(rotorFadeName, m_DynamicAlpha);
                                }
                            }
                        }
                    }
                }
            }
        }
        //------------------------------------------------
        private void WrapRotationAngle()
        {
            // Maps the angle into (-π, π] by whole turns. For example, 4.0 becomes 4.0 - 6.283 =
            // -2.283, and -π becomes π.
            while (rotation > Mathf.PI)
            {
                rotation -= 2.0f * Mathf.PI;
            }
            while (rotation <= -Mathf.PI)
            {
                rotation += 2.0f * Mathf.PI;
            }
        }
        //------------------------------------------------
        void UpdatePropertiesFromComponentData(ref WeldetroComponentData componentData)
        {
            // Rotation is the negated value4 and rpm is value5. With blur disabled, the fades are
            // fixed at static 1, medium 0 and dynamic 0 whatever the data holds.
            rotation = -componentData.value4;
            rpm = componentData.value5;
            if(ApplicationManager.instance.enableRotorDiscBlur)
            {
                m_StaticAlpha = componentData.value1;
                m_MediumAlpha = componentData.value2;
                m_DynamicAlpha = componentData.value3;
            }
            else
            {
                m_StaticAlpha = 1.0f;
                m_MediumAlpha = 0.0f;
                m_DynamicAlpha = 0.0f;
            }
            m_IsBroken = (componentData.iValue1 == 1);
        }
        //------------------------------------------------
        void UpdateSound()
        {
            // In a multiplayer room, a model owned elsewhere stops its sound and returns.
            // Otherwise, entering normal flight starts the emitter and applies the volume once at
            // start.
            ModelController modelController = owner.modelController;
            if (MultiplayerConnector.inRoom && !modelController.photonView.isMine)
            {
                if (soundEvent && soundEvent.IsPlaying())
                {
                    soundEvent.Stop();
                }
                return;
            }

            Model.ModelFlightStates modelFlightState = modelController.modelFlightState;
            if (modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
            {
                if (soundEvent && !soundEvent.IsPlaying())
                {
                    soundEvent.Play();
                    SetupVolume();
                }
            }

            if (soundEvent)
            {
                // This local rpm reads the component data and hides the rpm property, so m_RPM is
                // not used here.
                float rpm = componentData.rpm;
                float bladeAttack = componentData.value;
                float smooth = 0.015f;
                // The velocity starts at zero on every call and is shared by both SmoothDamp
                // calls. Each value therefore damps toward its target from rest with a 0.015 s
                // smoothing time and a 10000 maximum speed.
                float vel = 0.0f;
                soundRPM =
                    Mathf.SmoothDamp(soundRPM, rpm, ref vel,
                        smooth, 10000.0f, Time.smoothDeltaTime);
                soundBladeAttack =
                    Mathf.SmoothDamp(soundBladeAttack, bladeAttack, ref vel,
                        smooth, 10000.0f, Time.smoothDeltaTime);

                // Windows passes the blade attack unchanged, and macOS scales it by 0.3. Other
                // platforms set no parameters or velocity. Velocity is passed with Z negated.
                if (Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor)
                {
                    soundEvent.SetParameter(m_RpmParamName, soundRPM);
                    soundEvent.SetParameter(m_CollectiveParamName, soundBladeAttack);
                    soundEvent.velocity = new Vector3(componentData.vec1.x, componentData.vec1.y, -componentData.vec1.z);
                }
                else if (Application.platform == RuntimePlatform.OSXPlayer ||
                    Application.platform == RuntimePlatform.OSXEditor)
                {
                    soundEvent.SetParameter(m_RpmParamName, soundRPM);
                    soundEvent.SetParameter(m_CollectiveParamName, soundBladeAttack * 0.3f);
                    soundEvent.velocity = new Vector3(componentData.vec1.x, componentData.vec1.y, -componentData.vec1.z);
                }
            }
        }
        //------------------------------------------------
        public override void OnUpdate()
        {
            // Runs only in the flight or playback application state. Main and tail rotors refresh
            // component data and sound. Other rotors convert rotation from radians to degrees and
            // apply it about the forward axis in the rest frame; for example, -1.0 rad gives about
            // -57.3 degrees.
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT ||
                    applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK)
                {
                    if (rotorType == ERotorType.EROTOR_TYPE_MAIN ||
                        rotorType == ERotorType.EROTOR_TYPE_TAIL)
                    {
                        int hash = hashName;
                        UpdateComponentData(hash);
                        UpdateSound();
                    }
                    else
                    {
                        int hash = hashName;
                        UpdateComponentData(hash);
                        animationRotation = rotation * Mathf.Rad2Deg;
                        // After the wrap, the clamp keeps the angle inside [-360, 360] whatever
                        // Util.Wrap returns at the bounds.
                        animationRotation = Util.Wrap(animationRotation, -360.0f, 360.0f);
                        animationRotation = Mathf.Clamp(animationRotation, -360.0f, 360.0f);

                        Quaternion axisRot = Quaternion.AngleAxis(animationRotation, Vector3.forward);

                        if (m_RotatingGraphicsObject)
                        {
                            m_RotatingGraphicsObject.transform.localRotation = m_RotationAxis * axisRot;
                        }
                    }
                }
            }
        }

        //------------------------------------------------
        public void UpdateLogic()
        {
            // Crash detection runs only for the local owner, at least 3 seconds after reset, in
            // normal flight, on multi-rotor models. Each static object whose oriented box overlaps
            // the rotor collision mask sends one triggerCrash plugin event, so several overlapping
            // blades send several events in the same frame.
            ModelController modelController = owner.modelController;
            if (modelController && modelController.IsMine())
            {
                if (modelController.timeSinceReset > 3.0f &&
                    modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL &&
                    owner.GetModelType() == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    foreach (GameObject staticObject in m_StaticObjects)
                    {
                        if (staticObject)
                        {
                            Transform objectTransform = staticObject.transform;
                            if (Physics.CheckBox(objectTransform.position, m_HalfExtents,
                                objectTransform.rotation, owner.rotorCollisionMask))
                            {
                                ApplicationManager applicationManager = ApplicationManager.instance;
                                applicationManager.SendPluginEvent("triggerCrash", new PluginEvent());
                            }
                        }
                    }
                }
            }
        }
        //------------------------------------------------
        public override void Update()
        {
            // Logic runs first. A locally driven model then refreshes the values, and a network
            // avatar animates from synced values. Shader parameters are pushed at the end in every
            // case.
            UpdateLogic();

            if (!owner.isNetworkAvatar)
            {
                int hash = hashName;
                // A flybar reads the component data keyed by a main rotor's hash. If several main
                // rotors exist, the last one in owner.rotors wins.
                if (rotorType == ERotorType.EROTOR_TYPE_FLYBAR)
                {
                    foreach (var rotor in owner.rotors)
                    {
                        if (rotor.rotorType == RotorComponent.ERotorType.EROTOR_TYPE_MAIN)
                        {
                            hash = rotor.hashName;
                        }
                    }
                }
                if (UpdateComponentData(hash))
                {
                    // AI players fetch data but keep their current values. For others, a crashed
                    // flag zeroes all three fades after the data is applied, overriding the blur
                    // setting.
                    if (!m_Owner.isAiPlayer)
                    {
                        UpdatePropertiesFromComponentData(ref m_ComponentData);

                        if (componentData.isCrashed == 1)
                        {
                            m_StaticAlpha = 0.0f;
                            m_MediumAlpha = 0.0f;
                            m_DynamicAlpha = 0.0f;
                        }
                    }
                }
                else if (rotorType == ERotorType.EROTOR_TYPE_FLYBAR ||
                    rotorType == ERotorType.EROTOR_TYPE_UNKNOWN)
                {
                    RotorComponent mainRotor = m_Owner.mainRotor;
                    if (mainRotor != null)
                    {
                        m_StaticAlpha = mainRotor.staticAlpha;
                        m_MediumAlpha = mainRotor.mediumAlpha;
                        m_DynamicAlpha = mainRotor.dynamicAlpha;
                        rotation = mainRotor.rotation;
                        rpm = mainRotor.rpm;
                    }
                }
                else
                {
                    m_StaticAlpha = 1.0f;
                    m_MediumAlpha = 0.0f;
                    m_DynamicAlpha = 0.0f;
                }
            }
            else
            {
                UpdateNetworkAvatarAnimation();

                ApplicationManager applicationManager = ApplicationManager.instance;
                // Remote avatars are muted only in the workbench and unmuted everywhere else.
                if (applicationManager.IsInWorkbench())
                {
                    if (!owner.modelController.photonView.isMine)
                    {
                        if (soundEvent)
                        {
                            soundEvent.mute = true;
                        }
                    }
                }
                else
                {
                    if (soundEvent)
                    {
                        soundEvent.mute = false;
                    }
                }
            }
            UpdateDynamicObjects();
        }
        //------------------------------------------------
        public override void OnComponentChangeStart(weldetro.json.component_data componentData)
        {
        }
        //------------------------------------------------
        private void SetupSelectable()
        {
            // Each static object and all of its descendants are tagged with reference i. The
            // descendants also get this rotor's hash as owner. Their config id comes from the
            // static object's own Selectable, or else from the first static object whose id is not
            // -1, and stays -1 when none has one. The reference list must be at least as long as
            // the static array; otherwise an exception ends the loop.
            try
            {
                for (int i = 0; i < m_StaticObjects.Length; i++)
                {
                    GameObject staticObject = m_StaticObjects[i];
                    if (staticObject)
                    {
                        string staticObjectRef = m_StaticObjectReferences[i];
                        Selectable s = staticObject.GetComponent<Selectable>();
                        if (s)
                        {
                            s.objectReference = staticObjectRef;
                        }

                        List<GameObject> children = Util.GetAllChildren(staticObject);
                        foreach (GameObject child in children)
                        {
                            Selectable childS = child.GetComponent<Selectable>();
                            if (childS)
                            {
                                childS.objectReference = staticObjectRef;
                                childS.ownerId = hashName;
                                int configId = s ? s.componentConfigId : -1;
                                if(configId == -1)
                                {
                                    foreach (GameObject staticObject_ in m_StaticObjects)
                                    {
                                        Selectable selectable = staticObject_.GetComponent<Selectable>();
                                        if(selectable && selectable.componentConfigId != -1)
                                        {
                                            configId = selectable.componentConfigId;
                                            break;
                                        }
                                    }
                                }
                                childS.componentConfigId = configId;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        public override void OnComponentChange(weldetro.json.component_data componentData)
        {
            // Selection data is refreshed before materials; the passed component data is not read.
            try
            {
                SetupSelectable();
                SetupMaterials();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        public override void OnDestroy()
        {
            try
            {
                // Base cleanup runs first, then the emitter is stopped, so sound does not outlive
                // the component.
                base.OnDestroy();
                if (soundEvent)
                {
                    soundEvent.Stop();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        public override void SetComponentDataFromSetupData(int configId, string path, bool bSaveSetup)
        {
            // After the owner applies its defaults, every descendant of every static object gets a
            // RotorComponentStatic with this rotor as owner. Setup is rerun even on components
            // that already existed.
            m_Owner.SetDefaultComponentDataFromSetupData(configId, path, bSaveSetup);

            foreach (GameObject staticObject in m_StaticObjects)
            {
                List<GameObject> children = Util.GetAllChildren(staticObject);
                foreach (GameObject child in children)
                {
                    RotorComponentStatic c = child.GetComponent<RotorComponentStatic>();
                    if (!c)
                    {
                        c = child.AddComponent<RotorComponentStatic>();
                    }
                    c.owner = this;
                    c.Setup();
                }
            }
        }
        //------------------------------------------------
        void SetupFoilData()
        {
            // Copies the foil file from the data folder under streaming assets to MainFoil.dat or
            // TailFoil.dat in the flight data path. In the editor, the target is a path relative
            // to the working directory. WriteAllBytes overwrites any existing file. Other rotor
            // types copy nothing, and a missing source file is logged.
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (rotorType ==
                    ERotorType.EROTOR_TYPE_MAIN)
                {
                    string sourcePath =
                        Application.streamingAssetsPath + "/data/" + foilDat;
                    string destPath =
                        applicationManager.pathData.flightDataPath + "/" + "MainFoil.dat";
                    if (Application.isEditor)
                    {
                        destPath = "./Bin/Data/MainFoil.dat";
                    }

                    byte[] sourceBytes =
                        System.IO.File.ReadAllBytes(sourcePath);
                    System.IO.File.WriteAllBytes(destPath, sourceBytes);
                }
                else if (rotorType ==
                    ERotorType.EROTOR_TYPE_TAIL)
                {
                    string sourcePath =
                        Application.streamingAssetsPath + "/data/" + foilDat;
                    string destPath =
                        applicationManager.pathData.flightDataPath + "/" + "TailFoil.dat";
                    if (Application.isEditor)
                    {
                        destPath = "./Bin/Data/TailFoil.dat";
                    }

                    byte[] sourceBytes =
                        System.IO.File.ReadAllBytes(sourcePath);
                    System.IO.File.WriteAllBytes(destPath, sourceBytes);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        //------------------------------------------------
        public override void SetComponentData(weldetro.json.component_data componentData)
        {
            // Applies new component data: it loads the bundle, copies the properties, swaps blade
            // graphics and rebuilds their materials. For main and tail rotors, and for plane
            // props, it replaces the disc with a scaled at-speed prefab, then assigns high-speed
            // materials. Selection references and mipmap bias follow. The finally block reapplies
            // shadows and selectables even after an exception.
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                LoadingManager loadingManager = LoadingManager.instance;
                AssetBundle componentAssetBundle =
                    loadingManager.LoadComponentBundle(Model.GetBundleType(componentData));

                Properties properties = new Properties();

                foreach (json.Property prop in componentData.properties.properties)
                {
                    properties.SetPropertyValue(prop.name, prop.value);
                }

                {
                    string material = properties.GetPropertyValue("HighSpeedMaterial");
                    // A missing HighSpeedMaterial property throws here, which skips all object
                    // updates; the finally block still runs.
                    material = material.Trim();

                    {
                        string materialPath = "Materials/mainblades/";
                        if (rotorType == ERotorType.EROTOR_TYPE_TAIL)
                        {
                            materialPath = "Materials/tailblades/";
                        }

                        for (int i = 0; i < m_StaticObjects.Length; i++)
                        {
                            GameObject staticObject = m_StaticObjects[i];
                            {
                                // SwapGraphics is called for each static slot with the prefab, and
                                // materials are then set up on the object held in the slot,
                                // cascading to its children.
                                GameObject staticObject2 =
                                    SwapGraphics(staticObject, componentData.prefab, componentData);
                            }
                            SetupStaticObjectMaterials(staticObject, true);
                        }

                        if (m_DynamicObjects != null)
                        {
                            for (int i = 0; i < m_DynamicObjects.Length; i++)
                            {
                                GameObject dynamicObject = m_DynamicObjects[i];
                                if (dynamicObject)
                                {
                                    if (rotorType == ERotorType.EROTOR_TYPE_FLYBAR)
                                    {
                                        // The flybar material is loaded from the components_flybar
                                        // bundle and assigned as a shared material.
                                        AssetBundle componentBundle =
                                            loadingManager.LoadComponentBundle(
                                                "components_flybar");
                                        if (componentBundle)
                                        {
                                            Material mat =
                                                componentBundle.LoadAsset<Material>("FlybarStandard");
                                            if (mat)
                                            {
                                                Renderer flybarRenderer =
                                                    dynamicObject.GetComponent<Renderer>();
                                                if (flybarRenderer)
                                                {
                                                    flybarRenderer.sharedMaterial = mat;
                                                }
                                            }
                                        }
                                    }

                                    // scale at speed

                                    {
                                        string loadAssetName = string.Empty;
                                        float length = 1.0f;
                                        float bolt = 1.0f;
                                        // Helicopter main and tail rotors scale the disc to 2 ×
                                        // (blade length + hub bolt radius), read with invariant
                                        // culture, with each value defaulting to 1. For example,
                                        // length 0.6 and bolt 0.05 give a uniform scale of 1.3.
                                        if (rotorType == ERotorType.EROTOR_TYPE_TAIL ||
                                            rotorType == ERotorType.EROTOR_TYPE_MAIN)
                                        {
                                            if (owner.modelType ==
                                                Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                                            {
                                                {
                                                    loadAssetName = "prefabs/MainRotorAtSpeed";
                                                    length = 1.0f;
                                                    bolt = 1.0f;

                                                    if (rotorType == ERotorType.EROTOR_TYPE_TAIL)
                                                    {
                                                        loadAssetName = "prefabs/TailRotorAtSpeed";
                                                        if (properties.HasPropertyValue("FlEqTailBladeLength"))
                                                        {
                                                            length = float.Parse(properties.GetPropertyValue("FlEqTailBladeLength"), CultureInfo.InvariantCulture);
                                                        }
                                                        if (properties.HasPropertyValue("FlEqTailHubBoltRadius"))
                                                        {
                                                            bolt = float.Parse(properties.GetPropertyValue("FlEqTailHubBoltRadius"), CultureInfo.InvariantCulture);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        loadAssetName = "prefabs/MainRotorAtSpeed";
                                                        if (properties.HasPropertyValue("FlEqMainBladeLength"))
                                                        {
                                                            length = float.Parse(properties.GetPropertyValue("FlEqMainBladeLength"), CultureInfo.InvariantCulture);
                                                        }
                                                        if (properties.HasPropertyValue("FlEqRotorHeadBoltRadius"))
                                                        {
                                                            bolt = float.Parse(properties.GetPropertyValue("FlEqRotorHeadBoltRadius"), CultureInfo.InvariantCulture);
                                                        }
                                                    }
                                                }

                                                // original dynamic
                                                {
                                                    GameObject loadedAsset =
                                                        Resources.Load<GameObject>(loadAssetName);
                                                    // The exact resource path is tried first, then its
                                                    // lowercase form.
                                                    if (loadedAsset == null)
                                                    {
                                                        loadedAsset =
                                                            Resources.Load<GameObject>(loadAssetName.ToLower());
                                                    }
                                                    if (loadedAsset)
                                                    {
                                                        // The old disc loses its mesh components and
                                                        // children. Children are unparented first so they
                                                        // leave the hierarchy right away, even if
                                                        // destruction completes later.
                                                        MeshFilter meshFilter = dynamicObject.GetComponent<MeshFilter>();
                                                        if (meshFilter)
                                                        {
                                                            Util.Destroy(meshFilter);
                                                        }

                                                        MeshRenderer meshRenderer = dynamicObject.GetComponent<MeshRenderer>();
                                                        if (meshRenderer)
                                                        {
                                                            Destroy(meshRenderer);
                                                        }

                                                        foreach (Transform child in dynamicObject.transform)
                                                        {
                                                            child.gameObject.transform.
                                                                SetParent(null, false);
                                                            Util.Destroy(child.gameObject);
                                                        }

                                                        // The prefab instance copies the old disc's world
                                                        // pose and layer. If the disc has a parent, the
                                                        // instance moves under it, takes the disc's array
                                                        // slot and the local variable, and the old disc is
                                                        // destroyed. Without a parent, the instance stays as
                                                        // a child of the old disc.
                                                        GameObject loadedAssetInstance =
                                                            GameObject.Instantiate(loadedAsset);
                                                        loadedAssetInstance.transform.
                                                            SetParent(dynamicObject.transform, false);
                                                        loadedAssetInstance.transform.position =
                                                            dynamicObject.transform.position;
                                                        loadedAssetInstance.transform.rotation =
                                                        dynamicObject.transform.rotation;
                                                        loadedAssetInstance.layer = dynamicObject.layer;

                                                        if (dynamicObject.transform.parent)
                                                        {
                                                            GameObject parentObject =
                                                                dynamicObject.transform.parent.gameObject;
                                                            loadedAssetInstance.transform.
                                                                SetParent(parentObject.transform, false);

                                                            m_DynamicObjects[i] = loadedAssetInstance;
                                                            Util.Destroy(dynamicObject);

                                                            dynamicObject = loadedAssetInstance;
                                                        }

                                                        // Both values are read as radii, so their sum
                                                        // doubled is used as the diameter.
                                                        float diameter = bolt + length;

                                                        diameter *= 2.0f;

                                                        Vector3 scale =
                                                            new Vector3(diameter, diameter, diameter);
                                                        loadedAssetInstance.transform.
                                                            localScale = scale;
                                                    }
                                                }
                                            }
                                        }
                                        else if (rotorType == ERotorType.EROTOR_TYPE_PROP &&
                                            owner.modelType == Model.ModelType.E_MODEL_TYPE_PLANE)
                                        {
                                            // Plane props read the diameter in inches, halve it
                                            // and convert it to metres. For example, 10 gives
                                            // 0.127, so the scale is 0.254. Without the property,
                                            // length2 stays 1 and the scale is 2.
                                            loadAssetName = "prefabs/PropAtSpeed";
                                            float length2 = 1.0f;
                                            if (properties.HasPropertyValue("FlEqPropDiameter"))
                                            {
                                                length2 = float.Parse(properties.GetPropertyValue("FlEqPropDiameter"), CultureInfo.InvariantCulture);
                                                length2 /= 2.0f;
                                                length2 *= 0.0254f;
                                            }

                                            // original dynamic
                                            {
                                                GameObject loadedAsset =
                                                    Resources.Load<GameObject>(loadAssetName);
                                                if (loadedAsset == null)
                                                {
                                                    loadedAsset =
                                                        Resources.Load<GameObject>(loadAssetName.ToLower());
                                                }
                                                if (loadedAsset)
                                                {
                                                    MeshFilter meshFilter = dynamicObject.GetComponent<MeshFilter>();
                                                    if (meshFilter)
                                                    {
                                                        Util.Destroy(meshFilter);
                                                    }

                                                    MeshRenderer meshRenderer = dynamicObject.GetComponent<MeshRenderer>();
                                                    if (meshRenderer)
                                                    {
                                                        Destroy(meshRenderer);
                                                    }

                                                    foreach (Transform child in dynamicObject.transform)
                                                    {
                                                        child.gameObject.transform.
                                                            SetParent(null, false);
                                                        Util.Destroy(child.gameObject);
                                                    }

                                                    GameObject loadedAssetInstance =
                                                        GameObject.Instantiate(loadedAsset);
                                                    loadedAssetInstance.transform.
                                                        SetParent(dynamicObject.transform, false);
                                                    loadedAssetInstance.transform.position =
                                                        dynamicObject.transform.position;
                                                    loadedAssetInstance.transform.rotation =
                                                    dynamicObject.transform.rotation;
                                                    loadedAssetInstance.layer = dynamicObject.layer;

                                                    if (dynamicObject.transform.parent)
                                                    {
                                                        GameObject parentObject =
                                                            dynamicObject.transform.parent.gameObject;
                                                        loadedAssetInstance.transform.
                                                            SetParent(parentObject.transform, false);

                                                        m_DynamicObjects[i] = loadedAssetInstance;
                                                        Util.Destroy(dynamicObject);

                                                        dynamicObject = loadedAssetInstance;
                                                    }

                                                    float diameter = length2 * 2.0f;

                                                    Vector3 scale = new Vector3(diameter, diameter, diameter);
                                                    loadedAssetInstance.transform.localScale = scale;
                                                }
                                            }

                                        }
                                    }

                                    // Slot 1 loads the material name with 2 appended, and every
                                    // other slot loads the plain name. For example, Blur gives
                                    // Blur, Blur2, Blur for three slots. A missing or unnamed
                                    // asset keeps the renderer's existing material. After a swap,
                                    // this reads the renderer on the new instance.
                                    Renderer dynamicRenderer =
                                        dynamicObject.GetComponent<Renderer>();
                                    if (dynamicRenderer)
                                    {
                                        Material[] materials =
                                            new Material[dynamicRenderer.sharedMaterials.Length];
                                        for (int j = 0; j < dynamicRenderer.sharedMaterials.Length; j++)
                                        {
                                            string assetName = j == 1 ? material + "2" : material;
                                            if (!string.IsNullOrEmpty(assetName))
                                            {
                                                Material asset =
                                                    componentAssetBundle.LoadAsset<Material>(assetName);
                                                if (asset)
                                                {
                                                    materials[j] = asset;
                                                }
                                                else
                                                {
                                                    materials[j] = dynamicRenderer.sharedMaterials[j];
                                                }
                                            }
                                            else
                                            {
                                                materials[j] = dynamicRenderer.sharedMaterials[j];
                                            }
                                        }
                                        dynamicRenderer.sharedMaterials = materials;
                                    }
                                }
                            }
                        }

                        {
                            // Nodes listed in the rotor data get their Selectable tagged with the
                            // configured name, with an underscore-for-dot fallback lookup as in
                            // setup.
                            foreach (string staticNode in componentData.rotorData.staticNodes)
                            {
                                Model model = m_Owner;
                                if (model)
                                {
                                    GameObject instance = Util.FindChildByName(model.gameObject, staticNode);
                                    if (instance == null)
                                    {
                                        string staticNodeChanged = staticNode.Replace('.', '_');
                                        instance = Util.FindChildByName(model.gameObject, staticNodeChanged);
                                    }
                                    if (instance)
                                    {
                                        Selectable s = instance.GetComponent<Selectable>();
                                        if (s)
                                        {
                                            s.objectReference = staticNode;
                                        }
                                    }
                                }
                            }
                        }

                        // setup mipmap
                        foreach (GameObject staticObjectChild in m_StaticObjects)
                        {
                            SetupMipmapBias(staticObjectChild);
                        }

                        foreach (GameObject dynamicObjectChild in m_DynamicObjects)
                        {
                            SetupMipmapBias(dynamicObjectChild);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Runs whether or not the block above failed, so shadows and selection tags always
                // follow the current arrays.
                SetupShadowCasting();
                SetupSelectable();
            }
        }
        //------------------------------------------------
        public override void OnReset()
        {
            // A reset reapplies shadow settings and materials without rebuilding the object
            // arrays.
            SetupShadowCasting();
            SetupMaterials();
        }
        //------------------------------------------------
        public override void OnEnterModelState(Model.ModelStates state)
        {
            switch (state)
            {
                case Model.ModelStates.MODEL_STATE_FLIGHT:
                    {
                        // Entering flight loads the sound event, which needs the config id and
                        // emitter set up earlier.
                        SetupSoundEvent();
                    }
                    break;
            }
        }
        //------------------------------------------------
        public override void OnLeaveModelState(Model.ModelStates state)
        {
        }
        //------------------------------------------------
        public override void OnEnterWorkbenchState(Model.ModelWorkbenchStates state)
        {
            switch (state)
            {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    {
                        // The normal workbench state resets the avatar spin angle and stops sound,
                        // but the stop happens only when the owner has sound enabled.
                        animationRotation = 0.0f;

                        if (owner.IsSoundEnabled())
                        {
                            if (soundEvent)
                            {
                                soundEvent.Stop();
                            }
                        }
                    }
                    break;
            }
        }
        //------------------------------------------------
        public override void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state)
        {
            switch (state)
            {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    {
                    }
                    break;
            }
        }
        //------------------------------------------------
        public override void OnEnterFlightState(Model.ModelFlightStates state)
        {
            switch (state)
            {
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                    {
                        // Entering normal flight turns shadows off again and starts sound when
                        // enabled; a crash stops sound when enabled.
                        SetupShadowCasting();

                        if (owner.IsSoundEnabled())
                        {
                            if (soundEvent)
                            {
                                soundEvent.Play();
                            }
                        }
                    }
                    break;
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH:
                    {
                        if (owner.IsSoundEnabled())
                        {
                            if (soundEvent)
                            {
                                soundEvent.Stop();
                            }
                        }
                    }
                    break;
            }
        }
        //------------------------------------------------
        public override void OnLeaveFlightState(Model.ModelFlightStates state)
        {
            switch (state)
            {
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                    {
                        // Leaving normal flight always stops the emitter, whether or not sound is
                        // enabled.
                        if (soundEvent)
                        {
                            soundEvent.Stop();
                        }
                    }
                    break;
            }
        }
        //------------------------------------------------
        public override GameObject GetGameObject()
        {
            return m_RotatingGraphicsObject;
        }
        //------------------------------------------------
        public override GameObject[] GetGameObjects()
        {
            // Collects every object this rotor manages, null entries included. All three arrays
            // must be non-null, or AddRange throws.
            List<GameObject> gameObjects = new List<GameObject>();
            gameObjects.Add(m_RotatingGraphicsObject);
            gameObjects.Add(m_RotatingBladeGraphicsObject);
            gameObjects.AddRange(m_StaticObjects);
            gameObjects.AddRange(m_DynamicObjects);
            gameObjects.AddRange(m_FadedObjects);
            return gameObjects.ToArray();
        }
        //------------------------------------------------
        public override Selectable GetSelectable()
        {
            // Returns the first Selectable found on a static object. Exceptions are logged and
            // yield null.
            try
            {
                foreach (GameObject staticObject in m_StaticObjects)
                {
                    Selectable s = staticObject.GetComponent<Selectable>();
                    if (s)
                    {
                        return s;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
        //------------------------------------------------
        public override Selectable[] GetSelectables()
        {
            try
            {
                // Null slots are skipped; on an exception the result is an empty array.
                List<Selectable> selectables = new List<Selectable>();
                foreach (GameObject staticObject in m_StaticObjects)
                {
                    if (staticObject)
                    {
                        Selectable s = staticObject.GetComponent<Selectable>();
                        if (s)
                        {
                            selectables.Add(s);
                        }
                    }
                }
                return selectables.ToArray();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return new Selectable[] { };
        }
        //------------------------------------------------
        void SetupSoundEvent()
        {
            // Only local models with an emitter that has not loaded yet get an event. The default
            // is the main-rotor event. Helicopters choose main or tail by type, and other model
            // types keep the main default.
            if (!owner.isNetworkAvatar)
            {
                WeldetroSoundEmitter studioEventEmitter = soundEvent;
                if (studioEventEmitter && !studioEventEmitter.IsLoaded())
                {
                    string soundFile = string.Empty;

                    string prefabFile =
                        "event:/Helicopter/Rotors/700/MainRotor/MainRotor";
                    if (owner.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                    {
                        if (rotorType == ERotorType.EROTOR_TYPE_MAIN)
                        {
                            prefabFile = "event:/Helicopter/Rotors/700/MainRotor/MainRotor";
                        }
                        else
                        {
                            prefabFile = "event:/Helicopter/Rotors/700/TailRotor/TailRotor";
                        }
                    }

                    {
                        // The sound file comes from the SoundFile attribute for this config id,
                        // falling back to sound_file. In each query, the last non-empty row wins.
                        string queryStr = "select * from refdb.object_attributes where name = 'SoundFile' and object_id = " + configId;
                        json.query qresult = PluginManager.ExecuteQueryEditorRefDB(queryStr);
                        foreach (json.rows r in qresult.rows)
                        {
                            string value = Util.GetFieldValue(r, "value");
                            if (!string.IsNullOrEmpty(value))
                            {
                                soundFile = value;
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(soundFile))
                    {
                        string queryStr = "select * from object_attributes where name = 'sound_file' and object_id = " + configId;
                        json.query qresult = PluginManager.ExecuteQueryEditorRefDB(queryStr);
                        foreach (json.rows r in qresult.rows)
                        {
                            string value = Util.GetFieldValue(r, "value");
                            if (!string.IsNullOrEmpty(value))
                            {
                                soundFile = value;
                            }
                        }
                    }
                    {
                        // Single quotes in the file name are doubled so the name stays inside the
                        // SQL string literal. When a mapping row has a prefab, it replaces the
                        // default event path, and the emitter is then prepared with that event.
                        string queryStr = "select * from refdb.resourcemap where name = '" + soundFile.Replace("'", "''") + "'";
                        json.query qresult = PluginManager.ExecuteQueryEditorRefDB(queryStr);
                        foreach (json.rows r in qresult.rows)
                        {
                            string value = Util.GetFieldValue(r, "prefab");
                            if (!string.IsNullOrEmpty(value))
                            {
                                prefabFile = value;
                            }
                        }

                        studioEventEmitter.Event = prefabFile;
                        soundEvent.SetupData();
                    }
                }
            }
        }
        //------------------------------------------------
        void SetupSoundEventEditor()
        {
            // Same lookup as SetupSoundEvent, but it runs for any rotor with an emitter, queries
            // unqualified table names and only sets the event path without preparing data.
            WeldetroSoundEmitter studioEventEmitter = soundEvent;
            if (studioEventEmitter)
            {
                string soundFile = string.Empty;

                string prefabFile = 
                    "event:/Helicopter/Rotors/700/MainRotor/MainRotor";
                if (owner.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                {
                    if (rotorType == ERotorType.EROTOR_TYPE_MAIN)
                    {
                        prefabFile = "event:/Helicopter/Rotors/700/MainRotor/MainRotor";
                    }
                    else
                    {
                        prefabFile = "event:/Helicopter/Rotors/700/TailRotor/TailRotor";
                    }
                }

                {
                    string queryStr = "select * from object_attributes where name = 'SoundFile' and object_id = " + configId;
                    json.query qresult = PluginManager.ExecuteQueryEditorRefDB(queryStr);
                    foreach (json.rows r in qresult.rows)
                    {
                        string value = Util.GetFieldValue(r, "value");
                        if(!string.IsNullOrEmpty(value))
                        {
                            soundFile = value;
                        }
                    }
                }
                if(string.IsNullOrEmpty(soundFile))
                {
                    string queryStr = "select * from object_attributes where name = 'sound_file' and object_id = " + configId;
                    json.query qresult = PluginManager.ExecuteQueryEditorRefDB(queryStr);
                    foreach (json.rows r in qresult.rows)
                    {
                        string value = Util.GetFieldValue(r, "value");
                        if (!string.IsNullOrEmpty(value))
                        {
                            soundFile = value;
                        }
                    }
                }
                {
                    string queryStr = "select * from resourcemap where name = '" + soundFile.Replace("'", "''") + "'";
                    json.query qresult = PluginManager.ExecuteQueryEditorRefDB(queryStr);
                    foreach (json.rows r in qresult.rows)
                    {
                        string value = Util.GetFieldValue(r, "prefab");
                        if (!string.IsNullOrEmpty(value))
                        {
                            prefabFile = value;
                        }
                    }
                }
                studioEventEmitter.Event = prefabFile;
            }
        }
        //------------------------------------------------
        public override void SetupSound()
        {
            // Multi-rotors remove both emitter kinds, leaving soundEvent null so every sound call
            // becomes a no-op. Other models replace a studio emitter on the rotating graphics with
            // the component's own emitter and set its event. The emitter stops when its object is
            // destroyed. Without rotating graphics, soundEvent is left unchanged.
            if(owner.modelType ==
                Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
            {
                if (soundEvent)
                {
                    Util.Destroy(soundEvent);
                    soundEvent = null;
                }

                if (rotatingGraphicsObject)
                {
                    FMODUnity.StudioEventEmitter s =
                        rotatingGraphicsObject.GetComponent<FMODUnity.StudioEventEmitter>();
                    if (s)
                    {
                        Util.Destroy(s);
                    }
                }
            }
            else if (rotatingGraphicsObject)
            {
                FMODUnity.StudioEventEmitter s =
                    rotatingGraphicsObject.GetComponent<FMODUnity.StudioEventEmitter>();
                if (s)
                {
                    Util.Destroy(s);
                }

                WeldetroSoundEmitter studioEventEmitter =
                    rotatingGraphicsObject.GetComponent<WeldetroSoundEmitter>();
                if (!studioEventEmitter)
                {
                    studioEventEmitter =
                        rotatingGraphicsObject.AddComponent<WeldetroSoundEmitter>();
                }
                if (studioEventEmitter)
                {
                    SetupSoundEventEditor();
                    studioEventEmitter.StopEvent = FMODUnity.EmitterGameEvent.ObjectDestroy;
                    soundEvent = studioEventEmitter;
                }
            }
        }
        //------------------------------------------------
        public override void OnEnterFullscreenMenu()
        {
        }
        //------------------------------------------------
        public override void SceneWasLoaded(UnityEngine.SceneManagement.Scene scene,
            UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            // Loading or unloading a scene stops the rotor sound, so it does not carry over.
            if (soundEvent)
            {
                soundEvent.Stop();
            }
        }
        //------------------------------------------------
        public override void SceneUnloaded(UnityEngine.SceneManagement.Scene scene)
        {
            if (soundEvent)
            {
                soundEvent.Stop();
            }
        }
        //------------------------------------------------
        public override void SetupVolume()
        {
            // Tail rotors use the tail volume setting, and main and all other rotor types use the
            // main volume setting.
            SettingsManager settingsManager = SettingsManager.instance;
            {
                switch (rotorType)
                {
                    case ERotorType.EROTOR_TYPE_MAIN:
                        {
                            if (soundEvent)
                            {
                                soundEvent.volume = settingsManager.mainRotorVolume;
                            }
                        }
                        break;
                    case ERotorType.EROTOR_TYPE_TAIL:
                        {
                            if (soundEvent)
                            {
                                soundEvent.volume = settingsManager.tailRotorVolume;
                            }
                        }
                        break;
                    default:
                        {
                            if (soundEvent)
                            {
                                soundEvent.volume = settingsManager.mainRotorVolume;
                            }
                        }
                        break;
                }
            }
        }
        //------------------------------------------------
        public override void SetupComponentNetworkDefaults()
        {
            // After the base defaults, dynamic disc renderers are hidden. Their materials still
            // get parameters in UpdateDynamicObjects.
            base.SetupComponentNetworkDefaults();
            foreach (GameObject dynamicObject in m_DynamicObjects)
            {
                if (dynamicObject)
                {
                    Renderer dynamicObjectRenderer =
                        dynamicObject.GetComponent<Renderer>();
                    if (dynamicObjectRenderer)
                    {
                        dynamicObjectRenderer.enabled = false;
                    }
                }
            }
        }
    }
}
