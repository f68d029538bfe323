/*
 * Pairs a map name with a game mode as a serializable value whose equality, hash and text form all
 * use both fields.
 */
using UnityEngine;
using System;

[Serializable]
public struct MapQueueEntry
{
    public string Name;
    public Gamemode Mode;

    /// <summary>
    /// None has an empty name and Mode Gamemode.Count, so by Equals it matches any entry with those
    /// two values.
    /// </summary>
    public static MapQueueEntry None { get { return new MapQueueEntry() { Name = string.Empty, Mode = Gamemode.Count }; } }

    public override bool Equals(object obj)
    {
        if (obj is MapQueueEntry)
        {
            MapQueueEntry other = (MapQueueEntry)obj;
            return this.Name == other.Name && this.Mode == other.Mode;
        }
        return false;
    }

    public override int GetHashCode()
    {
        // A null name hashes as 0, in line with Equals treating two null names as equal.
        return (this.Name != null ? this.Name.GetHashCode() : 0) + this.Mode.GetHashCode();
    }

    public override string ToString()
    {
        return this.Name + " (" + this.Mode.ToString() + ")";
    }
}
