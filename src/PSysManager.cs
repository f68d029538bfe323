/*
 * Lets the user pick and steer GPUPFlow emitters with the mouse. Start gives each direct child a
 * clickable trigger sphere and plays the system the main camera's MouseOrbit targets. Update then
 * switches the active emitter on a click on a sphere, or, while dragging elsewhere, aims the
 * active flow at the cursor.
 */
using UnityEngine;
using GPUPFExample;

public class PSysManager : MonoBehaviour
{
    public Material emitMat;

    private ParticleSystem psys;
    private MouseOrbit mo;
    private GPUPFlow ps;
    private bool dontMove = false;

    // Use this for initialization
    void Start()
    {
        foreach (Transform emitter in transform)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.GetComponent<Collider>().isTrigger = true;
            go.GetComponent<Renderer>().sharedMaterial = emitMat;
            go.transform.localScale = Vector3.one * 0.75f;
            go.transform.SetParent(emitter);
            go.transform.localPosition = Vector3.zero;
        }

        mo = Camera.main.GetComponent<MouseOrbit>();
        psys = mo.target.GetComponent<ParticleSystem>();
        ps = mo.target.GetComponent<GPUPFlow>();
        psys.Play();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                // A hit whose grandparent is this object is a selection sphere; only a fresh press
                // switches, stopping and clearing the previous system and retargeting the orbit
                // camera.
                if (hit.collider.transform.parent != null && hit.collider.transform.parent.parent == transform && Input.GetMouseButtonDown(0))
                {
                    // Blocks steering until release, so holding the button after a selection does
                    // not redirect the new flow.
                    dontMove = true;
                    if (psys)
                    {
                        psys.Stop();
                        psys.Clear();
                    }
                    psys = hit.collider.transform.parent.GetComponent<ParticleSystem>();
                    ps = hit.collider.transform.parent.GetComponent<GPUPFlow>();
                    psys.Play();
                    mo.target = hit.collider.transform.parent;
                }
                else if (!dontMove)
                {
                    // Sets forces to length 4 toward the hit point.
                    ps.forces = (hit.point - ps.transform.position).normalized * 4;
                }
            }
        }
        if (Input.GetMouseButtonUp(0))
        {
            dontMove = false;
        }
        if (Input.GetKeyDown(KeyCode.T))
        {
            ps.enabled = !ps.enabled;
        }
    }
}
