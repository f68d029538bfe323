
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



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
