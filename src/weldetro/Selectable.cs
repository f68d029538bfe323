/*
 * Lets a model component be picked and highlighted. For a colour-picking pass, OnManualRenderStart
 * registers a fresh colour for this object with SelectionBuffer and swaps every material slot to
 * one unlit selection material in that colour. OnManualRenderFinish puts the saved materials back,
 * so the two calls must be paired. Setting isSelected moves the object between the model layer and
 * the selected layer. HandleSelected and HandleDeselected report the choice to ApplicationManager,
 * and destroying a selected component clears the application's selection.
 */
using UnityEngine;
using UnityEngine.Events;
using weldetro;

namespace weldetro
{
    public class Selectable : MonoBehaviour
    {
        // Private Members
        [SerializeField]
        private bool m_IsSelected = false;

        [SerializeField]
        private Material m_SelectionMaterial;

        /// <summary>
        /// Filled by OnManualRenderStart and restored by OnManualRenderFinish; a second start
        /// before the finish would store the selection materials here as the originals.
        /// </summary>
        [SerializeField]
        private Material[] m_OriginalMaterials;

        [SerializeField]
        private int m_ModelLayer;

        [SerializeField]
        private int m_SelectedLayer;            // Used when component is selected to render

        [SerializeField]
        private Color m_OriginalColor = Color.white;

        [SerializeField]
        private bool m_SelectionEnabled = true;

        [SerializeField]
        private string m_ObjectReference = string.Empty;

        /// <summary>
        /// componentConfigId and ownerId default to -1 and are only stored and returned here.
        /// </summary>
        [SerializeField]
        private int m_ComponentConfigId = -1;

        [SerializeField]
        private int m_OwnerId = -1;
        
        // Public properties
        public int modelLayer
        {
            get { return m_ModelLayer; }
            set { m_ModelLayer = value;  }
        }

        public int selectedLayer
        {
            get { return m_SelectedLayer; }
            set { m_SelectedLayer = value; }
        }

        public string objectReference
        {
            get { return m_ObjectReference;  }
            set {
                m_ObjectReference = value;
            }
        }

        public bool isSelected
        {
            get { return m_IsSelected; }
            set { 
                // The layer update runs on every set, even when the value is unchanged, though
                // UpdateLayerMask does nothing if the layer already matches.
                m_IsSelected = value;
                UpdateLayerMask();
            }
        }

        public bool selectionEnabled
        {
            get { return m_SelectionEnabled; }
            set { m_SelectionEnabled = value; }
        }
        
        public int componentConfigId
        {
            get { return m_ComponentConfigId;  }
            set { m_ComponentConfigId = value;  }
        }

        public int ownerId
        {
            get { return m_OwnerId; }
            set { m_OwnerId = value; }
        }

        void OnDestroy()
        {
            // Ensure that the application is no longer being selected
            if (isSelected)
            {
                ApplicationManager appl = ApplicationManager.instance;
                if (appl != null)
                {
                    // Clears the whole selection list, not just this component's entry.
                    appl.selectedComponents.Clear();
                }
            }
        }

        // Methods
        void Start()
        {
            // Default setup of layers
            this.m_ModelLayer = LayerMask.NameToLayer("Model");
            // NameToLayer returns -1 for an unknown layer name; UpdateLayerMask then skips moving
            // the object rather than assigning an invalid layer.
            this.m_SelectedLayer = LayerMask.NameToLayer("SelectedComponent");
        }

