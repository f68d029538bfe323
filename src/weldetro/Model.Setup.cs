/*
 * Sets up and drives a model built from a hierarchy of child GameObjects and a set of component
 * objects such as rotors, mufflers, engines and wheels. In play mode InitialiseModel wires UI
 * handlers, builds the component dictionaries, initialises each component, loads the stored setup
 * and announces the model through a "modelStart" plugin event that carries its serialized
 * model_data. The refresh path (RefreshSetup, RefreshSetupLOD, Setup) hides helper geometry by
 * name, sets layers and selection, builds type-specific controllers, writes JSON files under
 * media/datafiles/models and resolves sound events from the reference database. UpdateModel,
 * UpdateModelLate and UpdateModelFixed are the per-frame, late and fixed-step entry points. Each
 * one reassigns every component's owner before forwarding the call, and the fixed step also posts
 * model data to multiplayer at most every three seconds.
 */
namespace weldetro
{
	using UnityEngine;
	using FMODUnity;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using weldetro.json;
	using UnityEngine.Events;
	using Debug = UnityEngine.Debug;


	public partial class Model : MonoBehaviour
	{		
		/// <summary>
		/// Runs the play-mode start-up sequence and returns at once outside play mode or when no
		/// ApplicationManager instance exists. The whole body sits in one try, so an exception at
		/// any step skips every later step and is only logged.
		/// </summary>
		public void InitialiseModel()
		{
			try
			{
                if (!Application.isPlaying) { return; }
                ApplicationManager a = ApplicationManager.instance;
                if (!a) { return; }
                ApplicationManager.sceneLoaded += SceneWasLoaded;
                ApplicationManager.sceneUnloaded += SceneUnloaded;
                // Removing the menu handlers before adding them again below keeps at most one
                // subscription of each, even if the model is initialised more than once.
                UIManager.enterFullscreenMenu -= OnEnterFullscreenMenu;
                UIManager.leaveFullscreenMenu -= OnLeaveFullscreenMenu;
                if (m_Rotors != null)
                {
                    // Picks the main rotor from m_Rotors. If several rotors are of type MAIN, the
                    // last one in the array wins; if none is, m_MainRotor keeps whatever value it
                    // already had.
                    foreach (RotorComponent rot in m_Rotors)
                    {
                        if (rot != null)
                        {
                            if (rot.rotorType == RotorComponent.ERotorType.EROTOR_TYPE_MAIN)
                            {
                                m_MainRotor = rot;
                            }
                        }
                    }
                }
                SetupShaderFeatures();
                UIManager.enterFullscreenMenu += OnEnterFullscreenMenu;
                UIManager.leaveFullscreenMenu += OnLeaveFullscreenMenu;
                SetupCrashSoundEvent();
                if (modelSoundEvent)
                {
                    modelSoundEvent.SetupData();
                }
                // The component dictionary is built before the reference dictionary and the
                // selectable list. Network avatars skip transformation data and get their
                // component defaults near the end instead.
                BuildComponentDictionary();
                
                if (!isNetworkAvatar)
                {
                    BuildTransformationData();
                }
                BuildComponentsByReferenceDictionary();
				UpdateSelectableComponents();
				
				List<ModelComponent> modelComponentArray = GetComponents();
				// Each component's Init is wrapped on its own, so a component that throws is
				// logged and the rest still initialise. This method assigns owner only in a later
				// loop, after Init has run.
				foreach (ModelComponent component in modelComponentArray)
				{
					if (component != null)
					{
                        try
                        {
                            component.Init();
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
					}
				}
                SetupQuality();
                SetupMeshLOD();
                // UpdateComponentConfigFromSetup runs both before and after the two load calls.
                // modelData is taken only after the second run, so it comes from the state left
                // after loading.
                UpdateComponentConfigFromSetup();
                LoadComponentsFromModelSetup();
                LoadModelSetup();
                UpdateComponentConfigFromSetup();
                modelData = ToJson();

                // Every non-null component from a fresh GetComponents call gets this model as
                // owner. This happens before selection, collision, volume and render-queue setup
                // run.
                List<ModelComponent> modelComponents = GetComponents();
                foreach (ModelComponent modelComponent in modelComponents)
                {
                    if(modelComponent != null)
                    {
                        modelComponent.owner = this;
                    }
                }
                SetupSelectables();
				SetupCollision();
                SetupVolume();
                SetupRenderQueue();
                // Shadow casting is set up for each value in the modelComponents dictionary rather
                // than for the list used above.
                foreach (ModelComponent shadowComponent in this.modelComponents.Values)
                {
                    shadowComponent.SetupShadowCasting();
                }
                isUpdatingTransformations = false;
                
                // Every Light under the model, including one on the root, is switched off by
                // deactivating its GameObject, which also hides everything beneath that object.
                Light[] lights = GetComponentsInChildren<Light>();
                foreach(Light l in lights)
                {
                    l.gameObject.SetActive(false);
                }

                if (isNetworkAvatar)
                {
                    SetupComponentNetworkDefaults();
                }

                if(a)
                {
                    // The plugin event carries the JSON of the modelData snapshot in arg1. When
                    // serialization yields an empty string, arg1 keeps its default.
                    PluginEvent pev = new PluginEvent();
                    string modelDataJson = JsonUtility.ToJson(modelData);
                    if(!string.IsNullOrEmpty(modelDataJson))
                    {
                        pev.arg1 = modelDataJson;
                    }
                    
                    a.SendPluginEvent("modelStart", pev);
                }
            }
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
        /// <summary>
        /// Builds a model_data snapshot. Helicopters and planes add one component_data per entry in
        /// m_ModelComponentsByReference, in the dictionary's enumeration order, while cars add only
        /// the fourWheeledVehicle entry when it exists. Any other model type, such as multi-rotor,
        /// returns the snapshot with no components added.
        /// </summary>
        public model_data ToJson()
        {
            model_data data = new model_data();


            switch (m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    foreach(ModelComponent mc in m_ModelComponentsByReference.Values)
                    {
                        component_data component = mc.ToJson();
                        data.components.Add(component);
                    }
                    break;
                case ModelType.E_MODEL_TYPE_PLANE:
                    foreach (ModelComponent mc in m_ModelComponentsByReference.Values)
                    {
                        component_data component = mc.ToJson();
                        data.components.Add(component);
                    }
                    break;
                case ModelType.E_MODEL_TYPE_CAR:
                    if (fourWheeledVehicle != null)
                    {
                        component_data component = fourWheeledVehicle.ToJson();
                        data.components.Add(component);
                    }
                    break;

            }

            return data;
        }

        /// <summary>
        /// Replaces m_SelectionExclusion with a fixed name list for helicopters or planes. For
        /// every other model type the existing array is left unchanged.
        /// </summary>
        void SetupSelection()
        {
            switch(m_ModelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        m_SelectionExclusion = new string[]
                            {
                                "MainRotorAtSpeed",
                                "TailRotorAtSpeed",
                            };
                    }
                    break;
                case ModelType.E_MODEL_TYPE_PLANE:
                    {
                        m_SelectionExclusion = new string[]
                            {
                                "PropRotor",
                            };
                    }
                    break;
            }
        }
		void SetupHeli()
		{
			try
			{
			}
			catch (System.Exception e)
			{
                Debug.LogException(e);
			}
		}
		
		void SetupPlane()
		{
			try
			{
            }
			catch (System.Exception e)
			{
                Debug.LogException(e);
			}
		}

        /// <summary>
        /// Odin Inspector's Button attribute shows each of these methods as a clickable button in
        /// the Unity Inspector.
        /// </summary>
        [Sirenix.OdinInspector.Button]
		public void ResetModel()
		{

		}
        [Sirenix.OdinInspector.Button]
        private void ActivateAllObjects()
        {
            // Activates every object that Util.GetAllChildren returns for the model root.
            List<GameObject> children = Util.GetAllChildren(this.gameObject);
            foreach (GameObject go in children)
            {
                go.SetActive(true);
            }
        }
        [Sirenix.OdinInspector.Button]
        private void ActivateObjects()
        {
            ActivateGameObjectByStringPattern(this.gameObject, "ServoHorn");
        }
        [Sirenix.OdinInspector.Button]
        private void DeactivateTruckObjects()
        {
            DeactivateGameObjectByStringPattern(this.gameObject, "Cube.");
        }
		[Sirenix.OdinInspector.Button]
		private void DeactivateObjects()
		{
            // Each pattern is a case-sensitive substring test applied over the whole hierarchy, so
            // "Cube" also matches names such as "Cube_2" or "MyCube", while "stand_" and "Stand_"
            // match different names.
            DeactivateGameObjectByStringPattern(this.gameObject, "Stand");
			DeactivateGameObjectByStringPattern(this.gameObject, "Sphere_");
			DeactivateGameObjectByStringPattern(this.gameObject, "Sphere");
			DeactivateGameObjectByStringPattern(this.gameObject, "CD_");
			DeactivateGameObjectByStringPattern(this.gameObject, "SV_");
			DeactivateGameObjectByStringPattern(this.gameObject, "Cube_");
			DeactivateGameObjectByStringPattern(this.gameObject, "Cube");
			DeactivateGameObjectByStringPattern(this.gameObject, "CanopyFixing");
			DeactivateGameObjectByStringPattern(this.gameObject, "pitchgauge");
			DeactivateGameObjectByStringPattern(this.gameObject, "pitchguage");
			DeactivateGameObjectByStringPattern(this.gameObject, "pitchgauge_001");
			DeactivateGameObjectByStringPattern(this.gameObject, "pitchguage_001");
			DeactivateGameObjectByStringPattern(this.gameObject, "Shadow");
			DeactivateGameObjectByStringPattern(this.gameObject, "GlowRope");
			DeactivateGameObjectByStringPattern(this.gameObject, "Collision");
			DeactivateGameObjectByStringPattern(this.gameObject, "x1_");
			DeactivateGameObjectByStringPattern(this.gameObject, "x2_");
			DeactivateGameObjectByStringPattern(this.gameObject, "x3_");
			DeactivateGameObjectByStringPattern(this.gameObject, "x4_");
			DeactivateGameObjectByStringPattern(this.gameObject, "x5_");
			DeactivateGameObjectByStringPattern(this.gameObject, "y1_");
			DeactivateGameObjectByStringPattern(this.gameObject, "y2_");
			DeactivateGameObjectByStringPattern(this.gameObject, "y3_");
			DeactivateGameObjectByStringPattern(this.gameObject, "y4_");
			DeactivateGameObjectByStringPattern(this.gameObject, "y5_");
			DeactivateGameObjectByStringPattern(this.gameObject, "z1_");
			DeactivateGameObjectByStringPattern(this.gameObject, "z2_");
			DeactivateGameObjectByStringPattern(this.gameObject, "z3_");
			DeactivateGameObjectByStringPattern(this.gameObject, "z4_");
			DeactivateGameObjectByStringPattern(this.gameObject, "z5_");
			DeactivateGameObjectByStringPattern(this.gameObject, "stand_");
			DeactivateGameObjectByStringPattern(this.gameObject, "Stand_");
			DeactivateGameObjectByStringPattern(this.gameObject, "ColVol");
            DeactivateGameObjectByStringPattern(this.gameObject, "Grid");
            DeactivateGameObjectByStringPattern(this.gameObject, "RH_");
		}
		
		private void MakeMaterialsStandard()
		{
        }
		
		/// <summary>
		/// Copies label, resource name and model id from the reference setup data. With no
		/// reference data, all three keep their current values.
		/// </summary>
		public void UpdatePropertiesFromSetup()
		{
			if( m_ReferenceModelSetupData != null)
			{
				m_Label = m_ReferenceModelSetupData.modelName;
				m_ResourceName = m_ReferenceModelSetupData.resourceName;
				m_ModelId = m_ReferenceModelSetupData.referenceId;
			}
		}

        void SetupDebugObjects()
        {

            try
            {
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Writes the indented scene-graph JSON to
        /// &lt;dataPath&gt;/../media/datafiles/models/&lt;nodeFileName&gt;.uscene and overwrites
        /// any existing file. nodeFileName is set by SetupDataFile, so that method must run first
        /// for the name to match the model. A missing directory or write error is caught and
        /// logged.
        /// </summary>
        public void SetupSceneFile()
        {
            try
            {
                scene_node_data data = Util.GetSceneGraph(this.gameObject);
                if (data != null)
                {
                    string json = JsonUtility.ToJson(data, true);
                    string path = Path.Combine(Application.dataPath, "../media/datafiles/models/" + nodeFileName + ".uscene");
                    File.WriteAllText(path, json);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        public void SetupDataFile()
        {
            try
            {
                // Serializes the hierarchy through Util.ToJsonStruct and writes it as indented
                // JSON. The file name is the GameObject name with Unity's "(Clone)" suffix
                // removed, e.g. "Quad(Clone)" becomes "Quad.json", and it is kept in nodeFileName
                // for SetupSceneFile.
                scene_node_data data = Util.ToJsonStruct(this.gameObject);
                string json = JsonUtility.ToJson(data, true);
                nodeFileName = this.gameObject.name.Replace("(Clone)", string.Empty);
                string path = Path.Combine(Application.dataPath, "../media/datafiles/models/" + nodeFileName + ".json");
                File.WriteAllText(path, json);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
		/// <summary>
		/// Rebuilds sound emitters from scratch. It destroys the FMOD bank loaders on this object
		/// and every StudioEventEmitter or WeldetroSoundEmitter on it or its children, and then
		/// each model component sets up its own sound.
		/// </summary>
		public void SetupSound()
		{
            StudioBankLoader[] bankLoaders = GetComponents<StudioBankLoader>();
            foreach( StudioBankLoader sbl in bankLoaders)
            {
                Util.Destroy(sbl);
            }
            StudioEventEmitter[] studioEmitters = GetComponents<StudioEventEmitter>();
			foreach (StudioEventEmitter sE in studioEmitters)
				Util.Destroy(sE);
            studioEmitters = GetComponentsInChildren<StudioEventEmitter>();
			foreach (StudioEventEmitter sE in studioEmitters)
				Util.Destroy(sE);
            WeldetroSoundEmitter[] weldetroSoundEmitters = GetComponents<WeldetroSoundEmitter>();
            foreach (WeldetroSoundEmitter sE in weldetroSoundEmitters)
                Util.Destroy(sE);
            weldetroSoundEmitters = GetComponentsInChildren<WeldetroSoundEmitter>();
            foreach (WeldetroSoundEmitter sE in weldetroSoundEmitters)
                Util.Destroy(sE);
            // Components are reached through the int-keyed component dictionary. Each entry's
            // SetupSound runs after the old emitters are destroyed, so anything it adds survives
            // this pass.
            Dictionary<int, ModelComponent> modelComponentDictionary = GetComponentDictionary();
            foreach (KeyValuePair<int, ModelComponent> componentPair in modelComponentDictionary)
            {
                componentPair.Value.SetupSound();
            }
            try
            {
                // A crash emitter is added to the root only when none is assigned yet, so repeat
                // calls reuse the existing one.
                if (!crashSoundEvent)
                {
                    crashSoundEvent = base.gameObject.AddComponent<WeldetroSoundEmitter>();
                }
                if (crashSoundEvent)
                {
                    string soundFile = string.Empty;
                    string eventPath = "event:/Crash/Heli/Crash";
                    // Two lookups resolve the crash event. The attribs rows for this model give a
                    // SoundFile name, and the last non-empty value wins. The resourcemap rows with
                    // that name then give a prefab value that becomes the event path. If no prefab
                    // is found, the default crash path stays.
                    string attribSql = "select * from attribs where configured_model_id = " + modelId;
                    query attribQuery = PluginManager.ExecuteQueryEditorRefDB(attribSql);
                    foreach (rows r in attribQuery.rows)
                    {
                        string value = Util.GetFieldValue(r, "SoundFile");
                        if (!string.IsNullOrEmpty(value))
                        {
                            soundFile = value;
                        }
                    }
                    // Single quotes in the sound file name are doubled so the value stays inside
                    // the SQL string literal.
                    string sql = "select * from resourcemap where name = '" + soundFile.Replace("'", "''") + "'";
                    query q = PluginManager.ExecuteQueryEditorRefDB(sql);
                    foreach (rows r in q.rows)
                    {
                        string value = Util.GetFieldValue(r, "prefab");
                        if (!string.IsNullOrEmpty(value))
                        {
                            eventPath = value;
                        }
                    }
                    crashSoundEvent.StopEvent = EmitterGameEvent.ObjectDestroy;
                    crashSoundEvent.Event = eventPath;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            // Multi-rotor models also get a model sound emitter with a fixed event path. This
            // block is outside the try above, so a failure here propagates to the caller.
            if (modelType == ModelType.E_MODEL_TYPE_MULTI_ROTOR)
            {
                if (!modelSoundEvent)
                {
                    modelSoundEvent = base.gameObject.AddComponent<WeldetroSoundEmitter>();
                }
                string eventPath = string.Empty;
                eventPath = "event:/Drone/Quad_All";
                if (modelSoundEvent)
                {
                    modelSoundEvent.StopEvent = EmitterGameEvent.ObjectDestroy;
                    modelSoundEvent.Event = eventPath;
                }
            }
            SetupCrashSoundEvent();
		}

		/// <summary>
		/// Rebuilds the setup in a fixed order: properties from reference data, a Selectable on
		/// every object, type-specific controllers, the data file, sounds, and finally the
		/// serialized model_data stored as the "modelData" reference attribute. Any exception stops
		/// the remaining steps and is logged.
		/// </summary>
		void Setup()
		{
			try
			{
				UpdatePropertiesFromSetup();
				MakeMaterialsStandard();
				// An empty resource name falls back to the GameObject name.
				if(resourceName.Length == 0 || resourceName == string.Empty)
				{
					resourceName = this.gameObject.name;
				}
				AddSelectableComponentToChildren(gameObject);

				switch (m_ModelType)
				{
				case ModelType.E_MODEL_TYPE_HELICOPTER:
					SetupHeli();
					break;
				case ModelType.E_MODEL_TYPE_PLANE:
					SetupPlane();
					break;
				// Cars get a new FourWheeledVehicle and set up each wheel. Nitro cars also get a
				// one-element mufflers array holding a fresh MufflerComponent, after which each
				// muffler in m_Mufflers is set up.
				case ModelType.E_MODEL_TYPE_CAR:
					fourWheeledVehicle = new FourWheeledVehicle();
					fourWheeledVehicle.owner = this;
					fourWheeledVehicle.Setup();
					foreach (ModelWheel wheel in m_Wheels)
					{
						wheel.owner = this;
						wheel.Setup();
					}
                        ModelSetupData msd = this.referenceModelSetupData;
                        if (isNitro)
                        {
                            mufflers = new MufflerComponent[1];
                            for (int i = 0; i < mufflers.Length; i++)
                            {
                                mufflers[i] = new MufflerComponent();
                            }
                            foreach (MufflerComponent muffler in m_Mufflers)
                            {
                                muffler.owner = this;
                                muffler.Setup();
                            }
                        }
					break;
				case ModelType.E_MODEL_TYPE_MULTI_ROTOR:
					// Multi-rotors get a fresh MultiRotorCtrl owned by this model; external models
					// get no extra setup here.
					multiRotorCtrl = new MultiRotorCtrl();
					multiRotorCtrl.owner = this;
					multiRotorCtrl.Setup();
					break;
				case ModelType.E_MODEL_TYPE_EXTERNAL:
					break;
				}

                SetupDataFile();
                SetupDebugObjects();
                SetupSound();

                // The snapshot is taken last, after sound setup, and stored as JSON through
                // SetRefAttribute.
                model_data myModelData = ToJson();
                {
                    string modelDataJson = JsonUtility.ToJson(myModelData);
                    SetRefAttribute("modelData", modelDataJson);
                }

			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
        /// <summary>
        /// Chooses the value passed to UpdateTransformations from the application state. Network
        /// avatars, a missing ApplicationManager, and states other than playback, work bench and
        /// flight make no call. Playback uses 60. In work bench or flight, a normal flight state
        /// uses a quality-scaled value and any other flight state uses 1000. Without a
        /// modelController nothing is updated.
        /// </summary>
        private void UpdateComponentTransformations()
        {
            if (!isNetworkAvatar)
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                if(appMgr)
                {
                    if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK)
                    {
                        UpdateTransformations(60);
                    }
                    else if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH ||
                                 appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                    {
                        if (modelController)
                        {
                            if (modelController.modelFlightState == ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
                            {
                                float refreshRateMultiplier = 1.0f;
                                switch (appMgr.renderQuality)
                                {
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                                        {
                                            refreshRateMultiplier = 1.5f;
                                            break;
                                        }
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                                        {
                                            refreshRateMultiplier = 1.0f;
                                            break;
                                        }
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                                        {
                                            refreshRateMultiplier = 0.7f;
                                            break;
                                        }
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                                        {
                                            refreshRateMultiplier = 0.5f;
                                            break;
                                        }
                                }
                                // The base of 30 is scaled by render quality and truncated. For
                                // example, ultra high gives (int)(30 * 1.5) = 45, high gives 30,
                                // and low or ultra low give 15.
                                int refreshRate = (int)(30 * refreshRateMultiplier);
                                UpdateTransformations(refreshRate);
                            }
                            else
                            {
                                UpdateTransformations(1000);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Per-frame driver. It updates transformations first, then each component group with owner
        /// reassigned before every call, and finally the type-specific controller.
        /// </summary>
        public void UpdateModel()
		{
            UpdateComponentTransformations();
            if (m_Rotors != null)
			{
				// Rotors run in two passes, so every rotor's OnUpdate finishes before any rotor's
				// Update starts.
				foreach (RotorComponent rotor in m_Rotors)
				{
                    rotor.owner = this;
                    rotor.OnUpdate();
				}
				foreach (RotorComponent rotor in m_Rotors)
				{
					rotor.owner = this;
					rotor.Update();
				}
			}
			if (m_Weapons != null)
			{
				foreach (ModelComponentWeapon weapon in m_Weapons)
				{
					weapon.owner = this;
					weapon.OnUpdate();
				}
			}
			if (mufflers != null)
			foreach (MufflerComponent muffler in mufflers)
			{
				if(muffler != null)
				{
					muffler.owner = this;
					muffler.OnUpdate();
				}
			}
			if (m_Engines != null)
			foreach (EngineComponent engine in m_Engines)
			{
				engine.owner = this;
				engine.OnUpdate();
			}

			if( m_PitchGaugeComponents != null )
				for( int i=0; i<m_PitchGaugeComponents.Length; i++ )
			{
				PitchGaugeComponent component = m_PitchGaugeComponents[i];
				if( component != null )
				{
					component.owner = this;
					component.Update();
				}
			}


			if (m_GlowRopes != null)
				foreach (GlowRopeComponent component in m_GlowRopes)
				{
    				component.owner = this;
                    component.Update();
                }
			if (m_GroundLight != null)
			{
    				m_GroundLight.owner = this;
                    m_GroundLight.Update();
                }
			if (m_Canopy != null)
			{
    				m_Canopy.owner = this;
                    m_Canopy.Update();
                }
			// m_Wheels is iterated without a null check, so it must be non-null for the rest of
			// UpdateModel to run.
			foreach (ModelWheel wheel in m_Wheels)
			{
				wheel.owner = this;
				wheel.Update();
			}

			// Only multi-rotor and car models have a per-frame controller here.
			switch (modelType)
			{
			case ModelType.E_MODEL_TYPE_HELICOPTER:
				break;
			case ModelType.E_MODEL_TYPE_PLANE:
				break;
			case ModelType.E_MODEL_TYPE_MULTI_ROTOR:
				if (m_MultiRotorCtrl != null)
				{
					m_MultiRotorCtrl.OnUpdate();
				}
				break;
			case ModelType.E_MODEL_TYPE_CAR:
				if (m_FourWheeledVehicle != null)
				{
					m_FourWheeledVehicle.OnUpdate();
				}
				break;
			}
		}
		/// <summary>
		/// The late update forwards only to mufflers and skips null entries.
		/// </summary>
		public void UpdateModelLate()
		{
			if (mufflers != null)
			foreach (MufflerComponent muffler in mufflers)
			{
				if(muffler != null)
				{
					muffler.owner = this;
					muffler.OnLateUpdate();
				}
			}
		}
		/// <summary>
		/// Fixed-step driver for rotors, mufflers, body shells and fuselages. The car's
		/// FourWheeledVehicle.Update runs here rather than in UpdateModel. m_BodyParts and
		/// m_Fuselages must be non-null.
		/// </summary>
		public void UpdateModelFixed()
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			if (m_Rotors != null)
			{
				foreach (RotorComponent rot in m_Rotors)
				{
					rot.OnFixedUpdate();
				}
			}
			if (mufflers != null)
			foreach (MufflerComponent muffler in mufflers)
			{
				if(muffler != null)
				{
					muffler.owner = this;
					muffler.OnFixedUpdate();
				}
			}
			foreach (BodyShell bodyPart in m_BodyParts)
			{
				bodyPart.owner = this;
				bodyPart.OnFixedUpdate();
			}
			foreach (Fuselage fuselage in m_Fuselages)
			{
				fuselage.owner = this;
				fuselage.OnFixedUpdate();
			}
			switch (m_ModelType)
			{
			case ModelType.E_MODEL_TYPE_HELICOPTER:
				break;
			case ModelType.E_MODEL_TYPE_PLANE:
				break;
			case ModelType.E_MODEL_TYPE_CAR:
				if (fourWheeledVehicle != null)
				{
					fourWheeledVehicle.owner = this;
					fourWheeledVehicle.Update();
				}
				break;
			}

            // While in a multiplayer room, the local, non-avatar model posts its data at most once
            // every three seconds. For example, if nextModelDataUpdate is 10.0 and Time.time
            // reaches 10.2, data is posted and the next post waits until 13.2.
            if (MultiplayerConnector.inRoom)
            {
                if(!isNetworkAvatar)
                {
                    if(nextModelDataUpdate < Time.time)
                    {
                        PostModelData();
                        nextModelDataUpdate = Time.time + 3.0f;
                    }
                }
            }
        }
		/// <summary>
		/// Depth-first walk from parentGO. A node whose name contains strPattern (case-sensitive)
		/// is activated, and the walk continues into all its children whether or not that node
		/// matched.
		/// </summary>
		private void ActivateGameObjectByStringPattern(GameObject parentGO, string strPattern)
		{
			if (parentGO.name.Contains(strPattern))
			{
				parentGO.SetActive(true);
			}
			
			List<GameObject> children = Util.GetChildren(parentGO);
			foreach (GameObject child in children)
			{
				ActivateGameObjectByStringPattern(child, strPattern);
			}
		}

		/// <summary>
		/// A deactivated parent already hides its subtree, but matching children are still visited
		/// and set inactive themselves, so they stay inactive if the parent is reactivated later.
		/// </summary>
		private void DeactivateGameObjectByStringPattern(GameObject parentGO, string strPattern)
		{
			if (parentGO.name.Contains(strPattern))
			{
				parentGO.SetActive(false);
			}

			List<GameObject> children = Util.GetChildren(parentGO);
			foreach (GameObject child in children)
			{
				DeactivateGameObjectByStringPattern(child, strPattern);
			}
		}

		/// <summary>
		/// Recursively hides meshes whose names start with the prefix for meshType. It returns
		/// false only for a null parentGO and true otherwise, including for a childless object, and
		/// it ignores the results of the recursive calls.
		/// </summary>
		bool hideMeshByType(GameObject parentGO, MeshType meshType)
		{
			if (!parentGO)
				return false;

			if( parentGO.transform.childCount == 0 )
			{
				return true;
			}

			// A mesh type without a case keeps the empty prefix, which every child name matches.
			string matchName = string.Empty;
			switch (meshType)
			{
			case MeshType.MESH_SPHERES:
				matchName = "Sphere_";
				break;
			case MeshType.MESH_COLLISION:
				matchName = "CD_";
				break;
			case MeshType.MESH_SHADOW:
				matchName = "SV_";
				break;
			case MeshType.MESH_MAINROTORATSPEED:
				matchName = "MainRotorAtSpeed";
				break;
			case MeshType.MESH_TAILROTORATSPEED:
				matchName = "TailRotorAtSpeed";
				break;
			case MeshType.MESH_TAILBOOMFIXING2:
				matchName = "TailboomFixing2";
				break;
			case MeshType.MESH_CANOPYFIXING:
				matchName = "CanopyFixing";
				break;
			case MeshType.MESH_PITCHGUAGE:
				matchName = "pitchguage";
				break;
			}

			foreach (Transform t in parentGO.transform)
			{
				// Prefix test: "CD_Body" matches "CD_" but "BodyCD_" does not. The length check
				// keeps Substring from throwing on names shorter than the prefix.
				if (t.name.Length >= matchName.Length && t.name.Substring( 0, matchName.Length) == matchName)
				{
					// If the object found under that name has a Renderer, the renderer is
					// disabled. Otherwise the same name is looked up again from the model root,
					// and everything beneath the object found there is hidden.
					GameObject child = Util.FindChildByName(t.gameObject, t.name);
					if (child)
					{
						Renderer r = child.GetComponent<Renderer>();
						if (r != null)
						{
							r.enabled = false;
						}
						else
						{
							GameObject childGameObject = Util.FindChildByName(gameObject, t.name);
							Util.HideAllChildren(childGameObject);
						}
					}
				}
				// The recursion continues directly into this child's own subtree.
				hideMeshByType(t.gameObject, meshType);
			}
			return true;
		}
		
		/// <summary>
		/// Adds a Selectable to child and, recursively, to every descendant that lacks one.
		/// Existing components are kept, so repeat calls add nothing.
		/// </summary>
		void AddSelectableComponentToChildren(GameObject child)
		{
			Selectable component = (Selectable)child.GetComponent(typeof(Selectable));
			
			if (!component)
			{
				child.AddComponent(typeof(Selectable));
			}
			List<GameObject> tempChildren = Util.GetChildren(child);
			foreach (GameObject gofin in tempChildren)
				AddSelectableComponentToChildren(gofin);
		}

		/// <summary>
		/// Puts go and every descendant on the "Model" layer, resolving the layer by name through
		/// LayerMask.NameToLayer on each visit.
		/// </summary>
		void SetupLayerMask( GameObject go )
		{
			if( go != null )
			{
				go.layer = LayerMask.NameToLayer( "Model" );
			}
			
			List<GameObject> children = Util.GetChildren(go);
			foreach (GameObject child in children)
			{
				SetupLayerMask(child);
			}
		}

		/// <summary>
		/// Full rebuild: hides helper objects by name, sets layers, runs Setup, selection
		/// exclusions and collision cleanup, then refreshes rotors and mufflers and ends with
		/// standard materials. Each rotor and muffler refresh has its own try, so one failure does
		/// not stop the others. The outer catch logs only the stack trace.
		/// </summary>
		public void RefreshSetup()
		{
            try
            {

				DeactivateObjects();

                SetupLayerMask(gameObject);

                Setup();
                SetupSelection();
                SetupModelCollision();

                if (m_Rotors != null)
				{
					for(int i=0; i<m_Rotors.Length; i++)
					{
                        try
                        {
                            RotorComponent rotor = m_Rotors[i];
                            if (rotor != null)
                            {
                                rotor.owner = this;
                                rotor.Update();
                            }
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
					}
				}
                if (mufflers != null)
                {
					for( int i=0; i<mufflers.Length; i++)
					{
                        try
                        {
                            MufflerComponent muffler = mufflers[i];
                            if (muffler != null)
                            {
                                muffler.owner = this;
                                muffler.Update();
                            }
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
					}
                }
                SetupMaterialsStandard();

            }
            catch (System.Exception e)
			{
				Debug.LogError(e.StackTrace);
			}
        }

		/// <summary>
		/// Same sequence as RefreshSetup; only the last step differs, applying LOD materials
		/// instead of standard ones.
		/// </summary>
		public void RefreshSetupLOD()
		{
            try
            {

				DeactivateObjects();

                SetupLayerMask(gameObject);

                Setup();
                SetupSelection();
                SetupModelCollision();

                if (m_Rotors != null)
				{
					for(int i=0; i<m_Rotors.Length; i++)
					{
                        try
                        {
                            RotorComponent rotor = m_Rotors[i];
                            if (rotor != null)
                            {
                                rotor.owner = this;
                                rotor.Update();
                            }
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
					}
				}
                if (mufflers != null)
                {
					for( int i=0; i<mufflers.Length; i++)
					{
                        try
                        {
                            MufflerComponent muffler = mufflers[i];
                            if (muffler != null)
                            {
                                muffler.owner = this;
                                muffler.Update();
                            }
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
					}
                }
                SetupMaterialsLOD();

            }
            catch (System.Exception e)
			{
				Debug.LogError(e.StackTrace);
			}
        }
		/// <summary>
		/// Marks the model dirty. When reference setup data passes Unity's object test, it takes
		/// the model type and nitro flag from that data and then copies label, resource name and id
		/// through UpdatePropertiesFromSetup.
		/// </summary>
		public void ResetSetup()
		{
			try
			{
				m_IsDirty = true;

				if( m_ReferenceModelSetupData )
				{
					modelType = m_ReferenceModelSetupData.modelType;
					isNitro = m_ReferenceModelSetupData.isNitro;
				}

				UpdatePropertiesFromSetup();
				
				string folderName = GetCombinedFolderName();
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.Message + "Trace: " + e.StackTrace);
			}
		}

		public Vector3 GetVelocity()
		{
			return Vector3.zero;
		}
		
		/// <summary>
		/// Forwards the start of a component change to every rotor and muffler. Both arrays and all
		/// their entries must be non-null, because nothing here checks them.
		/// </summary>
		public void OnComponentChangeStart(weldetro.json.component_data componentData)
		{
			for (int i = 0; i < m_Rotors.Length; i++)
			{
				RotorComponent rotor = m_Rotors[i];
                rotor.owner = this;
				rotor.OnComponentChangeStart(componentData);
			}
			for (int i = 0; i < mufflers.Length; i++)
			{
				MufflerComponent muffler = mufflers[i];
                muffler.owner = this;
                muffler.OnComponentChangeStart(componentData);
			}
		}
		/// <summary>
		/// Forwards the change itself to rotors, mufflers, servos and engines. Every one of these
		/// collections must be non-null.
		/// </summary>
		public void OnComponentChange(weldetro.json.component_data componentData)
		{
            for (int i = 0; i < m_Rotors.Length; i++)
            {
                RotorComponent rotor = m_Rotors[i];
                rotor.owner = this;
                rotor.OnComponentChange(componentData);
            }
            for (int i = 0; i < mufflers.Length; i++)
            {
                MufflerComponent muffler = mufflers[i];
                muffler.owner = this;
                muffler.OnComponentChange(componentData);
            }
            foreach (DefaultModelComponent servo in m_Servos)
			{
                servo.owner = this;
                servo.OnComponentChange(componentData);
			}
            foreach (EngineComponent engineComponent in m_Engines)
            {
                engineComponent.owner = this;
                engineComponent.OnComponentChange(componentData);
            }
        }

		/// <summary>
		/// Turns collisionGO into an invisible physics collider. The object is activated with its
		/// renderer off, and ModelCollision, MeshCollider and Rigidbody are each added only where
		/// missing.
		/// </summary>
		void SetupCollisionObject(GameObject collisionGO)
		{
			collisionGO.SetActive(true);
			Renderer r = collisionGO.GetComponent<Renderer>();
			if (r)
				r.enabled = false;
			ModelCollision collider = (ModelCollision)collisionGO.GetComponent(typeof(ModelCollision));
			if (!collider)
			{
				collider = (ModelCollision)collisionGO.AddComponent(typeof(ModelCollision));
			}
			MeshCollider meshColl = (MeshCollider)collisionGO.GetComponent(typeof(MeshCollider));
			if (!meshColl)
			{
				meshColl = (MeshCollider)collisionGO.AddComponent(typeof(MeshCollider));
			}
			if (meshColl)
			{
				MeshFilter meshFilter = collisionGO.GetComponent<MeshFilter>();
				if (meshFilter)
				{
					// The collider uses the MeshFilter's shared mesh and is made convex, which
					// Unity requires for a mesh collider on a non-kinematic Rigidbody. Without a
					// MeshFilter, the collider keeps whatever mesh it already has.
					meshColl.sharedMesh = meshFilter.sharedMesh;
					meshColl.convex = true;
				}
			}
			Rigidbody rb = (Rigidbody)collisionGO.GetComponent(typeof(Rigidbody));
			if (!rb)
			{
				rb = (Rigidbody)collisionGO.AddComponent(typeof(Rigidbody));
			}
			if (rb)
			{
				// The body is non-kinematic, so the physics engine simulates it, but FreezeAll
				// locks its position and rotation.
				rb.isKinematic = false;
				rb.constraints = RigidbodyConstraints.FreezeAll;
			}
		}
		/// <summary>
		/// Strips ModelCollision, Collider and Rigidbody components through Util, then deactivates
		/// every object found with the "CD_" pattern and disables its renderer. Each object has its
		/// own try, so a failure on one does not stop the rest.
		/// </summary>
		private void SetupModelCollision()
		{
			try
			{
				Util.RemoveComponentFromChildren<ModelCollision>(this.gameObject);
				Util.RemoveComponentFromChildren<Collider>(this.gameObject);
				Util.RemoveComponentFromChildren<Rigidbody>(this.gameObject);
				
				List<GameObject> collisionGOs = Util.FindGameObjectsByStringPattern(gameObject, "CD_");
				foreach (GameObject collisionGO in collisionGOs)
				{
					try
					{
						collisionGO.SetActive(false);
						Renderer r = collisionGO.GetComponent<Renderer>();
						if( r )
						{
							r.enabled = false;
						}
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.StackTrace);
					}
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.StackTrace);
            }
        }
	}
}
