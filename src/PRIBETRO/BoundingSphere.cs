/*
 * Computes an approximate enclosing sphere in two passes over the points. The first pass takes the
 * pair of axis-extreme points that lie farthest apart as a starting diameter. The second pass
 * grows the sphere just enough to reach each point still outside it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PRIBETRO
{
  public struct BoundingSphere
  {
    public Vector3 center;
    public float radius;

    public BoundingSphere (Vector3 aCenter, float aRadius)
    {
      center = aCenter;
      radius = aRadius;
    }

    /// <summary>
    /// The sequence is enumerated twice, so it must yield the same points both times. If it is
    /// empty, the extremes stay infinite, and the center and radius come out NaN.
    /// </summary>
    public static BoundingSphere Calculate (IEnumerable<Vector3> aPoints)
    {
      // Each extreme keeps the whole point, not just one coordinate, so it can serve as a diameter
      // end.
      Vector3 minX = Vector3.one * float.PositiveInfinity;
      Vector3 minY = Vector3.one * float.PositiveInfinity;
      Vector3 minZ = Vector3.one * float.PositiveInfinity;
      Vector3 maxX = Vector3.one * float.NegativeInfinity;
      Vector3 maxY = Vector3.one * float.NegativeInfinity;
      Vector3 maxZ = Vector3.one * float.NegativeInfinity;
      foreach (Vector3 aPoint in aPoints)
      {
        if (aPoint.x < minX.x)
          minX = aPoint;
        if (aPoint.x > maxX.x)
          maxX = aPoint;
        if (aPoint.y < minY.y)
          minY = aPoint;
        if (aPoint.y > maxY.y)
          maxY = aPoint;
        if (aPoint.z < minZ.z)
          minZ = aPoint;
        if (aPoint.z > maxZ.z)
          maxZ = aPoint;
      }
      // Squared lengths suffice for choosing the longest of the three axis spans.
      float spanX = (maxX - minX).sqrMagnitude;
      float spanY = (maxY - minY).sqrMagnitude;
      float spanZ = (maxZ - minZ).sqrMagnitude;
      Vector3 diameterStart = minX;
      Vector3 diameterEnd = maxX;
      float maxSpan = spanX;
      if (spanY > maxSpan)
      {
        maxSpan = spanY;
        diameterStart = minY;
        diameterEnd = maxY;
      }
      if (spanZ > maxSpan)
      {
        maxSpan = spanZ;
        diameterStart = minZ;
        diameterEnd = maxZ;
      }
      Vector3 sphereCenter = (diameterStart + diameterEnd) * 0.5f;
      float sqrRadius = (diameterEnd - sphereCenter).sqrMagnitude;
      float sphereRadius = Mathf.Sqrt(sqrRadius);
      foreach (Vector3 aPoint2 in aPoints)
      {
        float sqrDistance = (aPoint2 - sphereCenter).sqrMagnitude;
        // Growth example: for radius 1 at the origin and a point at distance 3, the new radius is
        // 2 and the center moves 1 toward the point. The old far side and the point then both lie
        // at distance 2.
        if (sqrDistance > sqrRadius)
        {
          float distance = Mathf.Sqrt(sqrDistance);
          sphereRadius = (sphereRadius + distance) * 0.5f;
          sqrRadius = sphereRadius * sphereRadius;
          float offset = distance - sphereRadius;
          sphereCenter = (sphereRadius * sphereCenter + offset * aPoint2) / distance;
        }
      }
      return new BoundingSphere(sphereCenter, sphereRadius);
    }
  }
}
