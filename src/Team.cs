/// <summary>
/// A player's team, sent as an int in the Photon instantiation data (PlayerSpawner); the room
/// keeps a score for each (RoomProperty.RedScore, BlueScore).
/// </summary>
public enum Team
{
	Red,
	Blue
}
