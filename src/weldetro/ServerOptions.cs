/*
 * Builds Photon room options from an optional session record, then joins or creates the room named
 * by the given id. The session's fields go into the custom room properties under RoomProperty
 * keys; with no session, four placeholder entries go in instead. The game-state entries for map
 * index, both scores and skill level follow. A fixed subset of keys is marked for the lobby
 * listing. Any exception while building or joining is logged and swallowed.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;

namespace weldetro
{
    //************************************************************************
    // Name				:	ServerOptions
    // Description		:	functions and properties for creating new rooms
    //************************************************************************
    public class ServerOptions
    {
        /// <summary>
        /// id is the room name handed to JoinOrCreateRoom. A null session gives placeholder
        /// properties and leaves MaxPlayers at its default. skillLevel defaults to 5 and is stored
        /// under RoomProperty.SkillLevel.
        /// </summary>
        public static void CreateRoom(string id, weldetro.json.session session, int skillLevel = 5)
        {
            try
            {
                RoomOptions roomOptions = new RoomOptions();
                if (session != null)
                {
                    // MaxPlayers is a byte, so the session's count must lie in 0..255 to arrive
                    // unchanged.
                    roomOptions.MaxPlayers = (byte)session.numMaxPlayers;
                }

                // Hashtable.Add throws on a duplicate key, so each RoomProperty key may be added
                // only once; a throw here lands in the catch below and no room is joined.
                roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
                if (session != null)
                {
                    /*Client may customize/override these information after Photon connect if desire*/
                    roomOptions.CustomRoomProperties.Add(RoomProperty.id, session.id);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.type, session.type);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.name, session.name);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.creator, session.creator);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.scenery, session.scenery);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.modelClass, session.modelClass);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.modelType, session.modelType);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.status, session.status);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.hasPassword, session.hasPassword);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.sceneryId, session.sceneryId);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.sceneryResource, session.sceneryResource);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.canJoin, session.canJoin);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.isNight, session.isNight);
                    roomOptions.CustomRoomProperties.Add(RoomProperty.isRace, session.isRace);
                }
                else
                {
                    // Only four keys get placeholders, so the lobby-listed scenery, sceneryId and
                    // canJoin keys have no entry when there is no session.
                    roomOptions.CustomRoomProperties.Add(RoomProperty.id, "test");
                    roomOptions.CustomRoomProperties.Add(RoomProperty.type, "test");
                    roomOptions.CustomRoomProperties.Add(RoomProperty.name, "test");
                    roomOptions.CustomRoomProperties.Add(RoomProperty.status, "test");
                }

                /*Client specific for mutiplayer game*/
                roomOptions.CustomRoomProperties.Add(RoomProperty.MapIndex, 0); // start with map0
                // Both team scores start at zero in a newly created room.
                roomOptions.CustomRoomProperties.Add(RoomProperty.RedScore, 0);
                roomOptions.CustomRoomProperties.Add(RoomProperty.BlueScore, 0);
                roomOptions.CustomRoomProperties.Add(RoomProperty.SkillLevel, skillLevel);

                /*Will be appended to lobby room's custom room properties */
                roomOptions.CustomRoomPropertiesForLobby = new string[] { 
                    RoomProperty.id, RoomProperty.type, RoomProperty.name, RoomProperty.status, 
                    RoomProperty.scenery, RoomProperty.sceneryId, RoomProperty.canJoin };

                // The options take effect only if this call creates the room; joining an existing
                // room named id keeps that room's own properties. The room goes into the lobby
                // given by MultiplayerConnector.Lobby.
                PhotonNetwork.JoinOrCreateRoom(id, roomOptions, MultiplayerConnector.Lobby);
            }
            catch (System.Exception e)
            {
                // The exception is logged and not rethrown, so callers get no signal that the room
                // was not joined.
                Debug.LogException(e);
            }
        }
    }
}
