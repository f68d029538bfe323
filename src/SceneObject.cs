/*
 * Blows up its own GameObject through the shared exploder instance when a collider tagged Rocket
 * enters its trigger; subclasses can override Start, Update and Explode.
 */
using UnityEngine;
using UnityEngine.UI;
using Exploder.Utils;

public class SceneObject : MonoBehaviour {

    [SerializeField]
    GameObject m_ParentGameObject;
    public GameObject parentGameObject {
        get { return m_ParentGameObject; }
        set { m_ParentGameObject = value; }
    }

    public virtual void Start() {

    }

    public virtual void Update()
    {
    }

    public virtual void Explode() {
        Exploder.Utils.ExploderSingleton.ExploderInstance.ExplodeObject(gameObject);
    }

    public void OnTriggerEnter(Collider other) {
        if(other.tag == "Rocket") {
            Explode();
        }
    }
}
