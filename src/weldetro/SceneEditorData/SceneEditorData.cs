/*
 * Plain serializable records for a saved scene. Each placed object keeps resource and prefab names
 * plus a local and a world transform, and a scene groups those records into a root and lists of
 * lights, terrain, track and misc objects, alongside a skybox material name. Every field starts
 * non-null (empty strings, new transforms and new lists), so a freshly made scene has no null
 * members to guard against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro.SceneEditorData
{
    [Serializable]
    public class TransformData
    {
        public Vector3 position = new Vector3();
        public Vector3 scale = new Vector3();
        public Quaternion rotation = new Quaternion();
    }

    [Serializable]
    public class SceneEditorObjectData
    {
        public string resourceName = string.Empty;
        public string prefabName = string.Empty;
        public TransformData localTransform = new TransformData();
        public TransformData worldTransform = new TransformData();
    }

    [Serializable]
    public class SceneEditorScene
    {
        public string skyboxMaterialName = string.Empty;

        public SceneEditorObjectData root = new SceneEditorObjectData();
        public List<SceneEditorObjectData> lights = new List<SceneEditorObjectData>();
        public List<SceneEditorObjectData> terrain = new List<SceneEditorObjectData>();
        public List<SceneEditorObjectData> track = new List<SceneEditorObjectData>();
        public List<SceneEditorObjectData> misc = new List<SceneEditorObjectData>();

    }
}
