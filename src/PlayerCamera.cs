using UnityEngine;

/// <summary>
/// The camera that follows the player in a race; a ReplayCamera added to its object switches it
/// off for the replay.
/// </summary>
public class PlayerCamera : MonoBehaviour
{
}
