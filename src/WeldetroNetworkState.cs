/*
 * Holds eight int status flags and ids in a class laid out for native interop.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout with 4-byte packing makes the declaration order set each field's byte offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4, Size = 16)]
public class WeldetroNetworkState {
    public int isConnected = 0;
    public int isInLobby = 0;
    public int isInRoom = 0;
    public int sceneryId = 0;
    public int isJoiningRoom = 0;
    public int isHost = 0;
    public int reserved1 = 0;
    public int reserved2 = 0;
}
