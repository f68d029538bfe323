// Stand-in for ZenleNix.SpatialDatabase.BoundsQuery<T> (the library's box query; library not in this repository).
using System.Collections.Generic;
using UnityEngine;
using ZenleNix.Core;

namespace ZenleNix.SpatialDatabase
{
	/// <summary>
	/// Pooled box query: Obtain reuses a disposed instance with a fresh result list, and Dispose
	/// releases the list and pools the instance again.
	/// </summary>
	public class BoundsQuery<T> : SpacialDatabaseQuery<T> where T : class
	{
		// Queries handed back by Dispose, one pool per T.
		private static ListEx<object> pool = new ListEx<object>();

		private ListEx<T> results;
		private Bounds bounds;

		private BoundsQuery() { }

		public static BoundsQuery<T> Obtain(Bounds bounds)
		{
			BoundsQuery<T> query;
			lock (pool)
			{
				query = pool.Count > 0 ? (BoundsQuery<T>)pool.Pop() : new BoundsQuery<T>();
			}
			query.results = ListEx<T>.Obtain();
			query.bounds = bounds;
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
			return IntersectionTests.GetIntersectionType(ref this.bounds, ref bounds);
		}

		public override void ProcessResult(T result)
		{
			results.Add(result);
		}
	}
}
