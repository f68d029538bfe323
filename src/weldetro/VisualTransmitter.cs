/*
 * Shows a corner overlay of an actor avatar rendered to a texture. Each frame, while the
 * application is in the work bench or flight state and visible is true, it sizes the RawImage as
 * base size times scale and anchors it to one of four screen corners. It then copies rotations
 * from the ApplicationManager's actor data onto mapped child objects and hands the
 * RenderObjectToTexture output to the image. When visible is false in those states, it hides the
 * image and disables m_RTT. Actor data is looked up by m_ActorHash, so the name must be set before
 * Start or through ActorName.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
	// -------------------------------------------------------------------------
	// Class:  VisualTransmitter
	// -------------------------------------------------------------------------
	[ExecuteInEditMode]
	[RequireComponent(typeof(GameObjectMap))]
	public class VisualTransmitter : MonoBehaviour 
	{
		public enum EPosition
		{
			TOP_LEFT,
			TOP_RIGHT,
			BOTTOM_LEFT,
			BOTTOM_RIGHT
		};


		public string 		m_ActorName		= "VisualTransmitter";
        /// <summary>
        /// Util.hashInt of m_ActorName, recomputed in Start and by the ActorName setter; it is the
        /// key passed to GetActorData.
        /// </summary>
        public int 			m_ActorHash;
		public bool			m_Visible;
		public EPosition    m_Position;


        public int m_Width = 256;
        public int m_Height = 256;

        public int m_BaseWidth = 256;
        public int m_BaseHeight = 256;

        /// <summary>
        /// Multiplier on the base size; for example a base of 256 with scale 1.5 gives 384 pixels
        /// once UpdateScale runs.
        /// </summary>
        public float m_Scale = 1.0f;


        public GameObject		m_VisualTransmitterPrefab;
		public GameObject		m_VisualTransmitterAvatar;
		public RawImage			m_VisualTxImage;

		public GameObjectMap 	m_GameObjectMap;
		public RenderObjectToTexture m_RTT;

		
		public float scale
		{
			get
			{
				return m_Scale;
			}
			set
			{
				m_Scale = value;
				// Width and height follow at once; Update also recomputes them on every visible
				// frame, so a direct write to m_Scale takes effect too.
				UpdateScale();
			}
		}


		
		public bool visible
		{
			get
			{
				return m_Visible;
			}
			set
			{
				m_Visible  = value;
			}
		}


		
        public EPosition Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }


		public string ActorName
		{
			get
			{
				return m_ActorName;
			}
			set
			{
				m_ActorName = value;
                m_ActorHash = Util.hashInt(m_ActorName);
			}
		}


		

		// -------------------------------------------------------------------------
		void Awake () 
		{
		
			// Outside the editor, a root object is kept across scene loads; DontDestroyOnLoad only
			// applies to root objects.
			if (!Application.isEditor)
			{
				if (transform.parent == null)
				{
					DontDestroyOnLoad(this);
				}
			}

			// RequireComponent ensures a GameObjectMap exists on this object, so this lookup finds
			// one.
			m_GameObjectMap = gameObject.GetComponent<GameObjectMap>();
		}

		// -------------------------------------------------------------------------
		private void Start()
 		{
 			// Computed here as well so a name entered in the inspector, which bypasses the
 			// property setter, still gives the right hash.
 			m_ActorHash = Util.hashInt(m_ActorName);
 			
			if (m_VisualTxImage != null)
			{
				if (Application.isPlaying == true)
				{
					if (m_VisualTxImage.transform.parent == null)
						DontDestroyOnLoad(m_VisualTxImage);
				}
			}

			if (m_GameObjectMap != null)
			{
				m_GameObjectMap.Rebuild();
			}
		}

		// -------------------------------------------------------------------------
		void UpdateTransformations()
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			if (appMgr != null)
			{
				WeldetroActorData actorData = appMgr.GetActorData(m_ActorHash);
				// Walks every component record of the actor; records whose hashName has no mapped
				// GameObject are skipped.
				for (int i = 0; i < actorData.numComponents; i++ )
				{
					// Update transformations
					WeldetroComponentData componentData = actorData.componentData[i];

					GameObject go = m_GameObjectMap.GetComponentDataById (componentData.hashName);
					
					// Update the transformation of the local game object
					if (go != null)
					{
						// The stored orientation (x, y, z, w) is written as (-x, -z, y, w): y and
						// z swap places and x and the new y are negated.
						go.transform.localRotation = new Quaternion(-componentData.localTransform.orientation.x, 
																	-componentData.localTransform.orientation.z, 
																	 componentData.localTransform.orientation.y, 
																	 componentData.localTransform.orientation.w);
					}
					
				}
			}
		}

		// -------------------------------------------------------------------------
		void UpdateScale()
		{
			// The cast truncates, so a base of 256 with scale 0.3 gives 76, not 76.8.
			m_Width = (int)(m_BaseWidth * m_Scale);
			m_Height = (int)(m_BaseHeight * m_Scale);
		}


		void Update () 
		{
			UpdateVisualTransmitter();
		}


		
		// -------------------------------------------------------------------------
		// Desc: update the visual transmitters texture based on actor avatar
		// -------------------------------------------------------------------------
		void UpdateVisualTransmitter()
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			if (appMgr != null)
			{
				WeldetroTypes.ApplicationState appState = appMgr.applicationState;
				if (appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH ||
				    appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				{
					bool visible = this.visible;
					if (visible == true)
					{
						if (m_GameObjectMap != null)
						{
							// The map is rebuilt on every visible frame, before
							// UpdateTransformations looks objects up in it.
							m_GameObjectMap.Rebuild();
						}
						
						// Update the scale
						UpdateScale();
						
						int width = m_Width;
						int height = m_Height;
						
						var rt = m_VisualTxImage.rectTransform;
						if (rt != null)
						{
							rt.sizeDelta = new Vector2(m_Width, m_Height);
						}
						
						// Offsets are measured from the top-left with y negative downward; on a
						// 1920x1080 screen with a 256x256 image, BOTTOM_RIGHT gives (1664, -824).
						switch(m_Position)
						{
							case EPosition.TOP_LEFT:
								m_VisualTxImage.rectTransform.anchoredPosition = new Vector2(0,0);  
								break;
								
							case EPosition.TOP_RIGHT:
								m_VisualTxImage.rectTransform.anchoredPosition = new Vector2(Screen.width - width,  0);  
								break;
								
							case EPosition.BOTTOM_LEFT:
								m_VisualTxImage.rectTransform.anchoredPosition = new Vector2(0, -Screen.height + height);  
								break;
								
							case EPosition.BOTTOM_RIGHT:
								m_VisualTxImage.rectTransform.anchoredPosition = new Vector2(Screen.width - width, -Screen.height + height);  
								break;
						}

						// Rotations are copied only when an avatar object is assigned.
						if (m_VisualTransmitterAvatar)
						{
							UpdateTransformations();
						}

						if (m_VisualTxImage != null)
						{
							RenderObjectToTexture renderObjectToTexture = gameObject.GetComponent<RenderObjectToTexture>();									
							
							if (renderObjectToTexture)
							{
								// The render target size is handed on each frame and the image
								// texture reassigned, so a scale change reaches both.
								renderObjectToTexture.m_Width = width;
								renderObjectToTexture.m_Height = height;
								
								m_VisualTxImage.texture = renderObjectToTexture.m_RenderTexture;
							}								
							
							m_VisualTxImage.gameObject.SetActive(true);
							m_VisualTxImage.enabled = true;
						}
						if (m_RTT)
						{
							m_RTT.enabled = true;
						}					
						
					}
					else
					{
						// Hiding clears both the GameObject and the component, and disabling m_RTT
						// stops its rendering while hidden.
						if (m_VisualTxImage != null)
						{
							m_VisualTxImage.gameObject.SetActive(false);
							m_VisualTxImage.enabled = false;
						}						
						if (m_RTT)
						{
							m_RTT.enabled = false;
						}					
					}	
					
				}
			}
		}		

	}
}
