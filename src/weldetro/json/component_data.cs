using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// Name and value of one property; the value is text, so numbers must be parsed by the
        /// reader.
        /// </summary>
        [System.Serializable]
        public class Property
        {
            public string name = string.Empty;
            public string value = string.Empty;
        }

        /// <summary>
        /// JSON form of a weldetro.Properties bag, read back through Properties.FromJson.
        /// </summary>
        [System.Serializable]
        public class Properties
        {
            public List<Property> properties = new List<Property>();
        }

        /// <summary>
        /// One model component (rotor, engine, muffler, servo, wheels, multirotor controller ...)
        /// as exchanged with the plugin, the network and the database. Only the part that matches
        /// the component is filled; the sub-records of other kinds stay at their defaults.
        /// </summary>
        [System.Serializable]
        public class component_data
        {
            /// <summary>
            /// Name of the component; Util.hashInt of it gives the component key.
            /// </summary>
            public string ident = string.Empty;
            public int hashName = 0;
            public int rowId = 0;
            public int viewId = 0;
            public string configType = string.Empty;
            public string prefab = string.Empty;
            public string objectReference = string.Empty;
            public string parentName = string.Empty;
            public string particleSystemName = string.Empty;
            public Properties properties = new Properties();
            public rotor_data rotorData = new rotor_data();
            public multi_rotor_ctrl_data multiRotorCtrlData = new multi_rotor_ctrl_data();
            public four_wheeled_vehicle_data fourWheeledVehicleData = new four_wheeled_vehicle_data();
        }

        /// <summary>
        /// Names of the rotor's static (slow-speed) graphics nodes.
        /// </summary>
        [System.Serializable]
        public class rotor_data
        {
            public List<string> staticNodes = new List<string>();
        }

        /// <summary>
        /// Multirotor flight set-up sent to the plugin from a MultiRotorPreset; type is the preset
        /// index.
        /// </summary>
        [System.Serializable]
        public class multi_rotor_ctrl_data
        {
            public int type = 0;
            public float maxRPM;
            public float maxTorque;
            public float maxThrust;
            public float thrustMultiplier;
            public float angularDamping;
            public float voMultiplier;
            public float drag;
            public float moiX;
            public float moiY;
            public float moiZ;
            public float propDiameter;
            public float propPitch;
            public float mass;
            public multi_rotor_stab_data stabSettingsData = new multi_rotor_stab_data();
        }

        /// <summary>
        /// Stick expo and maximum rates in use, each indexed 0 = pitch, 1 = roll, 2 = yaw.
        /// </summary>
        [System.Serializable]
        public class multi_rotor_stab_data
        {
            public float[] Expo = new float[3];
            public float[] MaximumRate = new float[3];
        }

        /// <summary>
        /// The stabilisation presets of a multirotor (the "StabSettings" attribute) and the index
        /// of the one in use.
        /// </summary>
        [System.Serializable]
        public class drone_stab_settings
        {
            public int currentOptionId = 0;
            public List<stab_settings_data> settingsData = new List<stab_settings_data>();
        }

        /// <summary>
        /// One stabilisation preset: named settings such as "Expo/Pitch" or a "Pid/" term, each
        /// held as text.
        /// </summary>
        [System.Serializable]
        public class stab_settings_data
        {
            public List<field> settings = new List<field>();

            /// <summary>
            /// string.Empty when the setting is not there.
            /// </summary>
            public string GetValue(string name)
            {
                foreach (field setting in settings)
                {
                    if (setting.name == name)
                        return setting.value;
                }
                return string.Empty;
            }

            /// <summary>
            /// Replaces the value of the setting, or adds the setting when it is not there.
            /// </summary>
            public void SetValue(string name, string value)
            {
                foreach (field setting in settings)
                {
                    if (setting.name == name)
                    {
                        setting.value = value;
                        return;
                    }
                }
                field newSetting = new field();
                newSetting.name = name;
                newSetting.value = value;
                settings.Add(newSetting);
            }
        }

        /// <summary>
        /// Car body set-up: mass and damping, chassis size and moment of inertia, centre of
        /// gravity, drive split and the wheels.
        /// </summary>
        [System.Serializable]
        public class four_wheeled_vehicle_data
        {
            public bool isNitro = false;
            public float mass;
            public float wheelMass;
            public float linearDamping;
            public float angularDamping;
            public vec4 chassisDims = new vec4();
            public vec4 moi = new vec4();
            public transform_data cogLocalTransform = new transform_data();
            public transform_data cogWorldTransform = new transform_data();
            public float centreBias;
            public float frontBias;
            public float rearBias;
            public float frontRearSplit;
            public List<four_wheeled_vehicle_wheel_data> wheels = new List<four_wheeled_vehicle_wheel_data>();
        }

        [System.Serializable]
        public class four_wheeled_vehicle_wheel_data
        {
            public string wheelName = string.Empty;
            public transform_data localTransform = new transform_data();
            public transform_data worldTransform = new transform_data();
        }

        /// <summary>
        /// The component part of an actor_event_data: which component, and the physics records a
        /// rigid body, constraint or water component sends.
        /// </summary>
        [System.Serializable]
        public class component_event_data
        {
            public int componentId = 0;
            public rigid_body rigidBody = new rigid_body();
            public constraint_data constraintData = new constraint_data();
            public water_ripples water = new water_ripples();
        }

        /// <summary>
        /// Water ripple settings of a water component; it is sent with its defaults, and nothing
        /// in the code sets or reads its contents.
        /// </summary>
        [System.Serializable]
        public class water_ripples
        {
        }
    }
}
