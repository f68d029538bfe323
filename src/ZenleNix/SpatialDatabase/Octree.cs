/*
 * Stores arbitrary objects with axis-aligned bounds in a fixed-depth octree and answers volume
 * queries over them. The constructor and Reset build the root from the enclosed bounds and split
 * it up front, so the tree never grows or shrinks afterwards. AddItem pushes each item down to the
 * deepest node that fully contains it and returns a TrackingInfo token, through which the caller
 * later moves or removes it. ExecuteQuery prepares a query, walks the tree skipping empty subtrees
 * and accepting fully contained ones wholesale, then finishes it.
 */
using ZenleNix.Core;
using System;
using UnityEngine;


namespace ZenleNix.SpatialDatabase
{
    public class Octree : ISpatialDatabase
    {
        public Octree(Bounds bounds)
        {
            this.EnclosedArea = bounds;

            root = new Node
            {
                bounds = bounds
            };

            // A Split on the root recurses to the current leaves, so four calls give a uniform
            // tree with 4096 leaves, each 1/16 of the root's size per axis.
            for (int i = 0; i < splitDepth; i++) root.Split();
        }


        #region ISpatialDatabase
        public Bounds EnclosedArea { get; private set; }
        #endregion


        public ISpatialToken AddItem(object item, Bounds bounds)
        {
            var info = new TrackingInfo
            {
                item = item,
                bounds = bounds,
                tree = this
            };

            // Items that fit no child, including ones outside EnclosedArea, stay in the root's own
            // list and are tested on every query.
            root.AddItem(info);

            // The TrackingInfo itself is the token; holding it is the only way to update or remove
            // the item later.
            return info;
        }


        public BoundsQuery<T> ExecuteQuery<T>(Bounds bounds) where T : class
        {
            // The caller owns the returned query; a PlaneBoundedVolumeQuery, for one, goes back to
            // its pool on Dispose, so read its results first.
            var query = BoundsQuery<T>.Obtain(bounds);
            ExecuteQuery(query);
            return query;
        }


        public PlaneBoundedVolumeQuery<T> ExecuteQuery<T>(Plane[] planes) where T : class
        {
            var query = PlaneBoundedVolumeQuery<T>.Obtain(planes);
            ExecuteQuery(query);
            return query;
        }


        public LineSegmentQuery<T> ExecuteQuery<T>(Vector3 start, Vector3 end) where T : class
        {
            var query = LineSegmentQuery<T>.Obtain(start, end);
            ExecuteQuery(query);
            return query;
        }


        public ProximityQuery<T> ExecuteQuery<T>(Vector3 position, float radius) where T : class
        {
            var query = ProximityQuery<T>.Obtain(position, radius);
            ExecuteQuery(query);
            return query;
        }


        public void ExecuteQuery<T>(SpacialDatabaseQuery<T> query) where T : class
        {
            // The root is always visited, even when empty or outside the volume, because culling
            // applies only to children.
            query.Prepare();
            root.ExecuteQuery(query);
            query.Finish();
        }


        public void Reset()
        {
            // Builds a fresh tree; tokens issued earlier still reference nodes of the discarded
            // one.
            initializeNodes();
        }


        #region Implementation Details
        private Node root;
        private int splitDepth = 4;


        private void initializeNodes()
        {
            root = new Node { bounds = EnclosedArea };
            for (int i = 0; i < splitDepth; i++) root.Split();
        }


        // Node data structure for the Octree
        private class Node
        {
            internal Bounds bounds;
            private Node parent;
            private Node[] childNodes;
            /// <summary>
            /// True when this node or any descendant holds items; queries use it to skip empty
            /// subtrees.
            /// </summary>
            private bool hasStoredItems;
            private ListEx<TrackingInfo> items = new ListEx<TrackingInfo>();


            public Node Parent { get { return parent; } }
            public bool IsEmpty { get { return !hasStoredItems; } }
            public bool IsLeafNode { get { return childNodes == null; } }
            public int ItemCount { get { return items.Count; } }


            internal void ExecuteQuery<T>(SpacialDatabaseQuery<T> query) where T : class
            {
                // This node's own items are always tested one by one; only child nodes are culled
                // against the query volume.
                processIntersectingItems(query);

                if (this.childNodes == null) return;

                // Check all the child nodes who have stored items
                var childNodes = this.childNodes;
                for (var i = 0; i < 8; i++)
                {
                    var node = childNodes[i];
                    if (!node.hasStoredItems) continue;

                    // Disjoint children are skipped; Intersects recurses with per-item tests,
                    // while Contains accepts every item below without testing bounds.
                    switch (query.GetVolumeIntersection(ref node.bounds))
                    {
                        case IntersectionType.Intersects:
                            node.ExecuteQuery(query);
                            break;

                        case IntersectionType.Contains:
                            node.processFullyContainedItems(query);
                            break;
                    }
                }
            }


