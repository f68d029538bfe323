/*
 * Base type for scene editor actions with no members of its own, serialized through Odin's
 * ScriptableObject support.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace weldetro {
    public class SceneEditorAction : SerializedScriptableObject
    {
        
    }
}
