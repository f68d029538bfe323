/*
 * String keys for Photon room custom properties. ServerOptions.CreateRoom uses the descriptive
 * keys to copy a session's fields into a new room and to choose the subset shown in the lobby. It
 * uses the short keys for per-room game state.
 */
using UnityEngine;

public class RoomProperty {
	
    /*definition must match between server and client*/
    public const string id = "id";
    public const string type = "type";
    public const string name = "name";
    public const string creator = "creator";
    public const string scenery = "scenery";
    public const string modelClass = "modelClass";
    public const string modelType = "modelType";
    public const string status = "status";
    public const string sceneryId = "sceneryId";
    public const string sceneryResource = "sceneryResource";
    public const string numCurrentPlayers = "numCurrentPlayers";
    public const string numMaxPlayers = "numMaxPlayers";
    public const string numCurrentSpectators = "numCurrentSpectators";
    public const string numMaxSpectators = "numMaxSpectators";
    public const string latency = "latency";
    public const string hasPassword = "hasPassword";
    public const string isNight = "isNight";
    public const string isRace = "isRace";
    public const string canJoin = "canJoin";

// network level
    public const string RedScore = "RS";
    public const string BlueScore = "BS";
    public const string StartTime = "ST";
    /// <summary>
    /// In rooms made by ServerOptions.CreateRoom, MapIndex, RedScore and BlueScore start at 0, and
    /// SkillLevel holds that method's skillLevel argument.
    /// </summary>
    public const string MapQueue = "MQ";
    public const string MapIndex = "MI";
    public const string Map = "C0"; // count = 0
    public const string Mode = "C1"; // count = 1
    public const string SkillLevel = "C2"; // count = 2
}
