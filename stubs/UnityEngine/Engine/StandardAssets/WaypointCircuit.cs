// Stand-in for Unity Standard Assets' UnityStandardAssets.Utility.WaypointCircuit (package not in this repository):
// a closed route through its waypoints.
using System;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public class WaypointCircuit : MonoBehaviour
	{
		[Serializable]
		public class WaypointList
		{
			public Transform[] items = new Transform[0];
		}

		public struct RoutePoint
		{
			public Vector3 position;
			public Vector3 direction;

			public RoutePoint(Vector3 position, Vector3 direction)
			{
				this.position = position;
				this.direction = direction;
			}
		}

		public WaypointList waypointList = new WaypointList();

		public int numPoints
		{
			get { return waypointList.items.Length; }
		}

		// The waypoint, heading for the next one.
		public RoutePoint GetRoutePointByIndex(int index)
		{
			Vector3 p = Point(index);
			return new RoutePoint(p, (Point(index + 1) - p).normalized);
		}

		Vector3 Point(int index)
		{
			int n = numPoints;
			return waypointList.items[((index % n) + n) % n].position;
		}
	}
}
