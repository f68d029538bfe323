/*
 * Collects every T whose bounds meet a volume given as an array of planes. Instances are recycled
 * through a static pool: Obtain takes or creates one and attaches a pooled result list and the
 * planes, and Dispose gives the list back and returns the query to the pool.
 */
using System.Collections.Generic;
using ZenleNix.Core;
using UnityEngine;
using Threading = System.Threading;


namespace ZenleNix.SpatialDatabase
{
    public class PlaneBoundedVolumeQuery<T> : SpacialDatabaseQuery<T> where T : class
    {
        #region Object Pooling
        /// <summary>
        /// Static fields of a generic class exist per closed type, so each T has its own pool; the
        /// locks serialize Obtain and Dispose across threads.
        /// </summary>
        private static ListEx<object> pool = new ListEx<object>();

        private ListEx<T> results;
        private Plane[] planes;

        private PlaneBoundedVolumeQuery() { }

        public static PlaneBoundedVolumeQuery<T> Obtain(Plane[] planes)
        {
            PlaneBoundedVolumeQuery<T> query = null;

            lock (pool)
            {
                if (pool.Count > 0) { query = (PlaneBoundedVolumeQuery<T>)pool.Pop(); }
                else { query = new PlaneBoundedVolumeQuery<T>(); }
            }

            query.results = ListEx<T>.Obtain();
            // The array is stored by reference, so changing it before the query runs changes the
            // volume.
            query.planes = planes;

            return query;
        }


        public override void Dispose()
        {
            lock (pool)
            {
                // After this, Results is null and the instance may be handed out again, so results
                // must be read before disposing.
                results.Release();
                results = null;

                // Add this instance to the object pool
                pool.Add(this);
            }
        }
        #endregion


        // Data access
        public IList<Plane> Planes { get { return planes; } }
        public IList<T> Results { get { return results; } }


        // Database query API
        public override IntersectionType GetVolumeIntersection(ref Bounds bounds)
        {
            return IntersectionTests.GetIntersectionType(planes, ref bounds);
        }


        public override void ProcessResult(T result)
        {
            // Appends with no deduplication; every result passed in is kept in arrival order.
            results.Add(result);
        }
    }
} // End namespace: SpatialDatabase
