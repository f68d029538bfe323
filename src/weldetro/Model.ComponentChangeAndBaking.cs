/*
 * Applies incoming component data to a model's parts and builds the model's combined meshes,
 * shadow caster and collision. ChangeComponent looks up a ModelComponent by hashName, then by
 * Util.hashInt of the ident, then by name. It hands the data to that component, or sends
 * keyword-matching data to DefaultComponentChange, and then refreshes LOD, selectables, the
 * controller view, the UI, shaders, render queue, quality and hue. The bake methods fill two
 * name-pattern lists, mostly only for helicopters, pass them to BakeMesh, and parent whatever
 * object comes back under the model. Reset, model-state and workbench-state events are forwarded
 * to each non-null registered component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Rendering;
using System.Linq;
namespace weldetro
{
    public partial class Model : MonoBehaviour
    {
        /// <summary>
        /// Applies one component_data record to the matching part, then refreshes the whole model.
        /// It returns early on null data or when m_EnableComponentChanage is false. Because those
        /// returns sit inside the try, the finally block still runs: shader features, render queue,
        /// quality and hue are reapplied even when nothing was changed. Exceptions are caught and
        /// only their stack trace is logged, so callers never see a failure.
        /// </summary>
        public virtual void ChangeComponent(json.component_data componentData)
        {
            try
            {
                // Returning from inside the try does not skip the finally block below, so the
                // shader, render queue, quality and hue setup still runs for null data.
                if (componentData == null)
                {
                    return;
                }

                if (!m_EnableComponentChanage)
                {
                    return;
                }

                ApplicationManager applicationManager = ApplicationManager.instance;

                // Fallback keywords. When no registered component matches, data whose ident
                // contains one of these words, as written or in all lowercase (for example "Fuel"
                // or "fuel"), is sent to DefaultComponentChange with a null second argument.
                List<string> keywords = new List<string>();
                keywords.Add("Fuel");
                keywords.Add("Spinner");
                keywords.Add("Tank");
                keywords.Add("Glow");

                // A hashName of zero is treated as "no hash". Lookup is skipped entirely and only
                // the keyword fallback applies.
                if (componentData.hashName != 0)
                {
                    ModelComponent outValue;
                    // Three lookups, each tried only if the previous one failed: the record's
                    // hashName as a key, then Util.hashInt of the ident as a key, then a linear
                    // scan by name.
                    if (!modelComponents.TryGetValue(componentData.hashName, out outValue))
                    {
                        // Keys in modelComponents can also be hashes of the ident string, so a
                        // record whose hashName is stale or differs can still resolve through its
                        // ident.
                        int hashKey = Util.hashInt(componentData.ident);

                        if (!modelComponents.TryGetValue(hashKey, out outValue))
                        {
                            foreach (ModelComponent component in modelComponents.Values)
                            {
                                // Matches when the ident equals the component name exactly, or
                                // equals the name lowercased. An ident containing capitals
                                // therefore matches only an exact name. For example, ident "tank"
                                // matches a component named "Tank", but ident "TANK" does not. The
                                // first match in dictionary enumeration order wins.
                                if (component.name == componentData.ident || component.name.ToLower() == componentData.ident)
                                {
                                    outValue = component;

                                    break;
                                }
                            }
                        }
                    }

                    // A found component gets its owner set before SetComponentData, then the
                    // hash-keyed ChangeComponent overload runs, and the component's own
                    // SetupQuality is applied last.
                    if (outValue != null)
                    {
                        outValue.owner = this;

                        outValue.SetComponentData(componentData);

                        // The overload is always given componentData.hashName, including when the
                        // component was resolved through the ident hash or the name scan.
                        ChangeComponent(componentData.hashName, componentData);

                        outValue.SetupQuality();
                    }
                    else
                    {
                        // Every keyword is tested, with no break. An ident containing two
                        // keywords, such as "FuelTank", matches both Fuel and Tank, so
                        // DefaultComponentChange runs twice with the same data.
                        foreach (string keyword in keywords)
                        {
                            if (componentData.ident.Contains(keyword) || componentData.ident.Contains(keyword.ToLower()))
                            {
                                DefaultComponentChange(ref componentData, null);
                            }
                        }
                    }
                }
                else
                {
                    // Same keyword fallback as above, used when the record carries no hashName.
                    foreach (string keyword in keywords)
                    {
                        if (componentData.ident.Contains(keyword) || componentData.ident.Contains(keyword.ToLower()))
                        {
                            DefaultComponentChange(ref componentData, null);
                        }
                    }
                }

                // These refreshes run only if the lookup and fallback finished without throwing.
                // An exception jumps straight to catch and then finally, skipping LOD,
                // selectables, the view and the UI notification.
                SetupMeshLOD();

                SetupSelectables();

                // The controller and its view are tested with Unity's implicit bool, which is
                // false for destroyed objects as well as for null, so either may be absent without
                // error.
                ModelController modelController = this.modelController;
                if (modelController)
                {
                    ModelControllerView modelControllerView = modelController.modelControllerView;
                    if (modelControllerView)
                    {
                        // The view receives the same record that was applied, after LOD and
                        // selectables have already been rebuilt.
                        modelControllerView.PostModelSetup(componentData);
                    }
                }

                UIManager uiManager = UIManager.instance;
                if (uiManager)
                {
                    // Notifies the UI only after the model and its controller view are updated.
                    uiManager.OnModelComponentChanged();
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message. The exception is
                // swallowed here, and the finally block runs afterwards.
                Debug.LogError(e.StackTrace);
            }
            finally
            {
                // Runs on every exit path: normal completion, the early returns for null data or
                // disabled changes, and after a caught exception.
                SetupShaderFeatures();

                SetupRenderQueue();

                SetupQuality();

                // This reads the modelController property again, because the local declared inside
                // the try block is not in scope in finally.
                if (modelController)
                {
                    ModelHue modelHue = modelController.GetComponent<ModelHue>();
                    if (modelHue)
                    {
                        modelHue.ApplyPreset();
                    }
                }
            }
        }

        /// <summary>
        /// Network form of the change. It waits two frames, then repeats the same lookup and
        /// keyword fallback as ChangeComponent, but performs none of its follow-up refreshes (LOD,
        /// selectables, controller view, UI, shaders, render queue, quality, hue). There is no
        /// catch, so an exception ends the coroutine at that point.
        /// </summary>
        IEnumerator ChangeComponentNetworkCoroutine(json.component_data componentData)
        {
            // Two yields delay the work by two frames, so the change is applied after whatever
            // else runs in the current and the next frame.
            yield return null;
            yield return null;

            try
            {
                // Checked only after the two-frame wait, so a null record still costs two frames
                // before the coroutine stops.
                if (componentData == null)
                {
                    yield break;
                }

                if (!m_EnableComponentChanage)
                {
                    yield break;
                }

                ApplicationManager applicationManager = ApplicationManager.instance;

                List<string> keywords = new List<string>();
                keywords.Add("Fuel");
                keywords.Add("Spinner");
                keywords.Add("Tank");
                keywords.Add("Glow");

                // Lookup and fallback mirror ChangeComponent exactly: hashName key, then
                // Util.hashInt of the ident, then a name scan, otherwise keyword matches.
                if (componentData.hashName != 0)
                {
                    ModelComponent outValue;
                    if (!modelComponents.TryGetValue(componentData.hashName, out outValue))
                    {
                        int hashKey = Util.hashInt(componentData.ident);

                        if (!modelComponents.TryGetValue(hashKey, out outValue))
                        {
                            foreach (ModelComponent component in modelComponents.Values)
                            {
                                if (component.name == componentData.ident || component.name.ToLower() == componentData.ident)
                                {
                                    outValue = component;

                                    break;
                                }
                            }
                        }
                    }

                    if (outValue != null)
                    {
                        outValue.owner = this;

                        outValue.SetComponentData(componentData);

                        ChangeComponent(componentData.hashName, componentData);

                        outValue.SetupQuality();
                    }
                    else
                    {
                        foreach (string keyword in keywords)
                        {
                            if (componentData.ident.Contains(keyword) || componentData.ident.Contains(keyword.ToLower()))
                            {
                                DefaultComponentChange(ref componentData, null);
                            }
                        }
                    }
                }
                else
                {
                    foreach (string keyword in keywords)
                    {
                        if (componentData.ident.Contains(keyword) || componentData.ident.Contains(keyword.ToLower()))
                        {
                            DefaultComponentChange(ref componentData, null);
                        }
                    }
                }
            }
            finally
            {
            }

            // One more frame passes before the coroutine finishes; nothing runs after it.
            yield return null;
        }

        /// <summary>
        /// Entry point for changes arriving from the network. StartCoroutine needs an active
        /// GameObject, so an active model defers the work to the coroutine, while an inactive one
        /// applies the same lookup and fallback immediately. In either path no LOD, selectable, UI,
        /// shader or quality refresh follows. Exceptions on the immediate path are logged with
        /// LogException.
        /// </summary>
        public virtual void ChangeComponentNetwork(json.component_data componentData)
        {
            try
            {
                // This check comes before the null and enable checks. On an active model, null
                // data still starts a coroutine, which then stops at its own null check after two
                // frames.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(ChangeComponentNetworkCoroutine(componentData));
                    return;
                }

                // These guards only apply on the inactive path, where the change runs
                // synchronously.
                if (componentData == null)
                {
                    return;
                }

                if (!m_EnableComponentChanage)
                {
                    return;
                }

                ApplicationManager applicationManager = ApplicationManager.instance;

                List<string> keywords = new List<string>();
                keywords.Add("Fuel");
                keywords.Add("Spinner");
                keywords.Add("Tank");
                keywords.Add("Glow");

                // Same three-stage lookup and keyword fallback as ChangeComponent, run without the
                // frame delay.
                if (componentData.hashName != 0)
                {
                    ModelComponent outValue;
                    if (!modelComponents.TryGetValue(componentData.hashName, out outValue))
                    {
                        int hashKey = Util.hashInt(componentData.ident);

                        if (!modelComponents.TryGetValue(hashKey, out outValue))
                        {
                            foreach (ModelComponent component in modelComponents.Values)
                            {
                                if (component.name == componentData.ident || component.name.ToLower() == componentData.ident)
                                {
                                    outValue = component;

                                    break;
                                }
                            }
                        }
                    }

                    if (outValue != null)
                    {
                        outValue.owner = this;

                        outValue.SetComponentData(componentData);

                        ChangeComponent(componentData.hashName, componentData);

                        outValue.SetupQuality();
                    }
                    else
                    {
                        foreach (string keyword in keywords)
                        {
                            if (componentData.ident.Contains(keyword) || componentData.ident.Contains(keyword.ToLower()))
                            {
                                DefaultComponentChange(ref componentData, null);
                            }
                        }
                    }
                }
                else
                {
                    foreach (string keyword in keywords)
                    {
                        if (componentData.ident.Contains(keyword) || componentData.ident.Contains(keyword.ToLower()))
                        {
                            DefaultComponentChange(ref componentData, null);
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
            }
        }

        /// <summary>
        /// Linear search of modelComponentConfig for the first entry whose gameObjectName equals
        /// name exactly (case-sensitive). Returns -1 when nothing matches or the list is empty.
        /// </summary>
        int GetConfigIdByGameObjectName(string name)
        {
            foreach (ModelComponentConfig modelComponentConfig in this.modelComponentConfig)
            {
                if (modelComponentConfig.gameObjectName == name)
                {
                    return modelComponentConfig.id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Linear search returning the first config with the given id, or null when no config has
        /// it. Duplicate ids resolve to the earliest entry.
        /// </summary>
        public ModelComponentConfig GetConfigById(int id)
        {
            foreach (ModelComponentConfig modelComponentConfig in this.modelComponentConfig)
            {
                if (modelComponentConfig.id == id)
                {
                    return modelComponentConfig;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the visual content of the config's named child with a prefab loaded from a
        /// ModelComponentSetup resource at path. Nothing happens if the config id is unknown or no
        /// child with the config's gameObjectName is found under this model.
        /// </summary>
        public void SetDefaultComponentDataFromSetupData(int configId, string path, bool bSaveSetup)
        {
            ModelComponentConfig modelComponentConfig = GetConfigById(configId);
            if (modelComponentConfig != null)
            {
                GameObject goComponent = Util.FindChildByName(gameObject, modelComponentConfig.gameObjectName);

                if (goComponent)
                {
                    // The child's own MeshFilter and MeshRenderer are removed so that only the
                    // instantiated prefab draws for this part.
                    MeshFilter meshFilter = goComponent.GetComponent<MeshFilter>();
                    if (meshFilter)
                    {
                        // Unity's Destroy is deferred to the end of the frame, so these components
                        // still exist for the rest of this call.
                        Destroy(meshFilter);
                    }

                    MeshRenderer meshRenderer = goComponent.GetComponent<MeshRenderer>();
                    if (meshRenderer)
                    {
                        Destroy(meshRenderer);
                    }

                    // Children are cleared before the resource is loaded. If nothing loads at
                    // path, the child is left without its mesh components and children, and no
                    // replacement is added.
                    Util.DestroyAllChildren(goComponent);

                    ModelComponentSetup modelComponentSetup = Resources.Load<ModelComponentSetup>(path);
                    if (modelComponentSetup)
                    {
                        GameObject goPrefab = Instantiate(modelComponentSetup.prefab);

                        // With worldPositionStays set to false, the prefab keeps its local
                        // position, rotation and scale, placing it relative to the component child
                        // rather than the world.
                        goPrefab.transform.SetParent(goComponent.transform, false);

                        // The prefab root gets a Selectable only if it has none. Its
                        // objectReference and componentConfigId are then copied to every
                        // GameObject returned by Util.GetAllChildren.
                        Selectable selectable = goPrefab.GetComponent<Selectable>();
                        if (!selectable)
                        {
                            selectable = goPrefab.AddComponent<Selectable>();
                        }

                        List<GameObject> children = Util.GetAllChildren(goPrefab);
                        foreach (GameObject child in children)
                        {
                            // AddComponent is used without a GetComponent check, so a child that
                            // already has a Selectable receives a second one carrying the root's
                            // values.
                            Selectable childSelectable = child.AddComponent<Selectable>();
                            childSelectable.objectReference = selectable.objectReference;
                            childSelectable.componentConfigId = selectable.componentConfigId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes setup data to a registered component when the config has a non-empty name, the
        /// name's Util.hashInt is non-zero, and GetComponentById finds a component for it.
        /// Otherwise it falls back to SetDefaultComponentDataFromSetupData. An unknown configId
        /// does nothing.
        /// </summary>
        public virtual void SetComponentDataFromSetupData(int configId, string path, bool bSaveSetup)
        {
            ModelComponentConfig modelComponentConfig = GetConfigById(configId);
            if (modelComponentConfig != null)
            {
                if (!string.IsNullOrEmpty(modelComponentConfig.name))
                {
                    int hashKey = Util.hashInt(modelComponentConfig.name);

                    // Zero is treated as "no key", the same rule ChangeComponent applies to
                    // hashName.
                    if (hashKey != 0)
                    {
                        ModelComponent component = GetComponentById(hashKey);
                        if (component != null)
                        {
                            // On this path the component handles the setup itself and the default
                            // child replacement below is skipped.
                            component.SetComponentDataFromSetupData(configId, path, bSaveSetup);

                            return;
                        }
                    }
                }

                SetDefaultComponentDataFromSetupData(configId, path, bSaveSetup);
            }
        }

        public void SetupMaterialsLOD() { }

        public void SetupMaterialsStandard() { }

        /// <summary>
        /// Removes all collision built for the model. Hulls are destroyed on each ConcaveCollider
        /// first, then ConcaveCollider and the three Weldetro collider types are removed from
        /// children. Exceptions are logged and not rethrown.
        /// </summary>
        public void DeleteModelCollision()
        {
            try
            {
                List<WeldetroCollider> colliders = new List<WeldetroCollider>();

                List<GameObject> children = Util.GetAllChildren(gameObject);
                foreach (GameObject child in children)
                {
                    // DestroyHulls is called while the ConcaveCollider components still exist.
                    // Once they are removed below, there is nothing left to call it on.
                    ConcaveCollider concaveCollider = child.GetComponent<ConcaveCollider>();
                    if (concaveCollider)
                    {
                        concaveCollider.DestroyHulls();
                    }
                }

                Util.RemoveComponentFromChildren<ConcaveCollider>(gameObject);

                Util.RemoveComponentFromChildren<WeldetroCollider>(gameObject);
                Util.RemoveComponentFromChildren<WeldetroBoxCollider>(gameObject);
                Util.RemoveComponentFromChildren<WeldetroMeshCollider>(gameObject);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Clears existing collision in the same way as DeleteModelCollision, then builds new
        /// collision for every child that has a MeshFilter and whose name lacks "Prop". It adds or
        /// reuses a WeldetroCompoundCollider there, builds its concave boxes, and stores the
        /// results in this.colliders, replacing the previous array. If an exception occurs, it is
        /// logged and this.colliders keeps its old value.
        /// </summary>
        public void GenerateModelCollision()
        {
            try
            {
                List<WeldetroCollider> colliders = new List<WeldetroCollider>();

                // The child list is gathered once, before removal, and reused by the build loop
                // below.
                List<GameObject> children = Util.GetAllChildren(gameObject);
                foreach (GameObject child in children)
                {
                    ConcaveCollider concaveCollider = child.GetComponent<ConcaveCollider>();
                    if (concaveCollider)
                    {
                        concaveCollider.DestroyHulls();
                    }
                }

                Util.RemoveComponentFromChildren<ConcaveCollider>(gameObject);

                Util.RemoveComponentFromChildren<WeldetroCollider>(gameObject);
                Util.RemoveComponentFromChildren<WeldetroBoxCollider>(gameObject);
                Util.RemoveComponentFromChildren<WeldetroMeshCollider>(gameObject);

                foreach (GameObject child in children)
                {
                    // The name test is case-sensitive: "Propeller" and "MainProp" are skipped, but
                    // "propeller" gets collision.
                    if (child.name.Contains("Prop"))
                    {
                        continue;
                    }

                    MeshFilter meshFilter = child.GetComponent<MeshFilter>();
                    if (meshFilter)
                    {
                        WeldetroCompoundCollider weldetroCompoundCollider = child.GetComponent<WeldetroCompoundCollider>();
                        if (!weldetroCompoundCollider)
                        {
                            weldetroCompoundCollider = child.AddComponent<WeldetroCompoundCollider>();
                        }

                        // The model's name is set as the data prefix before the boxes are created,
                        // so each collider is built under this model's name.
                        weldetroCompoundCollider.prefixDataName = gameObject.name;
                        weldetroCompoundCollider.CreateConcaveBoxes();

                        colliders.Add(weldetroCompoundCollider);
                    }
                }

                // If no child qualifies, this becomes an empty array, not null.
                this.colliders = colliders.ToArray();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Writes the model's collision data through CollisionUtil under the GameObject's name.
        /// Failures are logged, not thrown.
        /// </summary>
        public void WriteModelCollision()
        {
            try
            {
                CollisionUtil.WriteModelGameObjectFile(gameObject, gameObject.name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Only multi-rotor models do collision setup here, and they delegate it to multiRotorCtrl
        /// when one is present. External models and every other type do nothing.
        /// </summary>
        public void SetupCollision()
        {
            switch (modelType)
            {
                case ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    if (multiRotorCtrl != null)
                    {
                        multiRotorCtrl.SetupCollision();
                    }

                    break;
                case ModelType.E_MODEL_TYPE_EXTERNAL:
                    break;
            }
        }

        public void updateProgressBar(string msg, float progress)
        {

        }

        public void updateProgressBar(string strTitle, string strProgressMessage, float fT)
        {

        }

        /// <summary>
        /// Reloads a live component by trying four keys in order: hashName in modelComponents,
        /// hashName in m_ModelComponentsByReference, then Util.hashInt(ident) in each of those two.
        /// The first hit is reloaded, and the hash-keyed ChangeComponent then runs with the
        /// record's hashName. If hashName is zero or no key matches, nothing happens. A null record
        /// throws to the caller.
        /// </summary>
        public void ComponentReload(json.component_data componentData)
        {
            if (componentData.hashName != 0)
            {
                ModelComponent livModelComponent;
                if (modelComponents.TryGetValue(componentData.hashName, out livModelComponent))
                {
                    livModelComponent.Reload(componentData);

                    ChangeComponent(componentData.hashName, componentData);
                }
                else if (m_ModelComponentsByReference.TryGetValue(componentData.hashName, out livModelComponent))
                {
                    livModelComponent.Reload(componentData);

                    ChangeComponent(componentData.hashName, componentData);
                }
                else
                {
                    // The ident hash is computed only after both hashName lookups have failed.
                    int hashKey = Util.hashInt(componentData.ident);

                    if (modelComponents.TryGetValue(hashKey, out livModelComponent))
                    {
                        livModelComponent.Reload(componentData);

                        ChangeComponent(componentData.hashName, componentData);
                    }
                    else if (m_ModelComponentsByReference.TryGetValue(hashKey, out livModelComponent))
                    {
                        livModelComponent.Reload(componentData);

                        ChangeComponent(componentData.hashName, componentData);
                    }
                }
            }
        }

        /// <summary>
        /// Bakes one rotor's parts into an object named CombinedMainRotor or CombinedTailRotor,
        /// then adds the objects it combined to the front of m_CombinedRotorObjects. Any existing
        /// m_CombinedMesh is destroyed first, and m_CombinedMesh is not reassigned here. The
        /// pattern lists are filled only for helicopters; any other type passes two empty lists.
        /// </summary>
        private void BakeRotorParts(bool isMainRotor)
        {
            if (m_CombinedMesh)
            {
                Util.Destroy(m_CombinedMesh);
            }

            List<string> keywordsToInclude = new List<string>();
            List<string> keywordsToExclude = new List<string>();

            switch (m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        keywordsToInclude.Add("RotorAtSpeed");
                        keywordsToInclude.Add("AtSpeed");
                        keywordsToInclude.Add("atspeed");
                        keywordsToInclude.Add("pitch");
                        keywordsToInclude.Add("screen");
                        keywordsToInclude.Add("lcd");
                        keywordsToInclude.Add("SV_");
                        keywordsToInclude.Add("Cube");
                        keywordsToInclude.Add("Sphere");
                        keywordsToInclude.Add("RH_");
                        keywordsToInclude.Add("flybar");
                        keywordsToInclude.Add("Flybar");
                        keywordsToInclude.Add("Blade");
                        keywordsToInclude.Add("blade");
                        keywordsToInclude.Add("CF_TB");
                        
                        // The list named keywordsToInclude receives the other rotor's holder and
                        // clip names. For the main rotor that is TailRotorHolder and TailClip; for
                        // the tail rotor it is Main_Rot_Hold and MainClip.
                        if (isMainRotor)
                        {
                            keywordsToInclude.Add("TailRotorHolder");
                            keywordsToInclude.Add("TailClip");
                        }
                        else
                        {
                            keywordsToInclude.Add("Main_Rot_Hold");
                            keywordsToInclude.Add("MainClip");
                        }

                        keywordsToInclude.Add("glow");
                        keywordsToInclude.Add("Glow");
                        keywordsToInclude.Add("Canopy");
                        keywordsToInclude.Add("canopy");

                        // Servo, battery and generic component object names join the same list, so
                        // those parts are handled together with the patterns above.
                        foreach (DefaultModelComponent defaultModelComponent in m_Servos)
                        {
                            keywordsToInclude.Add(defaultModelComponent.gameObjectName);
                        }

                        foreach (DefaultModelComponent defaultModelComponent in m_Batteries)
                        {
                            keywordsToInclude.Add(defaultModelComponent.gameObjectName);
                        }

                        foreach (DefaultModelComponent defaultModelComponent in m_Components)
                        {
                            keywordsToInclude.Add(defaultModelComponent.gameObjectName);
                        }

                        // The list named keywordsToExclude receives this rotor's own holder and
                        // clip names, the reverse of the choice above.
                        if (isMainRotor)
                        {
                            keywordsToExclude.Add("Main_Rot_Hold");
                            keywordsToExclude.Add("MainClip");
                        }
                        else
                        {
                            keywordsToExclude.Add("TailRotorHolder");
                            keywordsToExclude.Add("TailClip");
                        }
                    }

                    break;
            }

            List<GameObject> combineList = new List<GameObject>();

            string modelId = "CombinedMainRotor";
            string prefix = "_MainRotor";
            if (!isMainRotor)
            {
                prefix = "_TailRotor";
                modelId = "CombinedTailRotor";
            }

            // keywordsToInclude is passed as BakeMesh's excludedStringPatterns and
            // keywordsToExclude as its includeStringPatterns. onlyIncludedMeshes is true here,
            // unlike in the chassis, tail and shadow bakes.
            GameObject combinedModelObject = BakeMesh(prefix, keywordsToInclude, keywordsToExclude,
                combineList, true, 1.0f);
            // Parenting and renaming happen only if BakeMesh returned an object. BakeMesh fills
            // combineList either way.
            if (combinedModelObject)
            {
                combinedModelObject.transform.SetParent(gameObject.transform);

                combinedModelObject.name = modelId;
            }

            // New objects are placed before the stored ones. With [A] already stored and [B, C]
            // combined now, the array becomes [B, C, A]. Repeated bakes keep growing it.
            combineList.AddRange(m_CombinedRotorObjects);
            m_CombinedRotorObjects = combineList.ToArray();
        }

        /// <summary>
        /// Appends the component's gameObjectName, then, for each non-null GameObject from
        /// GetGameObjects, its name and the names of all GameObjects returned by
        /// Util.GetAllChildren for it. Duplicate names are kept. A null component throws.
        /// </summary>
        private void AddExcludedString(ref List<string> excludedStringPatterns, ModelComponent component)
        {
            excludedStringPatterns.Add(component.gameObjectName);

            GameObject[] componentGameObjects = component.GetGameObjects();

            foreach (GameObject childGameObject in componentGameObjects)
            {
                if (childGameObject)
                {
                    excludedStringPatterns.Add(childGameObject.name);

                    List<GameObject> gameObjectChildren = Util.GetAllChildren(childGameObject);

                    foreach (GameObject gameObjectChild in gameObjectChildren)
                    {
                        excludedStringPatterns.Add(gameObjectChild.name);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the model's main combined mesh into m_CombinedMesh, named CombinedModel, and
        /// stores the objects BakeMesh put in combineList in combinedModelObjects. It finishes
        /// hidden, with the combined object inactive and the source renderers enabled. The previous
        /// combined mesh, if any, is destroyed first.
        /// </summary>
        private void BakeAllChassis(float reduction)
        {
            if (m_CombinedMesh)
            {
                Util.Destroy(m_CombinedMesh);
            }

            List<string> keywordsToInclude = new List<string>();
            List<string> keywordsToExclude = new List<string>();

            // These five patterns are added for every model type. The helicopter case adds more,
            // repeating some of them, such as SV_.
            keywordsToInclude.Add("Shadow");
            keywordsToInclude.Add("SV_");
            keywordsToInclude.Add("CD_");
            keywordsToInclude.Add("Cube.");
            keywordsToInclude.Add("Sphere.");

            switch (m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        keywordsToInclude.Add("RotorAtSpeed");
                        keywordsToInclude.Add("AtSpeed");
                        keywordsToInclude.Add("atspeed");
                        keywordsToInclude.Add("pitch");
                        keywordsToInclude.Add("screen");
                        keywordsToInclude.Add("lcd");
                        keywordsToInclude.Add("SV_");
                        keywordsToInclude.Add("Cube");
                        keywordsToInclude.Add("Sphere");
                        keywordsToInclude.Add("RH_");
                        keywordsToInclude.Add("flybar");
                        keywordsToInclude.Add("Flybar");
                        keywordsToInclude.Add("FlyBarRods");
                        keywordsToInclude.Add("Flybar");
                        keywordsToInclude.Add("FlyBar");
                        keywordsToInclude.Add("MotorRot");
                        keywordsToInclude.Add("MotorBase");

                        keywordsToInclude.Add("TailRotorHolder");
                        keywordsToInclude.Add("Main_Rot_Hold");
                        keywordsToInclude.Add("MainClip");
                        keywordsToInclude.Add("MainBladeClip");
                        keywordsToInclude.Add("MainBladeRotorClip");
                        keywordsToInclude.Add("TailClip");

                        keywordsToInclude.Add("MainGrip");
                        keywordsToInclude.Add("Grip1");
                        keywordsToInclude.Add("Grip2");
                        keywordsToInclude.Add("MainBladeGrip");
                        keywordsToInclude.Add("TailGrip");
                        keywordsToInclude.Add("TailBladeClip");

                        keywordsToInclude.Add("CF_TB");

                        keywordsToInclude.Add("glow");
                        keywordsToInclude.Add("Glow");
                        keywordsToInclude.Add("Canopy");
                        keywordsToInclude.Add("canopy");

                        // Servos, batteries, generic components, mufflers and the canopy
                        // contribute their object names and the names of all their children. These
                        // go to the list passed as BakeMesh's excludedStringPatterns.
                        foreach (DefaultModelComponent defaultModelComponent in m_Servos)
                        {
                            AddExcludedString(ref keywordsToInclude, defaultModelComponent);
                        }

                        foreach (DefaultModelComponent defaultModelComponent in m_Batteries)
                        {
                            AddExcludedString(ref keywordsToInclude, defaultModelComponent);
                        }

                        foreach (DefaultModelComponent defaultModelComponent in m_Components)
                        {
                            AddExcludedString(ref keywordsToInclude, defaultModelComponent);
                        }

                        foreach (MufflerComponent muffler in m_Mufflers)
                        {
                            AddExcludedString(ref keywordsToInclude, muffler);
                        }

                        AddExcludedString(ref keywordsToInclude, m_Canopy);

                        // Static and dynamic rotor objects add only their own names, not their
                        // children's. Null entries are skipped.
                        foreach (RotorComponent rotorComponent in m_Rotors)
                        {
                            foreach (GameObject gameObject in rotorComponent.m_StaticObjects)
                            {
                                if (gameObject)
                                {
                                    keywordsToInclude.Add(gameObject.name);
                                }
                            }
                        }

                        foreach (RotorComponent rotorComponent in m_Rotors)
                        {
                            foreach (GameObject gameObject in rotorComponent.m_DynamicObjects)
                            {
                                if (gameObject)
                                {
                                    keywordsToInclude.Add(gameObject.name);
                                }
                            }
                        }

                        // Muffler object names are added a second time (AddExcludedString already
                        // added them above). Duplicates are kept.
                        foreach (MufflerComponent muffler in m_Mufflers)
                        {
                            keywordsToInclude.Add(muffler.gameObjectName);
                        }

                        // This list is passed as BakeMesh's includeStringPatterns. It covers
                        // frame, belt, skid, boom, tail, holder and head names, plus every rotor's
                        // faded objects.
                        keywordsToExclude.Add("Gear");
                        keywordsToExclude.Add("Dampeners");
                        keywordsToExclude.Add("Chassis");
                        keywordsToExclude.Add("Frame");
                        keywordsToExclude.Add("Belt");
                        keywordsToExclude.Add("Skid");
                        keywordsToExclude.Add("UpperFrame");
                        keywordsToExclude.Add("ServoFrame");
                        keywordsToExclude.Add("MotorMount");
                        keywordsToExclude.Add("esc-tray");  

                        keywordsToExclude.Add("Boom");
                        keywordsToExclude.Add("TailFin");
                        keywordsToExclude.Add("Vertical_Stab");
                        keywordsToExclude.Add("TailCage");
                        keywordsToExclude.Add("Virtical_SM");
                        keywordsToExclude.Add("TailGearBox");

                        keywordsToExclude.Add("TailRotorHolder");
                        keywordsToExclude.Add("Main_Rot_Hold");
                        keywordsToExclude.Add("MainClip");
                        keywordsToExclude.Add("TailClip");
                        keywordsToExclude.Add("CF_TB");

                        keywordsToExclude.Add("MaiHead");
                        keywordsToExclude.Add("MainHead");

                        // Unlike the static and dynamic loops, faded entries are not null-checked.
                        // A null entry throws here, and BakeModel logs the exception.
                        foreach (RotorComponent rotorComponent in m_Rotors)
                        {
                            foreach (GameObject gameObject in rotorComponent.m_FadedObjects)
                            {
                                keywordsToExclude.Add(gameObject.name);
                            }
                        }
                    }

                    break;
            }

            List<GameObject> combineList = new List<GameObject>();

            string modelId = "CombinedModel";

            // reduction is passed through unchanged, and onlyIncludedMeshes is false, as in the
            // other chassis bakes.
            m_CombinedMesh = BakeMesh("_Main", keywordsToInclude, keywordsToExclude,
                combineList, false, reduction);
            if (m_CombinedMesh)
            {
                m_CombinedMesh.transform.SetParent(gameObject.transform);

                m_CombinedMesh.name = modelId;
            }

            // Records the source objects so that SetCombinedMeshVisible can swap their renderers
            // against the combined mesh.
            combinedModelObjects = combineList.ToArray();

            // Left hidden after baking. Passing false deactivates the combined object and
            // re-enables the source renderers, and also sends OnToggleMesh(false) to every
            // component.
            SetCombinedMeshVisible(false);
        }

        private void SetupCombinedMeshShadow()
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SetupCombinedMeshShaders()
        {
            try
            {
                LODManager lodManager = LODManager.instance;

                List<GameObject> children = Util.GetAllChildren(m_CombinedMesh);
                foreach (GameObject child in children)
                {
                    Renderer meshRenderer = child.GetComponent<Renderer>();

                    foreach (Material material in meshRenderer.sharedMaterials)
                    {
                        if (material && material.shader)
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Switches between the combined mesh and the individual source renderers. True activates
        /// m_CombinedMesh and disables each MeshRenderer in m_CombinedModelObjects; false does the
        /// reverse. The flag is always stored, and OnToggleMesh(val) reaches every component even
        /// when no combined mesh exists. On Windows standalone players, unused assets are unloaded
        /// at the end of every call.
        /// </summary>
        private void SetCombinedMeshVisible(bool val)
        {
            try
            {
                m_CombinedMeshVisible = val;

                if (m_CombinedMesh)
                {
                    ApplicationManager applicationManager = ApplicationManager.instance;

                    if (val)
                    {
                        m_CombinedMesh.SetActive(true);

                        SetupCombinedMeshShadow();

                        // Sources are hidden only after the combined object is active, so one of
                        // the two representations is drawn at each step.
                        foreach (GameObject combinedModelObject in m_CombinedModelObjects)
                        {
                            MeshRenderer renderer = combinedModelObject.GetComponent<MeshRenderer>();
                            if (renderer)
                            {
                                renderer.enabled = false;
                            }
                        }
                    }
                    else
                    {
                        m_CombinedMesh.SetActive(false);

                        foreach (GameObject combinedModelObject in m_CombinedModelObjects)
                        {
                            MeshRenderer renderer = combinedModelObject.GetComponent<MeshRenderer>();
                            if (renderer)
                            {
                                renderer.enabled = true;
                            }
                        }
                    }
                }

                // This loop runs outside the m_CombinedMesh check, so components hear the toggle
                // even when there is nothing to swap.
                foreach (ModelComponent component in m_ModelComponents.Values)
                {
                    component.OnToggleMesh(val);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Placed in finally, so the unload also happens when a component throws during
                // OnToggleMesh.
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    Resources.UnloadUnusedAssets();
                }
            }
        }

        /// <summary>
        /// Bakes the chassis group, whose names (Chassis, Frame, belts, Skid, frames, motor mount,
        /// ESC tray) go to BakeMesh's includeStringPatterns, into an object named CombinedModel.
        /// Afterwards it disables the combined sources' renderers. The result is parented but not
        /// stored in a field, and m_CombinedMesh is untouched. Patterns are filled only for
        /// helicopters.
        /// </summary>
        private void BakeMainChassis()
        {
            List<string> keywordsToInclude = new List<string>();
            List<string> keywordsToExclude = new List<string>();

            switch (m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        keywordsToInclude.Add("RotorAtSpeed");
                        keywordsToInclude.Add("AtSpeed");
                        keywordsToInclude.Add("atspeed");
                        keywordsToInclude.Add("pitch");
                        // Patterns such as SV_, Cube and Sphere are matched as substrings by
                        // BakeMesh's caller convention, so they cover every object whose name
                        // contains them.
                        keywordsToInclude.Add("SV_");
                        keywordsToInclude.Add("Cube");
                        keywordsToInclude.Add("Sphere");
                        keywordsToInclude.Add("RH_");
                        keywordsToInclude.Add("FlyBarRods");
                        keywordsToInclude.Add("Flybar");
                        keywordsToInclude.Add("flybar");
                        keywordsToInclude.Add("Flybar");
                        keywordsToInclude.Add("glow");
                        keywordsToInclude.Add("Glow");

                        keywordsToExclude.Add("Chassis");
                        keywordsToExclude.Add("Frame");
                        keywordsToExclude.Add("BeltRear");
                        keywordsToExclude.Add("BeltFront");
                        keywordsToExclude.Add("Skid");
                        keywordsToExclude.Add("UpperFrame");
                        keywordsToExclude.Add("ServoFrame");
                        keywordsToExclude.Add("MotorMount");
                        keywordsToExclude.Add("esc-tray");
                    }

                    break;
            }

            List<GameObject> combineList = new List<GameObject>();

            string modelId = "CombinedModel";

            GameObject combinedModelObject = BakeMesh("_MainChassis", keywordsToInclude, keywordsToExclude,
                combineList, false, 1.0f);
            if (combinedModelObject)
            {
                combinedModelObject.transform.SetParent(gameObject.transform);

                combinedModelObject.name = modelId;
            }

            // The source renderers stay disabled afterwards, since this bake is not switched back
            // by SetCombinedMeshVisible.
            GameObject[] combinedModelObjects = combineList.ToArray();
            foreach (GameObject combinedModelObject1 in combinedModelObjects)
            {
                MeshRenderer renderer = combinedModelObject1.GetComponent<MeshRenderer>();
                if (renderer)
                {
                    renderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Bakes the tail group (boom, fins, stabiliser, cage, gearbox names, passed as
        /// includeStringPatterns) into another object named CombinedModel, then disables the
        /// combined sources' renderers. Patterns are filled only for helicopters. Three bakes share
        /// the name CombinedModel, so a lookup by name cannot tell them apart.
        /// </summary>
        private void BakeTail()
        {
            List<string> keywordsToInclude = new List<string>();
            List<string> keywordsToExclude = new List<string>();

            switch (m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        keywordsToInclude.Add("RotorAtSpeed");
                        keywordsToInclude.Add("AtSpeed");
                        keywordsToInclude.Add("atspeed");
                        keywordsToInclude.Add("pitch");
                        keywordsToInclude.Add("SV_");
                        keywordsToInclude.Add("Cube");
                        keywordsToInclude.Add("Sphere");
                        keywordsToInclude.Add("RH_");
                        keywordsToInclude.Add("glow");
                        keywordsToInclude.Add("Glow");

                        keywordsToExclude.Add("Boom");
                        keywordsToExclude.Add("TailFin");
                        keywordsToExclude.Add("Vertical_Stab");
                        keywordsToExclude.Add("TailCage");
                        keywordsToExclude.Add("Virtical_SM");
                        keywordsToExclude.Add("TailGearBox");
                    }

                    break;
            }

            List<GameObject> combineList = new List<GameObject>();

            string modelId = "CombinedModel";

            // Same argument order as the other bakes: the first list goes to
            // excludedStringPatterns and the second to includeStringPatterns.
            GameObject combinedModelObject = BakeMesh("_Tail", keywordsToInclude, keywordsToExclude, combineList, false, 1.0f);
            if (combinedModelObject)
            {
                combinedModelObject.transform.SetParent(gameObject.transform);

                combinedModelObject.name = modelId;
            }

            // Sources are disabled permanently here, with no matching re-enable path in this
            // class.
            GameObject[] combinedModelObjects = combineList.ToArray();
            foreach (GameObject combinedModelObject1 in combinedModelObjects)
            {
                MeshRenderer renderer = combinedModelObject1.GetComponent<MeshRenderer>();
                if (renderer)
                {
                    renderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Combined chassis are only baked for helicopters, and only when the scene contains a
        /// WeldetroMultiMeshBaker. Other model types are left unchanged.
        /// </summary>
        public void BakeModel(float reduction)
        {
            try
            {
                if (m_CombinedMesh)
                {
                }

                // Tests the modelType property, while the bake methods switch on m_ModelType.
                // Exceptions from the bake, such as a null faded rotor object or a null canopy,
                // are caught and logged below.
                if (modelType == ModelType.E_MODEL_TYPE_HELICOPTER)
                {
                    WeldetroMultiMeshBaker weldetroMultiMeshBaker = FindObjectOfType<WeldetroMultiMeshBaker>();
                    if (weldetroMultiMeshBaker)
                    {
                        BakeAllChassis(reduction);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Bakes a shadow caster named ShadowCaster into m_ShadowCaster from helicopter patterns,
        /// with frame and boom names passed as includeStringPatterns. CombinedModel is among the
        /// excluded patterns, so previously baked chassis or tail objects are kept out. It then
        /// enables the shadow sources' renderers and disables the combined-model sources'
        /// renderers. There is no try block, so errors reach the caller.
        /// </summary>
        public void BakeShadow()
        {
            List<string> keywordsToInclude = new List<string>();
            List<string> keywordsToExclude = new List<string>();

            switch (m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        keywordsToInclude.Add("RotorAtSpeed");
                        keywordsToInclude.Add("AtSpeed");
                        keywordsToInclude.Add("atspeed");
                        keywordsToInclude.Add("pitch");
                        keywordsToInclude.Add("SV_");
                        keywordsToInclude.Add("Cube");
                        keywordsToInclude.Add("Sphere");
                        keywordsToInclude.Add("RH_");
                        keywordsToInclude.Add("flybar");
                        keywordsToInclude.Add("Flybar");
                        keywordsToInclude.Add("tailblade");
                        keywordsToInclude.Add("TailBlade");
                        keywordsToInclude.Add("mainblade");
                        keywordsToInclude.Add("MainBlade");
                        keywordsToInclude.Add("blade");
                        keywordsToInclude.Add("Blade");
                        keywordsToInclude.Add("TailRotorHolder");
                        keywordsToInclude.Add("Main_Rot_Hold");
                        keywordsToInclude.Add("glow");
                        keywordsToInclude.Add("Glow");
                        keywordsToInclude.Add("CombinedModel");
                        keywordsToInclude.Add("Canopy");
                        keywordsToInclude.Add("canopy");

                        keywordsToExclude.Add("Chassis");
                        keywordsToExclude.Add("Frame");
                        keywordsToExclude.Add("BeltRear");
                        keywordsToExclude.Add("BeltFront");
                        keywordsToExclude.Add("Skid");
                        keywordsToExclude.Add("UpperFrame");
                        keywordsToExclude.Add("ServoFrame");
                        keywordsToExclude.Add("MotorMount");
                        keywordsToExclude.Add("esc-tray");

                        keywordsToExclude.Add("Boom");
                        keywordsToExclude.Add("TailFin");
                        keywordsToExclude.Add("TailCage");
                    }

                    break;
            }

            List<GameObject> combineList = new List<GameObject>();

            string modelId = "ShadowCaster";
            // m_ShadowCaster is overwritten without destroying an earlier caster.
            m_ShadowCaster = BakeMesh("_Shadow", keywordsToInclude, keywordsToExclude, combineList, false, 1.0f);
            if (m_ShadowCaster)
            {
                m_ShadowCaster.transform.SetParent(gameObject.transform);

                m_ShadowCaster.name = modelId;
            }

            // This replaces the previous shadow source list rather than appending to it.
            m_CombinedShadowObjects = combineList.ToArray();

            foreach (GameObject shadowObject in m_CombinedShadowObjects)
            {
                MeshRenderer renderer = shadowObject.GetComponent<MeshRenderer>();
                if (renderer)
                {
                    renderer.enabled = true;
                }
            }

            // Runs after the shadow loop, so an object present in both arrays ends up with its
            // renderer disabled.
            foreach (GameObject combinedModelObject in m_CombinedModelObjects)
            {
                MeshRenderer renderer = combinedModelObject.GetComponent<MeshRenderer>();
                if (renderer)
                {
                    renderer.enabled = false;
                }
            }
        }

        public void CreateCombinedMaterialAssets(MB3_TextureBaker target, string pth)
        {
        }

        public static void ConfigureMutiMaterialsFromObjsToCombine(MB3_TextureBaker mom)
        {
        }

        /// <summary>
        /// Rebuilds the scene's MB3_MultiMeshBaker output from the MB3_TextureBaker on the same
        /// GameObject. It clears the mesh, copies the texture bake results, adds the texture
        /// baker's objects to combine, then bakes. It throws if the scene has no MB3_MultiMeshBaker
        /// or that object lacks an MB3_TextureBaker.
        /// </summary>
        public void BakeMesh()
        {
            MB3_MultiMeshBaker multiMeshBaker = FindObjectOfType<MB3_MultiMeshBaker>();
            // This local shadows the model's own gameObject property; from here on it refers to
            // the baker's object.
            GameObject gameObject = multiMeshBaker.gameObject;
            MB3_TextureBaker textureBaker = gameObject.GetComponent<MB3_TextureBaker>();
            MB3_MultiMeshBaker meshCombiner = gameObject.GetComponent<MB3_MultiMeshBaker>();
            meshCombiner.ClearMesh();
            meshCombiner.textureBakeResults = textureBaker.textureBakeResults;
            // The delete list is null, so this call only adds objects to the combiner.
            meshCombiner.AddDeleteGameObjects(textureBaker.GetObjectsToCombine().ToArray(), null, true);
            bool success = false;
            MeshBakerUtil.BakeIntoCombined(meshCombiner, out success);
        }

        public IEnumerator BakeMeshCo(string assetName,
            List<string> excludedStringPatterns,
            List<string> includeStringPatterns,
            bool onlyIncludedMeshes)
        {
            return null;
        }

        private void MeshProgress(string strTitle, string strMessage, float fT)
        {
            int percent = Mathf.RoundToInt(fT * 100f);
        }

        public GameObject BakeMesh(string assetName,
            List<string> excludedStringPatterns,
            List<string> includeStringPatterns,
            List<GameObject> combineList,
            bool onlyIncludedMeshes,
            float reduction)
        {
            return null;
        }

        /// <summary>
        /// Reapplies quality, shader features, volume and shadow volumes in that order, then
        /// forwards OnReset to each non-null component. The first exception stops the remaining
        /// steps and is logged.
        /// </summary>
        public void OnReset()
        {
            try
            {
                SetupQuality();

                SetupShaderFeatures();

                SetupVolume();

                SetupShadowVolumes();

                // The parameterless GetComponents() here is this class's own method returning
                // List<ModelComponent>, not Unity's generic GetComponents<T>. The local also
                // shadows the modelComponents field.
                List<ModelComponent> modelComponents = GetComponents();

                foreach (ModelComponent component in modelComponents)
                {
                    if (component != null)
                    {
                        component.OnReset();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Forwards the entered state to each non-null component in m_ModelComponents. There is no
        /// try, so a throwing component stops the loop and the exception reaches the caller.
        /// </summary>
        public void OnEnterModelState(ModelStates state)
        {
            foreach (ModelComponent component in m_ModelComponents.Values)
            {
                if (component != null)
                {
                    component.OnEnterModelState(state);
                }
            }
        }

        /// <summary>
        /// Same forwarding as OnEnterModelState, for leaving a state. Components later in
        /// enumeration order are skipped if an earlier one throws.
        /// </summary>
        public void OnLeaveModelState(ModelStates state)
        {
            foreach (ModelComponent component in m_ModelComponents.Values)
            {
                if (component != null)
                {
                    component.OnLeaveModelState(state);
                }
            }
        }

        /// <summary>
        /// Forwards the workbench state to each non-null component. An exception is logged, and
        /// components after the failing one do not receive the state.
        /// </summary>
        public virtual void OnEnterWorkbenchState(ModelWorkbenchStates state)
        {
            try
            {
                switch (state)
                {
                    case ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                        {
                        }

                        break;
                }

                foreach (ModelComponent component in m_ModelComponents.Values)
                {
                    if (component != null)
                    {
                        component.OnEnterWorkbenchState(state);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Forwards leaving a workbench state to each non-null component. As in
        /// OnEnterWorkbenchState, an exception is logged and ends the loop early.
        /// </summary>
        public virtual void OnLeaveWorkbenchState(ModelWorkbenchStates state)
        {
            try
            {
                foreach (ModelComponent component in m_ModelComponents.Values)
                {
                    if (component != null)
                    {
                        component.OnLeaveWorkbenchState(state);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
