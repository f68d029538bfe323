/*
 * Drives a model's engine sound and links the engine's scene object to selection. Setup finds the
 * named child object and tags its Selectable components. Entering model flight state looks up the
 * sound event in the reference database. After that, each OnUpdate pushes an rpm value and a
 * velocity to the emitter. On a networked copy owned by another player the rpm comes from
 * SerializeView; otherwise it comes from the freshly updated componentData. Workbench, flight and
 * scene-load callbacks start and stop the emitter, and selection calls pass down to the child
 * components listed in childrenIds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using weldetro.json;
using weldetro;

namespace weldetro {
    [Serializable]
    public class EngineComponent : ModelComponent {
        /// <summary>
        /// Emitter parameter name that SetupSoundEvent(float) writes the mapped rpm value into.
        /// </summary>
        [SerializeField]
        private static string m_RpmParamName = "rpm";

        [SerializeField]
        [InlineEditor]
        private GameObject m_GameObject;

        [SerializeField]
        private WeldetroSoundEmitter m_SoundEvent;

        /// <summary>
        /// Rpm exchanged over the network: SerializeView writes and reads it, and OnUpdate uses it
        /// as the sound source only for copies owned by another player.
        /// </summary>
        [SerializeField]
        private float m_RPM;

        public float rpm     { get { return m_RPM; } set { m_RPM = value; } }
        public GameObject gameObject { get { return m_GameObject; } set { m_GameObject = value; } }
        public WeldetroSoundEmitter soundEvent { get { return m_SoundEvent; } set { m_SoundEvent = value; } }
        public override void Init() {
            base.Init();
        }
        /// <summary>
        /// When writing, the current rpm is sent; when reading, the received value replaces rpm. A
        /// local copy is used because a property cannot be passed by ref.
        /// </summary>
        public override void SerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if(stream.isWriting) {
                float rpm = this.rpm;
                stream.Serialize(ref rpm);
            }
            else {
                float rpm = this.rpm;
                stream.Serialize(ref rpm);
                this.rpm = rpm;
            }
        }

        /// <summary>
        /// Applies an rpm to the emitter for the current frame. Outside the application flight
        /// state, any playing sound is stopped and nothing else happens. In flight, playback starts
        /// only in the normal model flight state, but rpm and velocity are still written in other
        /// flight states, so a stopped emitter keeps receiving parameters. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void SetupSoundEvent(float rpm) {
            try {
                ApplicationManager mgr = ApplicationManager.instance;
                if(mgr.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) {
                    if(soundEvent && soundEvent.IsPlaying()) {
                        soundEvent.Stop();
                    }
                    return;
                }

                ModelController modelController = owner.modelController;
                if(modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL) {
                    if(soundEvent && !soundEvent.IsPlaying()) {
                        soundEvent.Play();
                    }
                }

                if(soundEvent) {
                    float r = rpm;
                    // Nitro models map rpm from a 0 to 25000 range onto 0 to 3200: 12500 gives 0.5
                    // * 3200 = 1600, and 30000 clamps to 1 and gives 3200.
                    if(owner.isNitro) {
                        r = Mathf.Clamp01(r / 25000.0f) * 3200.0f;
                    }
                    soundEvent.SetParameter(m_RpmParamName, r);
                    // Velocity comes from componentData.vec1 with its z component negated, even
                    // when the rpm came from the network.
                    soundEvent.velocity = new Vector3(componentData.vec1.x, componentData.vec1.y, -componentData.vec1.z);
                }
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Picks the rpm source each frame. The component counts as remote only when there is an
        /// owner, the client is in a multiplayer room, and the controller's PhotonView exists and
        /// is not owned locally. Every other case, including offline play, takes the local branch.
        /// </summary>
        public override void OnUpdate() {
            ApplicationManager mgr = ApplicationManager.instance;
            bool remoteComponent = false;

            Model model = owner;
            if(model && MultiplayerConnector.inRoom) {
                PhotonView view = model.modelController.photonView;
                if(view && !view.isMine) {
                    remoteComponent = true;
                }
            }

            if(remoteComponent) {
                SetupSoundEvent(this.rpm);

                // Remote copies are muted while the application is in the workbench and unmuted
                // otherwise; the local branch never changes mute.
                if(mgr.IsInWorkbench()) {
                    if(!owner.modelController.photonView.isMine) {
                        if(soundEvent) {
                            soundEvent.mute = true;
                        }
                    }
                }
                else {
                    if(soundEvent) {
                        soundEvent.mute = false;
                    }
                }
            }
            else {
                // componentData is refreshed before its rpm is read, so the sound follows this
                // frame's values.
                UpdateComponentData();
                SetupSoundEvent(this.componentData.rpm);
            }
        }
        public override GameObject GetGameObject() {
            return m_GameObject;
        }
        public override GameObject[] GetGameObjects() {
            return new GameObject[]{m_GameObject};
        }
        /// <summary>
        /// Passes new data to owner.DefaultComponentChange. When childrenIds is non-empty, this
        /// happens once per child id that resolves to a component, and ids that resolve to null are
        /// skipped. When childrenIds is empty, it happens once for this component itself.
        /// </summary>
        public override void SetComponentData(component_data componentData) {
            try {
                if(childrenIds.Count > 0) {
                    foreach(int childId in childrenIds) {
                        ModelComponent component = owner.GetComponentByHashName(childId);
                        if(component != null) {
                            owner.DefaultComponentChange(ref componentData, component);
                        }
                    }
                }
                else {
                    owner.DefaultComponentChange(ref componentData, this);
                }
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Properties are applied before the parameterless Setup runs its lookups.
        /// </summary>
        public override void Setup(Properties properties) {
            SetupDataFromProperties(properties);
            Setup();
        }
        public override void Setup() {
            try {
                base.Setup();

                // Without an owner there is no hierarchy to search, so the scene object stays
                // unset.
                if(!owner)
                    return;

                this.gameObject = Util.FindChildByName(owner.gameObject, gameObjectName);
                // Second lookup with dots replaced by underscores, so a name like Motor.001 also
                // matches a child named Motor_001. It runs only when the first search found
                // nothing and the name is not empty.
                if(!this.gameObject && !String.IsNullOrEmpty(gameObjectName)) {
                    string newName = gameObjectName.Replace('.', '_');
                    this.gameObject = Util.FindChildByName(owner.gameObject, newName);
                }

                // Every Selectable on the found object and on its descendants gets gameObjectName
                // as objectReference.
                if(this.gameObject) {
                    Selectable component = this.gameObject.GetComponent<Selectable>();
                    if(component) {
                        component.objectReference = gameObjectName;
                    }

                    List<GameObject> children = Util.GetAllChildren(this.gameObject);
                    foreach(GameObject child in children) {
                        if(child) {
                            Selectable childComponent = child.GetComponent<Selectable>();
                            if(childComponent) {
                                childComponent.objectReference = gameObjectName;
                                // Without a Selectable on the root, the component's own config id is given.
                                childComponent.componentConfigId = component ? component.componentConfigId : configId;
                            }
                        }
                    }
                }
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Resolves and loads the engine sound event when model flight state is entered. Network
        /// avatars, a missing owner and nitro helicopters are skipped, and only helicopters and
        /// planes are handled. The work runs only while the emitter exists and is not yet loaded,
        /// so entering flight again after a load changes nothing.
        /// </summary>
        private void SetupSoundEvent() {
            if(owner.isNetworkAvatar) {
                return;
            }

            Model model = owner;
            if(model == null) {
                return;
            }

            Model.ModelType type = model.modelType;
            if(type == Model.ModelType.E_MODEL_TYPE_HELICOPTER && model.isNitro) {
                return;
            }

            switch(type) {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                case Model.ModelType.E_MODEL_TYPE_PLANE: {
                     DatabaseManager dbMgr = DatabaseManager.instance;
                     if(soundEvent && !soundEvent.IsLoaded()) {
                         if(soundEvent.IsPlaying()) {
                             soundEvent.Stop();
                         }

                         // The attribute is tried under three spellings in turn. Each later query
                         // runs only when the earlier ones gave no non-empty value, and within one
                         // query the last non-empty row wins.
                         string soundFile = string.Empty;
                         // Default event, kept when the resource map gives no non-empty prefab.
                         string sound = "event:/Helicopter/Motors/Electric/700/Motor";
                         string query = "select * from refdb.object_attributes where name = 'Sound_File' and object_id = " + configId;
                         json.query q = dbMgr.ExecuteQuery(query);
                         foreach(json.rows r in q.rows) {
                             string v = Util.GetFieldValue(r, "value");
                             if(!string.IsNullOrEmpty(v)) {
                                 soundFile = v;
                             }
                         }

                         if(string.IsNullOrEmpty(soundFile)) {
                             query = "select * from refdb.object_attributes where name = 'SoundFile' and object_id = " + configId;
                             q = dbMgr.ExecuteQuery(query);
                             foreach(json.rows r in q.rows) {
                                 string v = Util.GetFieldValue(r, "value");
                                 if(!string.IsNullOrEmpty(v)) {
                                     soundFile = v;
                                 }
                             }
                         }

                         if(string.IsNullOrEmpty(soundFile)) {
                             query = "select * from refdb.object_attributes where name = 'sound_file' and object_id = " + configId;
                             q = dbMgr.ExecuteQuery(query);
                             foreach(json.rows r in q.rows) {
                                 string v = Util.GetFieldValue(r, "value");
                                 if(!string.IsNullOrEmpty(v)) {
                                     soundFile = v;
                                 }
                             }
                         }

                         // Single quotes in the file name are doubled so the value stays inside
                         // the SQL string literal; for example, a'b becomes a''b.
                         query = "select * from refdb.resourcemap where name = '" + soundFile.Replace("'", "''") + "'";
                         q = dbMgr.ExecuteQuery(query);
                         foreach(json.rows r in q.rows) {
                             string v = Util.GetFieldValue(r, "prefab");
                             if(!string.IsNullOrEmpty(v)) {
                                 sound = v;
                             }
                         }
                         // Unlike the editor variant, this path calls SetupData after assigning
                         // the resolved event.
                         soundEvent.Event = sound;
                         soundEvent.SetupData();
                     }
                     break;
                 }
            }
        }
        /// <summary>
        /// Editor-time counterpart of SetupSoundEvent. It queries through the editor reference
        /// database using table names without the refdb prefix, and tries only the Sound_File and
        /// sound_file spellings. It skips the loaded check and only assigns Event, without calling
        /// SetupData.
        /// </summary>
        private void SetupSoundEventEditor() {
            if(soundEvent) {
                string soundFile = string.Empty;
                string sound = "event:/Helicopter/Motors/Electric/700/Motor";
                string query = "select * from object_attributes where name = 'Sound_File' and object_id = " + configId;
                json.query q = PluginManager.ExecuteQueryEditorRefDB(query);
                foreach(json.rows r in q.rows) {
                    string v = Util.GetFieldValue(r, "value");
                    if(!string.IsNullOrEmpty(v)) {
                        soundFile = v;
                    }
                }

                if(string.IsNullOrEmpty(soundFile)) {
                    query = "select * from object_attributes where name = 'sound_file' and object_id = " + configId;
                    q = PluginManager.ExecuteQueryEditorRefDB(query);
                    foreach(json.rows r in q.rows) {
                        string v = Util.GetFieldValue(r, "value");
                        if(!string.IsNullOrEmpty(v)) {
                            soundFile = v;
                        }
                    }
                }

                query = "select * from resourcemap where name = '" + soundFile.Replace("'", "''") + "'";
                q = PluginManager.ExecuteQueryEditorRefDB(query);
                foreach(json.rows r in q.rows) {
                    string v = Util.GetFieldValue(r, "prefab");
                    if(!string.IsNullOrEmpty(v)) {
                        sound = v;
                    }
                }
                soundEvent.Event = sound;
            }
        }
        /// <summary>
        /// For helicopters and planes, each child id that resolves to a component gets a new
        /// emitter on that component's GameObject, and the field keeps the last one added. The
        /// owner's object gets an emitter only when a child has no GameObject and the field is
        /// still null. The editor lookup then runs once per resolved child.
        /// </summary>
        public override void SetupSound() {
            if(owner.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER ||
                owner.modelType == Model.ModelType.E_MODEL_TYPE_PLANE) {
                List<int> ids = childrenIds;
                if(ids != null) {
                    foreach(int hashName in ids) {
                        ModelComponent component = owner.GetComponentByHashName(hashName);
                        if(component != null) {
                            GameObject go = component.GetGameObject();
                            if(go) {
                                soundEvent = go.AddComponent<WeldetroSoundEmitter>();
                            }
                            if(!soundEvent) {
                                soundEvent = owner.gameObject.AddComponent<WeldetroSoundEmitter>();
                            }

                            SetupSoundEventEditor();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Re-applies the Selectable tagging from Setup to the current scene object and its
        /// descendants; a failure logs only the stack trace.
        /// </summary>
        public override void OnComponentChange(component_data componentData) {
            try {
                GameObject go = gameObject;
                if(go) {
                    Selectable component = go.GetComponent<Selectable>();
                    if(component) {
                        component.objectReference = gameObjectName;
                    }

                    List<GameObject> children = Util.GetAllChildren(go);
                    foreach(GameObject child in children) {
                        Selectable childComponent = child.GetComponent<Selectable>();
                        if(childComponent) {
                            childComponent.objectReference = gameObjectName;
                            childComponent.componentConfigId = component ? component.componentConfigId : configId;
                        }
                    }
                }
            }
            catch(Exception e) {
                Debug.LogError(e.StackTrace);
            }
        }
        /// <summary>
        /// Stops the emitter after the base cleanup; an exception from either step is logged.
        /// </summary>
        public override void OnDestroy() {
            try {
                base.OnDestroy();
                if(this.soundEvent) {
                    this.soundEvent.Stop();
                }
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Entering model flight state is the point where the database sound lookup runs.
        /// </summary>
        public override void OnEnterModelState(Model.ModelStates state) {
            switch(state) {
                case Model.ModelStates.MODEL_STATE_FLIGHT:
                    SetupSoundEvent();
                    break;
            }
        }
        public override void OnLeaveModelState(Model.ModelStates state) {
        }
        /// <summary>
        /// Returning to the normal workbench state silences the engine.
        /// </summary>
        public override void OnEnterWorkbenchState(Model.ModelWorkbenchStates state) {
            switch(state) {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    if(soundEvent) {
                        soundEvent.Stop();
                    }
                    break;
            }
        }
        public override void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state) {
            switch(state) {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    break;
            }
        }
        /// <summary>
        /// Play in normal flight and Stop on crash both happen only when the owner reports sound
        /// enabled.
        /// </summary>
        public override void OnEnterFlightState(Model.ModelFlightStates state) {
            switch(state) {
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                    if(owner.IsSoundEnabled() && soundEvent) {
                        soundEvent.Play();
                    }
                    break;
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH:
                    if(owner.IsSoundEnabled() && soundEvent) {
                        soundEvent.Stop();
                    }
                    break;
            }
        }
        public override void OnLeaveFlightState(Model.ModelFlightStates state) {
            switch(state) {
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                    break;
            }
        }
        public override void OnEnable() {
        }
        public override void OnDisable() {
        }
        /// <summary>
        /// Marks every Selectable of each resolved child component as selected. With no child ids,
        /// nothing is selected, not even this component's own object.
        /// </summary>
        public override void SelectComponent() {
            if(childrenIds.Count > 0) {
                foreach(int hashName in childrenIds) {
                    ModelComponent component = owner.GetComponentByHashName(hashName);
                    if(component != null) {
                        Selectable[] selectables = component.GetSelectables();
                        foreach(Selectable selectable in selectables) {
                            selectable.isSelected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of SelectComponent that clears isSelected on the same Selectables.
        /// </summary>
        public override void DeselectComponent() {
            if(childrenIds.Count > 0) {
                foreach(int hashName in childrenIds) {
                    ModelComponent component = owner.GetComponentByHashName(hashName);
                    if(component != null) {
                        Selectable[] selectables = component.GetSelectables();
                        foreach(Selectable selectable in selectables) {
                            selectable.isSelected = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Outside play mode the emitter is left alone.
        /// </summary>
        public override void OnSceneLoadStart() {
            if(this.soundEvent && Application.isPlaying) {
                this.soundEvent.Stop();
            }
        }
        /// <summary>
        /// Resumes after a scene load only in play mode, with sound enabled and the emitter not
        /// already playing, so Play is not called on a running emitter.
        /// </summary>
        public override void OnSceneLoadEnd() {
            if(owner.IsSoundEnabled() && this.soundEvent && Application.isPlaying && !this.soundEvent.IsPlaying()) {
                this.soundEvent.Play();
            }
        }
        /// <summary>
        /// Emitter volume follows the motor volume setting; without an emitter this does nothing.
        /// </summary>
        public override void SetupVolume() {
            SettingsManager settingsMgr = SettingsManager.instance;
            if(soundEvent) {
                soundEvent.volume = settingsMgr.motorVolume;
            }
        }
    }
}
