/*
 * Moves this object up and down with one finger's drag. Update claims the first touch that begins
 * while no finger is tracked, and each move of that finger adds its vertical screen delta to the y
 * position.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchCameraMover : MonoBehaviour
{
    public Vector2 ScrollTouchOrigin;
    /// <summary>
    /// -1 marks that no finger is tracked, and only in that state does a new touch get claimed.
    /// </summary>
    public int ScrollTouchID = -1;
    // Use this for initialization
    void Start ()
    {
        
    }
	
    // Update is called once per frame
    void Update ()
    {
        foreach (Touch t in Input.touches)
        {
            if (t.phase == TouchPhase.Began && ScrollTouchID == -1)
            {
                ScrollTouchID = t.fingerId;
                ScrollTouchOrigin = t.position;
            }

            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                ScrollTouchID = -1;
            }

            if (t.phase == TouchPhase.Moved && t.fingerId == ScrollTouchID)
            {
                Vector3 p = gameObject.transform.position;
                gameObject.transform.position = new Vector3(p.x, p.y + t.deltaPosition.y, p.z);
            }
        }
    }
}
