using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using weldetro.json;

#if UNITY_EDITOR
using UnityEditor;
#endif


namespace weldetro
{
    public partial class Model : MonoBehaviour
    {
        public static UnityEngine.GameObject[] GetShadowCasters(GameObject gameObject)
        {
            List<GameObject> shadowCasters = new List<GameObject>();

            List<GameObject> children = Util.GetAllChildren(gameObject);

            foreach (GameObject child in children)
            {
                if (child.name.Contains("SV"))
                {
                    child.SetActive(false);
                }
                if (child.name.Contains("rotor"))
                {
                    child.SetActive(false);
                }
            }

            foreach (GameObject child in children)
            {
                if(child.activeSelf == false || child.activeInHierarchy == false)
                {
                    continue;
                }
                if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                {
                    continue;
                }
                if (child.name.Contains("SV"))
                {
                    continue;
                }
                shadowCasters.Add(child);
            }

            GameObject[] shadowCastersArray = new GameObject[shadowCasters.Count];

            for (int i = 0; i < shadowCasters.Count; i++)
            {
                shadowCastersArray[i] = (shadowCasters[i]);
            }

            return shadowCastersArray;
        }

        public void DestroyLodMaterials()
        {
        }

        public static ELodQuality GetLodLevelFromRenderQuality(WeldetroTypes.ERenderQuality renderQuality)
        {
            ELodQuality lodLevel = ELodQuality.E_LOD_QUALITY_ULTRA_HIGH;

            switch (renderQuality)
            {
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                    lodLevel = ELodQuality.E_LOD_QUALITY_ULTRA_LOW;
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                    lodLevel = ELodQuality.E_LOD_QUALITY_LOW;
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                    lodLevel = ELodQuality.E_LOD_QUALITY_MEDIUM;
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                    lodLevel = ELodQuality.E_LOD_QUALITY_HIGH;
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                    lodLevel = ELodQuality.E_LOD_QUALITY_ULTRA_HIGH;
                    break;
            }

            return lodLevel;
        }

        public void SetupLOD()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            if (applicationManager)
            {
                ELodQuality newLodLevel = GetLodLevelFromRenderQuality(applicationManager.renderQuality);

                SetupLOD(newLodLevel);
            }
        }

