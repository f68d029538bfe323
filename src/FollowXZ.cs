/*
 * Each frame, sets this object's x and z to the target's while keeping its own height.
 */
using UnityEngine;

public class FollowXZ : MonoBehaviour
{
    [SerializeField] private Transform target;

    private Transform _transform;

    private void Start()
    {
        // Caches the transform before the first match, which reads it.
        _transform = transform;
        MatchTargetsXZPosition();
    }

    private void Update()
    {
        MatchTargetsXZPosition();
    }

    private void MatchTargetsXZPosition()
    {
        _transform.position = new Vector3(
            target.position.x,
            _transform.position.y,
            target.position.z);
    }
}
