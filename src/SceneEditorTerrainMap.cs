using Sirenix.OdinInspector;
using Sirenix.Serialization;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using XATL2.UGUI;


#if UNITY_EDITOR
using UnityEditor;
using UnityEditorInternal;
#endif

public class SceneEditorTerrainMap : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
