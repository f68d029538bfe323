using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// The scene's mesh baker for models. Its presence in a scene turns on baking of the
    /// helicopter chassis into one combined mesh (Model.BakeModel); the baking itself is that of
    /// MB3_MultiMeshBaker.
    /// </summary>
    public class WeldetroMultiMeshBaker : MB3_MultiMeshBaker
    {
    }
}
