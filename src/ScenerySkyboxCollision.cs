/*
 * Each frame, in the editor as well as in play mode because of ExecuteInEditMode, turns shadow
 * casting off on the Renderer of every object Util.GetChildren returns.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using weldetro;

[ExecuteInEditMode]
public class ScenerySkyboxCollision : MonoBehaviour
{
    // Methods
    void Start()
    {
    }

    void Update()
    {
        List<GameObject> children = Util.GetChildren(gameObject);
        foreach (GameObject child in children)
        {
            Renderer r = child.GetComponent<Renderer>();

            // Force disable shadows
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
