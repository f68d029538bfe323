/*
 * Holds a Bounds value plus callbacks for bound changes and destruction.
 */
using UnityEngine;
using System;

public class MeshToTerrainBoundsHelper : MonoBehaviour
{

    public Action OnBoundChanged;
    public Action OnDestroyed;
    public Bounds bounds;
}
