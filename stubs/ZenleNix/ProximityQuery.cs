// Stand-in for ZenleNix.SpatialDatabase.ProximityQuery<T> (the library's sphere (proximity) query; library not in this repository).
using System.Collections.Generic;
using UnityEngine;
using ZenleNix.Core;

namespace ZenleNix.SpatialDatabase
{
	/// <summary>
	/// Pooled sphere query: Obtain reuses a disposed instance with a fresh result list, and Dispose
	/// releases the list and pools the instance again.
	/// </summary>
	public class ProximityQuery<T> : SpacialDatabaseQuery<T> where T : class
	{
		// Queries handed back by Dispose, one pool per T.
		private static ListEx<object> pool = new ListEx<object>();

		private ListEx<T> results;
		private Vector3 position;
		private float radius;

		private ProximityQuery() { }

		public static ProximityQuery<T> Obtain(Vector3 position, float radius)
		{
			ProximityQuery<T> query;
			lock (pool)
			{
				query = pool.Count > 0 ? (ProximityQuery<T>)pool.Pop() : new ProximityQuery<T>();
			}
			query.results = ListEx<T>.Obtain();
			query.position = position;
			query.radius = radius;
			return query;
		}

		public override void Dispose()
		{
			lock (pool)
			{
				results.Release();
				results = null;
				pool.Add(this);
			}
		}

		public IList<T> Results { get { return results; } }

		public override IntersectionType GetVolumeIntersection(ref Bounds bounds)
		{
			return IntersectionTests.GetIntersectionType(position, radius, ref bounds);
		}

		public override void ProcessResult(T result)
		{
			results.Add(result);
		}
	}
}
