/*
 * Turns the runtime editor on while this panel is enabled and off when it is disabled. Setup runs
 * on enable and after each level load. It attaches ExposeToEditor, with AddColliders off, to every
 * GameObject found through its Transform and to each of that object's children, and records them
 * in two lists. Only then does it show the hierarchy and inspector windows.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Battlehub.RTEditor;
using Battlehub.RTCommon;

namespace weldetro {
	public class SceneDebugPanel : MonoBehaviour {
		[SerializeField]
		private RuntimeEditor m_RuntimeEditor;

		[SerializeField]
		private HierarchyWindow m_HierarchyWindow;

		[SerializeField]
		private InspectorWindow m_InspectorWindow;

		[SerializeField]
		private List<GameObject> m_ExposedObjects = new List<GameObject> ();

		[SerializeField]
		private List<GameObject> m_ChildExposedObjects = new List<GameObject> ();

		void Awake(){
			m_HierarchyWindow.gameObject.SetActive (false);
		}

		private void Update(){
		}

		private void Setup()
		{
			try {
				m_RuntimeEditor.gameObject.SetActive (true);
				m_ChildExposedObjects.Clear ();
				m_ExposedObjects.Clear ();
				RuntimeEditor.Instance.IsOn = true;
				// The hierarchy window stays hidden while components are added and is shown once
				// every object has been processed.
				m_HierarchyWindow.gameObject.SetActive (false);
				// FindObjectsOfType skips inactive objects by default. A child can be visited both
				// as a top-level Transform and through its parent; the GetComponent check keeps it
				// to one ExposeToEditor.
				Transform[] allTransforms = FindObjectsOfType<Transform> ();
				foreach (Transform item in allTransforms) {
					if (item)
					{
						ExposeToEditor etee = item.gameObject.GetComponent<ExposeToEditor> ();
						if (!etee)
						{
							etee = item.gameObject.AddComponent<ExposeToEditor> ();
						}
						etee.AddColliders = false;
						List<GameObject> allChildren = Util.GetAllChildren (item.gameObject);
						foreach(GameObject childItem in allChildren)
						{
							etee = childItem.GetComponent<ExposeToEditor> ();
							if (!etee)
							{
								etee = childItem.AddComponent<ExposeToEditor> ();
							}
							etee.AddColliders = false;
							if (childItem) {
								m_ChildExposedObjects.Add (childItem);
							}
						}
						m_ExposedObjects.Add (item.gameObject);
					}
				}
				m_HierarchyWindow.gameObject.SetActive (true);
				m_InspectorWindow.gameObject.SetActive (true);
			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}
			
		void OnEnable(){
			Setup ();
		}

		void OnDisable(){
			try {
				m_ChildExposedObjects.Clear ();
				m_ExposedObjects.Clear ();
				m_HierarchyWindow.gameObject.SetActive (false);
				m_InspectorWindow.gameObject.SetActive (false);
				RuntimeEditor.Instance.IsOn = false;
				m_RuntimeEditor.gameObject.SetActive (false);
			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}
			
		/// <summary>
		/// Exposes the objects of the newly loaded scene; Setup clears and rebuilds both lists.
		/// </summary>
		void OnLevelWasLoaded(int level)
		{
			Setup ();
		}

	}
}
