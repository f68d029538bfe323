/*
 * Keeps exactly one camera object visible, taken from either a photo-scene array or a 3D array
 * depending on is3d, at position objectIndex. Start builds a table from application camera names
 * to lower-case logical names, then derives the index from the camera manager's in-game camera
 * type. Setup, which runs on enable, level load and becoming visible, takes is3d from the scene's
 * Scenery and finds the index by matching the mapped name in the matching names array.
 * OnNextObject and OnPreviousObject step the index with wrap-around and pass the newly selected
 * name to CameraManager.SetCameraType. Every method catches and logs its own exceptions instead of
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro {

    public class CameraObjectCycle : MonoBehaviour {

        /// <summary>
        /// Shown in photo scenes. After any setup or step, every entry in both arrays is switched
        /// off except the one at objectIndex in the current array.
        /// </summary>
        public GameObject[]             m_PhotoSceneCameraObjects;
        /// <summary>
        /// Shown in 3D scenes and indexed by the same objectIndex as the photo array.
        /// </summary>
        public GameObject[]             m_3dCameraObjects;
        /// <summary>
        /// Parallel to m_PhotoSceneCameraObjects by index. TriggerSelectObjectEvent only uses these
        /// names when both arrays have the same length.
        /// </summary>
        public string[]                 m_PhotoSceneCameraNames;
        /// <summary>
        /// Parallel to m_3dCameraObjects by index, under the same equal-length rule.
        /// </summary>
        public string[]                 m_3dCameraNames;
        /// <summary>
        /// A single index shared by both arrays. It is not reset when is3d changes, so it must also
        /// be in range for the other array.
        /// </summary>
        public int                      m_ObjectIndex;
        public bool                     m_Is3d;
        /// <summary>
        /// Keys are camera names as ApplicationManager reports them, and values are the lower-case
        /// names searched for in the names arrays. BuildCameraNameMap fills it.
        /// </summary>
        public Dictionary<string, string> m_CameraNameMap = new Dictionary<string, string>();
        /// <summary>
        /// Copied into the selection data built in TriggerSelectObjectEvent.
        /// </summary>
        public string                   m_ObjectType = "null";

        public bool                     is3d {

            get {

                return m_Is3d;
            }

            set {

                m_Is3d = value;
            }
        }

        public int                      objectIndex {

            get {

                return m_ObjectIndex;
            }

            set {

                m_ObjectIndex = value;
            }
        }

        /// <summary>
        /// Startup variant of SetupActiveCamera. Before activating, it sets the index from the
        /// camera manager's current in-game camera type.
        /// </summary>
        private void                    SetupCameraObjects() {

            try {

                // Switch everything off.
                foreach( GameObject go in m_PhotoSceneCameraObjects ) {
                    go.SetActive(false);
                }
                foreach( GameObject go in m_3dCameraObjects ) {
                    go.SetActive(false);
                }

                // Without a CameraManager, the index keeps whatever value it already had.
                CameraManager cm = CameraManager.instance;
                if( cm ) {

                    // The index becomes the position of the in-game camera's name among the map's
                    // values, counted in the order the dictionary enumerates them. If nothing
                    // matches, the index stays unchanged.
                    WeldetroTypes.CameraControllerType inGameCameraType = cm.inGameCameraType;
                    string                  name = cm.GetCameraNameFromType(inGameCameraType);
                    int                     i = 0;
                    foreach( string n in m_CameraNameMap.Values) {

                        if( n == name ) {

                            objectIndex = i;
                            break;
                        }
                        i++;
                    }
                }

                // Set the current.
                if( is3d == true ) {

                    // An out-of-range index throws here after everything has already been switched
                    // off, so nothing is shown and the exception is only logged.
                    m_3dCameraObjects[objectIndex].SetActive(true);
                }
                else {

                    m_PhotoSceneCameraObjects[objectIndex].SetActive(true);
                }

            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        void                            BuildCameraNameMap() {

            try {

                // Clearing first lets this run more than once, because Dictionary.Add throws on a
                // key that is already present.
                m_CameraNameMap.Clear();
                m_CameraNameMap.Add("pilotEye", "piloteye");
                m_CameraNameMap.Add("groundInView", "groundinview");
                m_CameraNameMap.Add("spherical", "spherical");
                m_CameraNameMap.Add("fpv", "fpv");
                m_CameraNameMap.Add("follow", "follow");
            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        /// <summary>
        /// The map must be built before SetupCameraObjects reads its values. OnEnable runs before
        /// Start, so the first Setup finds the map empty, logs that the camera is not mapped, and
        /// keeps the existing index.
        /// </summary>
        void                            Start() {

            BuildCameraNameMap();
            SetupCameraObjects();
        }

        void                            Update() {

        }

        /// <summary>
        /// Display step only. It trusts objectIndex as already chosen by
        /// SetupCurrentSelectedCamera.
        /// </summary>
        void                           SetupActiveCamera() {

            try {

                // Switch everything off.
                foreach( GameObject go in m_PhotoSceneCameraObjects ) {
                    go.SetActive(false);
                }
                foreach( GameObject go in m_3dCameraObjects ) {
                    go.SetActive(false);
                }

                // Set the current.
                if( is3d == true ) {

                    m_3dCameraObjects[objectIndex].SetActive(true);
                }
                else {

                    m_PhotoSceneCameraObjects[objectIndex].SetActive(true);
                }
            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps forward with wrap-around. With 3 objects, index 2 becomes 3, which resets to 0. An
        /// empty array throws on activation and the exception is logged.
        /// </summary>
        public void                    OnNextObject() {

            try {

                // Switch everything off.
                foreach( GameObject go in m_PhotoSceneCameraObjects ) {
                    go.SetActive(false);
                }
                foreach( GameObject go in m_3dCameraObjects ) {
                    go.SetActive(false);
                }

                // Increment the index.
                if( is3d == true ) {

                    // Only the array selected by is3d bounds the index.
                    objectIndex += 1;
                    if( objectIndex >= m_3dCameraObjects.Length ) {

                        objectIndex = 0;
                    }

                    // Set the next object active.
                    m_3dCameraObjects[objectIndex].SetActive(true);
                }
                else {

                    // Increment the index.
                    objectIndex += 1;
                    if( objectIndex >= m_PhotoSceneCameraObjects.Length ) {

                        objectIndex = 0;
                    }

                    // Set the next object active.
                    m_PhotoSceneCameraObjects[objectIndex].SetActive(true);
                }

                // Handle events..
                TriggerSelectObjectEvent();
            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Translates ApplicationManager's camera name through the map, for example "groundInView"
        /// to "groundinview", then takes the first matching position in the current names array.
        /// </summary>
        void                            SetupCurrentSelectedCamera() {

            try {

                //  Read the current camera name
                string              logicalCameraName = string.Empty;
                // A failed lookup leaves logicalCameraName null, so the search below is skipped
                // and the index is unchanged.
                if( m_CameraNameMap.TryGetValue(ApplicationManager.instance.cameraName,
                                                out logicalCameraName) == false ) {

                    Debug.LogError("Camera not mapped.");
                }

                // Go through the list of camera names from the camera manager.
                if( string.IsNullOrEmpty(logicalCameraName) == false ) {

                    // If no name matches, objectIndex keeps its previous value.
                    if( is3d == true ) {

                        for( int i = 0;i < m_3dCameraNames.Length;i++ ) {

                            if( m_3dCameraNames[i] == logicalCameraName ) {

                                objectIndex = i;
                                break;
                            }
                        }
                    }
                    else {

                        for( int i = 0;i < m_PhotoSceneCameraNames.Length;i++ ) {

                            if( m_PhotoSceneCameraNames[i] == logicalCameraName ) {

                                objectIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Passes the name at objectIndex to CameraManager.SetCameraType, so the in-game camera
        /// follows the visible object. This happens only when the object and name arrays have equal
        /// length, so the index can safely be used on the names.
        /// </summary>
        void                            TriggerSelectObjectEvent() {

            try {

                if( is3d == true ) {

                    if( m_3dCameraObjects.Length == m_3dCameraNames.Length ) {

                        ApplicationManager  am = ApplicationManager.instance;
                        json.object_select_data osd = new json.object_select_data() {

                            selectedId = 0,
                            objectType = m_ObjectType,
                            objectName = m_3dCameraNames[objectIndex]
                        };
                        CameraManager.instance.SetCameraType(m_3dCameraNames[objectIndex]);
                    }
                }
                else {

                    if( m_PhotoSceneCameraObjects.Length == m_PhotoSceneCameraNames.Length ) {

                        ApplicationManager  am = ApplicationManager.instance;
                        json.object_select_data osd = new json.object_select_data() {

                            selectedId = 0,
                            objectType = m_ObjectType,
                            objectName = m_PhotoSceneCameraNames[objectIndex]
                        };

                        // Also set the in game camera.
                        CameraManager.instance.SetCameraType(m_PhotoSceneCameraNames[objectIndex]);
                    }
                }
            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps backward with wrap-around. With 3 objects, index 0 becomes -1, which resets to 2.
        /// </summary>
        public void                     OnPreviousObject() {

            try {

                // Switch everything off.
                foreach( GameObject go in m_PhotoSceneCameraObjects ) {
                    go.SetActive(false);
                }
                foreach( GameObject go in m_3dCameraObjects ) {
                    go.SetActive(false);
                }

                // Decrement the index.
                if( is3d == true ) {

                    objectIndex -= 1;
                    if( objectIndex < 0 ) {

                        objectIndex = m_3dCameraObjects.Length -1;
                    }

                    // Set the previous object active.
                    m_3dCameraObjects[objectIndex].SetActive(true);
                }
                else {

                    objectIndex -= 1;
                    if( objectIndex < 0 ) {

                        objectIndex = m_PhotoSceneCameraObjects.Length -1;
                    }

                    // Set the previous object active.
                    m_PhotoSceneCameraObjects[objectIndex].SetActive(true);
                }

                TriggerSelectObjectEvent();
            }
            catch( Exception ex ) {

                Debug.LogError(ex.Message+" : "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Order matters here: is3d must be settled before the index is searched for and before the
        /// display step, because both use the array that is3d selects.
        /// </summary>
        private void                    Setup() {

            try {

                // With no Scenery in the scene, is3d keeps its current value.
                Scenery sc = UnityEngine.Object.FindObjectOfType<Scenery>();
                if( sc ) {

                    is3d = sc.is3d;
                }

                SetupCurrentSelectedCamera();
                SetupActiveCamera();
            }
            catch( Exception ex ) {

                Debug.Log(ex.Message + " trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-runs the full Setup on each of these Unity callbacks, so the displayed object follows
        /// the scene and the application's camera.
        /// </summary>
        public void                     OnLevelWasLoaded(int level) {

            Setup();
        }

        void                            OnBecameVisible() {

            Setup();
        }

        void                            OnEnable() {

            Setup();
        }

    }
}
