/*
 * Bounds extension helpers: they gather the renderer bounds of a GameObject and its active
 * descendants into one box, map a Bounds through a Transform in either direction by its eight
 * corners, and list those corners. Both gather methods start from a tiny box at the object's
 * position and grow it with Encapsulate, so the result contains that point even when no renderer
 * is found.
 */
using System.Collections.Generic;
using UnityEngine;


public static class FBBoundsUtil {

    public static Bounds GetBoundsFromActiveChildren(this GameObject go) {
        // Starts at localPosition. Each active renderer's world bounds then have their centre and
        // size multiplied componentwise by its lossyScale before being added, so centre (2,0,0) at
        // scale 2 becomes (4,0,0).
        Bounds bounds = new Bounds(go.transform.localPosition, Vector3.one * 0.001f);
        if (go.activeInHierarchy == true) {
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer) {
                Bounds boundsLocal = renderer.bounds;
                Vector3 center = boundsLocal.center;
                center.Scale(go.transform.lossyScale);
                boundsLocal.center = center;
                Vector3 size = boundsLocal.size;
                size.Scale(go.transform.lossyScale);
                boundsLocal.size = size;
                bounds.Encapsulate(boundsLocal);
            } // end if renderer
        }
        
        // Children come from GetAllChildren; a child that is inactive in the hierarchy or has no
        // renderer is skipped.
        List<GameObject> allChildren = go.GetAllChildren();
        foreach (GameObject gameObject in allChildren)
        {
            if (gameObject.activeInHierarchy == true) {
                Renderer renderer = gameObject.GetComponent<Renderer>();
                if (renderer) {
                    Bounds boundsLocal = renderer.bounds;
                    Vector3 center = boundsLocal.center;
                    center.Scale(gameObject.transform.lossyScale);
                    boundsLocal.center = center;
                    Vector3 size = boundsLocal.size;
                    size.Scale(gameObject.transform.lossyScale);
                    boundsLocal.size = size;
                    bounds.Encapsulate(boundsLocal);
                } // end if renderer
            }
        } // end foreach
    
        return bounds;
    } // end func

    public static Bounds GetWorldBoundsFromActiveChildren(this GameObject go) {
        // Starts as a 0.001 cube at the world position. Here, only enabled renderers count.
        Bounds bounds = new Bounds(go.transform.position, Vector3.one * 0.001f);
        if (go.activeInHierarchy == true) {
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer) {
                if (renderer.enabled) {
                    Bounds boundsLocal = renderer.bounds;
                    TransformBounds(go.transform, boundsLocal);
                    bounds.Encapsulate(boundsLocal);
                }
            } // end if renderer
        }
        
        List<GameObject> allChildren = go.GetAllChildren();
        foreach (GameObject gameObject in allChildren)
        {
            if (gameObject.activeInHierarchy == true) {
                Renderer renderer = gameObject.GetComponent<Renderer>();
                if (renderer) {
                    if (renderer.enabled) {
                        Bounds boundsLocal = renderer.bounds;
                        TransformBounds(gameObject.transform, boundsLocal);
                        bounds.Encapsulate(boundsLocal);
                    }
                } // end if renderer
            }
        } // end foreach
    
        return bounds;
    } // end func

    /// <summary>
    /// Maps the box's eight corners to world space with TransformPoint and returns the axis-aligned
    /// box around them and the mapped centre; this can be larger than the source box when the
    /// transform rotates.
    /// </summary>
    public static Bounds TransformBounds(this Transform self, Bounds bounds)
    {
        var center = self.TransformPoint(bounds.center);
        var corners = bounds.GetCorners();
        var resultBounds = new Bounds(center, Vector3.zero);
        foreach (var corner in corners)
        {
            resultBounds.Encapsulate(self.TransformPoint(corner));
        }
        return resultBounds;
    }

    /// <summary>
    /// Uses the same corner method with InverseTransformPoint, which gives a box in the transform's
    /// local space.
    /// </summary>
    public static Bounds InverseTransformBounds(this Transform self, Bounds bounds)
    {
        var center = self.InverseTransformPoint(bounds.center);
        var corners = bounds.GetCorners();
        var resultBounds = new Bounds(center, Vector3.zero);
        foreach (var corner in corners)
        {
            resultBounds.Encapsulate(self.InverseTransformPoint(corner));
        }
        return resultBounds;
    }

    /// <summary>
    /// Returns eight corners at centre ± size/2 on each axis, with z varying fastest. Size (2,4,6)
    /// at centre zero gives (-1,-2,-3) first and (1,2,3) last; includePosition false leaves the
    /// centre out.
    /// </summary>
    public static List<Vector3> GetCorners(this Bounds obj, bool includePosition = true) {

        List<Vector3> corners = new List<Vector3>();
        for (int x = -1; x <= 1; x += 2) {
            for (int y = -1; y <= 1; y += 2) {
                for (int z = -1; z <= 1; z += 2) {
                    Vector3 pt = (obj.size / 2);
                    pt.Scale(new Vector3(x, y, z));
                    pt = pt + ((includePosition == false) ? Vector3.zero : obj.center);
                    corners.Add(pt);
                }
            }
        }
        return corners;
    }
} // end class
