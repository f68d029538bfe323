/*
 * Holds two debug flags, set in the inspector and off by default, on a scene object.
 */
using UnityEngine;

public class ModelDebugObject : MonoBehaviour
{
    #region variables

    [SerializeField] bool m_EnableDebug = false;

    [SerializeField] bool m_EnableDebugText = false;
    #endregion

    void Start()
    {
    }

}
