using UnityEngine;
using System.Collections.Generic;
using Photon;
using PRIBETRO;

namespace weldetro
{
    /// <summary>
    /// Both sides of one synchronised object: the owner serialises its pose, and every other client
    /// keeps m_BufferedState ordered newest first, with m_TimestampCount valid slots, for the
    /// Update* playback methods to search.
    /// </summary>
    public class ModelInterpolation : Photon.MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// One received snapshot: timestamp is the sender's network time from PhotonMessageInfo,
        /// which playback compares against PhotonNetwork.time, while time is the local Time.time at
        /// receipt.
        /// </summary>
        public struct State
        {
            internal double timestamp;
            internal double time;
            internal Vector3 pos;
            internal Vector3 vel;
            internal Quaternion rot;
            internal bool isResetting;
        }

        /// <summary>
        /// Number of filled buffer slots, capped at the buffer length of 100. Every playback search
        /// stops here so that slots never written are not used.
        /// </summary>
        public int m_TimestampCount;
        /// <summary>
        /// These two diagnostics are written only by UpdateInterpolationOld and hold the last gap
        /// between bracketing snapshots and the last offset into it.
        /// </summary>
        protected double m_LastInterpolationTime;
        protected double m_LastInterpolationLength;
        protected double m_AnimationTime;
        /// <summary>
        /// UpdateInterpolationOld treats any playback time earlier than this value plus 3 seconds
        /// as a reset window and skips velocity sampling there.
        /// </summary>
        public double m_LastResetTime;
        /// <summary>
        /// Fraction between the two bracketing snapshots used by UpdateInterpolationOld. It keeps
        /// its previous value whenever the gap is too small to divide by.
        /// </summary>
        public double m_PacketTime;

        /// <summary>
        /// These three lists are rolling windows for UpdateInterpolationOld, trimmed after each
        /// call to targetFrameRate * m_AveragingPeriod entries with the oldest removed first.
        /// </summary>
        protected List<Vector3> m_Velocities = new List<Vector3>();
        protected List<Vector3> m_AngularVelocities = new List<Vector3>();
        protected List<double> m_InterpolationTimes = new List<double>();

        /// <summary>
        /// Shift buffer, not a ring: each receive moves every entry up one slot and drops slot 99,
        /// so index order is also arrival order.
        /// </summary>
        public State[] m_BufferedState = new State[100];

        public ModelController m_ModelController;
        /// <summary>
        /// Playback runs this many seconds behind network time, so two received snapshots usually
        /// bracket the rendered moment and extrapolation is needed only when packets stop.
        /// </summary>
        public double InterpolationDelay = 0.15;
        /// <summary>
        /// Integrated pose for UpdateInterpolationOld. It is reseeded from the transform's local
        /// pose at the start of each call.
        /// </summary>
        public Vector3  m_CurrentPos = Vector3.zero;
        public Quaternion m_CurrentRot = Quaternion.identity;

        public Vector3 m_PrevPosition = Vector3.zero;
        public Quaternion m_PrevRotation = Quaternion.identity;
        public Vector3 m_TargetPosition = Vector3.zero;
        public Quaternion m_TargetRotation = Quaternion.identity;

        public float m_CorrectionSpeed = 10.0f;
        public float m_DistanceTollerance = 5.0f;
        public float m_AveragingPeriod = 0.5f;

        /// <summary>
        /// Average of m_Velocities, refreshed by UpdateInterpolationOld.
        /// </summary>
        public Vector3 m_AverageVelocity = Vector3.zero;
        public Vector3 m_AverageAngularVelocity = Vector3.zero;
        public Vector3 m_Velocity = Vector3.zero;
        public Vector3 m_AngularVelocity = Vector3.zero;
        /// <summary>
        /// On the owner this is copied from the controller just before sending; on remote clients
        /// it is the last velocity received.
        /// </summary>
        public Vector3 m_ModelVelocity = Vector3.zero;

        /// <summary>
        /// Steering limits for UpdateInterpolationOld: m_MaxSpeed is scaled by smoothDeltaTime to
        /// cap the velocity step, m_MaxPositionCorrection caps the correction vector, and
        /// m_PositionMixing blends the two results.
        /// </summary>
        public float m_MaxSpeed = 1.0f;
        public float m_MaxPositionCorrection = 1.0f;
        public float m_PositionCorrection = 1.0f;
        public float m_UseVelocityThreshold = 1.0f;
        public float m_PositionMixing = 0.5f;

        /// <summary>
        /// Order matters: OnGUI cycles by adding 1 and wraps at Count, which is a sentinel and not
        /// a mode. Update's switch has no case for Count, so it would do nothing.
        /// </summary>
        public enum InterpolationMode
        {
            InterpolationLerp,
            InterpolationSlerp,
            InterpolationNone,
            InterpolationSplineLerp,
            InterpolationSplineSlerp,
            Count
        }

        /// <summary>
        /// Defaults to Catmull-Rom positions with lerped rotation.
        /// </summary>
        [SerializeField]
        InterpolationMode m_InterpolationMode = InterpolationMode.InterpolationSplineLerp;

        public ModelController modelController
        {
            get { return m_ModelController; }

            set { m_ModelController = value; }
        }

        /// <summary>
        /// The owner writes isResetting, pos, vel and rot in that order, and the reading branch
        /// must deserialise in the same order. The reading branch inserts the snapshot at slot 0.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                // Falls back to the sibling ModelController when the reference is empty, because
                // this callback can run without Start having set it.
                if (!modelController)
                {
                    modelController = gameObject.GetComponent<ModelController>();
                }

                // Sent with every snapshot so receivers can mark reset frames;
                // UpdateInterpolationOld checks this flag on both bracketing states.
                bool isResetting = (modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_RESET);

