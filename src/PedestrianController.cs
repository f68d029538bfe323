/*
 * Drives an animated pedestrian from the traffic AI's control outputs. Start wires two delegates
 * on the sibling TSTrafficAI, so that component must be on the same object. The AI callback stores
 * a clamped speed and a steering value. Update then passes them to Locomotion each frame, with
 * steering scaled to degrees.
 */
using UnityEngine;

public class PedestrianController : MonoBehaviour 
{
    protected Animator animator;
    private float speed;
    public float direction;
    private Locomotion locomotion;
    private Rigidbody body;


    void Start()
    {
        body = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
        locomotion = new Locomotion(animator);

        TSTrafficAI trafficAI = GetComponent<TSTrafficAI>();
        trafficAI.OnUpdateAI = OnAIUpdate;

        trafficAI.UpdateCarSpeed = UpdateSpeed;
    }

    /// <summary>
    /// Reports the rigidbody's world-space z velocity as the AI's speed reading.
    /// </summary>
    void UpdateSpeed(out float carSpeed)
    {
        carSpeed = body.velocity.z;
    }

    void OnAIUpdate(float steering, float brake, float throttle, bool isUpSideDown)
    {
        // Braking subtracts from throttle, and the result is clamped to 0..1: throttle 0.8 with
        // brake 0.3 gives 0.5, and brake above throttle gives 0.
        speed = Mathf.Clamp01(throttle - brake);
        direction = steering;


    }

    void Update() 
    {
        if (animator)
        {
            // Rotation is re-frozen whenever something else changes the constraints, so physics
            // never tips the body and only the animation turns it.
            if (body.constraints != RigidbodyConstraints.FreezeRotation)
            {
                body.constraints = RigidbodyConstraints.FreezeRotation;
            }
            locomotion.Do(speed, 45.0f * direction);
        }

    }

	
}
