using System;
using UnityEngine;

#if ODIN_INSPECTOR
#endif

namespace weldetro
{
	public class TrainingGame : MonoBehaviour
	{
		public enum ETrainingGame
		{
			Unknown,
			HoverTailIn,
			HoverInverted,
			HoverNoseIn,
			HoverSideIn,
			FollowFigureEight,
			FollowSideToSide,
			FollowForwardAndBack,
			Count
		};
		[SerializeField] private ModelSpot m_ModelSpotPrefab;
		[SerializeField] private ModelSpot m_ModelSpot;
		[SerializeField] private HoverSpot m_HoverSpotPrefab;
		[SerializeField] private HoverSpot m_HoverSpot;
		[SerializeField] protected bool m_IsStarted;
		[SerializeField] protected bool m_IsComplete;
		[SerializeField] protected ETrainingGame m_TrainingGame;
		[SerializeField] private LayerMask m_RayCollisionMask;
		[SerializeField] protected float m_TargetSize = 3f;
		[SerializeField] protected float m_DistanceFromStart = 3f;
		[SerializeField] protected float m_TravelDistance = 5f;
		[SerializeField] protected float m_HoverHeightMin = 0.1f;
		[SerializeField] protected float m_HoverHeightMax = 4f;
		[SerializeField] protected float m_FollowSpeed = 1f;
		[SerializeField] protected string m_TrainingGameName = string.Empty;
		[SerializeField] protected float m_NextCollisionTime = 0f;
		[SerializeField] private Plane m_CollisionPlane = (default);

		public float distanceFromStart
		{
			get { return m_DistanceFromStart; }
			set { m_DistanceFromStart = value; }
		}

		public float travelDistance
		{
			get { return m_TravelDistance; }
			set { m_TravelDistance = value; }
		}

		public float followSpeed
		{
			get { return m_FollowSpeed; }
			set { m_FollowSpeed = value; }
		}

		public Plane collisionPlane
		{
			get { return m_CollisionPlane; }
			set { m_CollisionPlane = value; }
		}

		public LayerMask rayCollisionMask
		{
			get { return m_RayCollisionMask; }
			set { m_RayCollisionMask = value; }
		}

		public HoverSpot hoverSpotPrefab
		{
			get { return m_HoverSpotPrefab; }
			set { m_HoverSpotPrefab = value; }
		}

		public HoverSpot hoverSpot
		{
			get { return m_HoverSpot; }
			set { m_HoverSpot = value; }
		}

		public ModelSpot modelSpotPrefab
		{
			get { return m_ModelSpotPrefab; }
			set { m_ModelSpotPrefab = value; }
		}

		public ModelSpot modelSpot
		{
			get { return m_ModelSpot; }
			set { m_ModelSpot = value; }
		}

		public bool isStarted
		{
			get
			{
				return m_IsStarted;
			}
			set
			{
				if (m_IsStarted != value)
				{
					m_IsStarted = value;

					if (m_IsStarted == true)
					{
						OnStarted();
					}
				}
			}
		}

		public bool isComplete
		{
			get
			{
				return m_IsComplete;
			}
			set
			{
				if (m_IsComplete != value)
				{
					m_IsComplete = value;

					if(m_IsComplete == true)
					{
						OnComplete();
					}
				}
			}
		}

		public ETrainingGame trainingGame
		{
			get { return m_TrainingGame; }
			set { m_TrainingGame = value; }
		}
		// Start is called before the first frame update
		public virtual void Start()
		{
			UpdateSettings();
		}

		public virtual void FixedUpdate()
		{
			if (m_NextCollisionTime < Time.time)
			{
				SetupCollisionPlane();
				SetupCollision();
				m_NextCollisionTime = Time.time + 3.0f;
			}
		}

		public virtual void Update()
		{
		}

		protected void UpdatePosition()
		{
			ApplicationManager am = ApplicationManager.instance;

			Vector3 origin = hoverSpot.gameObject.transform.position;

			float rayOffset = 1.0f;
			Ray ray = new Ray(origin + Vector3.up * rayOffset, Vector3.down);
			float rayDist = 0.0f;

			if (m_CollisionPlane.Raycast(ray, out rayDist))
			{
				float offY = 0.005f;

				Vector3 hitPosition = ray.origin + (ray.direction * (rayDist - offY));

				gameObject.transform.position = hitPosition;
			}
		}

		public virtual void OnStarted()
		{
			UIManager ui = UIManager.instance;

			ui.ShowInformation("Training started.", 5.0f);
		}

		public virtual void OnComplete()
		{
			UIManager ui = UIManager.instance;

			ui.ShowInformation("Training complete.", 5.0f);
		}

