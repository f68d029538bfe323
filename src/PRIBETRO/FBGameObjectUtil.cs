/*
 * GameObject helpers. A static list tracks objects passed to DontDestroyOnLoad here until Destory
 * removes and destroys them, and two methods activate the children of a parent, either directly or
 * through the whole subtree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIBETRO {
public class FBGameObjectUtil {

    static List<GameObject> savedObjects = new List<GameObject>();

    public FBGameObjectUtil() {       
        }

    public static void DontDestroyOnLoad(GameObject obj) {
        savedObjects.Add(obj);
        GameObject.DontDestroyOnLoad(obj);  
    }  

    public static void Destory(GameObject obj) {
        savedObjects.Remove(obj);
        GameObject.Destroy(obj);
    }  

    public static List<GameObject> GetSavedObjects() {
        // Returns a copy, so callers can change it without touching the tracked list.
        return new List<GameObject>(savedObjects);  
    } 


    /// <summary>
    /// Activates every descendant depth first but not parentGO itself. Returns false only for a
    /// null or destroyed parent, and true otherwise, even when an exception was caught and logged.
    /// </summary>
    public static bool ActiveAllChildren(GameObject parentGO) {
        try {                
                              
            if (!parentGO)  
                return false;

            if (parentGO.transform.childCount == 0) 
                return true;

            foreach (Transform transform in parentGO.transform) {
                GameObject go = transform.gameObject;
                if (go) {
                    go.SetActive(true);
                    ActiveAllChildren(go);
                }
            }
                   
        } catch (Exception ex) {
            Debug.LogError(ex.ToString());  
        }
    
        return true;
    }


    /// <summary>
    /// Works like ActiveAllChildren but only on direct children; grandchildren keep their own
    /// active flag.
    /// </summary>
    public static bool ActiveChildren(GameObject parentGO) {
        try {                
                              
            if (!parentGO)  
                return false;

            if (parentGO.transform.childCount == 0) 
                return true;
            
            foreach (Transform transform in parentGO.transform) {
                GameObject go = transform.gameObject;
                if (go) {
                    go.SetActive(true);
                }
            }
                   
        } catch (Exception ex) {
            Debug.LogError(ex.ToString());  
        }
    
        return true;
    }
} // end class
} // end namespace
