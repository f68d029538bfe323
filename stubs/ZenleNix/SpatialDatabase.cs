// Stand-in for ZenleNix.SpatialDatabase's interfaces and query base (the library's spatial database API; library not in this repository).
using System;
using UnityEngine;
using ZenleNix.Core;

namespace ZenleNix.SpatialDatabase
{
	public interface ISpatialDatabase
	{
		Bounds EnclosedArea { get; }
	}

	// Handed out by a database for an added item; keeps the item's place up to date.
	public interface ISpatialToken
	{
		Bounds Bounds { get; }
		void Remove();
		void Update(Bounds newBounds);
	}

	// A query run by a database over its items: the database asks how the query volume meets each node and item,
	// and hands the matching items to ProcessResult.
	public abstract class SpacialDatabaseQuery<T> : IDisposable where T : class
	{
		public delegate bool ItemTest(ref Bounds bounds, T item);

		// When set, decides for each item in a node that the volume meets, in place of IntersectsItem.
		public ItemTest IntersectsItemOverride;

		public abstract IntersectionType GetVolumeIntersection(ref Bounds bounds);

		public abstract void ProcessResult(T result);

		public virtual bool IntersectsItem(ref Bounds bounds)
		{
			return GetVolumeIntersection(ref bounds) != IntersectionType.Disjoint;
		}

		public virtual void Prepare()
		{
		}

		public virtual void Finish()
		{
		}

		public abstract void Dispose();
	}
}
