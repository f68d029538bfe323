/*
 * Keeps one racer's race state in step across a Photon room and places that racer on the starting
 * grid. Each car carries this component beside Statistics and ProgressTracker.
 * OnPhotonSerializeView streams progress, lap-time and finish values from the owner, while the RPC
 * pairs (OnSetRank/OnSetRankRPC, OnSetLap/OnSetLapRPC, OnFinishedRace/FinishedRace) push single
 * events from the host. A start rank set through SetStartRank, FromJson or the host's JoinRace
 * picks a grid slot from RaceManager.GetStartTransform, and SetupGridPosition moves the car there.
 * Update repeats that placement about once a second until the race starts, and Start and OnDestroy
 * register and unregister the view with RaceManager.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

namespace weldetro
{
    /// <summary>
    /// Implementing IPunObservable lets a PhotonView that observes this component call
    /// OnPhotonSerializeView on each send tick, writing on the owner and reading on the other
    /// clients.
    /// </summary>
    public class RaceView : Photon.MonoBehaviour, IPunObservable
    {
        // Getter and setter properties for isStarted
        public bool isStarted
        {
            // Return the value of the m_IsStarted field
            get { return m_IsStarted; }
            // Set the value of the m_IsStarted field
            set { m_IsStarted = value; }
        }

        // Getter and setter properties for startPosition
        public Vector3 startPosition
        {
            // Return the value of the m_StartPosition field
            get { return m_StartPosition; }
            // Set the value of the m_StartPosition field
            set { m_StartPosition = value; }
        }

        // Getter and setter properties for startRotation
        public Quaternion startRotation
        {
            // Return the value of the m_StartRotation field
            get { return m_StartRotation; }
            // Set the value of the m_StartRotation field
            set { m_StartRotation = value; }
        }

        // Getter properties for startRank
        public int startRank
        {
            // Return the value of the m_StartRank field
            get { return m_StartRank; }
        }

        // Getter properties for rank
        public int rank
        {
            // Return the value of the m_Rank field
            get { return m_Rank; }
        }

        /// <summary>
        /// startTime is not read or written anywhere in this class.
        /// </summary>
        public double startTime = 0.0; // The start time of the race
        public bool isFinished = false; // A flag that indicates if the race has finished
        /// <summary>
        /// isHost is not read here; the host checks in this class use MultiplayerConnector.isHost
        /// or RaceManager.isHost instead.
        /// </summary>
        public bool isHost = false; // A flag that indicates if the player is the host

        /// <summary>
        /// m_IsNetworkPlayer only becomes true, in JoinRace and the LeaveRace methods, and only for
        /// a view owned by another client; nothing in this class resets it.
        /// </summary>
        [ShowInInspector] // Odin inspector attribute to display this variable in the inspector
        private bool m_IsNetworkPlayer = false; // A flag that indicates if the player is a network player

        /// <summary>
        /// m_IsStarted is only read and written through the isStarted property; no method here sets
        /// it.
        /// </summary>
        [ShowInInspector] // Odin inspector attribute to display this variable in the inspector
        private bool m_IsStarted = false; // A flag that indicates if the race has started

        /// <summary>
        /// A value of -1 means the rank has been invalidated, so the next SetStartRank call always
        /// counts as a change.
        /// </summary>
        [ShowInInspector] // Odin inspector attribute to display this variable in the inspector
        private int m_StartRank = 0; // The start rank of the player

        /// <summary>
        /// m_Rank holds the live race position; before the start SetStartRank sets it equal to the
        /// grid rank.
        /// </summary>
        [ShowInInspector] // Odin inspector attribute to display this variable in the inspector
        private int m_Rank = 0;

        /// <summary>
        /// Starting at 0 makes the first Update check due at once, because Time.time is already
        /// past 0.
        /// </summary>
        [ShowInInspector] // Odin inspector attribute to display this variable in the inspector
        private float m_NextStartPositionCheckTime = 0f; // The time when the next start position check will occur

        /// <summary>
        /// These public fields back the startPosition and startRotation properties and are
        /// overwritten by every GetStartTransform call in this class, so editing them by hand only
        /// lasts until the next refresh.
        /// </summary>
        public Vector3 m_StartPosition = Vector3.zero; // The start position of the player
        public Quaternion m_StartRotation = Quaternion.identity; // The start rotation of the player
        /// <summary>
        /// The tolerance is a distance in the XZ plane only, and SetupGridPosition and IsReady both
        /// measure against it, so height differences never count.
        /// </summary>
        [ShowInInspector] // Odin inspector attribute to display this variable in the inspector
        private float m_StartPositionTollerance = 0.3f; // The tollerance for the start position  

        // Serializes the view of the race
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // A failure in either branch is caught and logged, so one bad frame does not stop
            // later serialization.
            try
            {
                // The reader must read the same six values in the same order and with the same
                // types as the writer, or every value after the mismatch would be misread.
                if (stream.isWriting)
                {
                    // Initialize the float, bool and int variables to their default values
                    float progressDistance = 0f;
                    // If a component is missing, its default zero or false values are still
                    // written, so the stream always holds six entries.
                    float raceCompletion = 0f;
                    float bestLapCounter = 0f;
                    bool finishedRace = false;
                    int finishRank = 0;
                    float totalTimeCounter = 0f;

                    // Get the ProgressTracker component from this gameObject
                    var comp = GetComponent<ProgressTracker>();
                    if (comp)
                    {
                        // If the component exists, set the progressDistance and raceCompletion variables to the values from the component
                        progressDistance = comp.progressDistance;
                        raceCompletion = comp.raceCompletion;
                    }

                    // Get the Statistics component from this gameObject
                    var comp2 = GetComponent<Statistics>();
                    if (comp2)
                    {
                        // If the component exists, set the bestLapCounter, finishedRace, finishRank and totalTimeCounter variables to the values from the component
                        bestLapCounter = comp2.bestLapCounter;
                        finishedRace = comp2.finishedRace;
                        finishRank = comp2.finishRank;
                        totalTimeCounter = comp2.totalTimeCounter;
                    }

                    // Serialize the progressDistance, raceCompletion, bestLapCounter, finishedRace, finishRank and totalTimeCounter variables
                    stream.Serialize(ref progressDistance);
                    stream.Serialize(ref raceCompletion);
                    stream.Serialize(ref bestLapCounter);
                    stream.Serialize(ref finishedRace);
                    stream.Serialize(ref finishRank);
                    stream.Serialize(ref totalTimeCounter);
                }
                else
                {
                    // Initialize the float, bool and int variables to their default values
                    float progressDistance = 0f;
                    float raceCompletion = 0f;
                    float bestLapCounter = 0f;
                    bool finishedRace = false;
                    int finishRank = 0;
                    float totalTimeCounter = 0f;

                    // Deserialize the progressDistance, raceCompletion, bestLapCounter, finishedRace, finishRank and totalTimeCounter variables
                    stream.Serialize(ref progressDistance);
                    stream.Serialize(ref raceCompletion);
                    stream.Serialize(ref bestLapCounter);
                    stream.Serialize(ref finishedRace);
                    stream.Serialize(ref finishRank);
                    stream.Serialize(ref totalTimeCounter);

                    // Get the ProgressTracker component from this gameObject
                    var comp = GetComponent<ProgressTracker>();
                    if (comp)
                    {
                        // If the component exists, apply the received progressDistance and raceCompletion values to it
                        comp.SetProgressDistance(progressDistance);
                        comp.raceCompletion = raceCompletion;
                    }

                    // Get the Statistics component from this gameObject
                    var comp2 = GetComponent<Statistics>();
                    if (comp2)
                    {
                        // If the component exists, apply the received bestLapCounter, finishedRace, finishRank and totalTimeCounter values to it
                        comp2.bestLapCounter = bestLapCounter;
                        comp2.finishedRace = finishedRace;
                        comp2.finishRank = finishRank;
                        comp2.totalTimeCounter = totalTimeCounter;
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown, log it to the console
                Debug.LogException(ex);
            }
        }

        // A function that is called when a start rank is set
        [PunRPC]
        public void SetStartRankRPC(int value)
        {
            // Call the SetStartRank function with the given value
            SetStartRank(value);
        }

        // A function that invalidates the start rank
        public void InvalidateStartRank()
        {
            // Set the m_StartRank field to -1
            m_StartRank = -1;
        }

        // A function that is called to set the start rank of the race
        public void SetStartRank(int value)
        {
            // Only the local, owned player on a client that is not the RaceManager host records
            // the rank in playerStartRank; on the host, Update keeps that value in step instead.
            RaceManager race = RaceManager.instance;
            if (race && IsPlayer() && !race.isHost)
            {
                // If the race is not the host, set the playerStartRank to the given value
                race.playerStartRank = value;
            }

            // If the m_StartRank field is not the same as the given value, set it to the given value
            if (m_StartRank != value)
            {
                // The grid transform is only looked up again when the rank really changes, so
                // repeated calls with the same rank do not move the car; InvalidateStartRank
                // forces the next call through.
                m_StartRank = value;
                if (race)
                {
                    // Get the start transform and setup the grid position
                    race.GetStartTransform(startRank, out m_StartPosition, out m_StartRotation);
                    // SetupGridPosition reads the start transform a second time and then moves or
                    // resets the car as its branches decide.
                    SetupGridPosition();
                }
            }

            // If the race has not started, set the rank of the Statistics component to the given value
            if (race && !race.raceStarted)
            {
                // Before the start the grid order doubles as the race position: a start rank of 3
                // makes both Statistics and m_Rank equal 3. After the start only SetRank changes
                // the live rank.
                Statistics stats = GetComponent<Statistics>();
                if (stats)
                {
                    stats.SetRank(value);
                }
                m_Rank = value;
            }
        }

        /// <summary>
        /// m_Rank is always stored, but Statistics is only updated once the race has started,
        /// because before that SetStartRank owns the displayed rank.
        /// </summary>
        public void SetRank(int value)
        {
            m_Rank = value;
            RaceManager race = RaceManager.instance;
            if (race && race.raceStarted)
            {
                Statistics stats = GetComponent<Statistics>();
                if (stats)
                {
                    stats.SetRank(value);
                }
            }
        }

        [PunRPC]
        void SetGridTransform(Vector3 pos, Quaternion rot)
        {
        }

        /// <summary>
        /// Works only in race mode once both scene and model are ready, and a missing
        /// ApplicationManager or RaceManager throws into the catch. It splits into four cases:
        /// online client, online host, and offline, each for the local car or for any other car. A
        /// car is only moved when its XZ distance from the slot exceeds the tolerance. For example,
        /// with the slot at (10, 0, 5) and the car at (10.2, 1, 5.2), the distance is about 0.283,
        /// so the car is left alone.
        /// </summary>
        void SetupGridPosition()
        {
            try
            {
                ApplicationManager application = ApplicationManager.instance;
                if (!application.isRaceMode)
                    return;

                if (application.isSceneReady && application.isModelReady)
                {
                    RaceManager race = RaceManager.instance;
                    // m_StartPosition and m_StartRotation are refreshed here, so every branch
                    // below compares against the slot for the current startRank.
                    race.GetStartTransform(startRank, out m_StartPosition, out m_StartRotation);
                    if (MultiplayerConnector.inRoom)
                    {
                        if (!MultiplayerConnector.isHost)
                        {
                            // This branch is the car this client drives; any other car falls to
                            // the else branch.
                            if (application.modelController && application.modelController.gameObject == gameObject)
                            {
                                if (!race.raceStarted)
                                {
                                    // If this is the local model control, set the player's start position
                                    application.SetStartTransform(m_StartPosition, m_StartRotation);
                                }

                                // Unlike in the host branch, this distance check is not gated on
                                // raceStarted, so a start-rank change during the race also resets
                                // an owned model that is away from its slot.
                                PhotonView view = PhotonView.Get(this);
                                if (view && view.isMine)
                                {
                                    Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                                    Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                                    if ((startPos - playerPos).magnitude > m_StartPositionTollerance)
                                    {
                                        // If this is the local player that is no longer in
                                        // the correct start position, move it back,
                                        // because the start rank has changed.
                                        application.ResetModel();
                                    }
                                }
                            } else {
                                // If this is a non-local player model controller or
                                // non-local game object, set the grid position to
                                // the player's start position
                                Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                                Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                                if ((startPos - playerPos).magnitude > m_StartPositionTollerance)
                                {   
                                    // Other cars are placed directly on the transform, with a
                                    // 180-degree local yaw added to the slot rotation; the local
                                    // car is instead moved through ApplicationManager.
                                    gameObject.transform.position = startPosition;
                                    gameObject.transform.rotation = startRotation * Quaternion.Euler(0f, 180f, 0f);
                                }
                            }
                        } else
                        {
                            // If the player is the host
                            
                            // And this player is local player
                            if (application.modelController && application.modelController.gameObject == gameObject)
                            {
                                // The host handles its own car only before the start; after that
                                // this branch does nothing.
                                if (!race.raceStarted)
                                {
                                    // Before the race has started
                                    // If this is the local model control, set the player's start position
                                    application.SetStartTransform(m_StartPosition, m_StartRotation);
                                    Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                                    Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                                    if ((startPos - playerPos).magnitude > m_StartPositionTollerance)
                                    {
                                        // If this is the local player that is no longer in
                                        // the correct start position, move it back,
                                        // because the start rank has changed.
                                        application.ResetModel();
                                    }
                                }
                            } else
                            {
                                // If the player is the host but this is not the local player
                                // We might not have enough information about the player yet.
                                Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                                Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                                if ((startPos - playerPos).magnitude > m_StartPositionTollerance)
                                {
                                    // The host snaps other cars with the same 180-degree yaw as
                                    // the client branch.
                                    gameObject.transform.position = startPosition;
                                    gameObject.transform.rotation = startRotation * Quaternion.Euler(0f, 180f, 0f);
                                }
                            }
                        }
                    } else
                    {
                        if (application.modelController && application.modelController.gameObject == gameObject)
                        {
                            // Offline, a start rank of 0 skips the placement of the local car
                            // altogether.
                            if (!race.raceStarted &&  startRank != 0)
                            {
                                // If this is the local model control, set the player's start position
                                application.SetStartTransform(m_StartPosition, m_StartRotation);

                                Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                                Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                                if ((startPos - playerPos).magnitude > m_StartPositionTollerance)
                                {
                                    // If this is the local player but the start position is off the grid,
                                    // reset the position. This is because we might not be able to restart the
                                    // player if the we cross the checkpoint back to the start line
                                    // normally, but in single player game we can restart this way.
                                    application.ResetModel();
                                }
                            }
                        }
                        else
                        {
                            // If this is a non-local player model controller or
                            // non-local game object, set the grid position to
                            // the player's start position
                            Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                            Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                            if ((startPos - playerPos).magnitude > m_StartPositionTollerance)
                            {
                                // Offline, the other cars are the AI cars and are snapped the same
                                // way as remote cars online.
                                gameObject.transform.position = startPosition;
                                gameObject.transform.rotation = startRotation * Quaternion.Euler(0f, 180f, 0f);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void OnSceneReady(Scene s, LoadSceneMode m)
        {
        }

        /// <summary>
        /// Subscribing in Awake attaches the handler before Start runs; OnSceneReady has an empty
        /// body.
        /// </summary>
        void Awake()
        {
            ApplicationManager.sceneReady += OnSceneReady;
        }

        /// <summary>
        /// If the scene and model are already ready, the car is placed at once instead of waiting
        /// for the first Update check; after that the view registers with RaceManager, which
        /// OnDestroy undoes.
        /// </summary>
        void Start()
        {
            try
            {
                ApplicationManager application = ApplicationManager.instance;
                if (application && application.isRaceMode && application.isSceneReady && application.isModelReady)
                {
                    SetupGridPosition();
                }

                RaceManager race = RaceManager.instance;
                if (race)
                {
                    race.AddRaceView(this);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Runs the same steps as LeaveRace below.
        /// </summary>
        void LeaveRaceRPC()
        {
            try
            {
                if (MultiplayerConnector.inRoom)
                {
                    PhotonView view = PhotonView.Get(this);
                    if (view && !view.isMine)
                    {
                        m_IsNetworkPlayer = true;
                        RaceManager race = RaceManager.instance;
                        if (race)
                        {
                            RaceManagerView raceView = race.raceManagerView;
                            if (raceView)
                            {
                                raceView.LeaveRace(this);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Acts only inside a room and only for a view owned by another client: it marks the view
        /// as a network player and removes it through RaceManagerView. Outside a room, or for the
        /// local view, nothing happens.
        /// </summary>
        void LeaveRace()
        {
            try
            {
                if (MultiplayerConnector.inRoom)
                {
                    PhotonView view = PhotonView.Get(this);
                    if (view && !view.isMine)
                    {
                        m_IsNetworkPlayer = true;
                        RaceManager race = RaceManager.instance;
                        if (race)
                        {
                            RaceManagerView raceView = race.raceManagerView;
                            if (raceView)
                            {
                                raceView.LeaveRace(this);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// LeaveRace runs first so RaceManagerView drops a remote car; then RaceManager forgets the
        /// view and RaceManagerView rebuilds its list, so no destroyed view is left referenced.
        /// </summary>
        void OnDestroy()
        {
            try
            {
                LeaveRace();

                RaceManager race = RaceManager.instance;
                if (race)
                {
                    race.RemoveRaceView(this);
                    RaceManagerView raceView = race.raceManagerView;
                    if (raceView)
                    {
                        raceView.RefreshRaceViews();
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Only the host, in race mode inside a room, registers views owned by other clients. Each
        /// call also broadcasts this view's current start rank through SetStartRankRPC. Update
        /// calls this every frame while the view is not active or has start rank 0, so the RPC is
        /// re-sent until one of those clears.
        /// </summary>
        void JoinRace()
        {
            try
            {
                ApplicationManager application = ApplicationManager.instance;
                if (application && application.isRaceMode && MultiplayerConnector.inRoom && MultiplayerConnector.isHost)
                {
                    PhotonView view = PhotonView.Get(this);
                    if (view && !view.isMine)
                    {
                        m_IsNetworkPlayer = true;
                        RaceManager race = RaceManager.instance;
                        if (race)
                        {
                            RaceManagerView raceView = race.raceManagerView;
                            if (raceView)
                            {
                                raceView.JoinRace(this);
                            }
                        }

                        // The receiving clients run SetStartRankRPC on their copy of this view,
                        // which stores the rank and repositions the car.
                        view.RPC("SetStartRankRPC", PhotonTargets.Others, new object[] { m_StartRank });
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Exceptions here are logged with Debug.Log rather than Debug.LogException, and the
        /// frame's remaining steps are skipped.
        /// </summary>
        void Update()
        {
            try
            {
                // Get the ApplicationManager instance
                ApplicationManager application = ApplicationManager.instance;

                // If the ApplicationManager instance is not null and the isRaceMode is true
                if (application && application.isRaceMode)
                {
                    // If the RaceManager has not started
                    if (!RaceManager.instance.raceStarted)
                    {
                        // Get the RaceManager instance
                        RaceManager race = RaceManager.instance;

                        // If this is the host and the player is the same as the ApplicationManager instance player
                        if (race.isHost && ApplicationManager.instance.IsPlayer(gameObject))
                        {
                            // Set the playerStartRank to the startRank
                            race.playerStartRank = startRank;

                            // Get the Statistics component
                            Statistics stats = GetComponent<Statistics>();

                            // If the Statistics component is not null
                            if (stats)
                            {
                                // Set the rank to the startRank
                                stats.SetRank(startRank);
                            }
                        }
                    }
                    // If the player is in a room
                    if (MultiplayerConnector.inRoom)
                    {
                        // Get the RaceManager
                        RaceManager race = RaceManager.instance;
                        // The next four blocks run in order: the host joins remote views, then two
                        // blocks refresh the start transform, then the placement check runs at
                        // most once a second.
                        if (race)
                        {
                            // If the player is the host
                            if (MultiplayerConnector.isHost)
                            {
                                // Get the RaceViewManager
                                RaceManagerView raceView = race.raceManagerView;
                                if (raceView)
                                {
                                    // If the race view is not active or the start rank is 0
                                    if (!raceView.HasActiveRaceView(this) || startRank == 0)
                                    {
                                        // Join the race
                                        JoinRace();
                                    }
                                }
                            }
                            // This block only runs where MultiplayerConnector reports host but
                            // RaceManager.isHost is false, and only for views owned by another
                            // client.
                            if (MultiplayerConnector.isHost)
                            {
                                // Get the PhotonView
                                PhotonView view = PhotonView.Get(this);
                                // If the PhotonView is not null and the PhotonView is not mine
                                // and the RaceManager is not the host
                                if (view && !view.isMine && !race.isHost)
                                {
                                    // Set the playerStartRank to the startRank
                                    race.playerStartRank = startRank;

                                    // Get the start position and rotation
                                    race.GetStartTransform(startRank, out m_StartPosition, out m_StartRotation);
                                }
                            }
                            else
                            {
                                // Get the start position and rotation
                                race.GetStartTransform(startRank, out m_StartPosition, out m_StartRotation);

                            }
                            // Whatever the blocks above stored, this step sets the start transform
                            // last: a client uses this view's own startRank, while the host uses
                            // race.playerStartRank.
                            if (!MultiplayerConnector.isHost)
                            {
                                race.GetStartTransform(startRank, out m_StartPosition, out m_StartRotation);
                            }
                            else
                            {
                                race.GetStartTransform(race.playerStartRank, out m_StartPosition, out m_StartRotation);
                            }
                            {
                                // If the next start position check time is less than the current time
                                if (m_NextStartPositionCheckTime < Time.time)
                                {
                                    // If the race has not started
                                    if (!race.raceStarted)
                                    {
                                        SetupGridPosition();
                                    }

                                    // The check is throttled to once per second whether or not
                                    // SetupGridPosition ran, because the time is advanced even
                                    // after the race has started.
                                    m_NextStartPositionCheckTime = Time.time + 1.0f;
                                }
                            }
                        }
                    } else
                    {
                        // Offline the start transform is refreshed every frame, but placement
                        // still waits for the one-second throttle and for scene and model
                        // readiness.
                        RaceManager race = RaceManager.instance;
                        if (race)
                        {
                            // Get the start position and rotation
                            race.GetStartTransform(startRank, out m_StartPosition, out m_StartRotation);

                        }
                        // If the next start position check time is less than the current time
                        if (race && m_NextStartPositionCheckTime < Time.time)
                        {
                            // If the race has not started and the scene and model is ready
                            if (!race.raceStarted && application.isSceneReady && application.isModelReady)
                            {
                                SetupGridPosition();
                            }

                            m_NextStartPositionCheckTime = Time.time + 1.0f;
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Only the owner of the view, inside a room, sends the values; every other client receives
        /// them through SetRaceProgressRPC and SetRaceCompletionRPC. Nothing is sent outside race
        /// mode or without a ProgressTracker.
        /// </summary>
        public void OnProgressUpdate()
        {
            // Get the ApplicationManager instance
            ApplicationManager application = ApplicationManager.instance;

            // If the ApplicationManager instance is not null and the isRaceMode is true
            if (application && application.isRaceMode)
            {
                // Get the ProgressTracker component from this gameObject
                var progress = GetComponent<ProgressTracker>();

                // If the ProgressTracker component is not null
                if (progress)
                {
                    // Get the progressDistance and raceCompletion variables from the ProgressTracker component
                    float progressDistance = progress.progressDistance;
                    float raceCompletion = progress.raceCompletion;

                    // If the player is in a room
                    if (MultiplayerConnector.inRoom)
                    {
                        // Get the PhotonView from this gameObject
                        PhotonView view = PhotonView.Get(this);
                        if (view && view.isMine )
                        {   
                            // Send the progressDistance and raceCompletion values to the other players
                            view.RPC("SetRaceProgressRPC", PhotonTargets.Others, new object[] { progressDistance });
                            // Progress and completion go out as two separate RPCs, so a receiver
                            // may briefly hold a new distance with the old completion.
                            view.RPC("SetRaceCompletionRPC", PhotonTargets.Others, new object[] { raceCompletion });

                        }
                    }
                }
            }
        }



        [PunRPC]
        void SetRaceCompletionRPC(float value)
        {
            SetRaceCompletion(value);
        }

        /// <summary>
        /// Without a ProgressTracker the received value is dropped.
        /// </summary>
        private void SetRaceCompletion(float value)
        {
            var progress = GetComponent<ProgressTracker>();
            if (progress)
            {
                progress.raceCompletion = value;
            }

        }

        [PunRPC]
        void SetRaceProgressRPC(float value)
        {
            SetRaceProgress(value);
        }

        /// <summary>
        /// Received distances go through SetProgressDistance, the same path OnPhotonSerializeView
        /// uses when reading.
        /// </summary>
        private void SetRaceProgress(float value)
        {
            var progress = GetComponent<ProgressTracker>();
            if (progress)
            {
                progress.SetProgressDistance(value);
            }

        }

        /// <summary>
        /// Only the host in a room, in race mode, broadcasts rank changes; ownership of the view is
        /// not checked, so the host sends them for every car.
        /// </summary>
        public void OnSetRank(int value)
        {
            ApplicationManager application = ApplicationManager.instance;
            if (application && application.isRaceMode && MultiplayerConnector.inRoom && MultiplayerConnector.isHost)
            {
                PhotonView view = PhotonView.Get(this);
                if (view)
                {
                    view.RPC("OnSetRankRPC", PhotonTargets.Others, new object[] { value });
                }
            }
        }

        /// <summary>
        /// Receivers apply the rank with SetRankFromRPC rather than SetRank.
        /// </summary>
        [PunRPC]
        public void OnSetRankRPC(int value)
        {
            Statistics stats = GetComponent<Statistics>();
            if (stats)
            {
                stats.SetRankFromRPC(value);
            }
        }

        /// <summary>
        /// Same host-only broadcast as OnSetRank, carrying the lap number.
        /// </summary>
        public void OnSetLap(int value)
        {
            ApplicationManager application = ApplicationManager.instance;
            if (application && application.isRaceMode && MultiplayerConnector.inRoom && MultiplayerConnector.isHost)
            {
                PhotonView view = PhotonView.Get(this);
                if (view)
                {
                    view.RPC("OnSetLapRPC", PhotonTargets.Others, new object[] { value });
                }
            }
        }

        [PunRPC]
        public void OnSetLapRPC(int value)
        {
            Statistics stats = GetComponent<Statistics>();
            if (stats)
            {
                stats.SetLapFromRPC(value);
            }
        }

        /// <summary>
        /// Overwrites the receiver's totalTimeCounter with the sender's value.
        /// </summary>
        [PunRPC]
        public void SetTotalTime(float time)
        {
            Statistics stats = GetComponent<Statistics>();
            if (stats)
            {
                stats.totalTimeCounter = time;
            }
        }
        /// <summary>
        /// The RPC name matches the string sent in OnFinishedRace, so renaming this method changes
        /// the RPC's target.
        /// </summary>
        [PunRPC]
        public void FinishedRace()
        {
            Statistics stats = GetComponent<Statistics>();
            if (stats)
            {
                stats.FinishRace();
            }
        }

        /// <summary>
        /// The total time is read before the checks, so it is 0 when there is no Statistics. Only
        /// the host sending for its own view broadcasts: first FinishedRace, then SetTotalTime with
        /// the host's total.
        /// </summary>
        public void OnFinishedRace()
        {

            float totalTime = 0f;
            Statistics stats = GetComponent<Statistics>();
            if (stats)
            {
                totalTime =  stats.totalTimeCounter;
            }

            ApplicationManager application = ApplicationManager.instance;
            if (application && application.isRaceMode && MultiplayerConnector.inRoom && MultiplayerConnector.isHost)
            {
                PhotonView view = PhotonView.Get(this);
                if (view && view.isMine)
                {
                    view.RPC("FinishedRace", PhotonTargets.Others, new object[]{ });
                    view.RPC("SetTotalTime", PhotonTargets.Others, new object[] { totalTime });
                }
            }
        }
        
        /// <summary>
        /// Outside a connected room it is always ready. The host becomes ready once more than 3
        /// seconds have passed since the level loaded. A client is ready once its car is strictly
        /// within 0.3 of the slot in XZ: an offset of (0.2, 0.2) gives about 0.283, which counts as
        /// ready.
        /// </summary>
        public bool IsReady()
        {
            // Check if the player is connected to a room
            if (MultiplayerConnector.isConnected && MultiplayerConnector.inRoom)
            {
                // If the player is the host
                if (MultiplayerConnector.isHost)
                {
                    if (Time.timeSinceLevelLoad > 3.0f)
                        return true;
                }
                else
                {
                    // If the player is not the host, check if the player is at the correct
                    // starting position within the specified tolerance
                    Vector2 startPos = new Vector2(m_StartPosition.x, m_StartPosition.z);
                    Vector2 playerPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
                    if ((startPos - playerPos).magnitude < m_StartPositionTollerance)
                        return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// id is the PhotonView viewID or 0; rank keeps its default when there is no Statistics.
        /// </summary>
        public json.race_view_data ToJson()
        {
            var data = new json.race_view_data();
            data.id = GetId();
            data.startRank = startRank;
            {
                Statistics stats = GetComponent<Statistics>();
                if (stats)
                {
                    data.rank = stats.rank;
                }
            }
            return data;
        }

        /// <summary>
        /// The order matters: before the start SetStartRank also sets the rank to the grid rank,
        /// and SetRank then replaces it with data.rank.
        /// </summary>
        public void FromJson(json.race_view_data data)
        {
            // Set the start rank of the player
            SetStartRank(data.startRank);

            // Set the rank
            SetRank(data.rank);
        }

        /// <summary>
        /// True only when this object is the current model controller, tagged "Player", and owned
        /// by this client.
        /// </summary>
        public bool IsPlayer()
        {
            ApplicationManager application = ApplicationManager.instance;
            if (application)
            {
                if (application.modelController && application.modelController.gameObject == gameObject && application.modelController.tag == "Player")
                {
                    PhotonView view = PhotonView.Get(application.modelController);
                    if (view && view.isMine)
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// A view with no PhotonView reports id 0.
        /// </summary>
        public int GetId()
        {
            if (photonView)
            {
                return photonView.viewID;
            }
            return 0;
        }

        public void SetBestLapCounter(float value)
        {
            Statistics stats = GetComponent<Statistics>();
            if (stats)
            {
                stats.bestLapCounter = value;
            }
        }

        /// <summary>
        /// Resets Statistics through Setup and then ProgressTracker through RestartRace; each step
        /// is skipped if its component is missing.
        /// </summary>
        public void RestartRace()
        {
            var stats = gameObject.GetComponent<Statistics>();
            if (stats)
            {
                stats.Setup();
            }

            var progress = gameObject.GetComponent<ProgressTracker>();
            if (progress)
            {
                progress.RestartRace();
            }
        }
    }
}
