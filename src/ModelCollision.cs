/*
 * Keeps a list of layer indices; Awake appends Default, Floor and RotorDisc to whatever the
 * serialized list already holds, and NameToLayer gives -1 for any undefined layer name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelCollision : MonoBehaviour
{
    public List<int> m_LayerMasks = new List<int>();

    public List<int> layerMasks
    {
        get { return m_LayerMasks; }
        set { m_LayerMasks = value; }
    }

    void Awake()
    {
        m_LayerMasks.Add(LayerMask.NameToLayer("Default"));
        m_LayerMasks.Add(LayerMask.NameToLayer("Floor"));
        m_LayerMasks.Add(LayerMask.NameToLayer("RotorDisc"));
    }
}
