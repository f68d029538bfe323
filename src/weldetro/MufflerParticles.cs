/*
 * Emits smoke particles each physics step along the path the emitter moved since the previous
 * step, then reworks a slice of the live particles. FixedUpdate looks up the ParticleSystem on the
 * same GameObject when none is assigned and calls UpdateParticles, which keeps the pose, the
 * emission remainder and the update index across steps. For helicopter owners, and when no owner
 * is set, the slice grows, fades, bends off the collision plane and is pushed by inflow around the
 * owner's controller; other owners get only growth and fade. Edited particles are written back
 * with SetParticles.
 */
using UnityEngine;
using System;

namespace weldetro
{
    [ExecuteInEditMode]
    public class MufflerParticles : MonoBehaviour
    {
        public ParticleSystem m_ParticleSystem;
        /// <summary>
        /// Reused buffer for GetParticles and SetParticles, reallocated whenever its length differs
        /// from the system's maxParticles.
        /// </summary>
        public ParticleSystem.Particle[] m_Particles;

        public Model m_Owner;
        [SerializeField]
        private int   particleIdx;
        [SerializeField]
        private int m_NumParticlesToEmit;
        /// <summary>
        /// Fractional part of the emission count, carried from one step to the next.
        /// </summary>
        private float m_EmitAccumulator;

        public float  m_ThrottlePos;

        public Vector3    m_SmokePosition = Vector3.zero;
        public Quaternion m_SmokeOrientation = Quaternion.identity;

        public Vector3    m_PrevSmokePosition = Vector3.zero;
        public Quaternion m_PrevSmokeOrientation = Quaternion.identity;

        /// <summary>
        /// Particles at most 0.01 from this plane, or behind it, are deflected; with a default
        /// Plane the normal is zero, GetDistanceToPoint returns 0 for every point, and every
        /// updated particle is deflected until a plane is assigned.
        /// </summary>
        public Plane m_CollisionPlane = new Plane();

        public Color m_SmokeColour = Color.white;
        public Color m_SmokeAmbient = Color.grey;
        [SerializeField]
        private int     m_MaxParticlesToUpdate = 60;
        [SerializeField]
        private int     m_MaxParticlesToEmit = 10;

        public float    m_EmisionRate = 5.0f;
        /// <summary>
        /// Each particle's lifetime is this value times a random factor from 0.5 to 1.5, so 2.5 to
        /// 7.5 seconds by default.
        /// </summary>
        public float    m_TimeToLiveValue = 5.0f;

        /// <summary>
        /// Read in the chase object's local frame and rotated into world space before use.
        /// </summary>
        public Vector3 m_InFlow =  Vector3.zero; // Direction of air flow, magnitude is strength
        public Vector3 m_WindDirection = Vector3.zero; // Direction of wind flow, magnitude is strength

        public Model owner { get { return m_Owner; } set { m_Owner = value; } }

        void Start()
        {

        }
        
        /// <summary>
        /// Without a ParticleSystem on the object, UpdateParticles does nothing.
        /// </summary>
        void FixedUpdate()
        {
            if (!m_ParticleSystem)
            {
                m_ParticleSystem = gameObject.GetComponent<ParticleSystem>();
            }
            UpdateParticles();
        }

