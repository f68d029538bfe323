/*
 * This is a free-flying spectator camera for networked flight. When the app is in the flight
 * state, inside a Photon room and with spectator mode on, LateUpdate shows the spectator UI. It
 * keeps the camera looking at a chosen model, changes the camera manager's FOV with the wheel, and
 * moves the camera with the arrow, Q and E keys. The chosen model comes from a list of every
 * ModelController except the local one, which is rebuilt on joining a room, when players connect
 * or disconnect, and when found empty. Mouse clicks step through that list with wrap-around. Scene
 * loads move the camera to the ModelStart object and detect sky-box scenery.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

namespace weldetro
{
	public class SpectatorCamera : CameraController
	{
		// --------------------------------------------------------
		// Public Properties
		// --------------------------------------------------------

		public ModelController targetModel
		{
			get { return m_TargetModel; }
			set
			{
				m_TargetModel = value;
			}
		}		

		public int modelIndex
		{
			get { return m_ModelIndex;	}
			set
			{
				m_ModelIndex = value;
			}
		}

		// --------------------------------------------------------
		// Private/Protected Properties
		// --------------------------------------------------------

		public ModelController m_TargetModel;
		public int m_ModelIndex = 0;
		/// <summary>
		/// Movement speed in units per second, raised to 40 while Shift is held.
		/// </summary>
		public int m_Speed = 20;		
		/// <summary>
		/// Set on scene load when the scenery is not 3D. When true, the camera stays at the origin.
		/// </summary>
		public bool m_IsSkyboxScenery = false;
		/// <summary>
		/// Null until first built; it never contains the local model controller.
		/// </summary>
		[ShowInInspector]
		private List<ModelController> m_Models;

		#pragma warning disable 0749
		[SerializeField]
		private float m_ZoomSpeed = 20;

		// --------------------------------------------------------
		// Events
		// --------------------------------------------------------

		public override void Start()
		{
			try
			{
				base.Start();
				// Clearing the target makes the first spectator frame pick index 0 from the list.
				targetModel = null;
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
		
		/// <summary>
		/// Wraps by a single step, so -1 becomes Count-1 and Count becomes 0. With a null or empty
		/// list, the index resets to 0.
		/// </summary>
		private void WrapModelIndex()
		{
			try
			{
				if (m_Models != null && m_Models.Count > 0)
				{
					if (m_ModelIndex < 0)
					{
						m_ModelIndex = m_Models.Count - 1;
					}

					if (m_ModelIndex >= m_Models.Count)
					{
						m_ModelIndex = 0;
					}
				}
				else
				{
					m_ModelIndex = 0;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}


		public override void LateUpdate()
		{
			try
			{
				base.LateUpdate();
				ApplicationManager applicationManager = ApplicationManager.instance;

				if (!applicationManager)
					return;

				// Capped at 1/15 s, and fixed at 1/targetFrameRate for the first 5 s after load.
				float deltaTime = Time.smoothDeltaTime;
				if (deltaTime > 1.0f / 15.0f)
				{
					deltaTime = 1.0f / 15.0f;
				}
				if (Time.timeSinceLevelLoad < 5)
				{
					deltaTime = 1.0f / Application.targetFrameRate;
				}
				


				WeldetroTypes.ApplicationState applicationState = applicationManager.applicationState;
				// Outside the flight state or outside a room, the UI is hidden and nothing moves.
				if (applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				{
					applicationManager.HideSpectatorUI();
					return;
				}

				if (!PhotonNetwork.inRoom)
				{
					applicationManager.HideSpectatorUI();
					return;
				}

				if (applicationManager.enableSpectatorMode)
				{
					applicationManager.ShowSpectatorUI();

					// With no target, including after Unity destroys that model's object, the
					// index resets to 0 and a target is picked. LookAt then waits until the next
					// frame.
					if (targetModel)
					{
						gameObject.transform.LookAt(targetModel.transform);
					}
					else
					{
						m_ModelIndex = 0;
						SetupTargetModel();
					}

					CameraManager cameraManager = CameraManager.instance;
					if (cameraManager)
					{
						// Zoom starts from the manager's current FOV, so frames accumulate. One
						// scrolling frame at speed 20 and 1/60 s changes it by about 0.33, and the
						// result is clamped to 30..90 degrees.
						float targetFOV = cameraManager.fieldOfView;

						Vector2 mouseScroll = Input.mouseScrollDelta;
						if (mouseScroll.y > 0)
						{
							targetFOV -= m_ZoomSpeed * deltaTime;
						}
						else if (mouseScroll.y < 0)
						{
							targetFOV += m_ZoomSpeed * deltaTime;
						}

						targetFOV = Mathf.Clamp(targetFOV, 30.0f, 90.0f);
						cameraManager.fieldOfView = targetFOV;

					}

					if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
					{
						m_Speed = 40;
					}
					else
					{
						m_Speed = 20;
					}

					// The arrow keys move along the camera's own right and forward axes, and E and
					// Q move along its up axis. For example, 20 units/s at 1/60 s is about 0.33
					// units per frame.
					if (Input.GetKey(KeyCode.LeftArrow))
					{
						transform.position = transform.position + (gameObject.transform.right * -1 * m_Speed * deltaTime);
					}

					if (Input.GetKey(KeyCode.DownArrow))
					{
						transform.position = transform.position + (gameObject.transform.forward * -1 * m_Speed * deltaTime);
					}

					if (Input.GetKey(KeyCode.RightArrow))
					{
						transform.position = transform.position + (gameObject.transform.right * m_Speed * deltaTime);
					}

					if (Input.GetKey(KeyCode.UpArrow))
					{
						transform.position = transform.position + (gameObject.transform.forward * m_Speed * deltaTime);
					}

					if ( Input.GetKey(KeyCode.E) )
					{
						transform.position = transform.position + ( gameObject.transform.up * m_Speed * deltaTime );
					}

					if ( Input.GetKey(KeyCode.Q) )
					{
						transform.position = transform.position + ( gameObject.transform.up * -1 * m_Speed * deltaTime );
					}

					// With sky-box scenery, the position is reset to the origin after the movement
					// keys are applied, so only rotation and FOV change.
					if (m_IsSkyboxScenery)
					{
						transform.position = Vector3.zero;
					}
				}
				else 
				{
					applicationManager.HideSpectatorUI();
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		private void SetupTargetModel()
		{
			// The index is wrapped before the list may be rebuilt, so with an empty list it is 0.
			// If the rebuilt list is still empty, 0 is not below Count and the target becomes
			// null.
			WrapModelIndex();

			if (m_Models == null || m_Models.Count == 0)
			{
				SetupModelsList();
			}		

			if (m_Models != null)
			{
				if (m_ModelIndex < m_Models.Count)
				{
					targetModel = m_Models[m_ModelIndex];
				}
				else
				{
					targetModel = null;
				}
			}
			else
			{
				targetModel = null;
			}
		}

		private void OnGUI()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				if (!applicationManager)
				{
					return;
				}


				if (applicationManager.enableSpectatorMode)
				{
					Event aEvent = Event.current;
					EventType eventType = aEvent.type;

					switch (eventType)
					{
						case EventType.MouseDown:
							{
								// The index starts at -1 and is replaced by the current target's
								// position in the list. If the target is not found, a left click
								// gives -2 and a right click gives 0.
								m_ModelIndex = -1;

								//find index of target model, as it might not be a default one 
								for (int i = 0; i < m_Models.Count; i++)
								{
									if (targetModel == m_Models[i])
									{
										m_ModelIndex = i;
										break;
									}
								}

								// The left button moves to the previous model and the right button
								// to the next. SetupTargetModel wraps the result.
								if (Event.current.button == 0)
								{
									m_ModelIndex--;
								}
								else if (Event.current.button == 1)
								{
									m_ModelIndex++;
								}

								SetupTargetModel();

								break;
							}
						case EventType.MouseUp:
							{
								break;
							}
					}
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}

		}


		public override void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			try
			{
				// Scenery whose is3d is false counts as sky-box scenery.
				Scenery scenery = GameObject.FindObjectOfType<Scenery>();
				if (scenery)
				{
					m_IsSkyboxScenery = !scenery.is3d;
				}

				// The camera starts at the ModelStart object's position when one exists.
				GameObject spawnPosObj = GameObject.Find("ModelStart");
				if (spawnPosObj)
				{
					transform.position = spawnPosObj.transform.position;
				}

			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		private void SetupModelsList()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			// Takes a snapshot of every active ModelController and removes the local one, so the
			// spectator never targets its own model.
			m_Models = new List<ModelController>(FindObjectsOfType<ModelController>());
			m_Models.Remove(applicationManager.modelController);
		}

		/// <summary>
		/// Photon room and player callbacks rebuild the list, so it follows the models present in
		/// the room.
		/// </summary>
		private void OnJoinedRoom()
		{
			SetupModelsList();
		}

		private void OnLeftRoom()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				applicationManager.HideSpectatorUI();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		private void OnPhotonPlayerConnected(PhotonPlayer player)
		{
			SetupModelsList();
		}

		private void OnPhotonPlayerDisconnected(PhotonPlayer player)
		{
			SetupModelsList();
		}
	}
}