                m_ModelVelocity = m_ModelController.linearVelocity;

                // Local-space values are sent, and UpdateInterpolationOld writes them back to
                // local space. The other playback modes assign them to the world-space transform.
                Vector3 pos = transform.localPosition;
                Vector3 vel = m_ModelVelocity;
                Quaternion rot = transform.localRotation;

                // NaN or infinite values are replaced by origin and identity before sending.
                // Position and rotation are reset together even if only one of them is bad.
                if((FBMath.IsFinite(pos) == false) || (FBMath.IsFinite(rot) == false))
                {
                    pos = Vector3.zero;
                    rot = Quaternion.identity;
                }

                // Velocity is validated on its own, so a bad velocity does not discard a good
                // pose.
                if (FBMath.IsFinite(vel) == false)
                {
                    vel = Vector3.zero;
                }

                // The order here defines the wire format, so keep it identical to the reading
                // branch below.
                stream.Serialize(ref isResetting);
                stream.Serialize(ref pos);
                stream.Serialize(ref vel);
                stream.Serialize(ref rot);

            }
            else
            {
                if (!modelController)
                {
                    modelController = gameObject.GetComponent<ModelController>();
                }

                // These defaults are overwritten by Serialize in reading mode; they only give the
                // ref arguments a definite value.
                bool  isResetting = false;
                Vector3 pos = Vector3.zero;
                Vector3 vel = Vector3.zero;
                Quaternion rot = Quaternion.identity;

                stream.Serialize(ref isResetting);
                stream.Serialize(ref pos);
                stream.Serialize(ref vel);
                stream.Serialize(ref rot);

                m_ModelVelocity = vel;

                // Shift buffer contents, oldest data erased, 98 becomes 99, ... , 0 becomes 1
                for (int i = m_BufferedState.Length - 1; i >= 1; i--)
                {
                    m_BufferedState[i] = m_BufferedState[i - 1];
                }

                // The timestamp is the sender's send time in network time, which makes it
                // comparable with PhotonNetwork.time minus the delay in the playback methods.
                State state;
                state.timestamp = info.timestamp;
                state.time = Time.time;
                state.pos = pos;
                state.rot = rot;
                state.vel = vel;
                state.isResetting = isResetting;
                m_BufferedState[0] = state;

                // For example, after 150 receives the count stays at 100, and slots 0 to 99 all
                // hold real snapshots.
                m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

                // Check integrity, lowest numbered state in the buffer is newest and so on
                for (int i = 0; i < m_TimestampCount - 1; i++)
                {
                    // Only logs when a newer slot has an older timestamp. The buffer is not
                    // reordered, even though the playback searches assume timestamps descend with
                    // index.
                    if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
                        Debug.Log("State inconsistent");
                }
            }
        }

        // Use this for initialization
        void Start()
        {
            // Caches the controller so OnPhotonSerializeView normally finds it already set.
            modelController = gameObject.GetComponent<ModelController>();
        }

        // Update is called once per frame
        private void Update()
        {
            // Does nothing until the application manager exists; while disconnecting it also
            // stops, so the pose freezes at its last value.
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager == null)
            {
                return;
            }

            bool isDisconnecting = MultiplayerConnector.isDisconnecting;

            // The locally controlled object is driven by its own simulation and must not be
            // overwritten by buffered network states.
            if ((applicationManager.IsPlayer(base.gameObject)) || (isDisconnecting == true))
            {
                return;
            }

            // Each mode method also returns early for the photonView owner or when not in a room.
            switch(m_InterpolationMode)
            {
                case InterpolationMode.InterpolationLerp:
                {
                    UpdateInterpolation();
                }
                break;

                case InterpolationMode.InterpolationSlerp:
                {
                    UpdateInterpolationSlerp();
                }
                break;

                case InterpolationMode.InterpolationNone:
                {
                    UpdateInterpolationNone();
                }
                break;

                case InterpolationMode.InterpolationSplineLerp:
                {
                    UpdateInterpolationSpline();
                }
                break;

                case InterpolationMode.InterpolationSplineSlerp:
                {
                    UpdateInterpolationSplineSlerp();
                }
                break;
            }
        }

        private void OnGUI()
        {
            Event e = Event.current;
            switch (e.type)
            {

                case EventType.KeyDown:

                    {
                        if ((e.control) && (e.shift) && (e.keyCode == KeyCode.I))
                        {
                            UIManager uiManager = UIManager.instance;

                            // Enum arithmetic: for example, SplineSlerp (4) + 1 gives Count (5),
                            // which wraps to Lerp (0).
                            m_InterpolationMode = m_InterpolationMode + 1;
                            if(m_InterpolationMode >= InterpolationMode.Count)
                            {
                                m_InterpolationMode = InterpolationMode.InterpolationLerp;
                            }

                            // Label shown to the user. The switch covers every mode, so the
                            // initial "lerp" is only a default.
                            string modeStr = "lerp";
                            switch(m_InterpolationMode)
                            {
                                case InterpolationMode.InterpolationLerp:
                                {
                                    modeStr = "lerp";
                                }
                                break;

                                case InterpolationMode.InterpolationSlerp:
                                {
                                    modeStr = "slerp";
                                }
                                break;

                                case InterpolationMode.InterpolationNone:
                                {
                                    modeStr = "none";
                                }
                                break;

                                case InterpolationMode.InterpolationSplineLerp:
                                {
                                    modeStr = "spline + rotation lerp";
                                }
                                break;

                                case InterpolationMode.InterpolationSplineSlerp:
                                {
                                    modeStr = "spline + rotation slerp";
                                }
                                break;
                            }

                            uiManager.ShowInformation("Interpolation Mode: " + modeStr, 3.0f);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Snaps to the newest snapshot at or before the playback time, with no blending. The
        /// search starts at slot 1, so slot 0 is shown only by the extrapolation branch.
        /// </summary>
        public void UpdateInterpolationNone()
        {
            if ((photonView.isMine) || (PhotonNetwork.inRoom == false))
            {
                return;
            }

            double currentTime = PhotonNetwork.time;
            // For example, network time 10.00 with the default 0.15 delay renders time 9.85.
            double interpolationBackTime = currentTime - InterpolationDelay;

            // We have a window of interpolationBackTime where we basically play 
            // By having interpolationBackTime the average ping, you will usually use interpolation.
            // And only if no more data arrives we will use extrapolation

            // Use interpolation
            // Check if latest state exceeds interpolation time, if this is the case then
            // it is too old and extrapolation should be used
            if (m_BufferedState[1].timestamp > interpolationBackTime)
            {
                // Falls back to the oldest valid slot when every snapshot is newer than the
                // playback time.
                for (int i = 1; i < m_TimestampCount; i++)
                {
                    // Find the state which matches the interpolation time or use last state
                    if (m_BufferedState[i].timestamp <= interpolationBackTime || i == m_TimestampCount - 1)
                    {
                        State lhs = m_BufferedState[i];
                        // World-space assignment, unlike the local-space values the sender reads.
                        transform.position = lhs.pos;
                        transform.rotation = lhs.rot;

                        break;
                    }
                }
            }
            // Use extrapolation. Here we do something really simple and just repeat the last
            // received state.
            else
            {
                // Playback time has passed slot 1, so the pose holds at the newest snapshot until
                // more data arrives.
                State latest = m_BufferedState[0];

                transform.position = latest.pos;
                transform.rotation = latest.rot;
            }
           

        }
        
        /// <summary>
        /// Catmull-Rom position through up to four snapshots around the playback time, with
        /// rotation lerped between the middle pair. It needs a newer neighbour, so the gate and the
        /// search both use slot 1.
        /// </summary>
        public void UpdateInterpolationSpline()
        {
            if ((photonView.isMine) || (PhotonNetwork.inRoom == false))
            {
                return;
            }

            double currentTime = PhotonNetwork.time;
            double interpolationBackTime = currentTime - InterpolationDelay;

            // We have a window of interpolationBackTime where we basically play 
            // By having interpolationBackTime the average ping, you will usually use interpolation.
            // And only if no more data arrives we will use extrapolation

            // Use interpolation
            // Check if latest state exceeds interpolation time, if this is the case then
            // it is too old and extrapolation should be used
            if (m_BufferedState[1].timestamp > interpolationBackTime)
            {
                // Starting at 1 guarantees p1, one slot newer, exists; i is the newest slot at or
                // before the playback time.
                for (int i = 1; i < m_TimestampCount; i++)
                {
                    // Find the state which matches the interpolation time or use last state
                    if (m_BufferedState[i].timestamp <= interpolationBackTime || i == m_TimestampCount - 1)
                    {
                        // The state one slot newer than the best playback state
                        State p0 = m_BufferedState[Mathf.Max(i - 2, 0)];
                        // Indices are clamped at both ends. At i = 1, p0 and p1 are both slot 0,
                        // and at the oldest slot p3 repeats p2, so the curve still gets four
                        // points.
                        State p1 = m_BufferedState[Mathf.Max(i - 1, 0)];
                        State p2 = m_BufferedState[i];
                        State p3 = m_BufferedState[Mathf.Min(i + 1, m_TimestampCount - 1)];

                        // Use the time between the two slots to determine if interpolation is necessary
                        double length = p1.timestamp - p2.timestamp;
                        double t = 0.0F;

                        if (length > 0.00001)
                        {
                            // For example, p2 at 9.80, p1 at 9.90 and playback at 9.85 give t =
                            // 0.05 / 0.10 = 0.5. In the oldest-slot fallback t is negative and is
                            // not clamped here.
                            t = (interpolationBackTime - p2.timestamp) / length;
                        }

                        // Points are passed oldest first, p3 to p0, with the fraction between p2
                        // and p1.
                        Vector3 pt = Interpolate.CatmullRom(p3.pos, p2.pos, p1.pos, p0.pos, (float)t, 1.0f);

                        transform.position = pt;
                        // Quaternion.Lerp clamps t to 0..1, so rotation stays between p2 and p1
                        // even when the position fraction falls outside that range.
                        transform.rotation = Quaternion.Lerp(p2.rot, p1.rot, (float)t);

                        // Returning here ends the search at the first match, the same effect as
                        // break in the other modes.
                        return;
                    }
                }
            }
            // Use extrapolation. Here we do something really simple and just repeat the last
            // received state.
            else
            {
                State latest = m_BufferedState[0];
                transform.position = latest.pos;
                transform.rotation = latest.rot;
            }
        }

        /// <summary>
        /// Same as UpdateInterpolationSpline except that rotation uses Slerp and the minimum gap is
        /// 0.0001 rather than 0.00001.
        /// </summary>
        public void UpdateInterpolationSplineSlerp()
        {
            if ((photonView.isMine) || (PhotonNetwork.inRoom == false))
            {
                return;
            }

            double currentTime = PhotonNetwork.time;
            double interpolationBackTime = currentTime - InterpolationDelay;

            // We have a window of interpolationBackTime where we basically play 
            // By having interpolationBackTime the average ping, you will usually use interpolation.
            // And only if no more data arrives we will use extrapolation

            // Use interpolation
            // Check if latest state exceeds interpolation time, if this is the case then
            // it is too old and extrapolation should be used
            if (m_BufferedState[1].timestamp > interpolationBackTime)
            {
                for (int i = 1; i < m_TimestampCount; i++)
                {
                    // Find the state which matches the interpolation time or use last state
                    if (m_BufferedState[i].timestamp <= interpolationBackTime || i == m_TimestampCount - 1)
                    {
                        // The state one slot newer than the best playback state
                        State p0 = m_BufferedState[Mathf.Max(i - 2, 0)];
                        State p1 = m_BufferedState[Mathf.Max(i - 1, 0)];
                        State p2 = m_BufferedState[i];
                        State p3 = m_BufferedState[Mathf.Min(i + 1, m_TimestampCount - 1)];

                        // Use the time between the two slots to determine if interpolation is necessary
                        double length = p1.timestamp - p2.timestamp;
                        double t = 0.0F;

                        // With a gap this small or negative, t stays 0 and the pose sits on p2.
                        if (length > 0.0001)
                        {
                            t = (interpolationBackTime - p2.timestamp) / length;
                        }

                        Vector3 pt = Interpolate.CatmullRom(p3.pos, p2.pos, p1.pos, p0.pos, (float)t, 1.0f);

                        transform.position = pt;
                        // Slerp keeps a constant angular rate between p2 and p1 and clamps t to
                        // 0..1.
                        transform.rotation = Quaternion.Slerp(p2.rot, p1.rot, (float)t);

                        return;
                    }
                }
            }
            // Use extrapolation. Here we do something really simple and just repeat the last
            // received state.
            else
            {
                State latest = m_BufferedState[0];
                transform.position = latest.pos;
                transform.rotation = latest.rot;
            }
        }

        /// <summary>
        /// Linear playback between the two snapshots that bracket the playback time. Unlike the
        /// spline modes, its gate and search start at slot 0.
        /// </summary>
        public void UpdateInterpolation()
        {
            if ((photonView.isMine) || (PhotonNetwork.inRoom == false))
            {
                return;
            }

        	double currentTime = PhotonNetwork.time;
            double interpolationBackTime = currentTime - InterpolationDelay;

            // We have a window of interpolationBackTime where we basically play 
            // By having interpolationBackTime the average ping, you will usually use interpolation.
            // And only if no more data arrives we will use extrapolation

            // Use interpolation
            // Check if latest state exceeds interpolation time, if this is the case then
            // it is too old and extrapolation should be used
            if (m_BufferedState[0].timestamp > interpolationBackTime)
            {
                // If slot 0 itself is at or before the playback time, i = 0 makes lhs and rhs the
                // same state, the gap is 0, and t stays 0.
                for (int i = 0; i < m_TimestampCount; i++)
                {
                    // Find the state which matches the interpolation time or use last state
                    if (m_BufferedState[i].timestamp <= interpolationBackTime || i == m_TimestampCount - 1)
                    {
                        // The state one slot newer than the best playback state
                        State lhs = m_BufferedState[Mathf.Max(i - 1, 0)];

                        // Use the time between the two slots to determine if interpolation is necessary
                        State rhs = m_BufferedState[i];

                        // Positive when timestamps descend; a tiny or negative gap leaves t at 0,
                        // which shows rhs.
                        double length = lhs.timestamp - rhs.timestamp;
                        double t = 0.0F;

                        if (length > 0.0001)
                        {
                            // For example, rhs at 9.80, lhs at 9.90 and playback at 9.82 give t =
                            // 0.2, one fifth of the way toward the newer state.
                            t = (interpolationBackTime - rhs.timestamp) / length;
                        }

                        // Vector3.Lerp clamps t to 0..1, so a negative t in the oldest-slot
                        // fallback pins the pose at rhs.
                        transform.position = Vector3.Lerp(rhs.pos, lhs.pos, (float)t);
                        transform.rotation = Quaternion.Lerp(rhs.rot, lhs.rot, (float)t);

                        break;
                    }
                }
            }
            // Use extrapolation. Here we do something really simple and just repeat the last
            // received state.
            else
            {
                State latest = m_BufferedState[0];

                transform.position = latest.pos;
                transform.rotation = latest.rot;
            }
        }

        /// <summary>
        /// Same search and fraction as UpdateInterpolation, but rotation uses Slerp.
        /// </summary>
        public void UpdateInterpolationSlerp()
        {
            if ((photonView.isMine) || (PhotonNetwork.inRoom == false))
            {
                return;
            }

            double currentTime = PhotonNetwork.time;
            double interpolationBackTime = currentTime - InterpolationDelay;

            // Use interpolation
            // Check if latest state exceeds interpolation time, if this is the case then
            // it is too old and extrapolation should be used
            if (m_BufferedState[0].timestamp > interpolationBackTime)
            {
                for (int i = 0; i < m_TimestampCount; i++)
                {
                    // Find the state which matches the interpolation time or use last state
                    if (m_BufferedState[i].timestamp <= interpolationBackTime || i == m_TimestampCount - 1)
                    {
                        // The state one slot newer than the best playback state
                        State lhs = m_BufferedState[Mathf.Max(i - 1, 0)];

                        // Use the time between the two slots to determine if interpolation is necessary
                        State rhs = m_BufferedState[i];

                        double length = lhs.timestamp - rhs.timestamp;
                        double t = 0.0F;

                        if (length > 0.0001)
                        {
                            t = (interpolationBackTime - rhs.timestamp) / length;
                        }

                        transform.position = Vector3.Lerp(rhs.pos, lhs.pos, (float)t);
                        transform.rotation = Quaternion.Slerp(rhs.rot, lhs.rot, (float)t);

                        break;
                    }
                }
            }
            // Use extrapolation. Here we do something really simple and just repeat the last
            // received state.
            else
            {
                State latest = m_BufferedState[0];

                transform.position = latest.pos;
                transform.rotation = latest.rot;
            }
        }

        /// <summary>
        /// Steers m_CurrentPos toward the sampled target with velocity and correction terms instead
        /// of setting it directly, and works in local space. Update's switch does not dispatch to
        /// it, and any exception is logged rather than thrown.
        /// </summary>
        public void UpdateInterpolationOld()
        {
            try
            {
                if ((photonView.isMine) || (PhotonNetwork.inRoom == false))
                {
                    // view is mine, skip sending packets, possibly do transform sync
                    return;
                }

                // The transform's current local pose is the starting point the steering moves from
                // each call.
                m_CurrentPos = transform.localPosition;
                m_CurrentRot = transform.localRotation;

                double currentTime = PhotonNetwork.time;
                double interpolationBackTime = currentTime - InterpolationDelay;

                // Use interpolation
                // Check if latest state exceeds interpolation time, if this is the case then
                // it is too old and extrapolation should be used
                if (m_BufferedState[0].timestamp > interpolationBackTime)
                {
                    for (int i = 0; i < m_TimestampCount; i++)
                    {
                        // Find the state which matches the interpolation time or use last state
                        if (m_BufferedState[i].timestamp <= interpolationBackTime || i == m_TimestampCount - 1)
                        {
                            // The state one slot newer than the best playback state
                            State lhs = m_BufferedState[Mathf.Max(i - 1, 0)];

                            // Use the time between the two slots to determine if interpolation is necessary
                            State rhs = m_BufferedState[i];

                            double length = lhs.timestamp - rhs.timestamp;
                            // The gap and offset are stored for inspection, and the offset joins
                            // the rolling m_InterpolationTimes window.
                            m_LastInterpolationLength = length;

                            double ltime = interpolationBackTime - rhs.timestamp;
                            m_InterpolationTimes.Add(ltime);
                            m_LastInterpolationTime = ltime;
                            double w =  FBMath.Average(m_InterpolationTimes);

                            // When the gap is too small, m_PacketTime keeps its previous value
                            // instead of dividing by near zero.
                            if (length > 0.0001)
                                m_PacketTime = (ltime) / length;

                            m_PrevPosition = m_CurrentPos;
                            m_PrevRotation = m_CurrentRot;
                            m_TargetPosition = Vector3.Lerp(rhs.pos, lhs.pos, (float)m_PacketTime);
                            m_TargetRotation = Quaternion.Slerp(rhs.rot, lhs.rot, (float)m_PacketTime);

                            // Reset window: within 3 seconds after m_LastResetTime, or when either
                            // bracketing snapshot carries the reset flag, velocities are not
                            // sampled.
                            if ((m_LastResetTime + 3.0 > interpolationBackTime) ||
                                (rhs.isResetting == true) ||
                                (lhs.isResetting == true))
                            {
                                // The target position becomes the current position, so the
                                // correction term below has nothing to pull toward during a reset.
                                m_TargetPosition = m_CurrentPos;
                                m_CurrentRot = m_TargetRotation;
                            }
                            else
                            {
                                if (length > 0.0001)
                                {
                                    // Finite difference across the gap: for example, positions
                                    // (1,0,0) and (2,0,0) with a 0.1 s gap give (10,0,0).
                                    m_Velocity = (lhs.pos - rhs.pos) / (float)length;
                                    m_AngularVelocity = (lhs.rot.eulerAngles - rhs.rot.eulerAngles)/ (float)length;

                                    m_Velocity *= m_CorrectionSpeed;
                                    // The value kept and used below is the blend of the two
                                    // received velocities at m_PacketTime.
                                    m_Velocity = Vector3.Lerp(rhs.vel, lhs.vel, (float)m_PacketTime);

                                    m_AngularVelocity *= m_CorrectionSpeed;

                                    m_Velocities.Add(m_Velocity);
                                    m_AngularVelocities.Add(m_AngularVelocity);
                                }
                            }

                            m_AverageVelocity = FBMath.Average(m_Velocities);

                            // Fast motion uses velocity plus a capped correction; slower motion
                            // eases straight toward the target.
                            if(m_Velocity.magnitude > m_UseVelocityThreshold)
                            {
                                Vector3 forcedVelocity = m_Velocity;

                                // For example, m_MaxSpeed 1 at about 0.016 s per frame caps the
                                // forced velocity length at 0.016.
                                float maxSpeed = m_MaxSpeed * Time.smoothDeltaTime;
                                if(forcedVelocity.magnitude > maxSpeed)
                                {
                                    forcedVelocity = forcedVelocity.normalized * maxSpeed;
                                }

                                Vector3 posStep1 = m_CurrentPos + (forcedVelocity) * Time.smoothDeltaTime;

                                // Error toward the sampled target, capped in length by
                                // m_MaxPositionCorrection.
                                Vector3 posStep2 = m_TargetPosition - m_CurrentPos; 

                                if (posStep2.magnitude > m_MaxPositionCorrection)
                                {
                                    posStep2 = posStep2.normalized * m_MaxPositionCorrection;
                                }

                                Vector3 posStep3 = (m_CurrentPos + posStep2 * Time.smoothDeltaTime * m_PositionCorrection);

                                // With m_PositionMixing 0.5 the new position is the midpoint of
                                // the velocity step and the correction step.
                                m_CurrentPos = Vector3.Lerp(posStep1, posStep3, m_PositionMixing);
                            }
                            else
                            {
                                // The blend factor is about 0.33 per frame at 60 fps; Lerp clamps
                                // it at 1 once a frame takes 0.05 s or longer.
                                m_CurrentPos = Vector3.Lerp(m_CurrentPos, m_TargetPosition, Time.smoothDeltaTime * 20.0f);
                            }

                            m_CurrentRot = m_TargetRotation;

                            break;
                        }
                    }
                }
                // Use extrapolation. Here we do something really simple and just repeat the last
                // received state.
                else
                {
                    State latest = m_BufferedState[0];
                    m_CurrentPos = latest.pos;
                    m_CurrentRot = latest.rot;
                }

                // For example, 60 fps and 0.5 give 30 entries. With the default targetFrameRate of
                // -1 the cast gives 0, so each list is emptied after every call.
                int averageFrameCount = (int)(Application.targetFrameRate * m_AveragingPeriod);

                if(m_Velocities.Count > averageFrameCount)
                {
                    m_Velocities.RemoveRange(0, (m_Velocities.Count - averageFrameCount));
                }

                if(m_AngularVelocities.Count > averageFrameCount)
                {
                    m_AngularVelocities.RemoveRange(0, (m_AngularVelocities.Count - averageFrameCount));
                }

                if (m_InterpolationTimes.Count > averageFrameCount)
                {
                    m_InterpolationTimes.RemoveRange(0, (m_InterpolationTimes.Count - averageFrameCount));
                }

                // Non-finite results reset to origin and identity so a bad sample cannot leave the
                // transform unusable.
                if ((FBMath.IsFinite(m_CurrentPos) == false) || (FBMath.IsFinite(m_CurrentRot) == false))
                {
                    m_CurrentPos = Vector3.zero;
                    m_CurrentRot = Quaternion.identity;

                    transform.localPosition = m_CurrentPos;
                    transform.localRotation = m_CurrentRot;
                }
                else
                {
                    transform.localPosition = m_CurrentPos;
                    transform.localRotation = m_CurrentRot;
                }
            }
            catch(System.Exception e)
            {
                // The message and stack trace are logged, and the transform keeps whatever pose it
                // had before the failure.
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Inspector-driven tool for model data: Odin buttons run SQL against the reference database
    /// through DatabaseManager or PluginManager, send named plugin events, or write a JSON file.
    /// </summary>
    public class ModelManager : UnityEngine.MonoBehaviour
    {
        private static ModelManager _instance;
        public static ModelManager instance
        {
            get
            {
                // Lazy scene lookup that is then cached. Unity's null check also re-runs the
                // search after the cached object is destroyed.
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<ModelManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// -1 marks an unset id. CopyComponent retargets only when destinationModel is above 0, and
        /// the attribute methods use destinationModel as given.
        /// </summary>
        [SerializeField]
        int m_SourceModel = -1;
        [SerializeField]
        int m_DestinationModel = -1;
        [SerializeField]
        int m_SourceComponent = -1;
        [SerializeField]
        int m_DestinationComponent = -1;
        [SerializeField]
        string m_AttributeName = string.Empty;
        [SerializeField]
        string m_AttributeValue = string.Empty;
        [SerializeField]
        string m_PropDynamicShaderName = string.Empty;
        [SerializeField]
        string m_PropStaticShaderName = string.Empty;

        public int destinationModel
        {
            get { return m_DestinationModel; }
            set { m_DestinationModel = value; }
        }

        public string attributeName
        {
            get { return m_AttributeName; }
            set { m_AttributeName = value; }
        }

        public string attributeValue
        {
            get { return m_AttributeValue; }
            set { m_AttributeValue = value; }
        }

        public string propDynamicShaderName
        {
            get { return m_PropDynamicShaderName; }
            set { m_PropDynamicShaderName = value; }
        }

        public string propStaticShaderName
        {
            get { return m_PropStaticShaderName; }
            set { m_PropStaticShaderName = value; }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a quoted SQL literal, for example it's
        /// becomes it''s; null becomes an empty string.
        /// </summary>
        static string EscapeSqlString(string text)
        {
            return (text == null) ? string.Empty : text.Replace("'", "''");
        }

        /// <summary>
        /// In play mode the clone request goes through the application manager; in edit mode the
        /// event is serialised with JsonUtility and posted through PluginManager.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        void CloneModel()
        {
            if (Application.isPlaying)
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = m_SourceModel.ToString();

                if (applicationManager)
                {
                    applicationManager.SendPluginEvent("cloneModel", pluginEvent);
                }
            }
            else
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = m_SourceModel.ToString();
                string str = JsonUtility.ToJson(pluginEvent);
                PluginManager.instance.PostPluginEvent("cloneModel", str);
            }
        }

        /// <summary>
        /// Order matters: copy the source row(s), read max(id) as the new component's id, then copy
        /// the attribute rows under that id. The attribute query runs before the inserts, so it
        /// reflects only the source component.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        void CopyComponent()
        {
            try
            {
                DatabaseManager databaseManager = DatabaseManager.instance;
                string sql = "select * from model_objects where id = " + m_SourceComponent;
                weldetro.json.query result = DatabaseManager.ExecuteQueryEditorRefDB(sql);

                string sql1 = "select * from object_attributes where object_id = " + m_SourceComponent;
                weldetro.json.query result1 = DatabaseManager.ExecuteQueryEditorRefDB(sql1);

                int newComponentId = 0;

                foreach (weldetro.json.rows row in result.rows)
                {
                    // The id is sent as SQL NULL instead of the source id, and the final column is
                    // also written as NULL.
                    string id = "NULL";
                    string modelId = string.Empty;
                    string objClass = string.Empty;
                    string ident = string.Empty;
                    string groupType = string.Empty;
                    string originalId = string.Empty;

                    modelId = Util.GetFieldValue(row, "model_id");
                    objClass = Util.GetFieldValue(row, "class");
                    ident = Util.GetFieldValue(row, "ident");
                    groupType = Util.GetFieldValue(row, "group_type");
                    originalId = Util.GetFieldValue(row, "original_id");

                    // A positive destinationModel moves the copy to that model; otherwise it stays
                    // in the source model.
                    if (destinationModel > 0)
                    {
                        modelId = destinationModel.ToString();
                    }

                    string sql2 =
                        "INSERT INTO `model_objects` VALUES (" + id + "," + modelId + ",'" + EscapeSqlString(objClass) + "','" + EscapeSqlString(ident) + "','" + EscapeSqlString(groupType) + "',NULL);";
                    weldetro.json.query result2 = DatabaseManager.ExecuteQueryEditorRefDB(sql2);
                }

                {
                    // Takes the largest id after the inserts, so the attributes attach to
                    // whichever row holds that id at this moment.
                    string sql2 = "select max(id) from model_objects";
                    weldetro.json.query result2 = DatabaseManager.ExecuteQueryEditorRefDB(sql2);
                    foreach (weldetro.json.rows row in result2.rows)
                    {
                        // Reads the first field of the first row only; a non-numeric value makes
                        // int.Parse throw, which the catch below logs.
                        newComponentId = int.Parse(row.fieldPairs[0].value);
                        break;
                    }
                }

                foreach (weldetro.json.rows row in result1.rows)
                {
                    string id = "NULL";
                    string objectId = string.Empty;
                    string name = string.Empty;
                    string value = string.Empty;

                    objectId = newComponentId.ToString();
                    name = Util.GetFieldValue(row, "name");
                    value = Util.GetFieldValue(row, "value");

                    string sql2 =
                       "INSERT INTO `object_attributes` VALUES (" + id + ", " + objectId + ",'" + EscapeSqlString(name) + "','" + EscapeSqlString(value) + "');";
                    weldetro.json.query result2 = DatabaseManager.ExecuteQueryEditorRefDB(sql2);
                }

            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Sirenix.OdinInspector.Button()]
        void CopyMainRotorComponents()
        {
        }

        [Sirenix.OdinInspector.Button()]
        void CopyTailRotorComponents()
        {
        }

        /// <summary>
        /// Runs only in play mode, sending the reload event with an empty argument.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        void ReloadConstraints()
        {
            if (Application.isPlaying)
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;

                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = string.Empty;

                applicationManager.SendPluginEvent("reloadComponent", pluginEvent);
            }
        }

        /// <summary>
        /// Trims both strings and ignores a null or empty name; a null value would throw on Trim,
        /// and the exception is logged.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void AddModelAttribute()
        {
            try
            {
                string attributeName = this.attributeName;
                string attributeValue = this.attributeValue;

                if (!string.IsNullOrEmpty(attributeName))
                {
                    attributeName = attributeName.Trim();
                    attributeValue = attributeValue.Trim();

                    SetRefAttribute(attributeName, attributeValue);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Existence check scoped by destinationModel and title, both written as quoted literals.
        /// </summary>
        public bool HasRefAttribute(string name)
        {
            string sql = "SELECT * FROM attribs WHERE configured_model_id = '" + destinationModel + "' AND title = '" + EscapeSqlString(name) + "'";
            weldetro.json.query result = PluginManager.ExecuteQueryEditorRefDB(sql);
            return (result.rows.Count > 0);
        }

        /// <summary>
        /// Upsert in two round trips: UPDATE when a matching row exists, otherwise INSERT.
        /// </summary>
        public void SetRefAttribute(string name, string value)
        {
            if (HasRefAttribute(name))
            {
                string sql = "UPDATE attribs SET value = '" + EscapeSqlString(value) + "' WHERE configured_model_id = '" + destinationModel + "' and title = '" + EscapeSqlString(name) + "'";
                PluginManager.ExecuteQueryEditorRefDB(sql);
            }
            else
            {
                // New rows get ref_component_id 0, destinationModel as both model_id and
                // configured_model_id, and applied 'true'.
                string sql = "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES (" +
                "'" + EscapeSqlString(name) + "', '" + EscapeSqlString(value) + "', '" + 0 + "', '" + destinationModel + "', '" + destinationModel + "', 'true')";
                PluginManager.ExecuteQueryEditorRefDB(sql);
            }
        }

        /// <summary>
        /// Returns the first non-empty value among matching rows, or an empty string when none is
        /// found.
        /// </summary>
        public string GetRefAttribute(string name)
        {
            string sql = "SELECT * FROM attribs WHERE configured_model_id = '" + destinationModel + "' AND title = '" + EscapeSqlString(name) + "'";
            weldetro.json.query result = PluginManager.ExecuteQueryEditorRefDB(sql);
            foreach (weldetro.json.rows row in result.rows)
            {
                string title = Util.GetFieldValue(row, "title");
                string value = Util.GetFieldValue(row, "value");

                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// For example, C:\models\plane.mxp becomes C:/models/plane.mxp with the model name plane;
        /// Replace removes every ".mxp" in the file name, not only the extension.
        /// </summary>
        public void ImportModel(string filePath)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                PluginEvent pluginEvent = new PluginEvent();

                filePath = filePath.Replace(@"\", @"/");
                pluginEvent.arg1 = filePath;

                string fileName = System.IO.Path.GetFileName(filePath);
                string modelName = fileName.Replace(".mxp", string.Empty);

                pluginEvent.arg2 = modelName;

                applicationManager.SendPluginEvent("modelImport", pluginEvent);
            }
        }

        /// <summary>
        /// Tops model 4479 up to 4 truckwheel rows: 1 existing row gives 3 inserts, and 4 or more
        /// give a rem of 0 or less, so nothing is inserted.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void SetupTruck()
        {
            int number = 4;

            string sql = "select * from model_objects where model_id = 4479 and class = 'truckwheel'";
            weldetro.json.query result = DatabaseManager.ExecuteQueryEditorRefDB(sql);
            int wheelTrucks = result.rows.Count;
            int rem = number - wheelTrucks;

            for (int i = 0; i < rem; ++i)
            {
                string modelId = "4479";
                string modelClass = "truckwheel";
                string ident = string.Empty;
                string type = string.Empty;
                string orig = "NULL";

                string sq2 =
                 "INSERT INTO `model_objects`(`id`,`model_id`,`class`,`ident`,`group_type`,`original_id`)" +
                 " VALUES(NULL, " + modelId + ", '" + modelClass + "', '" + ident + "', '" + type + "', " + orig + ");";
                weldetro.json.query res = DatabaseManager.ExecuteQueryEditorRefDB(sq2);
            }
        }

        /// <summary>
        /// Sends the same event and argument as EnableCacheControlData.
        /// </summary>
        public void CacheModelData(int modelId)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                PluginEvent pluginEvent = new PluginEvent();

                pluginEvent.arg1 = "true";
                applicationManager.SendPluginEvent("setCaptureModelData", pluginEvent);
            }
        }

        /// <summary>
        /// Turns model data capture on through the plugin event.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void EnableCacheControlData()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                PluginEvent pluginEvent = new PluginEvent();

                pluginEvent.arg1 = "true";
                applicationManager.SendPluginEvent("setCaptureModelData", pluginEvent);
            }
        }

        /// <summary>
        /// Same event as EnableCacheControlData with "false", which turns capture off.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void DisableCacheControlData()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                PluginEvent pluginEvent = new PluginEvent();

                pluginEvent.arg1 = "false";
                applicationManager.SendPluginEvent("setCaptureModelData", pluginEvent);
            }
        }

        /// <summary>
        /// Sends the capture-all event with argument "true".
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void CacheAllControlData()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                PluginEvent pluginEvent = new PluginEvent();

                pluginEvent.arg1 = "true";
                applicationManager.SendPluginEvent("captureAllModelData", pluginEvent);
            }
        }

        /// <summary>
        /// Sets isMirror, so the branch always runs, and assigns the negated x of the input
        /// position to the result's x.
        /// </summary>
        weldetro.json.aircraft_wing_data GetMirror(weldetro.json.aircraft_wing_data wingData)
        {
            weldetro.json.aircraft_wing_data retVal = wingData;
            retVal.isMirror = true;
            if (retVal.isMirror)
            {
                retVal.localTransform.position.x = -wingData.localTransform.position.x;
            }
            return retVal;
        }

        /// <summary>
        /// Builds one engine and four wing entries, a main surface and a horizontal surface each
        /// followed by its mirror, then writes the pretty-printed JSON to fw_default.json relative
        /// to the working directory.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void CreateAircraftData()
        {
            weldetro.json.aircraft_data data = new weldetro.json.aircraft_data();

            weldetro.json.aircraft_engine_data engine = new weldetro.json.aircraft_engine_data();
            data.engineData.Add(engine);

            weldetro.json.aircraft_wing_data wingData = new weldetro.json.aircraft_wing_data();
            wingData.sectionCount = 10;
            wingData.wingTipWidthZeroToOne = 0.43f;
            wingData.wingTipSweep = 0.36f;
            wingData.wingTipAngle = 0.0f;
            // The scaled literals evaluate to cdOverride 0.045 and wingArea 0.66; the horizontal
            // entry repeats them and differs only in position and x scale.
            wingData.cdOverride = 45.0f*0.001f;
            wingData.wingArea = 66.0f*0.01f;
            wingData.localTransform.position = new weldetro.json.vec4(-1.122f, -0.212f, -0.018f);
            wingData.localTransform.orientation = new weldetro.json.vec4(0.01967231f, 0.9995907f, 0.02076876f, -0.0004087369f);
            wingData.localTransform.scale = new weldetro.json.vec4(0.9154646f, 0.1693609f, 0.9529831f);
            data.wingData.Add(wingData);

            weldetro.json.aircraft_wing_data wingDataMirror = GetMirror(wingData);
            data.wingData.Add(wingDataMirror);

            weldetro.json.aircraft_wing_data horizontalData = new weldetro.json.aircraft_wing_data();
            horizontalData.sectionCount = 10;
            horizontalData.wingTipWidthZeroToOne = 0.43f;
            horizontalData.wingTipSweep = 0.36f;
            horizontalData.wingTipAngle = 0.0f;
            horizontalData.cdOverride = 45.0f*0.001f;
            horizontalData.wingArea = 66.0f*0.01f;
            horizontalData.localTransform.position = new weldetro.json.vec4(-0.434f, -0.242f, 1.521f);
            horizontalData.localTransform.orientation = new weldetro.json.vec4(0.01967231f, 0.9995907f, 0.02076876f, -0.0004087369f);
            horizontalData.localTransform.scale = new weldetro.json.vec4(0.6079797f, 0.1693609f, 0.9529831f);
            data.wingData.Add(horizontalData);

            weldetro.json.aircraft_wing_data wingData1 = GetMirror(horizontalData);
            data.wingData.Add(wingData1);

            // The true argument makes JsonUtility indent the output, and WriteAllText replaces any
            // existing file.
            string dataStr = JsonUtility.ToJson(data, true);
            System.IO.File.WriteAllText("fw_default.json", dataStr); 
        }

    }
}
