/*
 * Switches the materials of a model's hue objects between their recorded shaders and hue-shift
 * shaders, then writes numbered preset values into those materials. A hue record lists each
 * object's materials and their shader names. It is read as JSON from the model's "hue_data"
 * attribute or, when that is empty, built from the canopy, boom and frame-panel objects and stored
 * back. SetupHuePreset caches that record once, saves the preset number in "hue_selected_preset",
 * swaps shaders and, for non-zero presets, sets seven float properties on the shared materials.
 * ApplyPreset reads the saved number back and replays the same steps, so a preset persists as
 * model attributes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    public class ModelHue : MonoBehaviour
    {
        #region variables

        /// <summary>
        /// Cached hue record that both shader lookups search; while it is null they return null and
        /// no shader changes. SetupHuePreset fills it once and never reloads it, so later changes
        /// to the "hue_data" attribute are not seen by this component.
        /// </summary>
        [System.NonSerialized] weldetro.json.hue_data m_HueData = null;
        [System.NonSerialized] Dictionary<string, string> m_OriginalShaderNames = new Dictionary<string, string>();
        [System.NonSerialized] Dictionary<string, string> m_HueShaderNames = new Dictionary<string, string>();

        #endregion

        void Awake()
        {

        }


        void Start()
        {

        }

        /// <summary>
        /// Returns the modelAvatar of the ModelController on this same GameObject, or null when
        /// that component is missing; ApplyPreset is the only caller that tests the result.
        /// </summary>
        Model GetModel()
        {
            ModelController mController = GetComponent<ModelController>();
            if (mController)
            {
                return mController.modelAvatar;
            }
            return null;
        }

        /// <summary>
        /// Picks the hue-shift shader for one material. It starts from "StandardMetallic.shader"
        /// and replaces that with the shader name recorded for a same-named material under any
        /// record whose objectName equals obj.name; when names repeat, the last match wins. It then
        /// maps the name to a shader in the loading manager's shader bundle. With no cached record,
        /// no bundle or a logged exception it returns null.
        /// </summary>
        Shader GetHueShaderForMaterial(GameObject obj, Material m)
        {
            try
            {
                string shaderName = "StandardMetallic.shader";
                if (m_HueData != null)
                {
                    foreach (weldetro.json.hue_object hueObject in m_HueData.hueObjectData)
                    {
                        if (obj && hueObject != null && hueObject.objectName == obj.name)
                        {
                            foreach (weldetro.json.hue_renderer hueRenderer in hueObject.hueRenderers)
                            {
                                foreach (weldetro.json.hue_material hueMaterial in hueRenderer.hueMaterials)
                                {
                                    if (hueMaterial.name == m.name)
                                    {
                                        shaderName = hueMaterial.shaderName;
                                    }
                                }
                            }
                        }
                    }
                    {
                        LoadingManager lManager = LoadingManager.instance;
                        {
                            AssetBundle shaderBundle = lManager.shadersBundle;
                            if (shaderBundle)
                            {
                                string hueShaderName = string.Empty;
                                // "StandardSpecular" is tested first because it also contains
                                // "Standard": "StandardSpecular.shader" maps to
                                // HueShiftMetallicSpecular.shader, while the default
                                // "StandardMetallic.shader" only matches "Standard" and maps to
                                // HueShiftMetallic.shader.
                                if (shaderName.Contains("StandardSpecular"))
                                {
                                    hueShaderName = "HueShiftMetallicSpecular.shader";
                                }
                                else if (shaderName.Contains("Standard"))
                                {
                                    hueShaderName = "HueShiftMetallic.shader";
                                }

                                return shaderBundle.LoadAsset<Shader>(hueShaderName);
                            }
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            return null;
        }
        /// <summary>
        /// Same search as GetHueShaderForMaterial, but it loads the recorded shader name itself
        /// from the bundle, so materials get back the shader captured when the hue record was
        /// built. A material with no record falls back to "StandardMetallic.shader"; with no cached
        /// record it returns null and nothing changes.
        /// </summary>
        Shader GetShaderForMaterial(GameObject obj, Material m)
        {
            try
            {
                string shaderName = "StandardMetallic.shader";
                if (m_HueData != null)
                {
                    foreach (weldetro.json.hue_object hueObject in m_HueData.hueObjectData)
                    {
                        if (obj && hueObject != null && hueObject.objectName == obj.name)
                        {
                            foreach (weldetro.json.hue_renderer hueRenderer in hueObject.hueRenderers)
                            {
                                foreach (weldetro.json.hue_material hueMaterial in hueRenderer.hueMaterials)
                                {
                                    if (hueMaterial.name == m.name)
                                    {
                                        shaderName = hueMaterial.shaderName;
                                    }
                                }
                            }
                        }
                    }
                    {
                        LoadingManager lManager = LoadingManager.instance;
                        {
                            AssetBundle shaderBundle = lManager.shadersBundle;
                            if (shaderBundle)
                            {
                                return shaderBundle.LoadAsset<Shader>(shaderName);
                            }
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);

            }
            return null;
        }

        /// <summary>
        /// Restores recorded shaders on every hue object and its descendants. Each hue object is
        /// expanded to itself plus descendants here, and each entry is expanded again in
        /// SetupObjectsShader, so nested objects are visited repeatedly; the name check in
        /// SetupObjectShader makes the later visits change nothing. A missing model throws to the
        /// caller.
        /// </summary>
        public void SetupOriginalHueMaterials()
        {
            Model mModel = GetModel();
            List<GameObject> huesObjects = mModel.GetHueObjects();
            foreach (GameObject huesObject in huesObjects)
            {
                List<GameObject> huesChildren = Util.GetAllChildren(huesObject);
                huesChildren.Add(huesObject);

                SetupObjectsShader(huesChildren);
            }
        }

        /// <summary>
        /// Gives each shared material of obj's Renderer its recorded shader. Materials whose
        /// current shader name contains "Glass" or "glass" are skipped, and a shader is assigned
        /// only when the name differs. Because sharedMaterials are edited, the change reaches every
        /// renderer that uses those material assets.
        /// </summary>
        void SetupObjectShader(GameObject obj)
        {
            if (obj)
            {
                var rend = obj.GetComponent<Renderer>();
                if (rend)
                {
                    Material[] mats2 = rend.sharedMaterials;
                    foreach (Material m in mats2)
                    {
                        if (m.shader.name.Contains("Glass") || m.shader.name.Contains("glass"))
                        {
                            continue;
                        }

                        var s = GetShaderForMaterial(obj, m);
                        if (s)
                        {
                            if (m.shader.name != s.name)
                            {
                                m.shader = s;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Same as SetupObjectShader, but assigns the hue-shift shader from
        /// GetHueShaderForMaterial. The glass test reads the current shader name, so a glass
        /// material keeps its shader in both directions of the swap.
        /// </summary>
        void SetupHueObjectShader(GameObject obj)
        {
            if (obj)
            {
                var rend = obj.GetComponent<Renderer>();
                if (rend)
                {
                    Material[] mats2 = rend.sharedMaterials;
                    foreach (Material m in mats2)
                    {
                        if (m.shader.name.Contains("Glass") || m.shader.name.Contains("glass"))
                        {
                            continue;
                        }

                        var s = GetHueShaderForMaterial(obj, m);
                        if (s)
                        {
                            if (m.shader.name != s.name)
                            {
                                m.shader = s;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Forces one given shader onto every non-glass shared material of obj; s must not be null,
        /// since its name is compared for each such material.
        /// </summary>
        void SetupObjectShader(GameObject obj, Shader s)
        {
            if (obj)
            {
                var rend = obj.GetComponent<Renderer>();
                if (rend)
                {
                    Material[] mats2 = rend.sharedMaterials;
                    foreach (Material m in mats2)
                    {
                        if (m.shader.name.Contains("Glass") || m.shader.name.Contains("glass"))
                        {
                            continue;
                        }

                        if (m.shader.name != s.name)
                        {
                            m.shader = s;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands each listed object to its descendants plus itself and restores the recorded
        /// shader on each of them.
        /// </summary>
        void SetupObjectsShader(List<GameObject> canopyObjects)
        {
            foreach (GameObject cObject in canopyObjects)
            {
                List<GameObject> cHues = Util.GetAllChildren(cObject);
                cHues.Add(cObject);

                foreach (GameObject go in cHues)
                {
                    SetupObjectShader(go);

                }
            }
        }

        /// <summary>
        /// Expands each listed object to its descendants plus itself and installs the hue-shift
        /// shader on each; SetupReplacementHueMaterials passes the hue objects directly, so each is
        /// expanded only here.
        /// </summary>
        void SetupHueObjectsShader(List<GameObject> canopyObjects)
        {
            foreach (GameObject cObject in canopyObjects)
            {
                List<GameObject> cHues = Util.GetAllChildren(cObject);
                cHues.Add(cObject);

                foreach (GameObject go in cHues)
                {
                    SetupHueObjectShader(go);

                }
            }
        }

        /// <summary>
        /// Expands each listed object to its descendants plus itself and forces shader s onto all
        /// of them.
        /// </summary>
        void SetupObjectsShader(List<GameObject> canopyObjects, Shader s)
        {
            foreach (GameObject cObject in canopyObjects)
            {
                List<GameObject> cHues = Util.GetAllChildren(cObject);
                cHues.Add(cObject);
                foreach(GameObject go in cHues)
                {
                    SetupObjectShader(go,s);

                }
            }
        }

        /// <summary>
        /// Installs hue-shift shaders on all hue objects and their descendants, and logs any
        /// failure, such as a missing model, instead of throwing. While m_HueData is null, every
        /// lookup returns null, so this changes nothing until SetupHuePreset has loaded the record.
        /// </summary>
        public void SetupReplacementHueMaterials()
        {
            try
            {
                Model mModel = GetModel();
                List<GameObject> huesObjects = mModel.GetHueObjects();
                SetupHueObjectsShader(huesObjects);
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Writes the same seven float properties into every shared material of each object and its
        /// descendants, glass materials included. Every renderer sharing those materials shows the
        /// new values.
        /// </summary>
        void HueObjects(List<GameObject> canopyObjects, float fBrightness, float fLimitL, float fLimitU, float fSaturation, float fShift, float fInverted, float fMetallic)
        {
            foreach (GameObject cObject in canopyObjects)
            {
                List<GameObject> cHues = Util.GetAllChildren(cObject);
                cHues.Add(cObject);

                foreach (GameObject go in cHues)
                {
                    if (go)
                    {
                        var rend = go.GetComponent<Renderer>();
                        if (rend)
                        {
                            Material[] mats = rend.sharedMaterials;
                            foreach (Material m in mats)
                            {
                                m.SetFloat("_Brightness", fBrightness);
                                m.SetFloat("_LimitL", fLimitL);
                                m.SetFloat("_LimitU", fLimitU);
                                m.SetFloat("_Saturation", fSaturation);
                                m.SetFloat("_Shift", fShift);
                                m.SetFloat("_Inverted", fInverted);
                                m.SetFloat("_Metallic", fMetallic);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the hue record for one object: its name, at most one renderer entry, and one
        /// material entry per shared material holding the material name and its current shader
        /// name. Shader names are read as they are now, so a record built after hue shaders are
        /// assigned stores those instead of the originals. Returns null for a missing object or a
        /// logged exception.
        /// </summary>
        weldetro.json.hue_object BuildHueDataFromObject(GameObject obj)
        {
            try
            {
                if(obj)
                {
                    weldetro.json.hue_object retVal = new weldetro.json.hue_object();
                    retVal.objectName = obj.name;

                    Renderer rend = obj.GetComponent<Renderer>();
                    if(rend)
                    {
                        weldetro.json.hue_renderer hueRend = new weldetro.json.hue_renderer();

                        retVal.hueRenderers.Add(hueRend);
                        Material[] mats = rend.sharedMaterials;
                        foreach(Material m in mats)
                        {
                            weldetro.json.hue_material hueMat = new weldetro.json.hue_material();
                            hueMat.name = m.name;
                            // A material without a shader leaves shaderName unset in its entry.
                            if(m.shader)
                            {
                                hueMat.shaderName = m.shader.name;
                            }

                            hueRend.hueMaterials.Add(hueMat);
                        }
                    }

                    {
                        List<GameObject> goChildren = Util.GetChildren(obj);
                        foreach(GameObject childGO in goChildren)
                        {
                            // Child records are built but not kept here; RebuildHueData adds the
                            // descendants' records through AddHueDataFromChildren.
                            weldetro.json.hue_object hueObjChild = BuildHueDataFromObject(childGO);
                        }
                    }


                    return retVal;
                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Appends one record per object returned by Util.GetAllChildren to the flat hueObjectData
        /// list; the caller adds the record for obj itself.
        /// </summary>
        void AddHueDataFromChildren(weldetro.json.hue_data data, GameObject obj)
        {
            foreach (GameObject childGO in Util.GetAllChildren(obj))
            {
                data.hueObjectData.Add(BuildHueDataFromObject(childGO));
            }
        }

        /// <summary>
        /// Serialises the record with JsonUtility and stores it in the model's "hue_data"
        /// attribute, which GetHueData reads back; failures, including a missing model, are only
        /// logged.
        /// </summary>
        void SetHueData(weldetro.json.hue_data hueData)
        {
            try
            {
                Model model = GetModel();
                string hueJson = UnityEngine.JsonUtility.ToJson(hueData);
                model.SetAttribute("hue_data", hueJson);
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Builds a fresh hue record as one flat list. It holds each canopy object, each
        /// boom-component object and each component whose lower-cased configType is "wbframepanel"
        /// or "wbframepanels", each followed by its descendants. Lookups match on names only, so
        /// when object and material names repeat, the later record's shader wins.
        /// </summary>
        weldetro.json.hue_data RebuildHueData()
        {
            try
            {
                Model model = GetModel();

                weldetro.json.hue_data retVal = new weldetro.json.hue_data();

                if (model.canopy != null)
                {
                    List<GameObject> canopyObjects = new List<GameObject>(model.canopy.GetGameObjects());

                    foreach (GameObject go in canopyObjects)
                    {
                        weldetro.json.hue_object hueObj = BuildHueDataFromObject(go);
                        retVal.hueObjectData.Add(hueObj);
                        AddHueDataFromChildren(retVal, go);
                    }
                }
                {
                    ModelComponent boomComp = model.GetBoomComponent();
                    if (boomComp != null)
                    {
                        List<GameObject> boomObjects = new List<GameObject>(boomComp.GetGameObjects());

                        foreach (GameObject go in boomObjects)
                        {
                            weldetro.json.hue_object hueObj = BuildHueDataFromObject(go);
                            retVal.hueObjectData.Add(hueObj);
                            AddHueDataFromChildren(retVal, go);
                        }
                    }
                }

                {
                    var compDict = model.GetComponentDictionary();
                    foreach(ModelComponent c in compDict.Values)
                    {
                        // Lower-casing makes the match case-insensitive: a configType of
                        // "WBFramePanels" becomes "wbframepanels" and is included.
                        string cType = c.configType.ToLower();
                        if(cType == "wbframepanel" || cType == "wbframepanels")
                        {
                            GameObject cGO = c.GetGameObject();
                            if(cGO)
                            {
                                weldetro.json.hue_object hueObj = BuildHueDataFromObject(cGO);
                                retVal.hueObjectData.Add(hueObj);
                                AddHueDataFromChildren(retVal, cGO);
                            }
                        }
                    }
                }

                return retVal;

            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the stored hue record, deserialised from the "hue_data" attribute. When that
        /// attribute is null or empty, it rebuilds the record from the current scene objects and
        /// stores it. The shader names captured on that first call are the ones later calls read
        /// back.
        /// </summary>
        weldetro.json.hue_data GetHueData()
        {
            try
            {
                Model model = GetModel();
                weldetro.json.hue_data retVal = null;
                string hueJson = model.GetAttribute("hue_data");

                if(string.IsNullOrEmpty(hueJson))
                {
                    retVal = RebuildHueData();
                    SetHueData(retVal);
                }
                else
                {
                    retVal = UnityEngine.JsonUtility.FromJson<weldetro.json.hue_data>(hueJson);
                }

                return retVal;
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Replays the saved preset from "hue_selected_preset": 0 restores recorded shaders, any
        /// other number installs hue shaders, and SetupHuePreset then repeats that swap and applies
        /// the values. Without a saved preset it only rebuilds and stores the hue record from the
        /// current shaders. A non-numeric value makes int.Parse throw; the exception is logged and
        /// materials stay unchanged.
        /// </summary>
        public void ApplyPreset()
        {
            try
            {
                Model model = GetModel();
                if(model)
                {
                    string presetStr = model.GetAttribute("hue_selected_preset");
                    if(!string.IsNullOrEmpty(presetStr))
                    {
                        int preset = int.Parse(presetStr);
                        // On a first call m_HueData is still null, so the swap here changes no
                        // shader; the swap inside SetupHuePreset, which runs after the record is
                        // loaded, is the one that takes effect.
                        if(preset == 0)
                        {
                            SetupOriginalHueMaterials();
                            SetupHuePreset(preset);
                        }
                        else
                        {
                            SetupReplacementHueMaterials();
                            SetupHuePreset(preset);
                        }
                    }
                    else
                    {
                        // With no preset saved, the stored record is replaced by one built from
                        // the shaders the materials carry right now; m_HueData itself is not
                        // updated.
                        weldetro.json.hue_data newHueData = RebuildHueData();
                        SetHueData(newHueData);
                    }
                }
                
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        
        /// <summary>
        /// Chooses seven shader values for presets 1 to 11 and writes them into all hue objects
        /// through HueObjects. _Inverted is always 0, and _Metallic is 0.7 only for preset 6 and 0
        /// otherwise. SetupHuePreset never passes 0 here.
        /// </summary>
        void SetupHuePresetValue(int preset)
        {
            try
            {
                Model model = GetModel();
                float fBrightness = 0f;
                float fLimitL = 0f;
                float fLimitU = 0f;
                float fSaturation = 0f;
                float fShift = 0f;
                float fInverted = 0f;
                float fMetallic = 0f;
                switch (preset)
                {
                    case (1):
                        {
                            fBrightness = 1.0f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = -0.2f;

                        }
                        break;
                    case (2):
                        {
                            fBrightness = 0.0f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = -0.5555556f;
                        }
                        break;
                    case (3):
                        {
                            fBrightness = -0.01f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = 0.11666667f;
                        }
                        break;
                    case (4):
                        {
                            fBrightness = 0.0f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = -0.07777778f;
                        }
                        break;
                    case (5):
                        {
                            fBrightness = 0.26f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = -0.16666667f;
                        }
                        break;
                    case (6):
                        {
                            fBrightness = 0.0f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = -0.08888889f;
                            fMetallic = 0.7f;
                        }
                        break;
                    case (7):
                        {
                            fBrightness = 0.26f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = 0.0f;
                            fShift = 0.26666668f;
                        }
                        break;
                    case (8):
                        {
                            fBrightness = 0.10f;
                            fLimitL = 0.1f;
                            fLimitU = 0.9f;
                            fSaturation = -0.0f;
                            fShift = 0.4611111f;
                        }
                        break;
                    case (9):
                        {
                            fBrightness = -0.26f;
                            fLimitL = 0.0f;
                            fLimitU = 1.0f;
                            fSaturation = -0.0f;
                            fShift = 0.45f;
                        }
                        break;
                    case (10):
                        {
                            fBrightness = 0f;
                            fLimitL = 0.0f;
                            fLimitU = 1f;
                            fSaturation = -0.0f;
                            fShift = 0.7222222f;
                        }
                        break;
                    case (11):
                        {
                            fBrightness = -0.3f;
                            fLimitL = 0.1f;
                            fLimitU = 0.9f;
                            fSaturation = -1.0f;
                            fShift = 0.16666667f;
                        }
                        break;
                    // Any number outside 1 to 11, for example 12 or -1, leaves all seven values at
                    // 0, _LimitU included, unlike the presets, which use 1 or 0.9 for it.
                    default:
                        {
                            fBrightness = 0f;
                            fLimitL = 0f;
                            fLimitU = 0f;
                            fSaturation = 0f;
                            fShift = 0f;
                        }
                        break;

                }

                // The hue objects themselves are passed; HueObjects expands each to its
                // descendants.
                List<GameObject> canopyObjects = model.GetHueObjects();
                HueObjects(canopyObjects, fBrightness, fLimitL, fLimitU, fSaturation, fShift, fInverted, fMetallic);
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

        }


        /// <summary>
        /// Selects and applies a preset. It loads and caches the hue record on first use and saves
        /// the preset number as a string for ApplyPreset to parse. It then restores recorded
        /// shaders for 0, or installs hue shaders and writes the preset values for any other
        /// number. Preset 0 changes only shaders, so float values written by an earlier preset stay
        /// on the shared materials. Exceptions are logged, so a failure can leave the preset saved
        /// but the materials partly updated.
        /// </summary>
        public void SetupHuePreset(int preset)
        {
            
           
            try
            {
                // This load must come before the shader swap below, because both shader lookups
                // return null while m_HueData is null; a newly built record also captures the
                // shaders from before the swap.
                if (m_HueData == null)
                {
                    m_HueData = GetHueData();
                }
                {
                    Model model = GetModel();
                    model.SetAttribute("hue_selected_preset", preset.ToString());

                    if (preset == 0)
                    {
                        SetupOriginalHueMaterials();

                    }
                    else
                    {
                        SetupReplacementHueMaterials();
                    }

                    

                    if(preset != 0)
                    {
                        SetupHuePresetValue(preset);
                    }


                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

        }
    }
}
