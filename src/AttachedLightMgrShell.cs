/*
 * Clears and then refills the LightCenter singleton's lights once, when this component starts.
 */
using GarvoVo;
using UnityEngine;


public class AttachedLightMgrShell : MonoBehaviour
{
    void Start()
    {
        // 一开始挑选附近的光源
        Singleton<LightCenter>.Instance.ClearLights();
        Singleton<LightCenter>.Instance.FillLights();
    }
}
