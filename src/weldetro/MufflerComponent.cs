/*
 * Drives a model's exhaust smoke. A smoke prefab is created under the model and placed at an exit
 * child found by name. Particles are then emitted and reshaped, with count, size, colour, lifetime
 * and drift following engine rpm, airflow and render quality. OnFixedUpdate runs at most fifteen
 * times a second: it re-casts the ground plane, re-places the smoke object, reads engine and
 * muffler data on the local copy and pushes rate and lifetime into the particle system. OnUpdate
 * emits and reshapes particles only in flight. throttlePos, inFlow and windDirection are the
 * shared state: the owning copy computes them and sends them through SerializeView and
 * WriteNetworkData, and remote copies take them from the matching readers.
 */
namespace weldetro
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using static UnityEngine.Object;
	[Serializable]
	public class MufflerComponent : ModelComponent
	{
		/// <summary>
		/// Cap on how many live particles one UpdateParticles pass reshapes; UpdateProperties
		/// resets it per render quality. The check uses a post-increment, so one more than this is
		/// processed: 60 allows 61.
		/// </summary>
		[SerializeField]
		int m_MaxParticlesToUpdate = 60;

		/// <summary>
		/// Upper clamp on the base per-frame emit count and, separately, on the extra count added
		/// for fast movement.
		/// </summary>
		[SerializeField]
		int m_MaxParticlesToEmit = 10;

		/// <summary>
		/// Speed of the smoke object in units per second, recomputed every UpdateParticles from
		/// that frame's displacement; above 1 it enlarges newly emitted particles.
		/// </summary>
		[SerializeField]
		float velocity = 1.0f;

		/// <summary>
		/// Particles per second derived from rpm in UpdateProperties; it sets both the system's own
		/// emissionRate and the number of particles emitted by hand each frame.
		/// </summary>
		[SerializeField]
		float m_EmisionRate = 5.0f;

		/// <summary>
		/// Base lifetime derived from rpm; every hand-emitted particle gets 0.5 to 1.5 times this
		/// value.
		/// </summary>
		[SerializeField]
		float m_TimeToLiveValue = 5.0f;

		[SerializeField]
		float m_SmokeMultiplier = 1.0f;

		[SerializeField]
		Vector3 m_SmokePosition = Vector3.zero;

		[SerializeField]
		Quaternion m_SmokeOrientation = Quaternion.identity;

		/// <summary>
		/// Smoke object position from the previous UpdateParticles call; new particles are spread
		/// along the segment between it and the current position.
		/// </summary>
		[SerializeField]
		Vector3 m_PrevSmokePosition = Vector3.zero;

		[SerializeField]
		Quaternion m_PrevSmokeOrientation = Quaternion.identity;

		[SerializeField]
		Vector3 m_InFlow = Vector3.zero;

		[SerializeField]
		Vector3 m_WindDirection = Vector3.zero;

		/// <summary>
		/// Ground plane under the model, refreshed by a downward raycast; on helicopters, particles
		/// at or below it (distance ≤ 0.01) are turned sideways.
		/// </summary>
		[SerializeField]
		Plane m_CollisionPlane = new Plane();

		public GameObject[] m_ColouredSmokePrefabs;

		public string[] m_DefaultPrefabNames;

		public string m_DefaultPrefabName = "prefabs/Smoke/MufflerSmoke";

		public Color m_SmokeColour = Color.white;

		public Color m_SmokeAmbient = Color.grey;

		public GameObject m_MufflerObject;

		public GameObject m_ExitObject;

		public GameObject m_ExitOverrideObject;

		public GameObject m_SmokeObject;

		public ParticleSystem m_ParticleSystem;

		public ParticleSystem.Particle[] m_Particles;

		public int m_EngineNameHash;

		public int m_EngineNameChoice;

		public int m_MufflerNameHash;

		public int m_MufflerNameChoice;

		/// <summary>
		/// Round-robin cursor into the particle buffer, kept across calls so that under the
		/// per-call cap every live particle is reached over several frames; it resets to 0 once it
		/// reaches the live count.
		/// </summary>
		[SerializeField]
		int particleIdx;

		/// <summary>
		/// Hand-emit count for the current frame, rebuilt at the start of every UpdateParticles.
		/// </summary>
		[SerializeField]
		int numParticlesToEmit;
		[SerializeField]
		float m_ThrottlePos;

		/// <summary>
		/// Exit child names tried in this order; the first one found is cached in m_ExitObject.
		/// </summary>
		public string[] m_ObjectNames = new string[] {
		"MufflerExit",
		"Exit",
		"exit",
		"ExitPoint",
		"exitpoint",
		"Exhaust",
		"Muffler",
		"muffler",
		"Muffler_001",
		"muffler_001"
	};
		public string[] m_EngineNames = new string[] {
		"Engine",
		"engine"

	};

		public string m_EngineName = "Engine";

		public string[] m_MufflerNames = new string[] {
		"Muffler",
		"muffler",
		"Muffler.001",
		"Exhaust",
		"exhaust",
		"Exhaust.001",


	};

		public string m_MufflerName = "Muffler";

		[SerializeField]
		bool m_UseExitOverride;

		/// <summary>
		/// Time.time after which OnFixedUpdate may run its body again.
		/// </summary>
		[SerializeField]
		float m_NextUpdateTime;

		public GameObject mufflerObject
		{
			get { return m_MufflerObject; }
			set { m_MufflerObject = value; }
		}

		public Vector3 inFlow
		{
			get { return m_InFlow; }
			set { m_InFlow = value; }
		}

		public Vector3 windDirection
		{
			get { return m_WindDirection; }
			set { m_WindDirection = value; }
		}

		public float throttlePos
		{
			get { return m_ThrottlePos; }
			set { m_ThrottlePos = value; }
		}
		public float smokeMultiplier
		{
			get { return m_SmokeMultiplier; }
			set { m_SmokeMultiplier = value; }
		}

		public string mufflerName
		{
			get { return m_MufflerName; }
			// Rehashes on every assignment so mufflerNameHash stays matched to the name.
			set
			{
				m_MufflerName = value;
				m_MufflerNameHash = Util.hashInt(m_MufflerName);
			}
		}

		public int mufflerNameHash
		{
			get { return m_MufflerNameHash; }
			set { m_MufflerNameHash = value; }
		}

		public string engineName
		{
			get { return m_EngineName; }
			set
			{
				m_EngineName = value;
				engineNameHash = Util.hashInt(m_EngineName);
			}
		}

		public int engineNameHash
		{
			get { return m_EngineNameHash; }
			set { m_EngineNameHash = value; }
		}

		public bool useExitOverride
		{
			get { return m_UseExitOverride; }
			set { m_UseExitOverride = value; }
		}

		/// <summary>
		/// Both sides must use the same field order (throttle, inflow, wind), because the stream
		/// carries no labels. The reader starts each local at zero and replaces it with the
		/// streamed value.
		/// </summary>
		public override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.isWriting)
			{
				float localThrottlePos = throttlePos;
				stream.Serialize(ref localThrottlePos);
				Vector3 localInFlow = inFlow;
				stream.Serialize(ref localInFlow);
				Vector3 localWindDirection = windDirection;
				stream.Serialize(ref localWindDirection);
			}
			else
			{
				float localThrottlePos = 0.0f;
				stream.Serialize(ref localThrottlePos);
				throttlePos = localThrottlePos;
				Vector3 localInFlow = Vector3.zero;
				stream.Serialize(ref localInFlow);
				inFlow = localInFlow;
				Vector3 localWindDirection = Vector3.zero;
				stream.Serialize(ref localWindDirection);
				windDirection = localWindDirection;
			}
		}

		/// <summary>
		/// Appends one entry for this muffler to the shared list. Position and rotation are filled
		/// only when a smoke object exists; otherwise they keep the entry's defaults.
		/// </summary>
		public override void WriteNetworkData(json.model_network_data data)
		{
			json.muffler_network_data networkData = new json.muffler_network_data();
			networkData.hashName = this.hashName;
			networkData.throttlePos = this.throttlePos;
			networkData.inFlow = this.inFlow;
			networkData.windDirection = this.windDirection;
			if (m_SmokeObject)
			{
				networkData.position = m_SmokeObject.transform.position;
				networkData.rotation = m_SmokeObject.transform.rotation;
			}
			data.mufflers.Add(networkData);


		}

		/// <summary>
		/// Applies only entries whose hashName matches this muffler, and only on copies whose view
		/// is not owned locally, so the owner never reads back its own data. If several entries
		/// match, the last one wins.
		/// </summary>
		public override void ReadNetworkData(json.model_network_data data)
		{
			foreach (var networkData in data.mufflers)
			{
				var pv = owner.modelController.photonView;
				if (!pv.isMine && networkData.hashName == this.hashName)
				{
					this.throttlePos = networkData.throttlePos;
					this.inFlow = networkData.inFlow;
					this.windDirection = networkData.windDirection;
					if (m_SmokeObject)
					{
						m_SmokeObject.transform.position = networkData.position;
						m_SmokeObject.transform.rotation = networkData.rotation;
					}
				}

			}
		}

		/// <summary>
		/// Rebinds and reparents the current smoke object, then moves it to the exit point.
		/// </summary>
		public override void OnReset()
		{
			SetupSmokeObject();

			UpdateParticleObjectPosition();
		}

		/// <summary>
		/// Looks up the ParticleSystem only when none is cached. It then reparents the object under
		/// the owner with world pose kept (true), so later placement is in world space.
		/// </summary>
		void SetupSmokeObject()
        {
			if (m_SmokeObject != null)
			{
				if (m_ParticleSystem == null)
				{

					m_ParticleSystem = m_SmokeObject.GetComponent<ParticleSystem>();

				}
				m_SmokeObject.transform.SetParent(m_Owner.gameObject.transform, true);

			}
		}

		/// <summary>
		/// Order matters. Hashes come from names first, and UpdateComponentReferences may then
		/// replace them with the model's first Engine and Muffler components. Any existing smoke
		/// object is destroyed and its references cleared before a fresh prefab is created, so the
		/// second SetupSmokeObject binds the new ParticleSystem.
		/// </summary>
		public override void Init()
		{

			try
			{
				mufflerNameHash = Util.hashInt(mufflerName);
				engineNameHash = Util.hashInt(engineName);

				SetupSmokeObject();

				UpdateComponentReferences();

				if (m_SmokeObject)
				{
					Destroy(m_SmokeObject);
					m_SmokeObject = null;
					m_ParticleSystem = null;
				}

				InstantiateSmokeObject();

				SetupSmokeObject();

				UpdateParticleObjectPosition();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Works from rpm = throttlePos × smokeMultiplier. Helicopters and planes get the base
		/// formula, and other model types keep their earlier values. When an ApplicationManager
		/// exists, the quality switch then overwrites the values for any model type. Example on
		/// medium with rpm 3000: lifetime 3000 × 0.0001 × 0.35 = 0.105 and rate 3000 × 0.01666 ×
		/// 0.5 ≈ 24.99.
		/// </summary>
		public void UpdateProperties()
		{

			Model model = owner;
			if (model == null) { return; }

			Model.ModelType modelType = model.GetModelType();

			switch (modelType)
			{
				case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
					{
						float rpm = throttlePos * smokeMultiplier;

						m_TimeToLiveValue = rpm * 0.0001f;

						m_EmisionRate = rpm * 0.01666f;
					}
					break;
				case Model.ModelType.E_MODEL_TYPE_PLANE:
					{

						float rpm = throttlePos * smokeMultiplier;

						m_TimeToLiveValue = rpm * 0.0001f;

						m_EmisionRate = rpm * 0.01666f;
					}
					break;
			}

			ApplicationManager applicationManager = ApplicationManager.instance;

			if (applicationManager != null)
			{

				WeldetroTypes.ERenderQuality renderQuality = applicationManager.renderQuality;







				switch (renderQuality)
				{
					// Rate and lifetime become zero, but UpdateParticles still emits at least one
					// particle per frame, with zero lifetime. A cap of 0 still reshapes one
					// particle per call because of the post-increment check.
					case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
						{
							float rpm = throttlePos * smokeMultiplier;

							m_TimeToLiveValue = 0.0f;

							m_EmisionRate = 0.0f;

							m_MaxParticlesToUpdate = 0;
							m_MaxParticlesToEmit = 10;

						}
						break;
					case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
						{
							float rpm = throttlePos * smokeMultiplier;

							m_TimeToLiveValue = rpm * 0.0001f * 0.25f;

							m_EmisionRate = rpm * 0.01666f * 0.2f;

							m_MaxParticlesToUpdate = 20;
							m_MaxParticlesToEmit = 10;
						}
						break;
					case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
						{
							float rpm = throttlePos * smokeMultiplier;

							m_TimeToLiveValue = rpm * 0.0001f * 0.35f;

							m_EmisionRate = rpm * 0.01666f * 0.5f;

							m_MaxParticlesToUpdate = 60;
							m_MaxParticlesToEmit = 10;
						}
						break;
					case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
						{
							float rpm = throttlePos * smokeMultiplier;

							m_TimeToLiveValue = rpm * 0.0001f * 0.75f;

							m_EmisionRate = rpm * 0.01666f * 0.5f;

							m_MaxParticlesToUpdate = 100;
							m_MaxParticlesToEmit = 100;
						}
						break;
					case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
						{
							float rpm = throttlePos * smokeMultiplier;

							m_TimeToLiveValue = rpm * 0.0001f * 0.75f;

							m_EmisionRate = rpm * 0.01666f * 0.5f;

							m_MaxParticlesToUpdate = 100;
							m_MaxParticlesToEmit = 100;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Copies the hashName of the first Engine-class and the first Muffler-class component data
		/// of the model. When a class has no entries, the earlier hash stays, and nothing changes
		/// without a modelController.
		/// </summary>
		void UpdateComponentReferences()
		{


			Model model = owner;

			if (model)
			{



				ModelController mc = model.modelController;

				if (mc)
				{
					var egcs = model.GetComponentDataByClass(Util.hashInt("Engine"));

					foreach (var comp in egcs)
					{
						m_EngineNameHash = comp.hashName;
						break;
					}

					var mccs = model.GetComponentDataByClass(Util.hashInt("Muffler"));

					foreach (var comp in mccs)
					{
						m_MufflerNameHash = comp.hashName;
						break;
					}

				}
			}

		}

		/// <summary>
		/// Runs each flight frame: emits particles along the path the smoke object moved since the
		/// last call, then reshapes up to the cap of live particles and writes them back.
		/// </summary>
		void UpdateParticles()
		{

			if (m_ParticleSystem != null)
			{




				// The previous pose must be saved before the current one is read, or the
				// displacement and the emit segment would be zero.
				m_PrevSmokePosition = m_SmokePosition;

				m_PrevSmokeOrientation = m_SmokeOrientation;

				Vector3 modelPosition = Vector3.zero;
				Quaternion modelOrientation = Quaternion.identity;

				if((owner != null) && (owner.modelController != null))
                {

					modelPosition = owner.modelController.gameObject.transform.position;

					modelOrientation = owner.modelController.gameObject.transform.rotation;
                }

				m_SmokePosition = m_SmokeObject.transform.position;

				m_SmokeOrientation = m_SmokeObject.transform.rotation;

				Vector3 delta = m_SmokePosition - m_PrevSmokePosition;

				Vector3 windDir = delta.normalized;

				float d = delta.magnitude;

				// Example: moving 0.05 units with smoothDeltaTime 0.02 gives velocity 2.5.
				velocity = d * (1.0f / Time.smoothDeltaTime);

				Quaternion inverseModelOrientation = Quaternion.Inverse(modelOrientation);

                float distance = Vector3.Distance(m_PrevSmokePosition, m_SmokePosition);

                // Example: rate 5 at smoothDeltaTime 0.02 gives (int)0.3 = 0, which the clamp
                // raises to 1, so at least one particle is emitted every frame.
                numParticlesToEmit = (int)(m_EmisionRate * 3.0f * Time.smoothDeltaTime);

				numParticlesToEmit = Mathf.Clamp(numParticlesToEmit, 1, m_MaxParticlesToEmit);

				// Fast movement adds one extra particle per 0.1 units travelled, so the trail
				// stays unbroken. For example, 0.25 units adds 2; the extra count is limited to
				// m_MaxParticlesToEmit, so a jump from a stale position adds no burst.
				if (distance > 0.01f)
				{
					numParticlesToEmit += Mathf.Min((int)(distance * 10.0f), m_MaxParticlesToEmit);
				}

				// Each particle gets a direction close to the smoke object's forward axis,
				// jittered by ±0.1 on every axis, so the plume spreads slightly.
				for (int i = 0; i < numParticlesToEmit; i++)
				{

					float r = 0.1f;

					Vector3 tinyWindDir = Vector3.zero;

					tinyWindDir.x = UnityEngine.Random.Range(-r,r);

					tinyWindDir.y = UnityEngine.Random.Range(-r,r);

					tinyWindDir.z = 1.0f + UnityEngine.Random.Range(-r,r);

					Vector3 tWindDirection = m_SmokeObject.transform.rotation * tinyWindDir;

					// Spreads emits evenly: with 3 particles idx is 0, 0.5 and 1, from the current
					// position back to the previous one; a single particle sits at the current
					// position.
					float idx = (numParticlesToEmit > 1) ? (float)i / (numParticlesToEmit - 1) : 0.0f;

					Vector3 newPosition = Vector3.Lerp(m_SmokePosition, m_PrevSmokePosition, idx);

					Vector3 startVelocity = tWindDirection * UnityEngine.Random.Range(0.5f, 1.0f);

					float startSize = (UnityEngine.Random.Range(0.0f, 1.0f) * 0.05f) + 0.02f;

					// Example: velocity 50 adds 0.05 to a base size of 0.02 to 0.07.
					if (velocity > 1.0f)
					{
						startSize += velocity * 0.001f;
					}

					float startLifetime = m_TimeToLiveValue * UnityEngine.Random.Range(0.5f, 1.5f);

					// Two shades just below and above the tinted start colour; a random blend
					// between them gives slight variation, and converting to Color32 limits each
					// channel to the byte range.
					Color32 bc = m_ParticleSystem.startColor * m_SmokeColour * 0.995f;

					Color32 mc = m_ParticleSystem.startColor * m_SmokeColour * 1.05f;

					Color c = Color.Lerp(bc, mc, UnityEngine.Random.Range(0.0f, 1.0f));

					ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

					emitParams.applyShapeToPosition = false;

					emitParams.position = newPosition;

					emitParams.velocity = startVelocity;

					emitParams.startSize = startSize;

					emitParams.startLifetime = startLifetime;

					// Alpha is set after the blend, so new particles always start at 0.1 to 0.2
					// opacity.
					c.a = UnityEngine.Random.Range(0.1f, 0.2f);

					emitParams.startColor = c;

					emitParams.rotation = UnityEngine.Random.Range(-180.0f, 180.0f);

					m_ParticleSystem.Emit(emitParams, 1);

				}
				Vector3 localWindDirection = Vector3.zero;

				// The buffer is reallocated only when the system's maximum changes, so
				// GetParticles can fill every live particle.
				if(m_Particles == null || m_Particles.Length != m_ParticleSystem.maxParticles)
                {
					m_Particles = new ParticleSystem.Particle[m_ParticleSystem.maxParticles];
                }

				int particleCount = m_ParticleSystem.GetParticles(m_Particles);

				// Keeps the round-robin cursor valid after particles expire and the live count
				// shrinks.
				if (particleIdx >= particleCount)
				{
					particleIdx = 0;
				}

				int numOfParticlesUsedForUdpate = 0;

				// Only helicopters get wind, ground deflection and inflow; other types only grow
				// and fade.
				bool useWind = (m_Owner.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER);

				if (useWind)
				{
					while (particleIdx < particleCount)
					{
						if ((numOfParticlesUsedForUdpate++) > m_MaxParticlesToUpdate)
						{
							break;
						}

						var particle = m_Particles[particleIdx];

						// blendFactor is the particle's age as a fraction of its lifetime, 0 at
						// birth and 1 at expiry.
						var elapsed = m_Particles[particleIdx].startLifetime - m_Particles[particleIdx].remainingLifetime;

						var blendFactor = elapsed / m_Particles[particleIdx].startLifetime;

						// Example: at 1 s elapsed the size is startSize + 0.06.
						var newSize = particle.startSize + 0.06f * Mathf.Pow(elapsed, 1.3f);
						m_Particles[particleIdx].size = newSize;


						var newColor = m_Particles[particleIdx].startColor;

						// Fades from alpha 60 at birth to 0 at expiry; at half life 60 × 0.5^1.5 ≈
						// 21.
						newColor.a = (byte)(60 * Mathf.Pow((1.0f - blendFactor), 1.5f));

						m_Particles[particleIdx].color = newColor;

						Vector3 particlePosition = m_Particles[particleIdx].position;

						Vector3 particleDelta = particlePosition - modelPosition;

						// Rotating a vector keeps its length, so the 0.6 and 1.5 tests below are
						// plain distances from the model origin.
						Vector3 localParticleDelta = inverseModelOrientation * particleDelta;

						float collisionDistance = m_CollisionPlane.GetDistanceToPoint(particlePosition);

						// Keeps the particle's speed but swaps its direction for one pushed out
						// horizontally (×~3) with vertical motion reversed and damped (×~-0.2), so
						// smoke spreads along the ground.
						if (collisionDistance <= 0.01f)
						{
							Vector3 vel = m_Particles[particleIdx].velocity;
							float magnitude = vel.magnitude;
							Vector3 normal = m_Particles[particleIdx].velocity.normalized;
							float s = 0.3f;
							normal.x *= 3.0f + UnityEngine.Random.Range(-s, s);
							normal.z *= 3.0f + UnityEngine.Random.Range(-s, s);

							normal.y *= -0.2f + UnityEngine.Random.Range(-s, s);
							normal = normal.normalized;

							m_Particles[particleIdx].velocity = normal * magnitude;
						}

						var localDelta = localParticleDelta.magnitude;

						if (UnityEngine.Mathf.Abs(localDelta) < 0.6f)
                        {
							///Inside Model

							var magnitude = m_Particles[particleIdx].velocity.magnitude;

							var normal = m_Particles[particleIdx].velocity.normalized;



							// Adds the model's inflow, rotated into world space and weighted by
							// age, so older particles follow the flow more. The sum is not
							// renormalised, so speed can change.
							localWindDirection = modelOrientation * m_InFlow;
							normal += localWindDirection * blendFactor;
							m_Particles[particleIdx].velocity = normal * magnitude;
						}
						else if (UnityEngine.Mathf.Abs(localDelta) < 1.5f)
						{
							///Outside Model

							var magnitude = m_Particles[particleIdx].velocity.magnitude;

							var normal = m_Particles[particleIdx].velocity.normalized;


							// Reversed inflow falls off with distance: at 1.0 units it adds
							// -inFlow × 0.075, and at 0.6 units it adds -inFlow × 0.125. Beyond
							// 1.5 units no airflow is applied.
							Vector3 lWinddir = (-m_InFlow) * 0.15f;

							localWindDirection = modelOrientation * lWinddir / (Mathf.Abs(localDelta) * 2);

							normal += localWindDirection * blendFactor;

							// Ambient wind is added at a quarter weight on top of the inflow term.
							normal += m_WindDirection* 0.25f;

							m_Particles[particleIdx].velocity = normal * magnitude;
						}

						particleIdx++;
					}
				}
                else
                {
					while (particleIdx < particleCount)
                    {
                        if ((numOfParticlesUsedForUdpate++) > m_MaxParticlesToUpdate)
                        {
                            break;
                        }

                        var elapsed = m_Particles[particleIdx].startLifetime - m_Particles[particleIdx].remainingLifetime;

                        var blendFactor = elapsed / m_Particles[particleIdx].startLifetime;

                        // Size follows age alone: at 1 s elapsed it is 0.04 + 0.65 = 0.69.
                        var newSize = 0.04f + 0.65f * (Mathf.Pow(elapsed, 1.5f));

                        m_Particles[particleIdx].size = newSize;


                        var newColor = m_Particles[particleIdx].startColor;

                        newColor.a = (byte)(60 * Mathf.Pow((1.0f - blendFactor), 1.5f));

                        m_Particles[particleIdx].color = newColor;

                        particleIdx++;

                    }
                }

				// Writes the whole buffer back, so particles beyond this pass's cap keep their
				// earlier values.
				m_ParticleSystem.SetParticles(m_Particles, particleCount);

			}
		}

		/// <summary>
		/// Only flight and workbench states act; other states leave the system as it is.
		/// owner.modelController is read without a null check.
		/// </summary>
		public override void OnUpdate()
		{


			ModelController mc = owner.modelController;

			Model.ModelStates modelState = mc.modelState;

			switch (modelState)
			{
				case Model.ModelStates.MODEL_STATE_FLIGHT:
					{
						UpdateParticles();

					}
					break;

				case Model.ModelStates.MODEL_STATE_WORKBENCH:
					{
						if (m_ParticleSystem && (!m_ParticleSystem.isStopped))
						{
							m_ParticleSystem.Stop();
						}

					}
					break;

			}

		}

		/// <summary>
		/// Runs its body at most once every 1/15 s and skips the rest of the physics ticks.
		/// </summary>
		public override void OnFixedUpdate()
		{

			if (m_NextUpdateTime < Time.time)
			{
				RaycastHit hit;
				hit = new RaycastHit();


				float distance = 30.0f;

				Vector3 direction = Vector3.down;

				Debug.DrawRay(owner.transform.position, direction * distance, Color.green);

				// The plane is replaced only when the cast hits, so it keeps its last value over
				// empty space.
				if (Physics.Raycast(owner.transform.position, direction, out hit))
				{
					m_CollisionPlane.SetNormalAndPosition(hit.normal, hit.point);
				}



				ApplicationManager applicationManager = ApplicationManager.instance;

				if (applicationManager)
				{
					var applicationState = applicationManager.applicationState;

					switch (applicationState)
					{
						case WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH:
							{
								UpdateParticleObjectPosition();
							}
							break;
					}
				}

				ModelController mc = owner.modelController;

				UpdateParticleObjectPosition();

				if (m_ParticleSystem)
				{
					if (applicationManager)
					{



						// Only the local copy reads simulation data; network avatars keep the
						// values received over the network.
						if (!owner.isNetworkAvatar)
						{

							// Cars and debug components skip the engine and muffler reads and keep
							// their current throttle and flow.
							if (owner.modelType != Model.ModelType.E_MODEL_TYPE_CAR)
							{
								if (!debugComponent)
								{
									WeldetroComponentData cdEngine = new WeldetroComponentData();

									owner.UpdateComponentData(engineNameHash, ref cdEngine);

									// throttlePos receives the engine rpm here, and
									// UpdateProperties scales it by 0.0001 and 0.01666.
									throttlePos = cdEngine.rpm;

									WeldetroComponentData cdMuffler = new WeldetroComponentData();

									owner.UpdateComponentData(mufflerNameHash, ref cdMuffler);

									// The z component is negated on both vectors, so (1, 0, 2)
									// becomes (1, 0, -2).
									m_InFlow = new Vector3(cdMuffler.vec1.x, cdMuffler.vec1.y, -cdMuffler.vec1.z);

									m_WindDirection = new Vector3(cdMuffler.vec2.x, cdMuffler.vec2.y, -cdMuffler.vec2.z);
                                }
                            }

                            m_ParticleSystem.emissionRate = m_EmisionRate;

							m_ParticleSystem.startLifetime = m_TimeToLiveValue;
						}

						// Runs for local and remote copies alike, so the rpm-derived values and
						// quality caps are current before they reach the system.
						UpdateProperties();

						m_ParticleSystem.emissionRate = m_EmisionRate;

						m_ParticleSystem.startLifetime = m_TimeToLiveValue;

					}
					else
					{

						// Without an ApplicationManager the last computed values are used at a
						// quarter, so a rate of 20 becomes 5.
						m_ParticleSystem.emissionRate = m_EmisionRate * 0.25f;

						m_ParticleSystem.startLifetime = m_TimeToLiveValue * 0.25f;
					}
				}

				m_NextUpdateTime = Time.time + (1.0f / 15.0f);

			}

		}

		/// <summary>
		/// The name comes from gameObjectName and is hashed for network matching. Assigning
		/// engineName rehashes it through its setter before the general Setup runs.
		/// </summary>
		public override void Setup(Properties properties)
		{

			try
			{
				SetupDataFromProperties(properties);

				name = this.gameObjectName;

				hashName = Util.hashInt(name);

				engineName = properties.GetPropertyValue("EngineName");

				Setup();

			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}

		}

		/// <summary>
		/// If the load or the instantiation fails, m_SmokeObject keeps its prior value. A new
		/// instance is parented without keeping its world pose, and its local pose is zeroed, so it
		/// sits at the owner's origin until it is placed.
		/// </summary>
		void InstantiateSmokeObject()
		{
			try
			{
				GameObject go = Resources.Load<GameObject>(m_DefaultPrefabName);

				if (go)
				{
					GameObject instance = GameObject.Instantiate(go, owner.transform, false);

					if (instance)
					{
						m_SmokeObject = instance;
					}
				}

				if (m_SmokeObject)
				{
					m_SmokeObject.transform.localPosition = Vector3.zero;

					m_SmokeObject.transform.localRotation = Quaternion.identity;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Resets hashes and the exit-override flag, drops the old smoke references, finds the
		/// muffler object, removes particle systems already in the model and creates a fresh smoke
		/// prefab. m_ParticleSystem stays null until Init or OnReset binds it.
		/// </summary>
		public override void Setup()
		{
			try
			{
				base.Setup();

				mufflerNameHash = Util.hashInt(mufflerName);
				engineNameHash = Util.hashInt(engineName);

				useExitOverride = owner.useMufflerExitOverride;



				if (m_SmokeObject)
				{
					m_SmokeObject = null;
				}

				if (m_ParticleSystem)
				{
					m_ParticleSystem = null;
				}

				if (m_SmokeObject == null)
				{
					Model model = owner;

					if (model != null)
					{
						//Search for smoke Points
						string kStr = "MufflerExitOverride";

						GameObject overrideObject = Util.FindChildByName(model.gameObject, kStr);

						if (overrideObject)
						{
							m_ExitOverrideObject = overrideObject;
						}

						// Lookup falls back in order: the exact name, the name with dots turned
						// into underscores ("Muffler.001" becomes "Muffler_001"), and then
						// gameObjectName.
						m_MufflerObject = Util.FindChildByName(model.gameObject, name);

						if (m_MufflerObject == null)
						{
							string kStr2 = name.Replace(".", "_");
							m_MufflerObject = Util.FindChildByName(model.gameObject, kStr2);
						}

						if (m_MufflerObject == null)
						{
							m_MufflerObject = Util.FindChildByName(model.gameObject, gameObjectName);

						}



						if (m_MufflerObject)
						{
							// Ensures the muffler object carries a Selectable that points at this
							// component's reference but starts disabled.
							Selectable selectable = m_MufflerObject.GetComponent<Selectable>();

							if (selectable == null)
							{
								selectable = m_MufflerObject.AddComponent<Selectable>();

							}

							if (selectable)
							{
								selectable.objectReference = reference;
								selectable.enabled = false;
							}
						}

						// Every returned child that carries a ParticleSystem is destroyed, which
						// clears existing smoke before the new prefab is added.
						List<GameObject> transforms = Util.GetChildren(model.gameObject);

						foreach (var trans in transforms)
						{
							var xpss = trans.GetComponents<ParticleSystem>();

							foreach (var xps in xpss)
							{
								Destroy(xps.gameObject);
							}

						}



						InstantiateSmokeObject();
					}
				}
			}
			catch (Exception e)
			{
				// Only the stack trace is logged, not the exception message.
				Debug.LogError(e.StackTrace);
			}
		}

		public override void OnComponentChangeStart(json.component_data componentData)
		{

		}

		/// <summary>
		/// Places the smoke object at the exit point on the owning copy only; remote copies get
		/// their pose from ReadNetworkData.
		/// </summary>
		void UpdateParticleObjectPosition()
		{
			if(owner)
            {
				var pv = owner.modelController.photonView;
				if (pv && (pv.isMine == false))
                {
					return;
				}

            }

			// The first call, and any call after OnComponentChange, searches for an exit by name;
			// later calls reuse the cached object.
			if (m_ExitObject == null)
			{
                if (m_SmokeObject)
				{


					// The override path does not set m_ExitObject, so it searches for
					// "MufflerExitOverride" on every call while the override is on.
					if (useExitOverride)
					{

						Model model = owner;

						if (model != null)
						{
							string name = "MufflerExitOverride";

							GameObject go = Util.FindChildByName(model.gameObject, name);

							if (go)
							{

								m_ExitOverrideObject = go;

								m_SmokeObject.transform.position = go.transform.position;

								m_SmokeObject.transform.rotation = go.transform.rotation;
							}

						}
					}
					else
				

					{
						Model model = owner;

						if (model != null)
						{
							//Search for smoke Points
							var ObjectNames = this.m_ObjectNames;

							// The first name in m_ObjectNames that exists wins and is cached.
							for (int i = 0; i < ObjectNames.Length; i++)
							{
								string name = ObjectNames[i];

								GameObject go = Util.FindChildByName(model.gameObject, name);

								if (go)
								{

									m_ExitObject = go;

									m_SmokeObject.transform.position = go.transform.position;

									m_SmokeObject.transform.rotation = go.transform.rotation;

									break;
								}
							}

						}
					}

				}

			}
			else
			{

				// Even with an exit cached, the override flag decides which object the smoke
				// follows.
				if (useExitOverride)
				{
					if (m_SmokeObject && m_ExitOverrideObject)
					{
						m_SmokeObject.transform.position = m_ExitOverrideObject.transform.position;

						m_SmokeObject.transform.rotation = m_ExitOverrideObject.transform.rotation;


					}

				}
                else
                {
					if (m_SmokeObject && m_ExitObject)
					{
						m_SmokeObject.transform.position = m_ExitObject.transform.position;

						m_SmokeObject.transform.rotation = m_ExitObject.transform.rotation;


					}

				}
			}
		}

		public override void OnComponentChange(json.component_data componentData)
		{
			// Clearing the cache forces UpdateParticleObjectPosition to search again, since the
			// changed component may have a different hierarchy.
			m_ExitObject = null;

			UpdateParticleObjectPosition();

			foreach (var property in componentData.properties.properties)
			{
				// Accepts four spellings of the sound property name; each match reloads the engine
				// sound events.
				if (property.name == "SoundFile" || property.name == "Sound_File" || property.name == "soundfile" || property.name == "sound_file")
				{
					SetupSoundEvent(property.value);
				}
			}

			base.OnComponentChange(componentData);
		}

		public override void OnDestroy()
		{
			Destroy(m_SmokeObject);
		}

		/// <summary>
		/// Checks colour words in order, and the first match wins, so "RedBlue" gives red. Only
		/// capitalised and lower-case forms match, so "RED" falls through to white.
		/// </summary>
		Color SelectSmokeColour(json.component_data componentData)
		{
			Color c = Color.white;

			if (componentData.particleSystemName.Contains("Red") || componentData.particleSystemName.Contains("red"))
			{
				c = new Color(0.808f, 0.001f, 0.001f);
			}
			else
			if (componentData.particleSystemName.Contains("Blue") || componentData.particleSystemName.Contains("blue"))
			{
				c = new Color(0.001f, 0.001f, 0.808f);
			}
			else
			if (componentData.particleSystemName.Contains("Green") || componentData.particleSystemName.Contains("green"))
			{
				c = new Color(0.001f, 0.808f, 0.001f);
			}
			else
			if (componentData.particleSystemName.Contains("White") || componentData.particleSystemName.Contains("white"))
			{
				c = new Color(0.999f, 0.999f, 0.999f);
			}
			else
			if (componentData.particleSystemName.Contains("Yellow") || componentData.particleSystemName.Contains("yellow"))
			{
				c = new Color(1.0f, 0.96f, 0.41f);
			}
			else
			if (componentData.particleSystemName.Contains("Orange") || componentData.particleSystemName.Contains("orange"))
			{
				c = new Color(0.95f, 0.4f, 0.13f);
			}
			else
			if (componentData.particleSystemName.Contains("Purple") || componentData.particleSystemName.Contains("purple"))
			{
				c = new Color(0.4f, 0.17f, 0.57f);
			}
			else
			if (componentData.particleSystemName.Contains("Night") || componentData.particleSystemName.Contains("night"))
			{
				c = new Color(0.01f, 0.01f, 0.01f);
			}
			else
			if (componentData.particleSystemName.Contains("Grey") || componentData.particleSystemName.Contains("grey"))
			{
				c = new Color(0.3f, 0.3f, 0.3f);
			}
			else
			if (componentData.particleSystemName.Contains("Violet") || componentData.particleSystemName.Contains("violet"))
			{
				c = new Color(0.66f, 0.39f, 0.66f);
			}
			else
			if (componentData.particleSystemName.Contains("Cyan") || componentData.particleSystemName.Contains("cyan"))
			{
				c = new Color(0.001f, 0.75f, 0.95f);
			}
			else
			if (componentData.particleSystemName.Contains("Pink") || componentData.particleSystemName.Contains("pink"))
			{
				c = new Color(0.96f, 0.6f, 0.75f);
			}
			else
			{
				c = Color.white;
			}

			return c;

		}


        /// <summary>
        /// Only the smoke tint changes; UpdateParticles multiplies it into every new particle's
        /// colour.
        /// </summary>
        public override void Reload(json.component_data componentData)
        {
			m_SmokeColour = SelectSmokeColour(componentData);
        }

        public override GameObject GetGameObject()
		{
			return m_MufflerObject;
		}

		/// <summary>
		/// Always a one-element array, whose element is null when no muffler object was found.
		/// </summary>
		public override GameObject[] GetGameObjects()
        {
			return new GameObject[] { m_MufflerObject };
        }

		/// <summary>
		/// Acts only on nitro models, and only on engines whose sound event exists and is not
		/// loaded. It stops playback, looks up the sound file in the resource map and applies the
		/// found event or the default before calling SetupData.
		/// </summary>
		void SetupSoundEvent(string soundFile)
        {

			DatabaseManager dbm = DatabaseManager.instance;

			string resEvent = "event:/Helicopter/Motors/Electric/700/Motor";

			Model model = owner;

			if (model && model.isNitro)
			{
				EngineComponent[] engines = model.engines;

				foreach (var engine in engines)
				{
					if (engine.soundEvent && (!engine.soundEvent.IsLoaded()))
					{
						if (engine.soundEvent.IsPlaying())
						{
							engine.soundEvent.Stop();
						}

						// Single quotes are doubled so the name stays inside the SQL string
						// literal, and a null name is queried as empty.
						string query = "select * from refdb.resourcemap where name = '" + (soundFile ?? string.Empty).Replace("'", "''") + "'";

						json.query queryResult = dbm.ExecuteQuery(query);

						// If several rows return a non-empty prefab, the last one is used.
						foreach (var row in queryResult.rows)
						{
							string prefab = Util.GetFieldValue(row, "prefab");

							if (!string.IsNullOrEmpty(prefab))
							{
								resEvent = prefab;
							}
						}

						engine.soundEvent.Event = resEvent;

						engine.soundEvent.SetupData();
					}
				}
			}
		}

		/// <summary>
		/// Looks up the sound file in the editor reference database for this configId, first as
		/// 'Sound_File' and then as 'sound_file'. It maps the file to an event and sets it on every
		/// engine with a sound event.
		/// </summary>
		void SetupSoundEventEditor()
		{
			EngineComponent[] engines = owner.engines;

			foreach (var engine in engines)
			{
				if (engine.soundEvent)
				{
					string soundFile = string.Empty;
					string resEvent = "event:/Helicopter/Motors/Electric/700/Motor";

					string querySound = "select * from object_attributes where name = 'Sound_File' and object_id = " + configId;

					json.query queryResultSound = PluginManager.ExecuteQueryEditorRefDB(querySound);

					foreach (var row in queryResultSound.rows)
					{
						string tempSound = Util.GetFieldValue(row, "value");

						if (!string.IsNullOrEmpty(tempSound))
						{
							soundFile = tempSound;
						}
					}

					// The lower-case attribute name is tried only when the first query yields no
					// non-empty value.
					if(string.IsNullOrEmpty(soundFile))
                    {
						querySound = "select * from object_attributes where name = 'sound_file' and object_id = " + configId;

						queryResultSound = PluginManager.ExecuteQueryEditorRefDB(querySound);

						foreach (var row in queryResultSound.rows)
						{
							string tempSound = Util.GetFieldValue(row, "value");

							if (!string.IsNullOrEmpty(tempSound))
							{
								soundFile = tempSound;
							}
						}
					}

					string query = "select * from resourcemap where name = '" + (soundFile ?? string.Empty).Replace("'", "''") + "'";

					json.query queryResult = PluginManager.ExecuteQueryEditorRefDB(query);

					foreach (var row in queryResult.rows)
					{
						string prefab = Util.GetFieldValue(row, "prefab");

						if (!string.IsNullOrEmpty(prefab))
						{
							resEvent = prefab;
						}
					}

					// Only the event name is set here; unlike SetupSoundEvent, SetupData is not
					// called.
					engine.soundEvent.Event = resEvent;
				}
			}
		}
	}
}