        public void SetupLOD(ELodQuality lodLevel)
        {
            try
            {
                m_LodLevel = lodLevel;
                this.DestroyLodMaterials();

                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                foreach (var child in children)
                {
                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                    {
                        // don't process rotor discs
                        continue;
                    }

                    Renderer childRenderer = child.GetComponent<Renderer>();

                    if (childRenderer)
                    {
                        foreach (var sharedMaterial in childRenderer.sharedMaterials)
                        {
                            if (!sharedMaterial)
                                continue;

                            if (sharedMaterial.name.Contains("Rotor"))
                            {
                                continue;
                            }
                            if (sharedMaterial.name.Contains("Prop"))
                            {
                                continue;
                            }
                            if (sharedMaterial.name.Contains("rotor"))
                            {
                                continue;
                            }
                            if (sharedMaterial.name.Contains("AtSpeed"))
                            {
                                continue;
                            }
                            if (sharedMaterial.name.Contains("Static"))
                            {
                                continue;
                            }
                            if (sharedMaterial.name.Contains("Glass"))
                            {
                                continue;
                            }

                            if (sharedMaterial.shader)
                            {
                                if (sharedMaterial.shader.name.Contains("Rotor"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("rotor"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("Prop"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("prop"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("GUI"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("Particles"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("Glass"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("Uber"))
                                {
                                    continue;
                                }
                                if (sharedMaterial.shader.name.Contains("UBER"))
                                {
                                    continue;
                                }
                            }

                            PRIBETRO.FBMaterialUtil.SetupShaderFeatures(sharedMaterial);
                        }
                    }
                }

            }
            catch (System.Exception exception)
            {
                Debug.LogError(exception.Message + " trace: " + exception.StackTrace);
            }
        }

        public void SetupMaterialLOD_Old()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                CameraManager cameraManager = CameraManager.instance;
                if (cameraManager)
                {
                    WeldetroTypes.ERenderQuality renderQuality = cameraManager.renderQuality;
                    switch (renderQuality)
                    {
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        // don't process rotor discs
                                        continue;
                                    }

                                    Renderer childRenderer = child.GetComponent<Renderer>();

                                    if (childRenderer)
                                    {
                                        foreach (var sharedMaterial in childRenderer.sharedMaterials)
                                        {
                                            if (!sharedMaterial)
                                                continue;

                                            if (sharedMaterial.name.Contains("Rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Prop"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("AtSpeed"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Static"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Glass"))
                                            {
                                                continue;
                                            }

                                            if (sharedMaterial.shader)
                                            {
                                                if (sharedMaterial.shader.name.Contains("Rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("GUI"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Particles"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Glass"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Uber"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("UBER"))
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        // don't process rotor discs
                                        continue;
                                    }

                                    Renderer childRenderer = child.GetComponent<Renderer>();

                                    if (childRenderer)
                                    {
                                        foreach (var sharedMaterial in childRenderer.sharedMaterials)
                                        {
                                            if (!sharedMaterial)
                                                continue;

                                            if (sharedMaterial.name.Contains("Rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Prop"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("AtSpeed"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Static"))
                                            {
                                                continue;
                                            }

                                            if (sharedMaterial.shader)
                                            {
                                                if (sharedMaterial.shader.name.Contains("Rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("GUI"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Particles"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Glass"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Uber"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("UBER"))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        // don't process rotor discs
                                        continue;
                                    }

                                    Renderer childRenderer = child.GetComponent<Renderer>();

                                    if (childRenderer)
                                    {
                                        foreach (var sharedMaterial in childRenderer.sharedMaterials)
                                        {
                                            if (!sharedMaterial)
                                                continue;

                                            if (sharedMaterial.name.Contains("Rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Prop"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("AtSpeed"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Static"))
                                            {
                                                continue;
                                            }

                                            if (sharedMaterial.shader)
                                            {
                                                if (sharedMaterial.shader.name.Contains("Rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("GUI"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Particles"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Glass"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Uber"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("UBER"))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }

                // Apply LOD material to components
                foreach (ModelComponent component in modelComponents.Values)
                {
                    component.SetupMaterialLOD();
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogError(exception.Message + " trace: " + exception.StackTrace);
            }
        }

        public void SetupMaterialLOD()
        {
            try
            {
                if (Application.isEditor)
                {
                    return;
                }
                ApplicationManager applicationManager = ApplicationManager.instance;
                CameraManager cameraManager = CameraManager.instance;
                if (cameraManager)
                {
                    WeldetroTypes.ERenderQuality renderQuality = cameraManager.renderQuality;
                    switch (renderQuality)
                    {
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        // don't process rotor discs
                                        continue;
                                    }

                                    Renderer childRenderer = child.GetComponent<Renderer>();

                                    if (childRenderer)
                                    {
                                        foreach (var sharedMaterial in childRenderer.sharedMaterials)
                                        {
                                            if (!sharedMaterial)
                                                continue;

                                            if (sharedMaterial.name.Contains("Rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Prop"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("rotor"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("AtSpeed"))
                                            {
                                                continue;
                                            }
                                            if (sharedMaterial.name.Contains("Static"))
                                            {
                                                continue;
                                            }

                                            if (sharedMaterial.shader)
                                            {
                                                if (sharedMaterial.shader.name.Contains("Rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("rotor"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("prop"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("GUI"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Particles"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Glass"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("Uber"))
                                                {
                                                    continue;
                                                }
                                                if (sharedMaterial.shader.name.Contains("UBER"))
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            break;
                    }
                }

                // Apply LOD material to components
                foreach (ModelComponent component in modelComponents.Values)
                {
                    component.SetupMaterialLOD();
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogError(exception.Message + " trace: " + exception.StackTrace);
            }
        }

        public void SetupQuality()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                SetupLOD();

                CameraManager cameraManager = CameraManager.instance;
                if (cameraManager)
                {
                    WeldetroTypes.ERenderQuality renderQuality = cameraManager.renderQuality;
                    switch (renderQuality)
                    {
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer != LayerMask.NameToLayer("Model"))
                                    {
                                        continue;
                                    }
                                    
                                    Renderer childRenderer = child.GetComponent<Renderer>();
                                    if (childRenderer)
                                    {
                                        childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                        childRenderer.receiveShadows = false;
                                    }

                                    if (child.name.Contains("SV") || child.name.Contains("ShadowVolume"))
                                    {
                                        child.SetActive(false);
                                    }
                                }
                            }
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                            childRenderer.receiveShadows = false;
                                        }
                                        continue;
                                    }

                                    if (child.name.Contains("SV") || child.name.Contains("ShadowVolume"))
                                    {
                                        child.SetActive(true);
                                        child.layer = LayerMask.NameToLayer("ShadowVolume");


                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                                            childRenderer.receiveShadows = false;
                                        }
                                    }
                                    else
                                    {
                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                            childRenderer.receiveShadows = false;
                                        }
                                    }
                                }
                            }
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        // rotor discs should be receiving shadows
                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                            childRenderer.receiveShadows = true;
                                        }
                                        continue;
                                    }

                                    if (child.name.Contains("SV") || child.name.Contains("ShadowVolume"))
                                    {
                                        child.SetActive(false);

                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                            childRenderer.receiveShadows = false;
                                        }
                                    }
                                    else
                                    {
                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                                            childRenderer.receiveShadows = false;
                                        }
                                    }
                                }
                            }
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                            {
                                List<GameObject> children = Util.GetAllChildren(this.gameObject);

                                foreach (var child in children)
                                {
                                    if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                    {
                                        // rotor discs should be receiving shadows
                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                            childRenderer.receiveShadows = true;
                                        }
                                        continue;
                                    }

                                    if (child.name.Contains("SV") || child.name.Contains("ShadowVolume"))
                                    {
                                        child.SetActive(false);

                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                            childRenderer.receiveShadows = false;
                                        }
                                    }
                                    else
                                    {
                                        Renderer childRenderer = child.GetComponent<Renderer>();
                                        if (childRenderer)
                                        {
                                            childRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                                            childRenderer.receiveShadows = false;
                                        }
                                    }
                                }
                            }
                            break;
                    }

                    // Apply Shadow Quality
                    foreach (ModelComponent component in modelComponents.Values)
                    {
                        component.SetupShadowCasting();
                    }
                }

                SetupMeshLOD();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public void MakeLodModel(int level, float reduction, bool simplifyOriginals, bool createCombinedMesh)
        {
        }

        public void GenerateLOD()
        {
        }

        public virtual void SetComponentDataFromJson(ref string jsonData1)
        {
            component_data componentData = UnityEngine.JsonUtility.FromJson<component_data>(jsonData1);
            int hashName = componentData.hashName;

            var component = GetComponentById(hashName);
            if (component != null)
            {
                component.SetComponentDataFromJson(ref jsonData1);
            }
        }

        private void UpdateSelectableComponents()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                if (applicationManager)
                {
                    WeldetroTypes.ApplicationState applicationState = applicationManager.applicationState;
                    if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                    {
                        Selectable[] select = this.gameObject.GetComponentsInChildren<Selectable>(true);

                        foreach (var s in select)
                        {
                            s.enabled = true;
                        }
                    }
                    else
                    {
                        Selectable[] select = this.gameObject.GetComponentsInChildren<Selectable>(true);

                        foreach (var s in select)
                        {
                            s.enabled = false;
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Debug.Log(exception.Message + " trace: " + exception.StackTrace);
            }
        }

        public void TriggerLevelWasLoaded(int level)
        {
            try
            {
                UpdateSelectableComponents();

                if (modelComponents == null)
                {
                    BuildComponentDictionary();
                }

                if (modelComponents != null)
                {
                    foreach (ModelComponent level_was_active_component in modelComponents.Values)
                    {
                        try
                        {
                            if (level_was_active_component != null)
                            {
                                level_was_active_component.levelLoaded(level);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Debug.LogException(exception);
                        }
                    }
                }
                SetupMeshLOD();
            }
            catch(System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public GameObject DefaultComponentChange(ref component_data componentData, ModelComponent modelComponent)
        {
            try
            {
                if (modelComponent == null)
                    return null;

                ApplicationManager applicationManager = ApplicationManager.instance;
                LoadingManager loadingManager = LoadingManager.instance;

                string bundleName = GetBundleType(componentData);

                AssetBundle componentBundle = loadingManager.LoadComponentBundle(bundleName);

                GameObject newComponentObject = null;

                // reset LOD info
                modelComponent.ResetLOD();

                Properties propertyPack = new Properties();

                foreach (weldetro.json.Property property in componentData.properties.properties)
                {
                    propertyPack.SetPropertyValue(property.name, property.value);
                }

                string resource = propertyPack.GetPropertyValue("Resource", string.Empty);
                string resourceGroup = propertyPack.GetPropertyValue("resourceGroup", string.Empty);
                string meshResource = propertyPack.GetPropertyValue("mesh", string.Empty);
                string sceneResource = propertyPack.GetPropertyValue("Scene", string.Empty);
                string materialResource = propertyPack.GetPropertyValue("material");
                resource = resource.ToLower();

                modelComponent.OnComponentChangeStart(componentData);

                // Get the game object in the model that going to receive the new component prefab
                GameObject gameObjectReceiver = Util.FindChildByName(this.gameObject, componentData.objectReference);
                if (!gameObjectReceiver)
                {
                    string objRef = componentData.objectReference.Replace('.', '_');
                    gameObjectReceiver = Util.FindChildByName(this.gameObject, objRef);
                }
                if (!gameObjectReceiver)
                {
                    // looking for the gameobject here aboves is for older metadata
                    gameObjectReceiver = modelComponent.GetGameObject();
                }

                if (gameObjectReceiver)
                {
                    string prefabPath = Path.GetFileName(componentData.prefab);

                    GameObject localAsset = null;

                    if (!localAsset)
                    {
                        localAsset = Resources.Load<GameObject>(componentData.prefab);
                        if (localAsset == null)
                        {
                            localAsset = Resources.Load<GameObject>(componentData.prefab.ToLower());
                        }
                    }

                    if (!localAsset && componentBundle)
                    {
                        localAsset = componentBundle.LoadAsset<GameObject>(prefabPath);
                        if (localAsset == null)
                        {
                            localAsset = componentBundle.LoadAsset<GameObject>(prefabPath.ToLower());
                        }
                    }

                    if (localAsset)
                    {
                        MeshFilter meshFilter = gameObjectReceiver.GetComponent<MeshFilter>();
                        if (meshFilter)
                        {
                            Destroy(meshFilter);
                        }

                        MeshRenderer meshRenderer = gameObjectReceiver.GetComponent<MeshRenderer>();
                        if (meshRenderer)
                        {
                            Destroy(meshRenderer);
                        }

                        // remove children gameobjects
                        foreach (Transform child in gameObjectReceiver.transform)
                        {
                            GameObject.Destroy(child.gameObject);
                        }

                        if(modelComponent != null)
                        {
                            modelComponent.prefabId = Util.hashInt(localAsset.name);
                        }

                        newComponentObject = Instantiate(localAsset);
                        newComponentObject.transform.SetParent(gameObjectReceiver.transform, false);
                        newComponentObject.transform.position = gameObjectReceiver.transform.position;
                        newComponentObject.transform.rotation = gameObjectReceiver.transform.rotation;
                        newComponentObject.layer = LayerMask.NameToLayer("Model");

                        // Deal with selectable objects
                        try
                        {
                            Selectable receiverSelect = gameObjectReceiver.GetComponent<Selectable>();
                            if (receiverSelect && newComponentObject)
                            {
                                Selectable newObjSelect  = newComponentObject.GetComponent<Selectable>();
                                if(!newObjSelect)
                                {
                                    newObjSelect = newComponentObject.AddComponent<Selectable>();
                                }

                                if (newObjSelect)
                                {
                                    newObjSelect.objectReference = receiverSelect.objectReference;
                                    newObjSelect.componentConfigId = receiverSelect.componentConfigId;
                                }

                                List<GameObject> componentChildren = Util.GetAllChildren(newComponentObject);
                                foreach (var child in componentChildren)
                                {
                                    Selectable childSelect = child.GetComponent<Selectable>();
                                    if (!childSelect)
                                    {
                                        childSelect = child.AddComponent<Selectable>();
                                    }
                                    if (childSelect)
                                    {
                                        childSelect.objectReference = receiverSelect.objectReference;
                                        childSelect.componentConfigId = receiverSelect.componentConfigId;
                                    }

                                    
                                }
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Debug.LogError(exception.StackTrace);
                        }
                        modelComponent.OnComponentChange(componentData);

                        CameraManager cameraManagerInstance = CameraManager.instance;
                        if (cameraManagerInstance)
                        {
                            cameraManagerInstance.MakeViewDirty(0.25f);
                        }
                    }
                    else
                    {
                        string materialPath = Path.GetFileName(componentData.prefab);

                        Material localMaterial = null;

                        if (componentBundle)
                        {
                            localMaterial = componentBundle.LoadAsset<Material>(materialPath);
                            if (localMaterial == null)
                            {
                                localMaterial = componentBundle.LoadAsset<Material>(materialPath.ToLower());
                            }
                        }

                        if (localMaterial)
                        {
                            Renderer materialRenderer = gameObjectReceiver.GetComponent<Renderer>();
                            if (materialRenderer)
                            {
                                if (materialRenderer.sharedMaterials.Length > 1)
                                {
                                    Material[] newMaterials = new Material[materialRenderer.sharedMaterials.Length];
                                    for (int mati = 0; mati < materialRenderer.sharedMaterials.Length; mati++)
                                    {
                                        newMaterials[mati] = localMaterial;
                                    }
                                    materialRenderer.sharedMaterials = newMaterials;
                                }
                                else
                                {
                                    materialRenderer.sharedMaterial = localMaterial;
                                }
                            }
                        }
                        else
                        {
                            // Load material 
                            if(!string.IsNullOrEmpty(materialResource))
                            {
                                materialPath = Path.GetFileName(materialResource);

                                Material materialResourceFile = null;

                                if (componentBundle)
                                {
                                    materialResourceFile = componentBundle.LoadAsset<Material>(materialPath);
                                    if (materialResourceFile == null)
                                    {
                                        materialResourceFile = componentBundle.LoadAsset<Material>(materialPath.ToLower());
                                    }
                                }

                                Renderer materialRenderer = gameObjectReceiver.GetComponent<Renderer>();
                                if (materialRenderer)
                                {
                                    if (materialRenderer.sharedMaterials.Length > 1)
                                    {
                                        Material[] newMaterials = new Material[materialRenderer.sharedMaterials.Length];
                                        for (int mati = 0; mati < materialRenderer.sharedMaterials.Length; mati++)
                                        {
                                            newMaterials[mati] = materialResourceFile;
                                        }
                                        materialRenderer.sharedMaterials = newMaterials;
                                    }
                                    else
                                    {
                                        materialRenderer.sharedMaterial = materialResourceFile;
                                    }
                                }
                            }
                        }
                    }

                    modelComponent.SetupLOD(lodLevel);

                    return newComponentObject;
                }
                else
                {
                    Debug.Log("ComponentGameObject not found: " + componentData.objectReference);
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogError(exception.ToString());
            }

            return null;
        }

        public static string GetBundleType(component_data componentData)
        {
            string bundleName = string.Empty;

            string configType = componentData.configType.ToLower();
            if (configType.Contains("battery"))
            {
                bundleName = "batteries";
            }
            if ((configType.Contains("blades") && !configType.Contains("tailblades")) || configType.Contains("mainblades") || configType.Contains("mainrotor"))
            {
                bundleName = "blades";
            }
            else if (configType.Contains("bodyshell"))
            {
                bundleName = "bodyshells";
            }
            else if (configType.Contains("boom"))
            {
                bundleName = "boom";
            }
            else if (configType.Contains("canopy"))
            {
                bundleName = "canopies";
            }
            else if (configType.Contains("engine"))
            {
                bundleName = "engines";
            }
            else if (configType.Contains("esc"))
            {
                bundleName = "esc";
            }
            else if (configType.Contains("fuel"))
            {
                bundleName = "fueltank";
            }
            else if (configType.Contains("fuselage"))
            {
                bundleName = "canopies";
            }
            else if (configType.Contains("nightlights"))
            {
                bundleName = "glowschemes";
            }
            else if (configType.Contains("governor"))
            {
                bundleName = "governor";
            }
            else if (configType.Contains("gyro"))
            {
                bundleName = "Gyros";
            }
            else if (configType.Contains("horn"))
            {
                bundleName = "Horns";
            }
            else if (configType.Contains("motor"))
            {
                bundleName = "Motors";
            }
            else if (configType.Contains("muffler"))
            {
                bundleName = "Mufflers";
            }
            else if (configType.Contains("paddle"))
            {
                bundleName = "Paddles";
            }
            else if (configType.Contains("prop"))
            {
                bundleName = "Props";
            }
            else if (configType.Contains("rx") || configType.Contains("receiver"))
            {
                bundleName = "rx";
            }
            else if (configType.Contains("servo"))
            {
                bundleName = "servos";
            }
            else if (configType.Contains("skid"))
            {
                bundleName = "Skids";
            }
            else if (configType.Contains("spinner"))
            {
                bundleName = "Spinners";
            }
            else if (configType.Contains("tailblades") || configType.Contains("tailrotor"))
            {
                bundleName = "TailBlades";
            }
            else if (configType.Contains("tailfin"))
            {
                bundleName = "TailFin";
            }
            else if (configType.Contains("weight"))
            {
                bundleName = "Weights";
            }
            else if (configType.Contains("flybar"))
            {
                bundleName = "paddles";
            }
            else if (configType.Contains("framepanel"))
            {
                bundleName = "framepanels";
            }

            return bundleName;
        }
    }
}
