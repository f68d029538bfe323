// Stand-in for the Photon Chat demo's chat GUI component (Photon Chat not in this repository).
using UnityEngine;

/// <summary>The demo's chat window component; it draws nothing here.</summary>
public class ChatGUI : MonoBehaviour
{
}
