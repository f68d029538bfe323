/*
 * Drives a pitch gauge display on a model. On each frame in the work bench state, Update reads
 * this component's pitch value and visibility by its hashed reference, formats the value as signed
 * text, and writes it to a TextMesh on the gauge and to the application manager's shared pitch
 * text. Setup finds the gauge object under the owner, takes the gauge's first child as the screen,
 * and creates or reuses a text object parented to that screen with a fixed local placement. Init
 * caches the TextMesh and the name and reference hashes that Update uses for its lookup. In any
 * other application state the gauge objects and the shared text are switched off, and OnDestroy
 * strips the text components and destroys the text object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace weldetro
{
    // -------------------------------------------------------------------------
    [Serializable]
    public class PitchGaugeComponent : ModelComponent
    {
        /// <summary>
        /// Path passed to Resources.Load in Setup; when nothing loads from it, Setup builds an
        /// empty text object instead.
        /// </summary>
        public string m_PitchGaugeTextPrefabName = "prefabs/pitchgaugetext";
        public string pitchGaugeTextPrefabName { get { return m_PitchGaugeTextPrefabName; } set { m_PitchGaugeTextPrefabName = value; } }
        /// <summary>
        /// Holds "0" until the first work bench update replaces it with the formatted pitch.
        /// </summary>
        public string m_Text = "0";
        public TextMesh m_TextMesh;
        public GameObject m_PitchGaugeObject;
        public GameObject m_PitchGaugeScreenObject;
        public GameObject m_PitchGaugeTextObject;
        public GameObject m_PitchGaugeTextPrefab;
        public bool m_IsTextVisible;
        /// <summary>
        /// Last pitch read from component data, written only by Update.
        /// </summary>
        public float m_PitchValue;

        public TextMesh textMesh
        {
            get { return m_TextMesh; }
            set { m_TextMesh = value; }
        }

        public GameObject pitchGaugeObject
        {
            get { return m_PitchGaugeObject; }
            set { m_PitchGaugeObject = value; }
        }
        
        public GameObject pitchGaugeScreenObject
        {
            get { return m_PitchGaugeScreenObject; }
            set { m_PitchGaugeScreenObject = value; }
        }
        
        public GameObject pitchGaugeTextObject
        {
            get { return m_PitchGaugeTextObject; }
            set { m_PitchGaugeTextObject = value; }
        }

        public GameObject pitchGaugeTextPrefab
        {
            get { return m_PitchGaugeTextPrefab; }
            set { m_PitchGaugeTextPrefab = value; }
        }
        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public bool isTextVisible
        {
            get { return m_IsTextVisible; }
            set { m_IsTextVisible = value; }
        }

        public float pitchValue
        {
            get { return m_PitchValue; }
            set { m_PitchValue = value; }
        }
        // ---------------------------------------------------------------------
        public override void Init()
        { 
            // Exceptions are logged and not rethrown, so a failing Init leaves in place whatever
            // fields were set before the throw.
            try
            {
                // Unity's boolean conversion skips an unassigned or destroyed object here and
                // leaves textMesh unchanged.
                if (pitchGaugeTextObject)
                {
                    textMesh = pitchGaugeTextObject.GetComponent<TextMesh>();
                }
                
                hashName = Util.hashInt(this.name);
                // Update passes this reference hash to UpdateComponentData, so it has to be
                // computed before the first work bench frame.
                hashReference = Util.hashInt(this.reference);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        // ---------------------------------------------------------------------
        public override void Update()
        {
            // In the editor the hashes are recomputed every frame, so a name or reference edited
            // in the Inspector takes effect without running Init again.
            if (Application.isEditor)
            {
                hashName = Util.hashInt(this.name);
                hashReference = Util.hashInt(this.reference);
            }
            
            var applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                var state = applicationManager.applicationState;
                if (state == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    // After this refresh, a zero hashName skips every change below, so value,
                    // visibility and text keep their values from the previous frame.
                    UpdateComponentData(hashReference);
                    if (componentData.hashName != 0)
                    {
                        pitchValue = componentData.value;
                        isVisible = componentData.isVisible == 1;
                        // The three sections handle positive, negative and zero values: 3.2 gives
                        // "+03.2", -7.5 gives " -07.5" and 0 gives " +00.0", where the leading
                        // space in the last two comes from the literal section text.
                        text = string.Format("{0:+00.0; -00.0; +00.0}", pitchValue);
                        
                        // The gauge, screen and text object all follow the same visibility flag
                        // each frame, and any one that is unassigned is skipped.
                        if (m_PitchGaugeObject)
                        {
                            m_PitchGaugeObject.SetActive(isVisible);
                        }
                        
                        if (m_PitchGaugeScreenObject)
                        {
                            m_PitchGaugeScreenObject.SetActive(isVisible);
                        }
                        
                        if (m_PitchGaugeTextObject)
                        {
                            m_PitchGaugeTextObject.SetActive(isVisible);
                        }

                        if (textMesh)
                        {
                            textMesh.text = text;
                        }

                        // The shared text is written only while it is already active; this branch
                        // never activates it, although the non work bench branch deactivates it.
                        if (applicationManager.pitchGaugeText && applicationManager.pitchGaugeText.gameObject.GetActive())
                        {
                            applicationManager.pitchGaugeText.text = text;
                        }
                        
                    }
                }
                else
                {
                    // Checking activeInHierarchy first means SetActive(false) is not called every
                    // frame once the object is hidden; an object that is inactive only because of
                    // its parent is skipped as well.
                    if (m_PitchGaugeObject && m_PitchGaugeObject.activeInHierarchy)
                    {
                        m_PitchGaugeObject.SetActive(false);
                    }
                    
                    if (m_PitchGaugeScreenObject && m_PitchGaugeScreenObject.activeInHierarchy)
                    {
                        m_PitchGaugeScreenObject.SetActive(false);
                    }
                    
                    if (m_PitchGaugeTextObject && m_PitchGaugeTextObject.activeInHierarchy)
                    {
                        m_PitchGaugeTextObject.SetActive(false);
                    }
                    
                    // Deactivating the shared text here leaves it inactive, so the work bench
                    // branch stops writing to it until some other code reactivates it.
                    if (applicationManager.pitchGaugeText && applicationManager.pitchGaugeText.gameObject.activeInHierarchy)
                    {
                        applicationManager.pitchGaugeText.gameObject.SetActive(false);
                    }
                    
                }
            }
           
            
        }
        // ---------------------------------------------------------------------
        public override void OnDestroy()
        {
            // The gauge and screen objects lose only their TextMesh and AddTextToTexture
            // components and stay in the scene; only the text object is destroyed whole.
            if(m_PitchGaugeObject != null)
            {
                var text = m_PitchGaugeObject.GetComponent(typeof(TextMesh)) as TextMesh;
                if (text)
                {
                    Object.Destroy(text);
                }
            }
            
            if(m_PitchGaugeObject != null)
            {
                var addTextToTexture = m_PitchGaugeObject.GetComponent(typeof(AddTextToTexture)) as AddTextToTexture;
                if (addTextToTexture)
                {
                    Object.Destroy(addTextToTexture);
                }
            }
            
            if(m_PitchGaugeScreenObject != null)
            {
                var text = m_PitchGaugeScreenObject.GetComponent(typeof(TextMesh)) as TextMesh;
                if (text)
                {
                    Object.Destroy(text);
                }
            }
            
            if(m_PitchGaugeScreenObject != null)
            {
                var addTextToTexture = m_PitchGaugeScreenObject.GetComponent(typeof(AddTextToTexture)) as AddTextToTexture;
                if (addTextToTexture)
                {
                    Object.Destroy(addTextToTexture);
                }
            }

            if (m_PitchGaugeTextObject != null)
            {
                // The text object is destroyed with its children, whether it came from the prefab,
                // was built empty or was assigned beforehand.
                Object.Destroy(m_PitchGaugeTextObject);
            }
        }
        // ---------------------------------------------------------------------
        public override void Setup()
        {
            try
            {
                // Base setup runs first, before the lookup below reads owner and gameObjectName.
                base.Setup();
                
                // A gauge object assigned in advance is kept; otherwise it is searched for by
                // gameObjectName under the owner, and it stays null if no child matches.
                if (m_PitchGaugeObject == null)
                {
                    m_PitchGaugeObject = Util.FindChildByName(this.owner.gameObject, gameObjectName);
                }

                if (m_PitchGaugeObject)
                {
                    var children = Util.GetChildren(m_PitchGaugeObject);
                    if (children.Count > 0)
                    {
                        // The screen is always the gauge's first child and replaces any screen
                        // assigned earlier; when the gauge has no children, the earlier value
                        // stays.
                        m_PitchGaugeScreenObject = children[0];
                    }
                }

                if (m_PitchGaugeScreenObject != null)
                {
                    var children2 = Util.GetChildren(m_PitchGaugeScreenObject);
                    // TextMesh children already under the screen, other than the text object, are
                    // destroyed before it is made or reused. Destroy is deferred to the end of the
                    // frame, so these objects still exist during the rest of this method.
                    foreach (var child in children2)
                    {
                        var text = child.GetComponent(typeof(TextMesh)) as TextMesh;
                        if (text && text.gameObject != m_PitchGaugeTextObject)
                        {
                            Object.Destroy(text.gameObject);
                        }
                    }

                    // An existing text object is reused. Otherwise a new one is instantiated from
                    // the prefab at pitchGaugeTextPrefabName, or an empty object named
                    // "pitchgaugetext" is created when the load returns nothing.
                    if (m_PitchGaugeTextObject == null)
                    {
                        GameObject pitchGaugePrefab = Resources.Load(pitchGaugeTextPrefabName, typeof(GameObject)) as GameObject;
                        if (pitchGaugePrefab == null)
                        {
                            m_PitchGaugeTextObject = new GameObject("pitchgaugetext");
                            // SetParent keeps the world transform here, but when a TextMesh is
                            // present the local position, rotation and scale set below replace it.
                            m_PitchGaugeTextObject.transform.SetParent(m_PitchGaugeScreenObject.transform);
                        }
                        else
                        {
                            pitchGaugeTextPrefab = pitchGaugePrefab;
                            m_PitchGaugeTextObject = Object.Instantiate<GameObject>(pitchGaugePrefab);
                            m_PitchGaugeTextObject.transform.SetParent(m_PitchGaugeScreenObject.transform);
                        }
                    }
                    
                    // A created or reused text object always ends up with a TextMesh, which is
                    // added when the prefab or empty object lacks one.
                    textMesh = m_PitchGaugeTextObject.GetComponent(typeof(TextMesh)) as TextMesh;
                    if (!textMesh)
                    {
                        textMesh = m_PitchGaugeTextObject.AddComponent(typeof(TextMesh)) as TextMesh;
                    }

                    if (textMesh)
                    {
                        // The placement is fixed relative to the screen: small offsets in local
                        // units, rotations of -90 about X and -180 about Y, and a scale of 0.01 on
                        // every axis.
                        m_PitchGaugeTextObject.transform.localPosition = new Vector3(0.015f, 0.01f, 0.002f);
                        Quaternion rot = Quaternion.identity;
                        rot.eulerAngles = new Vector3(-90, -180, 0);
                        m_PitchGaugeTextObject.transform.localRotation = rot;
                        m_PitchGaugeTextObject.transform.localScale = new Vector3(0.01f,0.01f,0.01f);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the rest of Setup and is logged, and objects created before
                // it stay assigned.
                Debug.LogException(ex);
            }
        }
    }
}
