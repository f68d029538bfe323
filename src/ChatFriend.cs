/*
 * Holds one friend's name, numeric chat status and status text.
 */
using UnityEngine;

public class ChatFriend
{
    public string Name;
    public int Status;
    public string StatusMessage;
}