		protected float GetCenterOffset()
		{
			try
			{
				ApplicationManager am = ApplicationManager.instance;

				if (am)
				{
					ModelController mc = am.modelController;

					if (mc)
					{
						Vector3 modelPosition = mc.transform.position;
						Vector3 hoverPosition = hoverSpot.transform.position;
						float dist = (hoverPosition - modelPosition).magnitude;
						dist = 1.0f - (dist / (m_TargetSize * 0.5f));

						return Mathf.Clamp(dist, 0.0f, 1.0f);
					}
				}
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
			return 0.0f;
		}

		protected bool IsWithin()
		{
			try
			{
				if (hoverSpot)
				{
					Vector3 hoverPosition = hoverSpot.transform.position;
					Vector3 modelPosition = modelSpot.transform.position;
					float dist = (hoverPosition - modelPosition).magnitude;

					if (dist < m_TargetSize * 0.5f)
					{
						return true;
					}
				}
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
			return false;
		}

		protected bool IsHovering()
		{
			ApplicationManager am = ApplicationManager.instance;

			if (am)
			{
				ModelController mc = am.modelController;

				if (mc)
				{
					Vector3 modelPosition = mc.transform.position;
					Vector3 hoverPosition = transform.position;
					Vector3 hoverDir = hoverPosition - modelPosition;
					float fMinHeight = transform.position.y + 0.5f;
					float fMaxHeight = fMinHeight + 4.0f;

					if(hoverDir.magnitude < m_TargetSize * 0.5f)
					{
						if(modelPosition.y > fMinHeight && modelPosition.y < fMaxHeight)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		protected bool IsHovering(float fMinHeight, float fMaxHeight)
		{
			ApplicationManager am = ApplicationManager.instance;

			if (am)
			{
				ModelController mc = am.modelController;

				if (mc)
				{
					Vector3 modelPosition = mc.transform.position;
					Vector3 hoverPosition = transform.position;
					Vector3 hoverDir = hoverPosition - modelPosition;

					if (hoverDir.magnitude < m_TargetSize * 0.5f)
					{
						fMinHeight = transform.position.y + fMinHeight;
						fMaxHeight = fMinHeight + fMaxHeight;

						if (modelPosition.y > fMinHeight && modelPosition.y < fMaxHeight)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		protected void CreateHoverSpot()
		{
			GameObject go = Instantiate(hoverSpotPrefab.gameObject);

			if (go)
			{
				go.transform.SetParent(gameObject.transform, false);
				hoverSpot = go.GetComponent<HoverSpot>();
			}
		}

		protected void CreateModelSpot()
		{
			GameObject go = Instantiate(modelSpotPrefab.gameObject);

			if (go)
			{
				go.transform.SetParent(gameObject.transform, false);
				modelSpot = go.GetComponent<ModelSpot>();
			}
		}

		public virtual void SetupCollision()
		{
			try
			{
				ApplicationManager am = ApplicationManager.instance;
				Vector3 startPosition = am.modelStartPosition;
				Quaternion startRotation = am.modelStartRotation;
				Vector3 forwardPosition = startPosition + (startRotation * -Vector3.forward);
				float yOffset = 3.0f;
				forwardPosition = forwardPosition + (Vector3.up * yOffset);
				Ray ray = new Ray(forwardPosition, Vector3.down);
				RaycastHit[] hits = Physics.RaycastAll(ray);
				float distance = 1e10f;
				GameObject hitObject = null;
				foreach (RaycastHit hit in hits)
				{
					if(((1 << hit.collider.gameObject.layer) & rayCollisionMask) != 0 &&
						hit.collider.gameObject != gameObject &&
						hit.collider.gameObject != modelSpot.gameObject &&
						!hit.collider.gameObject.name.Contains("Model") &&
						!hit.collider.gameObject.name.Contains("ModelSpot") &&
						!hit.collider.gameObject.name.Contains("HoverSpot") &&
						!hit.collider.gameObject.name.Contains("Rotor") &&
						hit.distance < distance)
					{
						hitObject = hit.collider.gameObject;
						transform.position = hit.point;
						distance = hit.distance;
					}
				}
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
		}

		public virtual void UpdateSettings()
		{
			DatabaseManager dm = DatabaseManager.instance;

			m_TargetSize = 3.0f + (dm.GetSettingAsFloat("training_target_size", 0.5f) * 8.0f);
			m_DistanceFromStart = 1.0f + (dm.GetSettingAsFloat("training_target_distance", 0.5f) * 5.0f);
			m_FollowSpeed = 0.1f + (dm.GetSettingAsFloat("training_target_speed", 0.5f) * 0.5f);

			if (hoverSpot)
			{
				Vector3 scale = Vector3.one * m_TargetSize;
				scale.y = 1.0f;

				hoverSpot.transform.localScale = scale;
			}
		}

		public virtual void SetupCollisionPlane()
		{
			try
			{
				ApplicationManager am = ApplicationManager.instance;
				Vector3 startPosition = am.modelStartPosition;
				Quaternion startRotation = am.modelStartRotation;
				Vector3 forwardPosition = startPosition + (startRotation * -Vector3.forward);
				float yOffset = 3.0f;
				forwardPosition = forwardPosition + (Vector3.up * yOffset);
				Ray ray = new Ray(forwardPosition, Vector3.down);
				RaycastHit[] hits = Physics.RaycastAll(ray);
				float distance = 1e10f;
				GameObject hitObject = null;
				foreach (RaycastHit hit in hits)
				{
					if (((1 << hit.collider.gameObject.layer) & rayCollisionMask) != 0 &&
						hit.collider.gameObject != gameObject &&
						hit.collider.gameObject != modelSpot.gameObject &&
						!hit.collider.gameObject.name.Contains("Model") &&
						!hit.collider.gameObject.name.Contains("ModelSpot") &&
						!hit.collider.gameObject.name.Contains("HoverSpot") &&
						!hit.collider.gameObject.name.Contains("Rotor") &&
						hit.distance < distance)
					{
						hitObject = hit.collider.gameObject;
						m_CollisionPlane.SetNormalAndPosition(hit.normal, hit.point);
						distance = hit.distance;
					}
				}
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
		}

		public Vector3 GetHitPosition(Vector3 origin)
		{
			Vector3 hitPosition = Vector3.zero;

			Ray ray = new Ray
			{
				origin = origin,
				direction = Vector3.down
			};

			float rayDist = 0.0f;

			if(collisionPlane.Raycast(ray, out rayDist))
			{
				hitPosition = ray.origin + Vector3.down * rayDist;
			}
			return hitPosition;
		}
	}
}
