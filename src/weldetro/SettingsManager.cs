/*
 * Holds the app's audio volume levels, read from the database settings table as percentages and
 * stored as fractions. A single instance is reached through the static instance property.
 * ReadSettings runs at Start and again each time the fullscreen menu is left, so the stored levels
 * follow whatever the table holds at those moments. Any volume whose setting is missing from the
 * table keeps its 1.0 default.
 */
using UnityEngine;
using weldetro.json;
using System.Globalization;

namespace weldetro
{
    public class SettingsManager : MonoBehaviour
    {
        // Private Static Members
        private static SettingsManager _instance;

        // Private Members
        [SerializeField]
        private float m_MainRotorVolume = 1.0f;

        [SerializeField]
        private float m_TailRotorVolume = 1.0f;

        [SerializeField]
        private float m_MotorVolume = 1.0f;

        [SerializeField]
        private float m_AmbientVolume = 1.0f;


        // Methods

        public static SettingsManager instance
        {
            get
            {
                // Falls back to a scene search when Awake has not yet run or the instance was
                // destroyed; returns null if no SettingsManager exists.
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<SettingsManager>();
                }

                return _instance;
            }
        }

        public float mainRotorVolume
        {
            get { return m_MainRotorVolume; }
            set { m_MainRotorVolume = value; }
        }

        public float tailRotorVolume
        {
            get { return m_TailRotorVolume; }
            set { m_TailRotorVolume = value; }
        }

        public float motorVolume
        {
            get { return m_MotorVolume; }
            set { m_MotorVolume = value; }
        }

        public float ambientVolume
        {
            get { return m_AmbientVolume; }
            set { m_AmbientVolume = value; }
        }
         
        void Awake()
        {
            // Awake sets the instance directly, so the last SettingsManager to wake replaces any
            // earlier one.
            _instance = this;
        }

        void OnEnterFullscreen()
        {
        }

        void OnLeaveFullscreen()
        {
            ReadSettings();
        }

        void OnModelReset(int val)
        {
        }

        void Start()
        {
            // Each handler added here is removed in OnDestroy, so the static events stop reaching
            // a destroyed manager.
            UIManager.enterFullscreenMenu += OnEnterFullscreen;
            UIManager.leaveFullscreenMenu += OnLeaveFullscreen;
            ApplicationManager.modelReset += OnModelReset;

            // Needs DatabaseManager.instance to be ready by now, since ReadSettings queries it
            // straight away.
            ReadSettings();
        }

        void OnDestroy()
        {
            UIManager.enterFullscreenMenu -= OnEnterFullscreen;
            UIManager.leaveFullscreenMenu -= OnLeaveFullscreen;
            ApplicationManager.modelReset -= OnModelReset;
        }

        public void ReadSettings()
        {
            // Read setings from DB and store within these Setting for use with rest of the App
            DatabaseManager db = DatabaseManager.instance;

            string queryString = "select * from settings";
            query queryJson = db.ExecuteQuery(queryString);
      
            // Step 2: Loop through all rows and add records to list
            foreach (rows r in queryJson.rows)
            {
                // Rows whose param matches none of the four names are skipped; if a name appears
                // twice, the later row's value wins.
                string param = Util.GetFieldValue(r, "param");
                string value = Util.GetFieldValue(r, "value");

                if (param == "motorvolume")
                {
                    // Stored values are percentages, so for example a stored 75 becomes 0.75.
                    // float.Parse throws on a value it cannot parse, which stops the remaining
                    // rows from being read.
                    float tmp = float.Parse(value, CultureInfo.InvariantCulture);
                    motorVolume = tmp/100.0f;
                }
                else if (param == "bladevolume")
                {
                    float tmp = float.Parse(value, CultureInfo.InvariantCulture);
                    // No clamping is done, so a stored 150 gives 1.5 and a negative value stays
                    // negative.
                    mainRotorVolume = tmp/100.0f;
                }
                else if (param == "tailbladevolume")
                {
                    float tmp = float.Parse(value, CultureInfo.InvariantCulture);
                    tailRotorVolume = tmp/100.0f;
                }
                else if (param == "ambientvolume")
                {
                    float tmp = float.Parse(value, CultureInfo.InvariantCulture);
                    ambientVolume = tmp/100.0f;
                }
            }
        }
    }
      
}
