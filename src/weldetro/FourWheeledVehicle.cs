/*
 * Sets up a four-wheeled car model. Setup gives it a fixed identity, collects up to four named
 * wheel objects onto the owner, and creates one muffler for nitro models. Init stores a one-time
 * JSON snapshot of the model and picks the engine sound, which needs an emitter already assigned
 * by SetupSound. Update drives muffler throttle from rpm for owners that are not AI. OnUpdate maps
 * rpm onto the sound parameter in flight and stops the sound in the workbench. ToJson records
 * wheel positions with the controller moved to the origin, and two methods send a start event to
 * the plugin side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using weldetro;
using weldetro.json;

namespace weldetro
{
    [Serializable]
    public class FourWheeledVehicle : ModelComponent
    {
        [SerializeField]
        private static string m_RpmParamName = "rpm";

        [SerializeField]
        private WeldetroSoundEmitter m_SoundEvent;

        [SerializeField]
        private float m_RPM;

        /// <summary>
        /// Hash of FourWheeledVehicle, set in Init and passed to UpdateComponentData; it holds 0
        /// until Init has run.
        /// </summary>
        private int m_ControllerHashName;

        public four_wheeled_vehicle_data m_VehicleData = new four_wheeled_vehicle_data();

        public WeldetroSoundEmitter soundEvent { get { return m_SoundEvent; } set { m_SoundEvent = value; } }

        private string[] tireNames = new string[]
        {
            "WheelLeftFront",
            "WheelLeftRear",
            "WheelRightFront",
            "WheelRightRear"
        };

        public override void SerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if(stream.isWriting) {

            }
        }

        /// <summary>
        /// Name, reference and game object name are all forced to FourWheeledVehicle with matching
        /// hashes, whatever data the component was set up from.
        /// </summary>
        public override void Setup() {
            try {
                if(owner) {
                    string name = "FourWheeledVehicle";
                    m_Name = name; 
                    m_HashName = Util.hashInt(m_Name);
                    m_Reference = name;
                    m_HashReference = Util.hashInt(m_Reference);
                    m_GameObjectName = name;

                    List<ModelWheel> wheels = new List<ModelWheel>();
                    string[] wheelNames = new string[]{
                        "WheelLeftFront",
                        "WheelLeftRear",
                        "WheelRightFront",
                        "WheelRightRear"
                    };

                    // Wheels not found under the owner are skipped, so the array can hold fewer
                    // than four entries. The order is left front, left rear, right front, right
                    // rear, minus any that are missing.
                    for(int i = 0; i < wheelNames.Length; i++) {
                        string wheelName = wheelNames[i];
                        GameObject wheelGameObject = Util.FindChildByName(this.m_Owner.gameObject, wheelName);
                        if(wheelGameObject) {
                            ModelWheel wheel = new ModelWheel();
                            wheel.wheelGameObject =  wheelGameObject;
                            wheels.Add(wheel);
                        }
                    }

                    m_Owner.wheels = wheels.ToArray();
                    // Nitro models get exactly one muffler, given this owner and set up at once.
                    // Other models keep whatever mufflers array the owner already has.
                    if(m_Owner.isNitro) {
                        m_Owner.mufflers = new MufflerComponent[1];
                        m_Owner.mufflers[0] = new MufflerComponent();
                        foreach(MufflerComponent muffler in m_Owner.mufflers) {
                            muffler.owner = this.owner;
                            muffler.Setup();
                        }
                    }
                }
            }
            catch(Exception e) {
                Debug.LogError(e.StackTrace);
            }
        }
        /// <summary>
        /// The modelData attribute is written only for car models that lack it, so the first Init
        /// stores the snapshot and later calls keep it.
        /// </summary>
        public override void Init() {
            try {
                if(owner.GetModelType() == Model.ModelType.E_MODEL_TYPE_CAR && 
                   !owner.HasAttribute("modelData")) {
                    model_data modelJson = owner.ToJson();
                    string modelData = JsonUtility.ToJson(modelJson);
                    owner.SetAttribute("modelData", modelData);
                }
                // Set before SetupSoundEvent and before any Update, so UpdateComponentData
                // receives this component's hash rather than 0.
                this.m_ControllerHashName = Util.hashInt("FourWheeledVehicle");
                SetupSoundEvent();
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }
        private void UpdateWheelTransformations() {

        }
        public override void Update()
        {
            if(owner) {
                // Owners driven by AI skip data updates, muffler throttle and wheel updates
                // entirely.
                if(!owner.isAiPlayer) {
                    UpdateComponentData(m_ControllerHashName);

                    // Length is read directly, so the owner's mufflers array must be non-null
                    // here, including for models that are not nitro.
                    if(this.m_Owner.mufflers.Length > 0) {
                        ApplicationManager mgr = ApplicationManager.instance;
                        if(mgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) {
                            // In flight, rpm is clamped to 1000..50000 and multiplied by 5 (10,
                            // then 0.5): 500 rpm becomes 1000 and gives 5000, and 20000 gives
                            // 100000. Any other application state sets the throttle to 0.
                            float rpm = Mathf.Clamp(componentData.rpm, 1000.0f, 50000.0f);
                            m_Owner.mufflers[0].throttlePos = (rpm * 10.0f) * 0.5f;
                        }
                        else {
                            m_Owner.mufflers[0].throttlePos = 0.0f;
                        }
                    }
                    // Wheel updates run offline, when the controller has no PhotonView, or when
                    // the view is owned locally; a view owned by another client skips them.
                    if(MultiplayerConnector.inRoom) {
                        PhotonView photonView = this.owner.modelController.photonView;
                        if(photonView) {
                            if(photonView.isMine) {
                                UpdateWheelTransformations();
                            }
                        }
                        else {
                            UpdateWheelTransformations();
                        }
                    }
                    else {
                        UpdateWheelTransformations();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the sound side each frame, refreshing componentData first. Playback starts only in
        /// normal flight, but rpm and velocity are still applied in other flight states.
        /// </summary>
        public override void OnUpdate() {
            UpdateComponentData(m_ControllerHashName);

            ModelController modelController = owner.modelController;

            switch(modelController.modelState) {
                case Model.ModelStates.MODEL_STATE_FLIGHT:
                    switch(modelController.modelFlightState) {
                        case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL: {
                            if(soundEvent && !soundEvent.IsPlaying())
                                soundEvent.Play();
                            break;
                        }
                    }

                    if(soundEvent) {
                        // The parameter is recalculated only when rpm differs exactly from the
                        // last value used, while velocity is sent every frame.
                        if(!this.m_RPM.Equals(componentData.rpm)) {
                            this.m_RPM = componentData.rpm;
                            float r = m_RPM;
                            // Rpm is scaled from 0..40000 onto 0..25500 and clamped, with a floor
                            // of 2000 for nitro and 0 otherwise. For example, 20000 gives 12750
                            // either way. 2000 gives 1275, which nitro raises to 2000. 50000 gives
                            // 31875, which is clamped to 25500.
                            if(owner.isNitro) {
                                float min = 2000.0f;
                                float max = 25500.0f;
                                float fMax = 40000.0f;
                                r /= fMax;
                                r *= max;
                                r = Mathf.Clamp(r, min, max);
                            }
                            else {
                                float min = 0.0f;
                                float max = 25500.0f;
                                float fMax = 40000.0f;
                                r /= fMax;
                                r *= max;
                                r = Mathf.Clamp(r, min, max);
                            }
                            soundEvent.SetParameter(m_RpmParamName, r);
                        }
                        soundEvent.velocity = new Vector3(componentData.vec1.x, componentData.vec1.y, -componentData.vec1.z);
                    }
                    break;
                // Model workbench state stops any playing engine sound.
                case Model.ModelStates.MODEL_STATE_WORKBENCH:
                    if(soundEvent && soundEvent.IsPlaying()) {
                        soundEvent.Stop();
                    }
                    break;
            }
        }
        /// <summary>
        /// Each wheel object is passed to the owner's DisableTransfromation; nothing happens
        /// without an owner or wheels.
        /// </summary>
        public override void BuildTransformationData() {
            if(!this.m_Owner) {
                return;
            }

            if(this.m_Owner.wheels != null) {
                 foreach(ModelWheel wheel in this.m_Owner.wheels) {
                     this.m_Owner.DisableTransfromation(wheel.wheelGameObject);
                 }
            }
        }
        /// <summary>
        /// Only the player's own model sends the event. It carries the instance id of the owner's
        /// GameObject as actor id and the owner component's instance id as component id, serialized
        /// to JSON in arg1.
        /// </summary>
        public override void UpdateSetup()
        {
            ApplicationManager mgr = ApplicationManager.instance;
            if(mgr) {
                if(!mgr.IsPlayer(owner.modelController.gameObject))
                    return;

                actor_event_data eventData = new actor_event_data();
                eventData.actorData.actorId = owner.gameObject.GetInstanceID();
                eventData.componentData.componentId = owner.GetInstanceID();

                string json = JsonUtility.ToJson(eventData);
                PluginEvent ev = new PluginEvent();
                ev.arg1 = json;

                mgr.SendPluginEvent("modelComponentStart", ev);
            }
        }
        /// <summary>
        /// Same start event as UpdateSetup, plus the owner's world position, its rotation as x, y,
        /// z, w, its lossy scale, and the ident FourWheeledVehicle. Position and scale are padded
        /// with w = 0.
        /// </summary>
        public void SetupComponent()
        {
            ApplicationManager mgr = ApplicationManager.instance;
            if(mgr) {
                if(!mgr.IsPlayer(owner.modelController.gameObject))
                    return;

                actor_event_data eventData = new actor_event_data();
                eventData.actorData.actorId = owner.gameObject.GetInstanceID();
                eventData.componentData.componentId = owner.GetInstanceID();
                Vector3 position = owner.gameObject.transform.position;
                eventData.actorData.transformData.position = new vec4(position.x, position.y, position.z, 0.0f);

                Quaternion rotation = owner.gameObject.transform.rotation;
                eventData.actorData.transformData.orientation = new vec4(rotation.x, rotation.y, rotation.z, rotation.w);

                Vector3 scale = owner.gameObject.transform.lossyScale;
                eventData.actorData.transformData.scale = new vec4(scale.x, scale.y, scale.z, 0.0f);

                eventData.modelComponentData.ident = "FourWheeledVehicle";

                string json = JsonUtility.ToJson(eventData);
                PluginEvent ev = new PluginEvent();
                ev.arg1 = json;

                mgr.SendPluginEvent("modelComponentStart", ev);
            }
        }
        /// <summary>
        /// Builds this component's JSON; without an owner, an empty component_data is returned.
        /// While wheel positions are read, the controller is moved to the origin with identity
        /// rotation, so world positions are taken against an unmoved model. Its pose is restored
        /// before either return.
        /// </summary>
        public override component_data ToJson() {
            if(!owner) {
                return new component_data();
            }

            ModelController modelController = owner.modelController;
            Vector3 savedPosition = Vector3.zero;
            Quaternion savedRotation = Quaternion.identity;
            if(modelController) {
                savedPosition = modelController.transform.position;
                savedRotation = modelController.transform.rotation;
                modelController.transform.position = Vector3.zero;
                modelController.transform.rotation = Quaternion.identity;
            }

            string ident = "FourWheeledVehicle";
            ModelSetupData refModelSetupData = owner.referenceModelSetupData;
            if(refModelSetupData) {
                component_data componentData = new component_data();
                // With reference setup data, the stored entry for this ident is returned. Wheel
                // local and world positions and names are overwritten by index only when the wheel
                // counts match; otherwise the entry is returned unchanged.
                component_data overrideComponentData = refModelSetupData.GetComponentDataByName(ident);
                componentData = overrideComponentData;

                if(owner.wheels.Length == componentData.fourWheeledVehicleData.wheels.Count) {
                    for(int i = 0; i < owner.wheels.Length; i++) {
                        ModelWheel modelWheel = owner.wheels[i];
                        four_wheeled_vehicle_wheel_data dataWheel = componentData.fourWheeledVehicleData.wheels[i];
                        Vector3 localPosition = modelWheel.wheelGameObject.transform.localPosition;
                        Vector3 position = modelWheel.wheelGameObject.transform.position;
                        dataWheel.localTransform.position = new vec4(localPosition.x, localPosition.y, localPosition.z, 0.0f);
                        dataWheel.worldTransform.position = new vec4(position.x, position.y, position.z, 0.0f);
                        dataWheel.wheelName = modelWheel.reference;
                    }
                }

                if(modelController) {
                    modelController.transform.position = savedPosition;
                    modelController.transform.rotation = savedRotation;
                }
                return componentData;
            }

            // Without reference data, a new entry lists one wheel record per owner wheel in array
            // order, with positions but no wheel name.
            component_data jsonData = new component_data();
            jsonData.ident = ident;
            foreach(ModelWheel wheel in owner.wheels) {
                four_wheeled_vehicle_wheel_data dataWheel = new four_wheeled_vehicle_wheel_data();

                Vector3 localPos = wheel.wheelGameObject.transform.localPosition;
                Vector3 worldpos = wheel.wheelGameObject.transform.position;

                dataWheel.localTransform.position = new vec4(localPos.x, localPos.y, localPos.z, 0.0f);
                dataWheel.worldTransform.position = new vec4(worldpos.x, worldpos.y, worldpos.z, 0.0f);

                jsonData.fourWheeledVehicleData.wheels.Add(dataWheel);
            }

            if(modelController) {
                modelController.transform.position = savedPosition;
                modelController.transform.rotation = savedRotation;
            }
            return jsonData;
        }
        /// <summary>
        /// Picks the nitro or electric car event and loads it; network avatars and a missing
        /// emitter leave the emitter untouched.
        /// </summary>
        private void SetupSoundEvent() {
            if(!owner.isNetworkAvatar && soundEvent) {
                string sound = "event:/Car/Nitro/NitroBuggy";
                if(!owner.isNitro) {
                    sound = "event:/Car/Electric/Electric_RC_Car";
                }
                soundEvent.Event = sound;
                soundEvent.SetupData();
            }
        }
        /// <summary>
        /// Editor variant that assigns the same event without calling SetupData.
        /// </summary>
        private void SetupSoundEventEditor() {
            if(soundEvent) {
                string sound = "event:/Car/Nitro/NitroBuggy";
                if(!owner.isNitro) {
                    sound = "event:/Car/Electric/Electric_RC_Car";
                }
                soundEvent.Event = sound;
            }
        }
        /// <summary>
        /// For car models, an emitter is added to the owner only when none is assigned, so repeated
        /// calls reuse it before the editor event is set.
        /// </summary>
        public override void SetupSound() {
            if(owner && owner.modelType == Model.ModelType.E_MODEL_TYPE_CAR) {
                if(!soundEvent) {
                    soundEvent = owner.gameObject.AddComponent<WeldetroSoundEmitter>();
                }
                SetupSoundEventEditor();
            }
        }
    }
}