        /// <summary>
        /// Stores the last pose, reads the chase frame, emits the step's particles, then reads all
        /// live particles, edits a slice of them and writes them all back.
        /// </summary>
        void UpdateParticles()
        {
            if (m_ParticleSystem != null)
            {
                // The previous pose must be saved before it is overwritten, because the emission
                // segment runs from it to the new pose.
                m_PrevSmokePosition = m_SmokePosition;
                m_PrevSmokeOrientation = m_SmokeOrientation;

                Vector3 chasePosition = Vector3.zero;
                Quaternion chaseOrientation = Quaternion.identity;

                // With no owner or controller the chase frame stays at the world origin with
                // identity rotation, so the distance tests below are measured from the origin.
                if (owner && owner.modelController)
                {
                    chasePosition = owner.modelController.gameObject.transform.position;
                    chaseOrientation = owner.modelController.gameObject.transform.rotation;
                }

                m_SmokePosition = transform.position;
                m_SmokeOrientation = transform.rotation;

                // When the emitter has not moved, the vector is zero, its normalized form is zero,
                // and every particle spawns at the previous position.
                Vector3 prevMainNozzleVec = m_SmokePosition - m_PrevSmokePosition;
                Vector3 prevMainNozzleDir = prevMainNozzleVec.normalized;
                float prevMainNozzleLength = prevMainNozzleVec.magnitude;

                // Transform to model space
                Quaternion invOrientation = Quaternion.Inverse(chaseOrientation);

                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                // Fractional counts carry over between steps: at rate 5 and a 0.02 s step,
                // 5 * 3 * 0.02 = 0.3 per step, so one particle is emitted about every fourth step.
                m_EmitAccumulator += m_EmisionRate * 3f * Time.fixedDeltaTime;
                m_NumParticlesToEmit = (int)m_EmitAccumulator;
                m_EmitAccumulator -= m_NumParticlesToEmit;
                // The accumulator has already dropped the whole count, so anything above the cap
                // is discarded, not deferred.
                m_NumParticlesToEmit = Mathf.Clamp(m_NumParticlesToEmit, 0, m_MaxParticlesToEmit);
                for (int i = 0; i < m_NumParticlesToEmit; i++)
                {
                    float smokeCone = 0.3f;
                    Vector3 velocity = Vector3.zero;
                    velocity.x = UnityEngine.Random.Range(-smokeCone, smokeCone);
                    velocity.y = UnityEngine.Random.Range(-smokeCone, smokeCone);
                    // Local velocity in a cone: x and y between -0.3 and 0.3, z between 0.7 and
                    // 1.3, then turned by the emitter's rotation so smoke leaves along its local
                    // +Z.
                    velocity.z = 1.0f + UnityEngine.Random.Range(-smokeCone, smokeCone);

                    Vector3 thisVelocity = transform.rotation * velocity;
                    // Spawn over prev position and current position
                    Vector3 thisPosition = m_PrevSmokePosition + prevMainNozzleDir * UnityEngine.Random.Range(0, prevMainNozzleLength);
                    // Speed is cut to between half and all of the cone velocity.
                    Vector3 thisDir = thisVelocity * UnityEngine.Random.Range(0.5f, 1.0f);
                    float startSize = UnityEngine.Random.Range(0.01f, 0.02f);
                    float lifetime = m_TimeToLiveValue * UnityEngine.Random.Range(0.5f, 1.5f);

                    // Colour spread is 99.5% to 105% of the base; channels above 1 clamp to 255 on
                    // conversion to Color32, so for white the spread can only darken it slightly.
                    Color32 smokeMikLow = m_SmokeColour * 0.995f;
                    Color32 smokeMikHi = m_SmokeColour * 1.05f;

                    Color smokeColour = Color.Lerp(smokeMikLow, smokeMikHi, UnityEngine.Random.Range(0.0f, 1.0f));

                    emitParams.position = thisPosition;
                    emitParams.velocity = thisDir;
                    emitParams.startLifetime = lifetime;
                    // This starting alpha of 0.1 to 0.2 lasts only until the update pass reaches
                    // the particle and replaces it with the fade value.
                    smokeColour.a = UnityEngine.Random.Range( 0.1f, 0.2f);
                    emitParams.startColor = smokeColour;
                    // Start rotation in degrees, anywhere in a full turn.
                    emitParams.rotation = UnityEngine.Random.Range(-180.0f, 180.0f);

                    m_ParticleSystem.Emit(emitParams, 1);
                }

                Vector3 inFlowLocal = Vector3.zero;

                if (m_Particles == null || m_Particles.Length != m_ParticleSystem.maxParticles)
                {
                    m_Particles = new ParticleSystem.Particle[m_ParticleSystem.maxParticles];
                }

                // Fills the buffer and returns how many of its entries are live.
                int numParticlesAlive = m_ParticleSystem.GetParticles(m_Particles);

                // index may be invalid if max particles has changed
                if (particleIdx >= numParticlesAlive)
                {
                    // Also wraps the pass back to the start after the previous step reached the
                    // end of the list.
                    particleIdx = 0;
                }

                int count = 0;
                // With no owner the helicopter branch is used.
                bool heli = true;

                if (owner)
                    heli = (owner.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER);

                if (heli)
                {

                    while (particleIdx < numParticlesAlive)
                    {
                        // Checked before the increment, so counts 0 to m_MaxParticlesToUpdate pass
                        // and the pass stops after one more than the cap; the rest wait for later
                        // steps.
                        if (count++ > m_MaxParticlesToUpdate)
                        {
                            break;
                        }
                        float timeLived = m_Particles[particleIdx].startLifetime - m_Particles[particleIdx].remainingLifetime;

                        // Runs from 0 at birth to 1 at death: with a 5 s lifetime and 3 s
                        // remaining, timeLived is 2 and lifeRatio is 0.4.
                        float lifeRatio = timeLived / m_Particles[particleIdx].startLifetime;
                        // Size grows with age to the power 1.5: at 2 s, 0.04 + 0.35 * 2.83 gives
                        // about 1.03.
                        m_Particles[particleIdx].size = 0.04f + 0.35f * Mathf.Pow(timeLived, 1.5f);

                        Color32 col = m_Particles[particleIdx].startColor;

                        // Alpha in byte units falls from 60 at birth to 0 at death: at lifeRatio
                        // 0.4 it is 60 * 0.6^1.5, about 27.9, stored as 27.
                        float alpha = 60 * Mathf.Pow(1.0f - lifeRatio, 1.5f);
                        col.a = (byte)alpha;
                        m_Particles[particleIdx].color = col;

                        Vector3 particlePosition = m_Particles[particleIdx].position;
                        Vector3 particlePositionRelChase = particlePosition - chasePosition;
                        // Only the length of this vector is used below, and a rotation does not
                        // change length.
                        Vector3 localPosition = invOrientation * particlePositionRelChase;

                        // The deflection triples the x and z parts of the direction and turns y
                        // into -0.2 of itself, then renormalizes and keeps the old speed: straight
                        // down becomes straight up, and (0.707, -0.707, 0) becomes about (0.998,
                        // 0.066, 0).
                        if (m_CollisionPlane.GetDistanceToPoint(particlePosition) <= 0.01f)
                        {
                            Vector3 particleVelocity = m_Particles[particleIdx].velocity;
                            float mag = particleVelocity.magnitude;
                            Vector3 normal = m_Particles[particleIdx].velocity.normalized;
                            normal.x *= 3.0f;
                            normal.z *= 3.0f;
                            normal.y *= -0.2f;
                            normal = normal.normalized;
                            m_Particles[particleIdx].velocity = normal * mag;
                        }

                        float distFromPos = localPosition.magnitude;
                        // Within 0.6 of the chase origin the rotated inflow is added in proportion
                        // to lifeRatio, so older particles are pushed harder.
                        if (Mathf.Abs(distFromPos) < 0.6f)
                        {
                            inFlowLocal = chaseOrientation * m_InFlow;
                            m_Particles[particleIdx].velocity += inFlowLocal * lifeRatio;
                        }
                        else if (Mathf.Abs(distFromPos) < 1.5f)
                        {
                            Vector3 reverseInFlow = -m_InFlow * 0.15f;
                            // Between 0.6 and 1.5 the reversed inflow is 15% of m_InFlow divided
                            // by twice the distance: at distance 1 that is 0.075 of m_InFlow.
                            inFlowLocal = chaseOrientation * reverseInFlow / (Mathf.Abs(distFromPos) * 2.0f);
                            float thisMag = m_Particles[particleIdx].velocity.magnitude;
                            Vector3 thisNormal = m_Particles[particleIdx].velocity.normalized;
                            thisNormal += (inFlowLocal * (lifeRatio));
                            thisNormal += (m_WindDirection * 0.25f);
                            // The offsets are added to the unit direction, wind in world space, so
                            // the new speed is the old one times the length of the sum, not
                            // exactly the old speed.
                            m_Particles[particleIdx].velocity = thisNormal * thisMag;
                        }

                        particleIdx++;
                    }
                }   // If Heli
                else // Drone
                {
                    // The non-helicopter pass grows particles faster, 0.65 instead of 0.35, and
                    // has no plane deflection or inflow.
                    while (particleIdx < numParticlesAlive)
                    {
                        if (count++ > m_MaxParticlesToUpdate)
                        {
                            break;
                        }
                        float timeLived = m_Particles[particleIdx].startLifetime - m_Particles[particleIdx].remainingLifetime;

                        float lifeRatio = timeLived / m_Particles[particleIdx].startLifetime;
                        m_Particles[particleIdx].size = 0.04f + 0.65f * Mathf.Pow(timeLived, 1.5f);

                        Color32 col = m_Particles[particleIdx].startColor;

                        float alpha = 60 * Mathf.Pow(1.0f - lifeRatio, 1.5f);
                        col.a = (byte)alpha;
                        m_Particles[particleIdx].color = col;
                        particleIdx++;
                    }
                }
                // All live particles are written back; those outside this step's slice keep the
                // values just read.
                m_ParticleSystem.SetParticles(m_Particles, numParticlesAlive);
            }
        }
    }
}
