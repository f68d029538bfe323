/*
 * Estimates how far a racer has travelled along a waypoint circuit and turns that into a race
 * completion percentage. Awake creates a marker GameObject, finds the circuit, gives the marker to
 * Statistics and subscribes to scene events that re-find or clear the circuit. After the race
 * starts, Update derives progress from completed laps, waypoint index and gap to the current
 * waypoint. It also advances the index on arrival and moves the marker there. In a multiplayer
 * room only the owning PhotonView computes progress and completion.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Utility;

namespace weldetro
{
    public class ProgressTracker : MonoBehaviour
    {
        /// <summary>
        /// Found in Awake and on every scene load, cleared on unload; while it is null, Update does
        /// nothing.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private WaypointCircuit circuit; // A reference to the waypoint-based route we should follow

        public Transform target; // Transform that targets current waypoint
        public Statistics m_Statistics;
        public float m_ProgressDistance; // Distance along the route
        public float m_RaceCompletion;  // Percentage of the race completed.
        private float speed;
        /// <summary>
        /// Index of the waypoint the racer is heading for; it wraps to 0 after the circuit's last
        /// point.
        /// </summary>
        public int m_CurrentIndex;
        public bool isPlayer;

        [SerializeField] public float lookAheadForTargetOffset = 0.5f;
        [SerializeField] public float lookAheadForTargetFactor = 0.15f;

        [SerializeField] public float lookAheadForSpeedOffset = 50;
        [SerializeField] public float lookAheadForSpeedFactor = 0.5f;

        Vector3 lastPosition = Vector3.zero;

        public WaypointCircuit.RoutePoint targetPoint { get; private set; }

        public WaypointCircuit.RoutePoint speedPoint { get; private set; }

        public WaypointCircuit.RoutePoint progressPoint { get; private set; }

        public int currentIndex
        {
            get { return m_CurrentIndex; }
            set { m_CurrentIndex = value; }
        }
        public float progressDistance
        {
            get { return m_ProgressDistance; }
        }
        public float raceCompletion
        {
            get { return m_RaceCompletion; }
            set { m_RaceCompletion = value; }
        }

        public void SetProgressDistance(float value)
        {
            m_ProgressDistance = value;
        }

        private void Awake()
        {
            try
            {
                // Without a RaceManager nothing is set up: no marker object is created and the
                // scene handlers are not added.
                if (!RaceManager.instance) return;
                // The new unparented GameObject is the marker that Update moves to the current
                // waypoint; Statistics receives the same transform.
                GameObject go = new GameObject("New Progress Tracker");
                target = go.transform;
                circuit = UnityEngine.Object.FindObjectOfType<WaypointCircuit>();
                Statistics stats = GetComponent<Statistics>();
                if (stats)
                {
                    stats.target = target;
                    
                    if (stats.path.Count > 0)
                    {
                        // Progress starts negative by the distance to the first path node, e.g. 12
                        // units away gives -12.
                        float distance = -Vector3.Distance(transform.position, stats.path[0].position);
                        m_ProgressDistance = distance;
                    }
                    else m_ProgressDistance = 0;
                }

                ApplicationManager.sceneLoaded += SceneWasLoaded;
                ApplicationManager.sceneUnloaded += SceneWasUnloaded;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnDestroy()
        {
            try
            {
                ApplicationManager.sceneLoaded -= SceneWasLoaded;
                ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void Start()
        {
            try
            {
                if (target)
                    target.name = name + "_" + "ProgressTracker";
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Progress is completed laps times lap length, plus waypoint index times node spacing,
        /// minus the straight-line gap to the current waypoint. With raceDistance 3000 over 3 laps
        /// and nodeDist 20, a racer on lap 2 at index 10 and 5 units from the waypoint gets 1000 +
        /// 200 - 5 = 1195.
        /// </summary>
        void CalulcateProgress(int numLaps, float nodeDist, ref WaypointCircuit.RoutePoint routePoint)
        {
            try
            {
                int routeIndex = currentIndex;
                // Subtracting one turns the lap number into completed laps; lap 0 and lap 1 both
                // give 0, and the clamp caps the result at totalLaps.
                int laps = Mathf.Clamp(numLaps - 1, 0, RaceManager.instance.totalLaps);
                float lapDist = RaceManager.instance.raceDistance / RaceManager.instance.totalLaps;
                m_ProgressDistance = laps * lapDist;
                m_ProgressDistance += routeIndex * nodeDist;
                // The gap shrinks as the racer approaches, so progress rises smoothly between the
                // one-node jumps made when the index advances.
                m_ProgressDistance -= (routePoint.position - gameObject.transform.position).magnitude;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Finished racers read 100 and knocked-out racers keep their last value. Otherwise
        /// progress is taken as a share of raceDistance, e.g. 1195 of 3000 gives 39.8333, rounded
        /// below to 39.83.
        /// </summary>
        void CalculateRaceCompletion(Statistics statistics)
        {
            try
            {
                if (!statistics.finishedRace)
                {
                    if (!statistics.knockedOut) raceCompletion = progressDistance / RaceManager.instance.raceDistance * 100;
                }
                else
                {
                    raceCompletion = 100;
                }

                // Rounds to two decimals, e.g. 45.678 becomes 45.68.
                raceCompletion = Mathf.Round(raceCompletion * 100) / 100;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        void Update()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager == null) return;

                if (circuit == null) return;

                Statistics stats = GetComponent<Statistics>();

                // Until the race starts, progress is re-pinned each frame to the negative distance
                // from the first path node and nothing else runs, so the waypoint index stays put.
                if (!RaceManager.instance.raceStarted)
                {
                    if (stats)
                    {
                        float distance = -Vector3.Distance(transform.position, stats.path[0].position);
                        m_ProgressDistance = distance;
                    }

                    return;
                }

                if (Time.deltaTime > 0)
                    speed = Mathf.Lerp(speed, (lastPosition - transform.position).magnitude / Time.deltaTime, Time.deltaTime);

                WaypointCircuit.RoutePoint routePoint = circuit.GetRoutePointByIndex(m_CurrentIndex);

                // Treats waypoints as evenly spaced over one lap: 1000 units per lap over 50
                // points gives 20 per node.
                float nodeDist = RaceManager.instance.raceDistance / RaceManager.instance.totalLaps / circuit.numPoints;

                int lap = 0;
                if (stats)
                {
                    lap = stats.lap;
                }

                // In a room only the locally owned PhotonView computes progress; for other copies
                // m_ProgressDistance is left untouched here.
                if(MultiplayerConnector.inRoom)
                {
                    PhotonView photonview = PhotonView.Get(this);
                    if ((photonview) && (photonview.isMine))
                    {
                        CalulcateProgress(lap, nodeDist, ref routePoint);
                    }
                }
                else
                {
                    CalulcateProgress(lap, nodeDist, ref routePoint);
                }

                // Within 3 units the racer has reached the waypoint: the index steps on, wrapping
                // to 0 after the last point, while routePoint still holds the reached one for the
                // code below.
                if ((transform.position - routePoint.position).magnitude < 3)
                {
                    m_CurrentIndex += 1;

                    if (m_CurrentIndex >= circuit.numPoints)
                    {
                        m_CurrentIndex = 0;
                    }

                    // For the player, the reached waypoint is passed to SetStartTransform, facing
                    // against the route direction.
                    if (appManager.IsPlayer(gameObject))
                    {
                        Vector3 newPos = routePoint.position;
                        Quaternion newRot = Quaternion.LookRotation(-routePoint.direction, Vector3.up);
                        if (appManager.isRaceMode)
                        {
                           if (MultiplayerConnector.inRoom)
                            {
                                if (RaceManager.instance.raceStarted)
                                    appManager.SetStartTransform(newPos, newRot);
                            }
                            else
                            {
                                appManager.SetStartTransform(newPos, newRot);
                            }
                        }
                        else
                          appManager.SetStartTransform(newPos, newRot);
                    }
                }

                // The marker sits on the waypoint held in routePoint, facing along the route.
                if (target)
                {
                    target.position = routePoint.position;
                    target.rotation = Quaternion.LookRotation(routePoint.direction);
                }

                lastPosition = transform.position;

                if (MultiplayerConnector.inRoom)
                {
                    PhotonView photonview = PhotonView.Get(this);
                    if ((photonview) && (photonview.isMine))
                    {
                        CalculateRaceCompletion(stats);
                    }
                }
                else
                {
                    CalculateRaceCompletion(stats);
                }

            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Scene loads re-find the circuit and unloads clear it, so Update pauses between scenes.
        /// </summary>
        public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                circuit = UnityEngine.Object.FindObjectOfType<WaypointCircuit>();
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message + " trace: " + ex.StackTrace);
            }
        }

        public void SceneWasUnloaded(Scene scene)
        {
            try
            {
                circuit = null;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message + " trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets tracking to the first waypoint. While the race has not started, Update replaces
        /// the 0 set here with the negative start distance.
        /// </summary>
        public void RestartRace()
        {
            try
            {
                m_ProgressDistance = 0;
                raceCompletion = 0;
                lastPosition = Vector3.zero;
                speed = 0;
                m_CurrentIndex = 0;
            }
            catch(Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
    }
}
