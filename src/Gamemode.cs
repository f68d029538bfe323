/// <summary>
/// Game mode of a map-queue entry (MapQueueEntry). No mode is named in the code; Count, one past
/// the last mode, marks an empty slot (MapQueueEntry.None).
/// </summary>
public enum Gamemode
{
	Count
}
