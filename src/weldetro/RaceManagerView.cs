/*
 * Keeps race state in sync between the RaceManager singleton and a serialisable
 * race_manager_view_data snapshot, and gives subclasses hooks for sending race events to other
 * players. ToJson builds a snapshot from RaceManager's lap and racer totals plus each RaceView's
 * own data. FromJson writes a snapshot back, matching RaceViews by id and storing it as viewData.
 * The state it reads and writes lives in the RaceManager, RankManager, ApplicationManager and
 * UIManager singletons. The On* methods are empty here, so nothing leaves this client unless a
 * subclass overrides them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using weldetro;
using weldetro.json;
using Sirenix.OdinInspector;

namespace weldetro
{
	public class RaceManagerView : MonoBehaviour
	{
        [ShowInInspector]
        public double startTime; 
        [ShowInInspector]
        public double endTime; 

        [ShowInInspector]
        private bool m_IsStarted; 

        [ShowInInspector]
        public bool isFinished; 
        [ShowInInspector]
        public bool isHost; 

        [ShowInInspector]
        private float m_NextStateUpdateTime; 

        /// <summary>
        /// Starts at 3 laps and is overwritten only by SetTotalLaps.
        /// </summary>
        [ShowInInspector]
        private int m_TotalLaps = 3; 
        /// <summary>
        /// Last snapshot applied by FromJson, or stored by a subclass after building one.
        /// </summary>
        public race_manager_view_data m_ViewData;

        public bool isStarted
        {
            get { return m_IsStarted; }
            set { m_IsStarted = value; }
        }

        public float nextStateUpdateTime
        {
            get { return m_NextStateUpdateTime; }
            set { m_NextStateUpdateTime = value; }
        }
        
        /// <summary>
        /// Linear search of RaceManager.raceViews. The first view with a matching id wins, so with
        /// duplicate ids later views are never found. Returns null when there is no RaceManager or
        /// no match.
        /// </summary>
        public RaceView GetRaceViewById(int id)
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                List<RaceView> raceViews = raceManager.raceViews;
                foreach (RaceView raceView in raceViews)
                {
                    if (raceView.GetId() == id)
                        return raceView;
                }
            }
            return null;
        }

        public race_manager_view_data viewData
        {
            get { return m_ViewData; }
            set { m_ViewData = value; }
        }
        
		// =============================================================
        // Methods
        // =============================================================
        private void Awake()
        {
            try {
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }
        
		public virtual void Start()
        {
            try {
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Tells others the host left, but only when this client is host and the manager is not in
        /// a restart. The restart check keeps the teardown during a restart from being sent as a
        /// quit.
        /// </summary>
        private void OnDestroy()
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager && !raceManager.isRestarting && raceManager.isHost)
            {
                OnHostQuit();
            }
        }

		public virtual void OnJoinedRoom()
        {
            try {
                RankManager rankManager = RankManager.instance;
                if (rankManager)
                {
                    rankManager.RefreshRacerCount();
                }
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }
		
		/// <summary>
		/// Refreshes the racer count first, then applies the same host-quit rule as OnDestroy.
		/// </summary>
		public virtual void OnLeftRoom()
        {
            RankManager rankManager = RankManager.instance;
            if (rankManager)
            {
                rankManager.RefreshRacerCount();
            }
            
            RaceManager raceManager = RaceManager.instance;
            if (raceManager && !raceManager.isRestarting && raceManager.isHost)
            {
                OnHostQuit();
            }
        }
		
		/// <summary>
		/// Has an effect only in race mode. It hands off to RaceManager.HostQuit, and any exception
		/// is logged rather than thrown to the caller.
		/// </summary>
		public void HostQuit()
        {
            try {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager && applicationManager.isRaceMode)
                {
                    RaceManager raceManager = RaceManager.instance;
                    if (raceManager)
                    {
                        raceManager.HostQuit();
                    }
                }
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }

		/// <summary>
		/// Empty hook, called by OnDestroy and OnLeftRoom on the host; a networked subclass
		/// overrides it to notify the other players.
		/// </summary>
		public virtual void OnHostQuit()
        {
            // do nothing
        }
		
		/// <summary>
		/// Updates the local field and the manager's lap count but does not call OnSetTotalLaps. A
		/// received lap change is therefore not sent on again.
		/// </summary>
		public virtual void SetTotalLaps(int totalLaps)
        {
            m_TotalLaps = totalLaps;
            
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                raceManager.totalLaps = totalLaps;
            }
            
            Debug.Log("RaceManagerView.OnSetTotalLapsRPC: " + totalLaps);
        }
		
		/// <summary>
		/// Empty hook for sending a lap change to others; the caller decides when to call it in
		/// addition to SetTotalLaps.
		/// </summary>
		public virtual void OnSetTotalLaps(int totalLaps)
        {
		}

		/// <summary>
		/// With no RaceManager this returns a snapshot holding only default values. Otherwise
		/// raceViewData follows the order of raceManager.raceViews.
		/// </summary>
		public virtual race_manager_view_data ToJson()
        {
            race_manager_view_data json = new race_manager_view_data();
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                json.totalLaps = raceManager.totalLaps;
                json.totalRacers = raceManager.totalRacers;
                
                List<RaceView> raceViews = raceManager.raceViews;
                foreach (RaceView raceView in raceViews)
                {
                    race_view_data raceData = raceView.ToJson();
                    json.raceViewData.Add(raceData);
                }
            }
            return json;
        }
		
		/// <summary>
		/// Applies totals to both RaceManager and RankManager, then updates each local RaceView
		/// whose id appears in the data. Entries with no matching local view are skipped, and local
		/// views missing from the data are left unchanged. viewData is stored even when there is no
		/// RaceManager.
		/// </summary>
		public virtual void FromJson(race_manager_view_data data)
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                raceManager.totalLaps = data.totalLaps;
                raceManager.totalRacers = data.totalRacers;
                RankManager.instance.totalRacers = data.totalRacers;
                foreach (race_view_data raceData in data.raceViewData)
                {
                    RaceView raceView = GetRaceViewById(raceData.id);
                    if (raceView)
                        raceView.FromJson(raceData);
                }
            }
            viewData = data;
        }

		/// <summary>
		/// Parses with JsonUtility and applies the result through FromJson. Malformed JSON or a
		/// failure inside FromJson is logged, not thrown.
		/// </summary>
		public virtual void SetViewData(string dataStr)
        {
            try {
                race_manager_view_data data = JsonUtility.FromJson<race_manager_view_data>(dataStr);
                FromJson(data);
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }
		
		/// <summary>
		/// Registers the racer with RaceManager first. The "joined race" notice appears only in
		/// race mode, when the object has a ModelController with a non-empty playerName.
		/// </summary>
		public void JoinRace(RaceView raceData)
        {
            RaceManager raceManager = RaceManager.instance;
            raceManager.JoinRace(raceData);
            
            ModelController racer = raceData.GetComponent<ModelController>();
            if (racer)
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager && applicationManager.isRaceMode)
                {
                    string playerName = racer.playerName;
                    if (!string.IsNullOrEmpty(playerName))
                    {                        
                        UIManager.instance.ShowInformation(playerName + " joined race.", 1f);
                    }
                }
            }
        }
		
		/// <summary>
		/// Mirror of JoinRace: removes the racer from RaceManager, then shows a "left race" notice
		/// under the same conditions.
		/// </summary>
		public void LeaveRace(RaceView raceData)
        {
            RaceManager raceManager = RaceManager.instance;
            raceManager.LeaveRace(raceData);
            
            ModelController racer = raceData.GetComponent<ModelController>();
            if (racer)
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager && applicationManager.isRaceMode)
                {
                    string playerName = racer.playerName;
                    if (!string.IsNullOrEmpty(playerName))
                    {                        
                        UIManager.instance.ShowInformation(playerName + " left race.", 1f);
                    }
                }
            }
        }
		
		/// <summary>
		/// Compares references against every registered view. Returns false when there is no
		/// RaceManager.
		/// </summary>
		public bool HasRaceView(RaceView raceData)
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                List<RaceView> raceViews = raceManager.raceViews;
                foreach (RaceView r in raceViews)
                {
                    if (r == raceData)
                        return true;
                }
            }
            return false;
        }
		
		/// <summary>
		/// Same as HasRaceView but checks only activeRaceViews, so a view can be registered without
		/// being active.
		/// </summary>
		public bool HasActiveRaceView(RaceView raceData)
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                List<RaceView> activeRaceViews = raceManager.activeRaceViews;
                foreach (RaceView r in activeRaceViews)
                {
                    if (r == raceData)
                        return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Empty hook that subclasses override to rebuild their race views.
		/// </summary>
		public virtual void RefreshRaceViews()
        {
        }
		
		/// <summary>
		/// WaitForSeconds uses scaled time, so a time scale of zero holds the refresh back
		/// indefinitely.
		/// </summary>
		public IEnumerator RefreshRaceViewsCoroutine(float delay)
		{
			yield return new WaitForSeconds(delay);
			RefreshRaceViews();
		}

		/// <summary>
		/// Runs the refresh after a delay in seconds on this component. An error while starting the
		/// coroutine is logged.
		/// </summary>
		public virtual void RefreshRaceViews(float delay)
        {
            try {
                StartCoroutine(RefreshRaceViewsCoroutine(delay));
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }
		
		/// <summary>
		/// Only delegates to RaceManager; sending the restart to others is the job of
		/// OnRestartRace.
		/// </summary>
		public virtual void RestartRace()
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                raceManager.RestartRace();
            }
        }
		
		public virtual void OnRestartRace()
        {
        }
	}
}
