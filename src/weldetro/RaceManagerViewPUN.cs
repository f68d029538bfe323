/*
 * Photon PUN version of the race manager view, with the host's client as the source of truth.
 * Every frame the host streams its host flag, start and end times and racer count through
 * OnPhotonSerializeView. About once a second it also sends the full JSON snapshot to the other
 * players through SetViewDataRPC. Lap changes, host quit and restart are sent as RPCs to the other
 * players only. Handlers for received RPCs call the non-broadcasting base methods, so a message is
 * never sent on again.
 */
using System;
using UnityEngine;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class RaceManagerViewPUN : RaceManagerView, IPunObservable
	{
        /// <summary>
        /// Fields must be read in the same order they are written: host flag, start time, end time,
        /// racer count. Otherwise every value after the first mismatch is wrong.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            try {
                if (stream.isWriting)
                {
                    RaceManager raceManager = RaceManager.instance;
                    
                    bool isHost = raceManager.isHost;
                    this.isHost = isHost;
                    stream.Serialize(ref isHost);
                    
                    // Times are cast from double to float, so they travel as single precision.
                    float raceStartTime = (float)raceManager.raceStartTime;
                    stream.Serialize(ref raceStartTime);
                    
                    float raceEndTime = (float)raceManager.raceEndTime;
                    stream.Serialize(ref raceEndTime);
                    
                    int totalRacers = raceManager.totalRacers;
                    stream.Serialize(ref totalRacers);
                }
                else
                {
                    bool isHost = false;
                    stream.Serialize(ref isHost);
                    this.isHost = isHost;
                    
                    float raceStartTime = 0;
                    stream.Serialize(ref raceStartTime);
                    
                    float raceEndTime = 0;
                    stream.Serialize(ref raceEndTime);
                    
                    int totalRacers = 0;
                    stream.Serialize(ref totalRacers);
                    
                    // Received values are applied only when the sender reports itself as host, so
                    // a non-host stream never overwrites the manager.
                    if (isHost)
                    {
                        RaceManager raceManager = RaceManager.instance;
                        raceManager.raceStartTime = raceStartTime;
                        raceManager.raceEndTime = raceEndTime;
                        raceManager.totalRacers = totalRacers;
                    }
                }
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }
        
        // =============================================================
        // Methods
        // =============================================================
		public override void Start()
        {
            try {
                base.Start();
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// nextStateUpdateTime starts at 0, so the host sends on its first frame. If a send happens
        /// at Time.time 12.3, the next can come no earlier than 13.3. Only the owner of the
        /// PhotonView sends the RPC, but viewData is updated locally either way.
        /// </summary>
        private void Update()
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager)
            {
                startTime = raceManager.raceStartTime;
                
                if (raceManager.isHost)
                {
                    if (nextStateUpdateTime < Time.time)
                    {
                        race_manager_view_data data = ToJson();
                    
                        string dataStr = JsonUtility.ToJson(data);
                        viewData = data;
                        
                        PhotonView photonView = PhotonView.Get(this);
                        if (photonView && photonView.isMine)
                        {
                            photonView.RPC("SetViewDataRPC", PhotonTargets.Others, dataStr);
                        }
                        
                        nextStateUpdateTime = Time.time + 1f;
                    }
                }
            }
        }

        [PunRPC]
        private void HostQuitRPC()
        {
            HostQuit();
        }

		/// <summary>
		/// Sends to Others only, so the host never runs HostQuit on itself.
		/// </summary>
		public override void OnHostQuit()
        {
            PhotonView photonView = PhotonView.Get(this);
            if (photonView && photonView.isMine)
            {
                photonView.RPC("HostQuitRPC", PhotonTargets.Others);
            }
        }

        [PunRPC]
        public void SetTotalLapsRPC(int totalLaps)
		{
            SetTotalLaps(totalLaps);
		}
		
		/// <summary>
		/// Only the owning client sends, and the receivers' SetTotalLapsRPC calls SetTotalLaps,
		/// which does not call this method again.
		/// </summary>
		public override void OnSetTotalLaps(int totalLaps)
        {
            // send to the others
            PhotonView photonView = PhotonView.Get(this);
            if (photonView && photonView.isMine)
            {
                photonView.RPC("SetTotalLapsRPC", PhotonTargets.Others, totalLaps);
            }
		}
		
        [PunRPC]
        private void SetViewDataRPC(string dataStr)
		{
            try {
                race_manager_view_data data = JsonUtility.FromJson<race_manager_view_data>(dataStr);
                FromJson(data);
            }
            catch(Exception e){
                Debug.LogException(e);
            }
		}
        
        [PunRPC]
		public void JoinRaceRPC()
		{
        }
        
        [PunRPC]
		public void LeaveRaceRPC()
		{
        }
		
        /// <summary>
        /// The racer count is refreshed by the base method before the race views are refreshed.
        /// </summary>
        public override void OnJoinedRoom()
        {
            try {
                base.OnJoinedRoom();
                RefreshRaceViews();
            }
            catch(Exception e){
                Debug.LogException(e);
            }
        }
		
		/// <summary>
		/// PUN calls this by name when another player joins the room.
		/// </summary>
		private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
			RefreshRaceViews();
		}
		
		/// <summary>
		/// PUN calls this by name when another player leaves the room.
		/// </summary>
		private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
			RefreshRaceViews();
        }

		[PunRPC]
		public void OnRestartRaceRPC()
        {
            RestartRace();
        }

		/// <summary>
		/// Only a host that owns the PhotonView sends the restart. Receivers run RestartRace in
		/// OnRestartRaceRPC, which does not call this method.
		/// </summary>
		public override void OnRestartRace()
        {
            RaceManager raceManager = RaceManager.instance;
            if (raceManager && raceManager.isHost)
            {
                PhotonView photonView = PhotonView.Get(this);
                if (photonView && photonView.isMine)
                {
                    photonView.RPC("OnRestartRaceRPC", PhotonTargets.Others);
                }
            }
        }
    }
}
