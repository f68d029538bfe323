/*
 * Model component for multi-rotor models. On Init, for a local non-avatar model, SetupPhysics
 * packs the model's transform and the chosen preset into JSON and sends it as a
 * modelComponentStart plugin event, and SetupStabDefaults writes default stabilisation settings to
 * the attribs table when the model has none. Setup gathers child objects named with CD_ into the
 * owner's collider array. The remaining handlers start, stop and steer the engine sound from rotor
 * rpm across flight states, menus, scene loads and destruction. Most handlers return early unless
 * the owner's model type is multi-rotor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using weldetro.json;

namespace weldetro
{
    [Serializable]
    public class MultiRotorCtrl : ModelComponent
    {
        /// <summary>
        /// Separate from MultiRotorPreset.MultiRotorMode: the first two names have the same values,
        /// 0 and 1, and the others exist only here.
        /// </summary>
        public enum MultiRotorMode
        {
            E_MULTI_ROTOR_MODE_RATE,
            E_MULTI_ROTOR_MODE_ATTITUDE,
            E_MULTI_ROTOR_MODE_RATTITUDE,
            E_MULTI_ROTOR_MODE_FLYBAR,
            E_MULTI_ROTOR_MODE_ACRO,
            E_MULTI_ROTOR_MODE_COUNT,
        };

        /// <summary>
        /// Selects the preset fetched from ApplicationManager, is sent as its int value, and picks
        /// the default stabilisation option.
        /// </summary>
        public MultiRotorPreset.MultiRotorPresetType  m_MultiRotorPreset;
        public MultiRotorMode m_MultiRotorMode;

        /// <summary>
        /// Returns without sending anything when there is no ApplicationManager, when the model is
        /// an LOD copy, when in a multiplayer room the controller's PhotonView belongs to another
        /// client, or when the controller is not the player's object.
        /// </summary>
        public void SetupPhysics()
        {
            ApplicationManager app = ApplicationManager.instance;
            if (app)
            {
                if (owner.isModelLOD)
                {
                    return;
                }
                Model model = owner;
                PhotonView pv;

                // Outside a room, or with no PhotonView, the ownership test is skipped and setup
                // goes on.
                if (model && MultiplayerConnector.inRoom)
                {
                    pv = owner.modelController.photonView;
                    if (pv && !pv.isMine)
                    {
                        return;
                    }
                }

                if (!app.IsPlayer(owner.modelController.gameObject))
                {
                    return;
                }

                weldetro.json.actor_event_data aed = new weldetro.json.actor_event_data();

                // Unity instance IDs of the model's GameObject and of the owning component; they
                // are unique only while the session runs.
                aed.actorData.actorId = owner.gameObject.GetInstanceID();
                aed.componentData.componentId = owner.GetInstanceID();

                Vector3 modelPosition = owner.gameObject.transform.position;
                // Position and scale go out with w set to 0; orientation carries the quaternion's
                // x, y, z and w.
                aed.actorData.transformData.position = new weldetro.json.vec4(modelPosition.x, modelPosition.y, modelPosition.z, 0);

                Quaternion modelOrientation = owner.gameObject.transform.rotation;
                aed.actorData.transformData.orientation = new weldetro.json.vec4(modelOrientation.x, modelOrientation.y, modelOrientation.z, modelOrientation.w);

                // lossyScale is the world-space scale, parent scaling included.
                Vector3 modelScale = owner.gameObject.transform.lossyScale;
                aed.actorData.transformData.scale = new weldetro.json.vec4(modelScale.x, modelScale.y, modelScale.z, 0);

                aed.modelComponentData.ident = "MultiRotorCtrl";

                MultiRotorPreset preset = app.GetMultiRotorPreset(this.m_MultiRotorPreset);

                aed.modelComponentData.multiRotorCtrlData.maxRPM = preset.m_RPM;
                aed.modelComponentData.multiRotorCtrlData.angularDamping = preset.m_AngularDamping;
                aed.modelComponentData.multiRotorCtrlData.voMultiplier = preset.m_VoMultiplier;
                aed.modelComponentData.multiRotorCtrlData.drag = preset.m_Drag;
                aed.modelComponentData.multiRotorCtrlData.moiX = preset.m_MOI.x;
                aed.modelComponentData.multiRotorCtrlData.moiY = preset.m_MOI.y;
                aed.modelComponentData.multiRotorCtrlData.moiZ = preset.m_MOI.z;
                aed.modelComponentData.multiRotorCtrlData.maxThrust = preset.m_MaxThrust;
                aed.modelComponentData.multiRotorCtrlData.thrustMultiplier = preset.m_ThrustMultiplier;
                aed.modelComponentData.multiRotorCtrlData.propDiameter = preset.m_Diameter;
                aed.modelComponentData.multiRotorCtrlData.propPitch = preset.m_Pitch;
                aed.modelComponentData.multiRotorCtrlData.mass = preset.m_Mass;

                // The preset as an int: 0 for the 250 preset, 1 for the DJI preset.
                aed.modelComponentData.multiRotorCtrlData.type = (int)this.m_MultiRotorPreset;

                List<GameObject> allModelChildren = Util.GetAllChildren(owner.gameObject);
                foreach (GameObject ch in allModelChildren)
                {
                    WeldetroCollider sc = ch.GetComponent<WeldetroCollider>();
                    if (sc)
                    {
                    }
                }

                // JsonUtility serializes the event data, and the string is passed as arg1 of the
                // plugin event.
                String aed_json = JsonUtility.ToJson(aed);
                {
                    PluginEvent pe = new PluginEvent();
                    pe.arg1 = aed_json;
                    app.SendPluginEvent("modelComponentStart", pe);
                }
            }
        }

        /// <summary>
        /// Builds five settings slots, fills them from the refdb.options rows, chooses option 4, or
        /// 1 for the DJI preset, then inserts a new StabSettings row into attribs or, when bUpdate
        /// is true, overwrites the existing one.
        /// </summary>
        private void SetupStabDefaults(bool bUpdate)
        {
            ApplicationManager app = ApplicationManager.instance;

            weldetro.json.drone_stab_settings dss = new weldetro.json.drone_stab_settings();
            dss.currentOptionId = 4; /* Default for non dji */

            MultiRotorPreset.MultiRotorPresetType pid = m_MultiRotorPreset;
            switch (pid)
            {
                case MultiRotorPreset.MultiRotorPresetType.E_MULTI_ROTOR_PRESET_DJI_DRONE:
                    dss.currentOptionId = 1;
                    break;
            }

            dss.settingsData.Add(new weldetro.json.stab_settings_data());
            dss.settingsData.Add(new weldetro.json.stab_settings_data());
            dss.settingsData.Add(new weldetro.json.stab_settings_data());
            dss.settingsData.Add(new weldetro.json.stab_settings_data());
            dss.settingsData.Add(new weldetro.json.stab_settings_data());

            string sql = "select * from refdb.options";
            weldetro.json.query result = app.ExecuteQuery(sql);
            foreach (weldetro.json.rows r in result.rows)
            {
                string idstr = Util.GetFieldValue(r, "options_id");
                // int.Parse throws FormatException on a non-numeric options_id; like any exception
                // here it reaches the catch in Init, which logs it.
                int id = int.Parse(idstr);
                string name = Util.GetFieldValue(r, "name");
                string val = Util.GetFieldValue(r, "value");
                // options_id is 1-based: id 1 fills slot 0, and an id outside 1 to 5 throws
                // ArgumentOutOfRangeException.
                int index = id - 1;
                dss.settingsData[index].SetValue(name, val);
            }
            String dss_json = JsonUtility.ToJson(dss);
            {
                // Each single quote is doubled so the JSON can sit inside an SQL string literal.
                string dss_sql = dss_json.Replace("'", "''");
                int refComponentId = configId;
                int modelConfigId = app.modelConfigId;
                // Both ids come from app.modelConfigId, so which of the two variables goes to
                // model_id and which to configured_model_id yields the same row.
                int configuredModelId = app.modelConfigId;
                if (!bUpdate)
                {
                    // New rows are marked applied 'true'.
                    string insertSql = "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES ('StabSettings', '" + dss_sql + "', '" + refComponentId + "', '" + configuredModelId + "', '" + modelConfigId + "', 'true')";
                    app.ExecuteQuery(insertSql);
                }
                else
                {
                    // Matches on configured model and title only, so every StabSettings row of
                    // that configured model is overwritten.
                    string insertSql = "UPDATE attribs SET value = '" + dss_sql + "' WHERE configured_model_id = '" + configuredModelId + "' and title = 'StabSettings'";
                    app.ExecuteQuery(insertSql);
                }
            }
        }

        /// <summary>
        /// Work is skipped for other model types; avatar copies get only the hashes. An exception
        /// is logged, not rethrown, and the steps after it do not run.
        /// </summary>
        public override void Init()
        {
            try
            {
                if (owner.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    ApplicationManager app = ApplicationManager.instance;

                    // Hashed before the avatar check, so every multi-rotor copy has them.
                    hashName = Util.hashInt(this.name);
                    hashReference = Util.hashInt(this.reference);

                    // Only create sim on host
                    if (!owner.isNetworkAvatar)
                    {
                        if (!owner.isModelLOD)
                        {
                            SetupPhysics();
                        }
                        // Defaults are written only when the model has no StabSettings attribute,
                        // so settings already stored are not replaced.
                        if (!HasAttribute("StabSettings"))
                        {
                            SetupStabDefaults(false);
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        public override void Setup()
        {
            try
            {
                if (owner.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    return;
                }

                // Base setup runs first, before the child scan.
                base.Setup();

                List<GameObject> thrustLines = new List<GameObject>();

                GameObject helicopterObj = owner.gameObject;

                List<GameObject> allModelChildren = Util.GetAllChildren(helicopterObj);
                foreach (GameObject ch in allModelChildren)
                {
                    if (ch.name.Contains("ThrustLine"))
                    {
                        thrustLines.Add(ch);
                    }
                }

                List<WeldetroCollider> colliders = new List<WeldetroCollider>();
                foreach (GameObject ch in allModelChildren)
                {
                    // Matches CD_ anywhere in a child's name; matched children without a
                    // WeldetroCollider are skipped.
                    if (ch.name.Contains("CD_"))
                    {
                        WeldetroCollider sc = ch.GetComponent<WeldetroCollider>();
                        if (sc)
                        {
                            // The model's physics material is filled in only where the collider
                            // has none, so one set per collider is kept.
                            if (!sc.m_Material)
                            {
                                sc.m_Material = m_Owner.physicsMaterial;
                            }
                            colliders.Add(sc);
                        }
                    }
                }
                // Replaces the owner's collider array outright rather than adding to it.
                owner.colliders = colliders.ToArray();
            }
            catch (System.Exception exc)
            {
                // Only the stack trace is logged, not the exception message.
                Debug.LogError(exc.StackTrace);
            }
        }

        /// <summary>
        /// The whole body, the AI rotor spin included, runs only when the model has a sound event.
        /// </summary>
        public override void OnUpdate()
        {
            if (m_Owner.modelSoundEvent)
            {
                if (owner.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    return;
                }

                ApplicationManager app = ApplicationManager.instance;

                WeldetroTypes.ApplicationState appState = app.applicationState;
                switch (appState)
                {
                    case WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT:
                        {
                            ModelController mc = owner.modelController;
                            Model.ModelFlightStates appFlightState = mc.modelFlightState;
                            switch (appFlightState)
                            {
                                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                                    {
                                        if (m_Owner.modelSoundEvent) // Engine sound is set via Model Sound Event component
                                        {
                                            if (!m_Owner.modelSoundEvent.IsPlaying())
                                            {
                                                m_Owner.modelSoundEvent.Play();
                                            }
                                            float rpmAverage = 0.0f;
                                            foreach (RotorComponent rotor in m_Owner.rotors)
                                            {
                                                rpmAverage += rotor.rpm;
                                            }
                                            // With no rotors this is 0 divided by 0, giving NaN,
                                            // which Mathf.Clamp passes through unchanged.
                                            rpmAverage /= m_Owner.rotors.Length;
                                            // Scales rotor rpm by 26000/20000 for the sound
                                            // parameter and clamps it just under 26000: an average
                                            // of 10000 gives 13000, and 20000 gives 26000, clamped
                                            // to 25995.
                                            rpmAverage = rpmAverage / 20000.0f * 26000.0f;
                                            rpmAverage = Mathf.Clamp(rpmAverage, 0.0f, 25995.0f);
                                            m_Owner.modelSoundEvent.SetParameter("rpm", rpmAverage);
                                        }
                                    }
                                    break;
                                default:
                                    {
                                    }
                                    break;
                            }
                        }
                        break;
                    // In any application state other than flight the engine sound is stopped.
                    default:
                        {
                            if (m_Owner.modelSoundEvent)
                            {
                                if (m_Owner.modelSoundEvent.IsPlaying())
                                {
                                    m_Owner.modelSoundEvent.Stop();
                                }
                            }
                        }
                        break;
                }
                // Runs in every application state: AI rotors get a fixed 1000 rpm, and rotation
                // advances by rpm times smoothDeltaTime, about 16 per frame at 60 frames per
                // second.
                if (m_Owner.isAiPlayer)
                {
                    foreach (RotorComponent rotor in m_Owner.rotors)
                    {
                        rotor.rpm = 1000.0f;
                        rotor.rotation = rotor.rotation + rotor.rpm * Time.smoothDeltaTime;
                    }
                }
            }
        }

        public override void OnEnterWorkbenchState(Model.ModelWorkbenchStates state)
        {
            switch (state)
            {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    {
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        public override void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state)
        {
            switch (state)
            {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    {
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts the sound only when entering normal flight; other flight states leave it as it
        /// is.
        /// </summary>
        public override void OnEnterFlightState(Model.ModelFlightStates state)
        {
            try
            {
                if (owner.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    return;
                }

                switch (state)
                {
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                        {
                            if (m_Owner.modelSoundEvent)
                            { 
                                m_Owner.modelSoundEvent.Play();
                            }
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Stops the sound only when leaving normal flight.
        /// </summary>
        public override void OnLeaveFlightState(Model.ModelFlightStates state)
        {
            try
            {
                if (owner.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    return;
                }

                switch (state)
                {
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                        {
                           if (m_Owner.modelSoundEvent)
                            {
                                m_Owner.modelSoundEvent.Stop();
                            }
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Base cleanup runs before the sound is stopped.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
                if (m_Owner.modelSoundEvent)
                {
                    m_Owner.modelSoundEvent.Stop();
                }
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Stops the sound without checking the model type.
        /// </summary>
        public override void OnEnterFullscreenMenu()
        {
            if (m_Owner.modelSoundEvent)
            {
                m_Owner.modelSoundEvent.Stop();
            }
        }

        /// <summary>
        /// Resumes the sound only if the controller is in normal flight, and calls Play without
        /// checking whether it is already playing.
        /// </summary>
        public override void OnLeaveFullscreenMenu()
        {
            try
            {
                if (owner.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    return;
                }
                ModelController mc = owner.modelController;
                Model.ModelFlightStates appFlightState = mc.modelFlightState;

                switch (appFlightState)
                {
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                        {
                            if (m_Owner.modelSoundEvent)
                            {
                                m_Owner.modelSoundEvent.Play();
                            }
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Outside play mode the sound is left alone.
        /// </summary>
        public override void OnSceneLoadStart()
        {
            if (Application.isPlaying)
            {
                if (m_Owner.modelSoundEvent)
                {
                    m_Owner.modelSoundEvent.Stop();
                }
            }
        }

        /// <summary>
        /// Resumes only when the model's sound is enabled, in play mode, and the event is not
        /// already playing.
        /// </summary>
        public override void OnSceneLoadEnd()
        {
            if (owner.IsSoundEnabled())
            {
                if (Application.isPlaying)
                {
                    if (m_Owner.modelSoundEvent)
                    {
                        if (!m_Owner.modelSoundEvent.IsPlaying())
                        {
                            m_Owner.modelSoundEvent.Play();
                        }
                    }
                }
            }
        }
    }
}
