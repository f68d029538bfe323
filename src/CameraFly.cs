/*
 * Moves the object every frame along its own forward and right directions, driven by two
 * configurable input axes.
 */
using UnityEngine;

public class CameraFly : MonoBehaviour
{
    [SerializeField] private float speed = 30f;
    [SerializeField] private string forward_backward_axis = "Vertical";
    [SerializeField] private string left_right_axis = "Horizontal";
    void Update()
    {
        float forward_backward_input = Input.GetAxis(forward_backward_axis);
        float left_right_input = Input.GetAxis(left_right_axis);
        Vector3 forward = transform.forward * forward_backward_input;
        Vector3 right = transform.right * left_right_input;
        // Scaling by Time.deltaTime keeps speed in units per second at any frame rate.
        transform.position += (forward + right) * speed * Time.deltaTime;
    }
}
