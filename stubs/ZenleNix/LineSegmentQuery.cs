// Stand-in for ZenleNix.SpatialDatabase.LineSegmentQuery<T> (the library's line segment query; library not in this repository).
using System.Collections.Generic;
using UnityEngine;
using ZenleNix.Core;

namespace ZenleNix.SpatialDatabase
{
	/// <summary>
	/// Pooled segment query: Obtain reuses a disposed instance with a fresh result list, and
	/// Dispose releases the list and pools the instance again.
	/// </summary>
	public class LineSegmentQuery<T> : SpacialDatabaseQuery<T> where T : class
	{
		// Queries handed back by Dispose, one pool per T.
		private static ListEx<object> pool = new ListEx<object>();

		private ListEx<T> results;
		private Vector3 start;
		private Vector3 end;

		private LineSegmentQuery() { }

		public static LineSegmentQuery<T> Obtain(Vector3 start, Vector3 end)
		{
			LineSegmentQuery<T> query;
			lock (pool)
			{
				query = pool.Count > 0 ? (LineSegmentQuery<T>)pool.Pop() : new LineSegmentQuery<T>();
			}
			query.results = ListEx<T>.Obtain();
			query.start = start;
			query.end = end;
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
			return IntersectionTests.GetIntersectionType(start, end, ref bounds);
		}

		public override void ProcessResult(T result)
		{
			results.Add(result);
		}
	}
}
