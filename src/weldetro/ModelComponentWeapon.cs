/*
 * Fires salvos of rockets from a model as a ModelComponent. Init and Setup locate the named child
 * object under the owner and load the rocket prefab from Resources, and SetupInput reads the Aux2
 * row of rx_map for the owner's model type to set a zero-based aux channel and map data.
 * OnFunctionActivate reacts to the hashed "Weapons" function id by calling FireWeapon, which
 * rate-limits through m_NextFireTime and m_FireDelay. Fire then starts a coroutine on the owner
 * that spawns m_NumRockets rockets, waiting m_Delay seconds after each one.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace weldetro
{
    [Serializable]
    public class ModelComponentWeapon : ModelComponent
    {
        private enum Type
        {
            LASER,
            ROCKET
        };

        [SerializeField] GameObject m_RocketPrefab;
        /// <summary>
        /// Time.time before which fire requests are ignored. It starts at 0, so the first request
        /// after play begins goes through.
        /// </summary>
        [SerializeField] float m_NextFireTime;

        [SerializeField] GameObject m_GameObject;
        [SerializeField] int m_NumRockets = 4;
        [SerializeField] float m_Delay = 1.0f;
        [SerializeField] float m_FireDelay = 5.0f;
        [SerializeField] Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] Vector3 m_LocalRotation = Vector3.zero;
        [SerializeField] int m_iAuxChannel = -1;
        /// <summary>
        /// Hash of "Weapons". OnFunctionActivate compares incoming function ids against it.
        /// </summary>
        [SerializeField] int m_WeaponFunctionId = Util.hashInt("Weapons");

        [SerializeField] json.CMapData m_MapData = new json.CMapData();

        public ModelComponentWeapon()
        {
            
        }

        public json.CMapData mapData
        {
            get { return m_MapData; }
            set { m_MapData = value; }
        }

        public GameObject rocketPrefab
        {
            get { return m_RocketPrefab; }
            set { m_RocketPrefab = value; }
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public int auxChannel
        {
            get { return m_iAuxChannel; }
            set { m_iAuxChannel = value; }
        }

        /// <summary>
        /// Fills in the game object and prefab only when they are missing, so values assigned
        /// earlier are kept, and then reads the input mapping.
        /// </summary>
        public override void Init()
        {
            modelComponentType = ModelComponent.EModelComponentType.WEAPON;
            if (!gameObject)
            {
                gameObject = Util.FindChildByName(owner.gameObject, gameObjectName);
            }

            if (!rocketPrefab)
            {
                rocketPrefab = Resources.Load<GameObject>("prefabs/Misc/Rocket");
            }

            SetupInput();
         }

        public override void Setup(Properties properties)
        {
            try
            {
                SetupDataFromProperties(properties);

                // Both vectors are read as "x,y,z" strings; for example "0.5,-1,2" gives (0.5, -1,
                // 2). A missing key or a malformed value throws, and the catch below logs it, so
                // Setup() is skipped and later fields may be left unchanged.
                string values = properties.GetPropertyValue("localPosition");
                string[] data = values.Split(',');
                // float.Parse uses the invariant culture, so these values read the same in every
                // locale.
                localPosition = new Vector3(float.Parse(data[0], CultureInfo.InvariantCulture), float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture));

                values = properties.GetPropertyValue("localRotation");
                data = values.Split(',');
                localRotation = new Vector3(float.Parse(data[0], CultureInfo.InvariantCulture), float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture));

                Setup();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Unlike Init, this looks up the child object and reloads the prefab every time, replacing
        /// any values assigned earlier.
        /// </summary>
        public override void Setup()
        {
            try
            {
                base.Setup();

                modelComponentType = ModelComponent.EModelComponentType.WEAPON;
                gameObject = Util.FindChildByName(owner.gameObject, gameObjectName);
                rocketPrefab = Resources.Load<GameObject>("prefabs/Misc/Rocket");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public override void SetupInput()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;

                // Any model type not listed below keeps the "heli" default.
                string modelType = "heli";
                switch (owner.modelType)
                {
                    case Model.ModelType.E_MODEL_TYPE_HELICOPTER: modelType = "heli"; break;
                    case Model.ModelType.E_MODEL_TYPE_PLANE: modelType = "plane"; break;
                    case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR: modelType = "drone"; break;
                    case Model.ModelType.E_MODEL_TYPE_CAR: modelType = "car"; break;
                }

                string query = "select * from rx_map where value = 'Aux2' and type = '" + modelType + "'";
                json.query rx_map = app.ExecuteQuery(query);

                foreach (var record in rx_map.rows)
                {
                    string channel = Util.GetFieldValue(record, "channel");
                    string cmapData = Util.GetFieldValue(record, "cmap");
                    int mappingType = 0;
                    // A cmap that parses as an integer is left alone. Anything else is read as
                    // JSON into m_MapData, and if that parse fails the error is logged and the
                    // previous map data stays.
                    if (!int.TryParse(cmapData, out mappingType))
                    {
                        try
                        {
                            m_MapData = JsonUtility.FromJson<json.CMapData>(cmapData);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }

                    // Table channels are one-based and stored zero-based, so "3" becomes 2. With
                    // several rows the last one wins, and with none auxChannel keeps its earlier
                    // value.
                    int actualNum = int.Parse(channel);
                    auxChannel = actualNum - 1;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void FireWeapon()
        {
            // For example, with a 5 second delay, a fire at Time.time 10 sets the next allowed
            // time to 15, and requests at 12 are ignored.
            if (m_NextFireTime < Time.time)
            {
                Fire();
                m_NextFireTime = Time.time + m_FireDelay;
            }
        }

        public override void OnUpdate()
        {
        }

        public override void OnFunctionActivate(int functionId, bool bActive)
        {
            if (functionId == m_WeaponFunctionId)
            {
                if (bActive)
                {
                    FireWeapon();
                }
            }
        }

        public void Fire()
        {
            m_Owner.StartCoroutine(LaunchRockets());
        }

        IEnumerator LaunchRockets(Model target = null)
        {
            // Position and rotation are taken once, so every rocket in the salvo starts from where
            // the owner was when the salvo began.
            Vector3 pos = m_Owner.gameObject.transform.TransformPoint(localPosition);
            Quaternion rot = m_Owner.gameObject.transform.rotation;

            for (int i = 0; i < m_NumRockets; i++)
            {
                // A failure for one rocket is logged and the loop moves on to the next.
                try
                {
                    float offsetX = 0.0f;
                    if (i % 2 == 0)
                    {
                        offsetX = UnityEngine.Random.Range(-14f, -4f);
                    }
                    else
                    {
                        offsetX = UnityEngine.Random.Range(4f, 14f);
                    }

                    GameObject prefab = GameObject.Instantiate(rocketPrefab);
                    prefab.transform.position = pos;
                    prefab.transform.rotation = rot;
                    RWSP_Rocket rocket = prefab.GetComponent<RWSP_Rocket>();
                    rocket.Fire(m_Owner.modelController.gameObject, target, false, pos, 1f);

                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                // The wait also follows the last rocket, so a salvo of 4 with a 1 second delay
                // keeps the coroutine running about 4 seconds.
                yield return new WaitForSeconds(m_Delay);
            }
        }
    }
}