            internal void AddItem(Octree.TrackingInfo item)
            {
                // Set on every node the item passes through, so ancestors of a stored item always
                // report non-empty.
                this.hasStoredItems = true;

                if (this.childNodes != null)
                {
                    var itemCenter = item.bounds.center;
                    var nodeCenter = this.bounds.center;

                    // Bit layout matches Split: 4 for +x, 2 for +y, 1 for +z. Example: item center
                    // (1,-2,3) against node center (0,0,0) gives 4|1 = 5.
                    var octant = 0;
                    if (itemCenter.x >= nodeCenter.x) octant |= 4;
                    if (itemCenter.y >= nodeCenter.y) octant |= 2;
                    if (itemCenter.z >= nodeCenter.z) octant |= 1;

                    var targetNode = this.childNodes[octant];
                    var intersection = IntersectionTests.GetIntersectionType(ref targetNode.bounds, ref item.bounds);
                    // Only the child holding the item's center is tried, so an item straddling a
                    // split plane stays at this node however small it is.
                    if (intersection == IntersectionType.Contains)
                    {
                        targetNode.AddItem(item);
                        return;
                    }
                }

                // The back-reference lets the token remove itself without searching the tree.
                item.node = this;
                this.items.Add(item);
            }


            // Called recursively to split this node into 8 child nodes
            internal void Split()
            {
                if (childNodes != null)
                {
                    // An already split node passes the call down so every leaf divides and depth
                    // stays uniform.
                    for (int i = 0; i < 8; i++) childNodes[i].Split();
                }
                else
                {
                    Vector3 hs = bounds.extents;
                    childNodes = new Octree.Node[8];

                    for (var i = 0; i < 8; i++)
                    {
                        Vector3 newPosition = bounds.center;

                        // Each child sits a quarter of the parent size from the center on every
                        // axis and takes the parent's extents as its full size, tiling the parent.
                        // Example: parent centered at 0 with size 8 gives children of size 4
                        // centered at ±2.
                        newPosition.x += hs.x * ((i & 4) > 0 ? 0.5f : -0.5f);
                        newPosition.y += hs.y * ((i & 2) > 0 ? 0.5f : -0.5f);
                        newPosition.z += hs.z * ((i & 1) > 0 ? 0.5f : -0.5f);

                        childNodes[i] = new Node
                        {
                            parent = this,
                            bounds = new Bounds(newPosition, hs)
                        };
                    }
                }
            }


            internal void RemoveItem(Octree.TrackingInfo item)
            {
                // Throws when the item is not held directly in this node's list.
                if (!items.Remove(item)) throw new System.IndexOutOfRangeException();

                updateIsEmptyFlag();
            }


            private void updateIsEmptyFlag()
            {
                // Recomputed from this node's items and children, then propagated up so every
                // ancestor reflects the removal; the loop stops at the first non-empty child.
                this.hasStoredItems = items.Count > 0;

                if (this.childNodes != null)
                {
                    for (var i = 0; i < 8 && !hasStoredItems; i++)
                        hasStoredItems |= childNodes[i].hasStoredItems;
                }

                if (this.parent != null) parent.updateIsEmptyFlag();
            }


            private void processFullyContainedItems<T>(SpacialDatabaseQuery<T> query) where T : class
            {
                var count = this.items.Count;
                for (var i = 0; i < count; i++)
                {
                    var item = items[i];

                    // Objects that are not a T are skipped, so one tree can hold mixed types and
                    // each query sees only its own.
                    var boxedResult = item.item as T;
                    if (boxedResult == null) continue;

                    query.ProcessResult(boxedResult);
                }


                // No bounds tests below a contained node: every descendant holding items is
                // accepted whole.
                if (this.childNodes != null)
                {
                    var childNodes = this.childNodes;

                    for (var i = 0; i < 8; i++)
                    {
                        var node = childNodes[i];
                        if (node.hasStoredItems) node.processFullyContainedItems(query);
                    }
                }
            }


            private void processIntersectingItems<T>(SpacialDatabaseQuery<T> query) where T : class
            {
                var count = this.items.Count;
                for (int i = 0; i < count; i++)
                {
                    var item = items[i];

                    var boxedResult = item.item as T;
                    if (boxedResult == null) continue;

                    // When set, the per-query override replaces the plain bounds test and also
                    // receives the item itself.
                    if (query.IntersectsItemOverride != null)
                    {
                        if (query.IntersectsItemOverride(ref item.bounds, boxedResult)) query.ProcessResult(boxedResult);
                    }
                    else if (query.IntersectsItem(ref item.bounds)) query.ProcessResult(boxedResult);
                }
            }
        } // End class: Node




        // Token used for updating/removing things from the database
        private class TrackingInfo : ISpatialToken
        {
            /// <summary>
            /// The node field names the node whose list holds this token; it is null after Remove.
            /// </summary>
            internal Bounds bounds;
            internal Node node;
            internal Octree tree;
            internal object item;


            // ISpatialToken API
            public Bounds Bounds { get { return bounds; } }


            public void Remove()
            {
                // References are cleared after removal, so a later Update on this token throws.
                node.RemoveItem(this);
                node = null;
                tree = null;
                item = null;
            }


            public void Update(Bounds newBounds)
            {
                if (node == null) { throw new System.Exception("Attempted to update the spatial tracking for an object that is not being tracked"); }

                // Exact equality returns early; any other change goes on to the containment check.
                if (bounds == newBounds) return;

                bounds = newBounds;

                // Check to see if this object still fits inside the same node
                if (node.IsLeafNode && (IntersectionTests.GetIntersectionType(ref node.bounds, ref bounds) == IntersectionType.Contains)) return;

                // Otherwise, this object has changed octants and needs to be re-inserted into the database
                node.RemoveItem(this);
                // Reached when the holder is not a leaf or no longer contains the new bounds;
                // inserting from the root lets the item sink into whichever node now fits it.
                tree.root.AddItem(this);
            }
        }
        #endregion
    }
} // End namespace: SpatialDatabase
