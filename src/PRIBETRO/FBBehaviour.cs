/*
 * Base component that registers itself with FBObjectManager.instance in Awake and unregisters in
 * OnDestroy, skipping either step when no manager exists. The interval and reload hooks are empty
 * virtual methods.
 */
using UnityEngine;

namespace PRIBETRO {
public class FBBehaviour : MonoBehaviour {
    [SerializeField] private int               m_Id;
    public int id { get { return m_Id; } set { m_Id = value; } }

    /// <summary>
    /// Overrides need to call base.Awake to keep this registration.
    /// </summary>
    public virtual void Awake() {
        FBObjectManager manager = FBObjectManager.instance;
        if (manager)
            manager.AddObject(this);
    }

    public virtual void OnDestroy() {
        FBObjectManager manager = FBObjectManager.instance;
        if (manager)
            manager.RemoveObject(this);
    }

    public virtual void IntervalUpdate(float dt) {
    }

    public virtual void IntervalUpdateX2(float dt) {
    }

    public virtual void IntervalUpdateX3(float dt) {
    }

    public virtual void OnScriptsReloaded() {
    }
    
}
} // end namespace
