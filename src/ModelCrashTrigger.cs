/*
 * Each physics step tests whether any collider overlaps a box at this object's position and
 * rotation, sized by the serialized half extents.
 */
using UnityEngine;

public class ModelCrashTrigger : MonoBehaviour
{
    #region variables

    [SerializeField] Vector3 m_HalfExtents = Vector3.zero;

    #endregion

    void Start()
    {

    }

    void FixedUpdate()
    {
        Transform t = gameObject.transform;
        if (Physics.CheckBox(t.position, m_HalfExtents, t.rotation))
        {

        }
    }

    void Update()
    {

    }

}
