/*
 * Declares networking contracts: an interface for objects that write and read their state through
 * a PhotonStream, and a pool that creates and destroys objects by string prefab id. It also holds
 * enums for joining, lobbies, matchmaking, receivers, property scope, ownership, logging, synced
 * transform and rigidbody parts, and character movement states.
 */
using System;
using UnityEngine;

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    void Destroy(GameObject gameObject);
}

public enum JoinMode : byte
{
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3,
}

internal enum JoinType
{
    CreateRoom = 0,
    JoinRoom = 1,
    JoinRandomRoom = 2,
    JoinOrCreateRoom = 3,
}

/// <summary>
/// Value 1 is not used here, so the byte values are not contiguous.
/// </summary>
public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3,
}

public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2,
}

public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2,
}

/// <summary>
/// GameAndActor is Game | Actor, that is 1 | 2 = 3, so testing for either flag on it succeeds.
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0,
    Game = 1,
    Actor = 2,
    GameAndActor = 3,
}

public enum OwnershipOption
{
    Fixed = 0,
    Takeover = 1,
    Request = 2,
}

public enum PhotonLogLevel
{
    ErrorsOnly = 0,
    Informational = 1,
    Full = 2,
}

/// <summary>
/// These are not flags: All is its own value 4, not an OR of the others.
/// </summary>
public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4,
}

public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2,
}

public enum PickupCharacterState
{
    Idle = 0,
    Walking = 1,
    Trotting = 2,
    Running = 3,
    Jumping = 4,
}