        public void OnManualRenderStart()
        {
            if (selectionEnabled)
            {
                // Force into correct layer
                UpdateLayerMask();

                SelectionBuffer selectionBuffer = SelectionBuffer.instance;
                if (selectionBuffer != null)
                {
                    
                    // Get next colour and associate it with this component
                    Color c = selectionBuffer.GetNextColor();
                    // The same colour is written into the selection material below, so what this
                    // object draws matches the colour SelectionBuffer now maps to it.
                    selectionBuffer.SetGameObject(c, this.gameObject);

                    // Save original materials and replace with render friendly selection materials
                    Renderer renderer = gameObject.GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        m_OriginalMaterials = renderer.sharedMaterials;

                        if (m_SelectionMaterial == null)
                        {
                            Shader shader = Shader.Find("Unlit/Selection");
                            m_SelectionMaterial = new Material(shader);
                        }

                        if (m_SelectionMaterial != null)
                        {
                            // One entry per existing slot, all referencing the same material, so a
                            // renderer with three sub-meshes gets three references and draws every
                            // sub-mesh in one colour.
                            Material[] materials = new Material[renderer.sharedMaterials.Length];
                            for (int i = 0; i < materials.Length; i++)
                            {
                                materials[i] = m_SelectionMaterial;
                            }
                         
                            renderer.sharedMaterials = materials;
                            renderer.sharedMaterial = m_SelectionMaterial;

                            // The colour is set after assignment; since every slot shares this one
                            // material, the single call colours them all.
                            m_SelectionMaterial.SetColor("_SelectionColor", c);
                        }
                    }
                }
            }
        }

        // Private Methods
        private void UpdateLayerMask()
        {
            if (!m_IsSelected)
            {
                // Unity has 32 layers, 0 to 31, so the range checks below skip a -1 from a failed
                // name lookup; the view is still marked dirty either way.
                if (gameObject.layer != this.modelLayer)
                {
                    // Restore model layer
                    if (modelLayer >= 0 && modelLayer <= 31)
                    {
                        gameObject.layer = modelLayer;
                    }

             
                    CameraManager c = CameraManager.instance;
                    if (c != null)
                    {
                        c.MakeViewDirty(0.25f);
                    }

                }
            }
            else
            {
                if (gameObject.layer != this.selectedLayer)
                {
                    if (this.selectedLayer >= 0 && this.selectedLayer <= 31)
                    {
                        gameObject.layer = this.selectedLayer;
                    }

                    CameraManager c = CameraManager.instance;
                    if (c != null)
                    {
                        c.MakeViewDirty(0.25f);
                    }
                }
            }
        }

        public void OnManualRenderFinish()
        {
            if (selectionEnabled)
            {
                SelectionBuffer selectionBuffer = SelectionBuffer.instance;
                if (selectionBuffer != null)
                {
                    Renderer renderer = gameObject.GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        // Without a renderer, a SelectionBuffer instance or saved originals, the
                        // selection materials stay in place; only the layer is updated.
                        if (m_OriginalMaterials != null)
                        {
                            renderer.sharedMaterials = m_OriginalMaterials;
                        }
                    }
                }
            }

            // Runs even when selection is disabled, returning the object to the layer that matches
            // isSelected.
            UpdateLayerMask();
        }

        void OnWillRenderObject()
        {

            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
                // The component disables itself in flight state on the first camera render of this
                // object, and nothing in this class re-enables it.
                if (appl.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    // To save performance shut down this component when not needed
                    this.enabled = false;
                }
            }

            SelectionBuffer selectionBuffer = SelectionBuffer.instance;
            if (selectionBuffer != null)
            {
                if (Camera.current == selectionBuffer.m_SelectionCamera)
                {
                    // We have just been rendered to the selection buffer
                }
            }
        }

        public void HandleSelected()
        {
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
                appl.SelectComponent(this);
            }
        }

        public void HandleDeselected()
        {
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
                // Only ident is set, to the GameObject name, so an object named Rotor is reported
                // with ident Rotor in the JSON passed as arg1.
                json.component_data c = new json.component_data();
                c.ident = gameObject.name;
 
                string componentData = JsonUtility.ToJson(c);

                PluginEvent pe = new PluginEvent();
                pe.arg1 = componentData;

                appl.SendPluginEvent("componentNoSelection", pe);
            }
        }
    }
}
