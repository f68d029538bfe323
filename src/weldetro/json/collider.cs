namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// Base of the collider shapes in collider_data.cs. colliderType names the shape ("box",
        /// "sphere", "mesh", "compound" ...); transform is the collider's own placement, and
        /// localTransform and worldTransform place it relative to its parent and in the world.
        /// </summary>
        [System.Serializable]
        public class collider
        {
            public string colliderType = string.Empty;
            public bool isTrigger = false;
            public physics_material physicsMaterial = new physics_material();
            public transform_data transform = new transform_data();
            public transform_data localTransform = new transform_data();
            public transform_data worldTransform = new transform_data();
        }

        /// <summary>
        /// One sub-mesh of a mesh_collider. Nothing in the code reads its contents.
        /// </summary>
        [System.Serializable]
        public class sub_mesh_collider
        {
        }

        /// <summary>
        /// A collider of a prefab node: its kind ("collider", "boxCollider", "meshCollider"), world
        /// bounds, and the box size or mesh name where the kind has one.
        /// </summary>
        [System.Serializable]
        public class collider_data
        {
            public string type = string.Empty;
            public vec4 minExtents = new vec4();
            public vec4 maxExtents = new vec4();
            public vec4 size = new vec4();
            public string meshName = string.Empty;
        }
    }
}
