/*
 * Logs a message before and after a Houdini asset cooks, and subclasses can override either hook
 * to do more.
 */
using UnityEngine;

public class HoudiniApiAssetHook : MonoBehaviour
{
    public virtual void preCook(HoudiniAsset asset)
    {
        Debug.Log(asset.name + " is about to cook.");
    }

    public virtual void postCook(HoudiniAsset asset)
    {
        Debug.Log(asset.name + " just cooked.");
    }
}
