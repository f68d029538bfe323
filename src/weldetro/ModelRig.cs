/*
 * Builds rig data for a vehicle model and writes it out as JSON and SQL text files. It also moves
 * joint anchor objects onto tail points computed from the offset fields. Update rebuilds the
 * m_Points table every frame in this object's local space and draws debug markers and wing
 * outlines from m_AircraftData. The tail setup methods later read those points by name.
 * CreateRigFromDB rebuilds aircraft or truck data from model_objects/object_attributes rows for
 * the Model component's reference id, while CreateRig derives it from child names under the
 * "Model" child and emits matching INSERT statements. The helicopter path depends on call order:
 * BuildJointReferences must fill m_JointData before SetupTailRig, because the grip and fork steps
 * look joints up by point name.
 */
using weldetro.json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIBETRO;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// With ExecuteInEditMode, Update also runs in the editor when the scene changes, so the tail
    /// point table and the debug drawing stay current without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class ModelRig : MonoBehaviour
    {
        //---------------------------------------------------------------------
        [Serializable]
        public class JointData
        {
            /// <summary>
            /// Stays -1 until BuildJointReferences copies the model_objects "id" column into it;
            /// SetupTailFork puts this id into its object_attributes update query.
            /// </summary>
            public int objectId = -1;
            /// <summary>
            /// Copied from the model_objects "ident" column; GetActor0/GetAnchor0 and the other
            /// lookups use the same kind of ident to find a joint's row.
            /// </summary>
            public string ident = string.Empty;
            /// <summary>
            /// Filled from the "actor0"/"actor1" attribute rows; BuildJointReferences compares
            /// these to the literal text "null" and searches them for "Slider", "Fork" or
            /// "T_TypeArm" to choose pointName.
            /// </summary>
            public string actor0 = string.Empty;
            public string actor1 = string.Empty;
            /// <summary>
            /// Names of the two anchor objects under this model, taken from the "anchor0"/"anchor1"
            /// attributes.
            /// </summary>
            public string anchor0 = string.Empty;
            public string anchor1 = string.Empty;
            /// <summary>
            /// Filled from the lower-case "scenenode" attribute; it is the default pointName and
            /// the text that the Tail/Holder/Grip/Fork/Slider rules in BuildJointReferences
            /// inspect.
            /// </summary>
            public string sceneNode = string.Empty;
            public string ctype = string.Empty;
            /// <summary>
            /// Key under which this joint is stored in m_JointData, for example "tailHolder0" or
            /// "tailForkToSlider", which must match the names asked for by SetupTailGrips and
            /// SetupTailFork.
            /// </summary>
            public string pointName = string.Empty;
            /// <summary>
            /// Parsed from the space-separated "tlimits" attribute; aLimits below comes the same
            /// way from "alimits" (for example "0 0 1" gives (0,0,1)).
            /// </summary>
            public Vector3 tLimits = Vector3.zero;
            public Vector3 aLimits = Vector3.zero;
        }

        /// <summary>
        /// Inspector-visible holder for four wheel object references, exposed through
        /// m_TruckSetupData.
        /// </summary>
        [Serializable]
        public class TruckData
        {
            public GameObject m_FrontLeft;
            public GameObject m_FrontRight;
            public GameObject m_RearLeft;
            public GameObject m_RearRight;
        }

        /// <summary>
        /// The properties below each read and write their serialized m_ field directly, so code and
        /// inspector edit the same storage, and Update can mix property and field access without
        /// any difference in value.
        /// </summary>
        public Model.ModelType modelType
        {
            get { return m_ModelType; }
            set { m_ModelType = value; }
        }

        public string tailPitchFork
        {
            get { return m_TailPitchFork; }
            set { m_TailPitchFork = value; }
        }

        public bool enableText
        {
            get { return m_EnableText; }
            set { m_EnableText = value; }
        }

        public bool enablePoints
        {
            get { return m_EnablePoints; }
            set { m_EnablePoints = value; }
        }

        public bool enableTailOffsetPoint
        {
            get { return m_EnableTailOffsetPoint; }
            set { m_EnableTailOffsetPoint = value; }
        }

        /// <summary>
        /// Base point, in this object's local space, from which Update offsets the tail holder and
        /// fork points along the negative X axis.
        /// </summary>
        public Vector3 tailOffset
        {
            get { return m_TailOffset; }
            set { m_TailOffset = value; }
        }

        public float tailLinkOffset
        {
            get { return m_TailLinkOffset; }
            set { m_TailLinkOffset = value; }
        }

        /// <summary>
        /// Distance along -X from tailOffset to "tailHolderPoint"; with the default 0.1 and
        /// tailOffset (0,0,1), the holder point is (-0.1,0,1).
        /// </summary>
        public float tailGripOffset
        {
            get { return m_TailGripOffset; }
            set { m_TailGripOffset = value; }
        }

        /// <summary>
        /// Half the vertical spread between "tailHolder0" and "tailHolder1", which sit this far
        /// above and below the holder point.
        /// </summary>
        public float tailGripJointOffset
        {
            get { return m_TailGripJointOffset; }
            set { m_TailGripJointOffset = value; }
        }

        /// <summary>
        /// Distance along -X from tailOffset to "tailForkPoint"; the default 0.05 puts the fork
        /// halfway between tailOffset and the default holder point.
        /// </summary>
        public float tailForkOffset
        {
            get { return m_TailForkOffset; }
            set { m_TailForkOffset = value; }
        }

        public float tailForkLinkOffset
        {
            get { return m_TailForkLinkOffset; }
            set { m_TailForkLinkOffset = value; }
        }

        public bool enableGripOffset
        {
            get { return m_EnableGripOffset; }
            set { m_EnableGripOffset = value; }
        }

        public bool enableTailLinkOffset
        {
            get { return m_EnableTailLinkOffset; }
            set { m_EnableTailLinkOffset = value; }
        }

        public bool enableTailForkLinkOffset
        {
            get { return m_EnableTailForkLinkOffset; }
            set { m_EnableTailForkLinkOffset = value; }
        }

        [SerializeField] private bool m_EnableGripOffset;

        /// <summary>
        /// Master switch for the coloured per-point markers in Update; individual points still need
        /// their m_DrawPoints entry set to true.
        /// </summary>
        [SerializeField] private bool m_EnablePoints;

        [SerializeField] private bool m_EnableTailForkLinkOffset;

        [SerializeField] private bool m_EnableTailLinkOffset;

        [SerializeField] private bool m_EnableTailOffsetPoint;

        [Header("Visuals")]
        [SerializeField] private bool m_EnableText;

        [Header("Model Properties")]
        [SerializeField] public ModelSetupData m_ModelSetup;

        /// <summary>
        /// Per-point draw toggles keyed like m_Points. Update adds any missing key with false, so
        /// every computed point appears here switched off until someone enables it.
        /// </summary>
        [SerializeField] private readonly Dictionary<string, bool> m_DrawPoints = new Dictionary<string, bool>();

        /// <summary>
        /// Joint table keyed by JointData.pointName. BuildJointReferences clears and refills it,
        /// and a later joint with the same pointName replaces an earlier one.
        /// </summary>
        [SerializeField] private readonly Dictionary<string, JointData> m_JointData = new Dictionary<string, JointData>();

        /// <summary>
        /// Local-space tail points, recomputed in full at the start of every Update; GetPoint
        /// returns Vector3.zero for a name that is not present.
        /// </summary>
        [SerializeField] private readonly Dictionary<string, Vector3> m_Points = new Dictionary<string, Vector3>();

        /// <summary>
        /// Aircraft rig data. CreateRig and CreateRigFromDB replace it wholesale, and Update draws
        /// an outline for every entry in its wingData list.
        /// </summary>
        [SerializeField] private json.aircraft_data m_AircraftData = new json.aircraft_data();

        [SerializeField] private List<Vector3> m_MainWingOffset = new List<Vector3>();

        [SerializeField] private List<Vector3> m_MainWingSize = new List<Vector3>();

        /// <summary>
        /// CreateRig branches on this field, while CreateRigFromDB branches on the Model
        /// component's modelType instead, so the two can disagree if they are set differently.
        /// </summary>
        [SerializeField] private Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;

        [Header("Plane Properties")]
        [SerializeField] private Vector3 m_StabilizerOffset = Vector3.zero;

        [SerializeField] private Vector3 m_StabilizerSize = Vector3.zero;

        /// <summary>
        /// Default offsets in local units. With tailOffset (0,0,1), Update places tailForkLink0/1
        /// at (-0.05,0,1.01)/(-0.05,0,0.99), tailHolderLink0/1 at (-0.1,0,1.01)/(-0.1,0,0.99), and
        /// tailHolder0/1 at (-0.1,0.01,1)/(-0.1,-0.01,1).
        /// </summary>
        [SerializeField] private float m_TailForkLinkOffset = 0.01f;

        [SerializeField] private float m_TailForkOffset = 0.05f;

        [SerializeField] private float m_TailGripJointOffset = 0.01f;

        [SerializeField] private float m_TailGripOffset = 0.1f;

        [SerializeField] private float m_TailLinkOffset = 0.01f;

        [Header("Heli Properties")]
        [SerializeField] private Vector3 m_TailOffset = Vector3.forward;

        [Header("ObjectNames")]
        [SerializeField] private string m_TailPitchFork = string.Empty;

        /// <summary>
        /// Truck rig data, replaced by the truck branches of CreateRig and CreateRigFromDB before
        /// they fill and write it.
        /// </summary>
        [SerializeField] private json.truck_data m_TruckData = new json.truck_data();

        [SerializeField] public TruckData m_TruckSetupData = new TruckData();

        /// <summary>
        /// Rebuilds the named tail points, then draws the object origin, the enabled points and the
        /// wing outlines. Points are stored without rotation or position applied; the coloured
        /// DrawPoint overload converts them to world space when drawing.
        /// </summary>
        private void Update()
        {
            // The holder point is tailOffset moved along -X by the grip offset; the two link
            // points and two grip joint points below are built symmetrically around it.
            m_Points["tailHolderPoint"] = tailOffset + -Vector3.right * tailGripOffset;
            // link0 reads the field and link1 reads the property, which return the same value, so
            // the two links are mirror images about the holder point along Z.
            m_Points["tailHolderLink0"] = m_Points["tailHolderPoint"] + Vector3.forward * m_TailLinkOffset;
            m_Points["tailHolderLink1"] = m_Points["tailHolderPoint"] + -Vector3.forward * tailLinkOffset;
            // These two names are the keys BuildJointReferences assigns to Tail Holder/Grip
            // joints, which is how SetupTailGrips finds the joints that go with these positions.
            m_Points["tailHolder0"] = m_Points["tailHolderPoint"] + Vector3.up * m_TailGripJointOffset;
            m_Points["tailHolder1"] = m_Points["tailHolderPoint"] + -Vector3.up * tailGripJointOffset;
            
            // The fork point and its two links follow the same pattern as the holder, using
            // tailForkOffset and tailForkLinkOffset.
            m_Points["tailForkPoint"] = tailOffset + -Vector3.right * tailForkOffset;
            m_Points["tailForkLink0"] = m_Points["tailForkPoint"] + Vector3.forward * m_TailForkLinkOffset;
            m_Points["tailForkLink1"] = m_Points["tailForkPoint"] + -Vector3.forward * tailForkLinkOffset;

            // The one-argument DrawPoint draws a green cross at the position exactly as given, so
            // the world position of this object is passed in directly.
            DrawPoint(gameObject.transform.position);

            // Adds a false toggle for every point not yet listed, so new point names become
            // switchable without removing toggles already set; the loop writes to a different
            // dictionary than the one it iterates.
            foreach (var key in m_Points.Keys)
            {
                bool val;
                if(!m_DrawPoints.TryGetValue(key, out val))
                    m_DrawPoints[key] = false;
            }

            // Draws only the points whose toggle is true. Keys containing "0" are red and the rest
            // blue, so "tailHolderLink0" and "tailHolder0" are red, while "tailHolder1" and
            // "tailForkPoint" are blue.
            if (enablePoints)
            {
                foreach (var e in m_DrawPoints)
                {
                    if (e.Value)
                    {
                        var pos = GetPoint(e.Key);
                        DrawPoint(pos, !e.Key.Contains("0") ? Color.blue : Color.red);
                    }
                }
            }

            // Each wing is drawn as a closed four-sided outline: root leading to tip leading, tip
            // trailing to root trailing, then the root and tip chords. The stored edge points are
            // used as world coordinates with no transform.
            foreach (var wingData in m_AircraftData.wingData)
            {
                DrawLine(wingData.wingRootLeadingEdge, wingData.wingTipLeadingEdge);
                DrawLine(wingData.wingTipTrailingEdge, wingData.wingRootTrailingEdge);

                DrawLine(wingData.wingRootTrailingEdge, wingData.wingRootLeadingEdge);
                DrawLine(wingData.wingTipLeadingEdge, wingData.wingTipTrailingEdge);
            }
        }

        /// <summary>
        /// Drops the w component of each json.vec4 and draws with GLDebug.DrawLine in play mode, or
        /// Debug.DrawLine otherwise.
        /// </summary>
        public void DrawLine(json.vec4 p0, json.vec4 p1)
        {
            if (Application.isPlaying)
            {
                GLDebug.DrawLine(new Vector3(p0.x, p0.y, p0.z), new Vector3(p1.x, p1.y, p1.z));
            }
            else
            {
                Debug.DrawLine(new Vector3(p0.x, p0.y, p0.z), new Vector3(p1.x, p1.y, p1.z));
            }
        }

        /// <summary>
        /// Walks a serialized node tree and applies each node's stored transforms to the child of
        /// this object found by the node's name. A node with no match is skipped, but its children
        /// are still visited, so children need to be a non-null list, empty for leaves.
        /// </summary>
        public void SetupFromJsonStruct(json.scene_node_data node)
        {
            var go = Util.FindChildByName(gameObject, node.name);
            if (go)
            {
                // Both position and rotation are rebuilt from the node's Euler "rotation" vector,
                // not its "orientation" quaternion.
                go.transform.localPosition = new Vector3(node.localTransform.position.x, node.localTransform.position.y, node.localTransform.position.z);
                go.transform.localRotation = Quaternion.Euler(node.localTransform.rotation.x, node.localTransform.rotation.y, node.localTransform.rotation.z);

                // The world assignments run after the local ones on the same transform, so the
                // stored world position and rotation decide the final pose.
                go.transform.position = new Vector3(node.worldTransform.position.x, node.worldTransform.position.y, node.worldTransform.position.z);
                go.transform.rotation = Quaternion.Euler(node.worldTransform.rotation.x, node.worldTransform.rotation.y, node.worldTransform.rotation.z);
            }
            var children = node.children;
            foreach (var child in children)
            {
                SetupFromJsonStruct(child);
            }
        }

        /// <summary>
        /// Serializes one object into a scene_node_data. It records local and world position,
        /// rotation as both a quaternion and Euler angles, scale, mesh renderer bounds, and
        /// children gathered through Util.GetChildren and Util.ToJsonStruct. The object is switched
        /// active while it is read and its previous activeSelf is restored at the end.
        /// </summary>
        public json.scene_node_data ToJsonStruct(GameObject go)
        {
            var bIsActive = go.activeSelf;
            go.SetActive(true);
            var node = new json.scene_node_data();
            node.name = go.name;
            // The node carries both its name and an integer hash of that name from Util.hashInt.
            node.hashId = Util.hashInt(go.name);
            var t = go.transform;
            var localPosition = t.localPosition;
            var localOrientation = t.localRotation;
            var localScale = t.localScale;

            // Precision arguments passed to FBMath.Round: 4 for positions and scales, 6 for
            // rotations, both quaternion and Euler.
            var posPercious = 4;
            var rotPercious = 6;
            localPosition = FBMath.Round(localPosition, posPercious);
            localOrientation = FBMath.Round(localOrientation, rotPercious);
            localScale = FBMath.Round(localScale, posPercious);

            node.localTransform.position = Util.MakeJsonVec(localPosition);
            node.localTransform.orientation = Util.MakeJsonVec(localOrientation);
            // The Euler angles come from the already rounded quaternion and are then rounded
            // again, so "rotation" and "orientation" describe the same rounded value.
            node.localTransform.rotation = Util.MakeJsonVec(FBMath.Round(localOrientation.eulerAngles, rotPercious));
            node.localTransform.scale = Util.MakeJsonVec(localScale);

            node.worldTransform.position = Util.MakeJsonVec(FBMath.Round(t.position, posPercious));
            node.worldTransform.orientation = Util.MakeJsonVec(FBMath.Round(t.rotation, rotPercious));
            node.worldTransform.rotation =
                Util.MakeJsonVec(FBMath.Round(t.rotation.eulerAngles,
                    rotPercious));
            // World scale is taken from lossyScale, which combines all parent scales.
            node.worldTransform.scale = Util.MakeJsonVec(FBMath.Round(t.lossyScale, posPercious));

            // Only objects with a MeshRenderer get a movable object entry; Renderer.bounds is a
            // world-space box, so min, max, center and extents are world values.
            var renderer = go.GetComponent<MeshRenderer>();
            if (renderer)
            {
                var movableObject = new json.movable_object_data();

                movableObject.type = "MeshRenderer";
                Bounds boundingBox = renderer.bounds;
                movableObject.minExtent = Util.MakeJsonVec(boundingBox.min);
                movableObject.maxExtent = Util.MakeJsonVec(boundingBox.max);
                movableObject.center = Util.MakeJsonVec(boundingBox.center);
                movableObject.extent = Util.MakeJsonVec(boundingBox.extents);
                node.objects.Add(movableObject);
            }
            var children = Util.GetChildren(go);
            foreach (var child in children)
            {
                // Children are serialized through Util.ToJsonStruct rather than this method, so
                // the child format is whatever that helper produces.
                var serializedChild = Util.ToJsonStruct(child);
                node.children.Add(serializedChild);
            }
            // Restores the active state saved before serialization, so an object that was inactive
            // is inactive again afterwards.
            go.SetActive(bIsActive);
            return node;
        }

        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void SaveRig()
        {
        }


        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void LoadRig()
        {
        }

        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void SetupSwashRig()
        {
        }

        /// <summary>
        /// Moves both anchors of the joint with this ident onto the named tail point by way of
        /// SetupAnchor.
        /// </summary>
        public void SetupTailGrip1(string ident, string pointName)
        {
            SetupAnchor(ident, pointName);

            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
        }

        /// <summary>
        /// Same anchor placement as SetupTailGrip1 for a joint ident and point name.
        /// </summary>
        public void SetupTailGrip2(string ident, string pointName)
        {
            SetupAnchor(ident, pointName);
        }

        /// <summary>
        /// Uses the joints that BuildJointReferences mapped to "tailHolder0" and "tailHolder1"; a
        /// missing key returns null and that side is skipped. These calls are not wrapped in
        /// try/catch, so an exception from SetupAnchor reaches the caller.
        /// </summary>
        public void SetupTailGrips()
        {
            var arm0 = GetJointData("tailHolder0");
            if (arm0 != null)
            {
                SetupTailGrip1(arm0.ident, arm0.pointName);
            }

            var arm1 = GetJointData("tailHolder1");
            if (arm1 != null)
            {
                SetupTailGrip1(arm1.ident, arm1.pointName);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when no joint is stored under the key.
        /// </summary>
        private JointData GetJointData(string val)
        {
            JointData data;
            return m_JointData.TryGetValue(val, out data) ? data : null;
        }

        /// <summary>
        /// Returns Vector3.zero for an unknown name, which SetupAnchor turns into this object's
        /// world position.
        /// </summary>
        private Vector3 GetPoint(string val)
        {
            Vector3 data;
            return m_Points.TryGetValue(val, out data) ? data : Vector3.zero;
        }

        /// <summary>
        /// Looks up the joint's actors and anchors in the database (each lookup runs two queries,
        /// so eight per call), finds the anchor objects by name, and moves both anchors to one
        /// world point. Placing anchor0 and anchor1 at the same position makes the joint's two
        /// attachment points coincide.
        /// </summary>
        private void SetupAnchor(string ident, string pointName)
        {
            var actor0 = GetActor0(ident);
            var actor1 = GetActor1(ident);

            var anchor0 = GetAnchor0(ident);
            var anchor1 = GetAnchor1(ident);

            var go0 = Util.FindChildByName(gameObject, actor0);
            var go1 = Util.FindChildByName(gameObject, actor1);

            var ag0 = Util.FindChildByName(gameObject, anchor0);
            var ag1 = Util.FindChildByName(gameObject, anchor1);

            // Local-to-world conversion applies rotation and position but not scale. Example:
            // identity rotation, position (0,1,0) and point (-0.1,0,1.01) give (-0.1,1,1.01).
            var val0 = gameObject.transform.rotation * GetPoint(pointName) + gameObject.transform.position;

            ag0.transform.position = val0;
            ag1.transform.position = val0;
        }

        /// <summary>
        /// Catches and logs any exception from SetupAnchor so SetupTailLinks carries on with the
        /// remaining links.
        /// </summary>
        public void SetupTailForkLink1(string ident, string pointName)
        {
            try
            {
                SetupAnchor(ident, pointName);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Same logged anchor placement for the second fork link.
        /// </summary>
        public void SetupTailForkLink2(string ident, string pointName)
        {
            try
            {
                SetupAnchor(ident, pointName);

                var modelNode = GetComponent<Model>();
                var data = modelNode.referenceModelSetupData;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Same logged anchor placement for the first grip link.
        /// </summary>
        public void SetupTailGripLink1(string ident, string pointName)
        {
            try
            {
                SetupAnchor(ident, pointName);

                var model = GetComponent<Model>();
                var data = model.referenceModelSetupData;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Same logged anchor placement for the second grip link.
        /// </summary>
        public void SetupTailGripLink2(string ident, string pointName)
        {
            try
            {
                SetupAnchor(ident, pointName);

                var model = GetComponent<Model>();
                var data = model.referenceModelSetupData;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        /// <summary>
        /// Pairs four fixed joint idents with the four link points computed in Update, grip links
        /// first and fork links second. Each call logs its own failure, so one bad joint does not
        /// stop the others.
        /// </summary>
        public void SetupTailLinks()
        {
            SetupTailGripLink1("D6.047", "tailHolderLink0");
            SetupTailGripLink2("D6.046", "tailHolderLink1");
            SetupTailForkLink1("D6.044", "tailForkLink0");
            SetupTailForkLink2("D6.045", "tailForkLink1");
        }

        private GameObject GetForkGameObject()
        {
            return null;
        }

        /// <summary>
        /// Applies a fixed ctype value to the joint registered as "tailForkToSlider" by updating
        /// its object_attributes row through objectId. Nothing happens if BuildJointReferences
        /// found no such joint.
        /// </summary>
        public void SetupTailFork()
        {
            var chain0 = GetJointData("tailForkToSlider");
            if (chain0 != null)
            {
                var val = "update object_attributes set value='LLLLLL' where object_id = '" + chain0.objectId + "' and name='ctype'";
                PluginManager.ExecuteQueryEditorRefDB(val);
            }
        }

        public void SetupTailArm()
        {
        }

        /// <summary>
        /// Finds the servo joint's two anchors and moves the one not named with "Horn" onto the
        /// position of the one that is. anchor0 is checked first, so if both names contain "Horn",
        /// anchor1 is moved; if neither does, nothing changes.
        /// </summary>
        public void SetupTailServo()
        {
            var servoIdent = "D6.059";
            var anchor0 = GetAnchor0(servoIdent);
            var anchor1 = GetAnchor1(servoIdent);
            var anchorGo0 = Util.FindChildByName(gameObject, anchor0);
            var anchorGo1 = Util.FindChildByName(gameObject, anchor1);

            if (anchor0.Contains("Horn"))
            {
                if (anchorGo1)
                {
                    anchorGo1.transform.position = anchorGo0.transform.position;
                }
            }
            else if (anchor1.Contains("Horn"))
            {
                if (anchorGo0)
                {
                    anchorGo0.transform.position = anchorGo1.transform.position;
                }
            }
        }

        /// <summary>
        /// Runs the tail steps in order: servo anchors, grip anchors, link anchors, then the fork
        /// database update. The grip and fork steps need m_JointData already filled by
        /// BuildJointReferences, while the servo and link steps query the database directly.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void SetupTailRig()
        {
            SetupTailServo();
            SetupTailGrips();
            SetupTailLinks();
            SetupTailFork();
        }

        /// <summary>
        /// Packs a pose into json.transform_data with position and scale as 3-component vectors and
        /// orientation as x, y, z, w; the Euler "rotation" field is not set here.
        /// </summary>
        public json.transform_data GetTransform(Vector3 localPos, Quaternion localOrientation, Vector3 localScale)
        {
            var transform = new json.transform_data();
            transform.position = new json.vec4(localPos.x, localPos.y, localPos.z);
            transform.scale = new json.vec4(localScale.x, localScale.y, localScale.z);
            transform.orientation = new json.vec4(localOrientation.x, localOrientation.y, localOrientation.z, localOrientation.w);
            return transform;
        }

        /// <summary>
        /// Same packing from the object's local position, local scale and local rotation.
        /// </summary>
        public json.transform_data GetLocalTransform(GameObject obj)
        {
            var transform = new json.transform_data();
            var localPos = obj.transform.localPosition;
            var localScale = obj.transform.localScale;
            var localOrientation = obj.transform.localRotation;
            transform.position = new json.vec4(localPos.x, localPos.y, localPos.z);
            transform.scale = new json.vec4(localScale.x, localScale.y, localScale.z);
            transform.orientation = new json.vec4(localOrientation.x, localOrientation.y, localOrientation.z, localOrientation.w);
            return transform;
        }

        /// <summary>
        /// Same packing from world values, using lossyScale for scale.
        /// </summary>
        public json.transform_data GetWorldTransform(GameObject obj)
        {
            var transform = new json.transform_data();
            var worldPos = obj.transform.position;
            var worldScale = obj.transform.lossyScale;
            var worldOrientation = obj.transform.rotation;
            transform.position = new json.vec4(worldPos.x, worldPos.y, worldPos.z);
            transform.scale = new json.vec4(worldScale.x, worldScale.y, worldScale.z);
            transform.orientation = new json.vec4(worldOrientation.x, worldOrientation.y, worldOrientation.z, worldOrientation.w);
            return transform;
        }

        /// <summary>
        /// Gives the object a BoxCollider if it lacks one, and the collider stays on the object.
        /// When a collider is present, its center and size transformed to world space replace the
        /// box from Util.GetBounds. Example: collider size (2,0.1,0.5) under identity rotation and
        /// unit scale gives size (2,0.1,0.5) and extents (1,0.05,0.25).
        /// </summary>
        private Bounds GetBounds(GameObject w)
        {
            var box = w.GetComponent<BoxCollider>();
            if (box == null)
            {
                box = w.AddComponent<BoxCollider>();
            }
            var bounds = Util.GetBounds(w);
            var center = bounds.center;
            var size = bounds.extents * 2f;
            if (box)
            {
                center = w.gameObject.transform.TransformPoint(box.center);
                // TransformVector applies rotation and scale, so a rotated object can yield size
                // components that are swapped or negative.
                size = w.gameObject.transform.TransformVector(box.size);
            }
            return new Bounds(center, size);
        }

        /// <summary>
        /// Fills a wing entry's size, collider box and four edge points from the object's bounds,
        /// using fixed world axes rather than the object's own axes. Example for a non-rudder with
        /// center 0, extents (1,0.05,0.25), no sweep, full tip width and zero tip angle: root at
        /// x=-0.5, tip at x=0.5, and leading and trailing edges at z=+0.125 and z=-0.125.
        /// </summary>
        private void UpdateWingGeometry(json.aircraft_wing_data data, GameObject w)
        {
            var bounds = GetBounds(w);
            var center = bounds.center;
            var extents = bounds.extents;

            var wingOrientation = Quaternion.identity;
            var wingForward = Vector3.forward;
            var wingUp = Vector3.up;
            var wingRight = Vector3.right;

            var wingRoot = Vector3.zero;
            var wingTip = Vector3.zero;
            // A name containing "RUDDER" puts the span along Z and the chord along Y; every other
            // wing spans X and has its chord along Z.
            if (w.name.Contains("RUDDER"))
            {
                // Root and tip lie extents*0.5 either side of the center, so they are half the box
                // length apart. For extents.z 0.2, they sit 0.1 before and behind the center.
                wingRoot = center - wingForward * extents.z * 0.5f;
                wingTip = center + wingForward * extents.z * 0.5f;

                data.size = new json.vec4(extents.x, extents.y, extents.z);
            }
            else
            {
                wingRoot = center - wingRight * extents.x * 0.5f;
                wingTip = center + wingRight * extents.x * 0.5f;
                // Sweep moves the tip along the object's own forward axis by wingTipSweep, the one
                // place where the object's rotation enters directly.
                wingTip += w.transform.forward * data.wingTipSweep;

                data.size = new json.vec4(extents.x, extents.y, extents.z);
            }

            var wingRootLeadingEdge = Vector3.zero;
            var wingRootTrailingEdge = Vector3.zero;
            var wingTipLeadingEdge = Vector3.zero;
            var wingTipTrailingEdge = Vector3.zero;
            if (w.name.Contains("RUDDER"))
            {
                wingRootLeadingEdge = wingRoot + wingUp * (extents.y * 0.5f);
                wingRootTrailingEdge = wingRoot - wingUp * (extents.y * 0.5f);
                // The tip chord is the root chord scaled by wingTipWidthZeroToOne; 0.5 gives a tip
                // chord half as long as the root chord.
                wingTipLeadingEdge = wingTip + wingUp * (extents.y * 0.5f * data.wingTipWidthZeroToOne);
                wingTipTrailingEdge = wingTip - wingUp * (extents.y * 0.5f * data.wingTipWidthZeroToOne);
            }
            else
            {
                wingRootLeadingEdge = wingRoot + wingForward * (extents.z * 0.5f);
                wingRootTrailingEdge = wingRoot - wingForward * (extents.z * 0.5f);
                wingTipLeadingEdge = wingTip + wingForward * (extents.z * 0.5f * data.wingTipWidthZeroToOne);
                wingTipTrailingEdge = wingTip - wingForward * (extents.z * 0.5f * data.wingTipWidthZeroToOne);
            }

            // Rotates the tip chord vector by wingTipAngle degrees about X and rebuilds both tip
            // edges around the tip center. A 90 degree angle turns a chord along Z into one along
            // Y.
            var rootTipDiff = wingTipLeadingEdge - wingTipTrailingEdge;
            var sweepInverseQuat = Quaternion.AngleAxis(data.wingTipAngle, wingOrientation * new Vector3(1, 0, 0));
            rootTipDiff = sweepInverseQuat * rootTipDiff;

            wingTipTrailingEdge = wingTip - rootTipDiff * 0.5f;
            wingTipLeadingEdge = wingTip + rootTipDiff * 0.5f;

            // A fraction of 0 gives the trailing edge, 1 the leading edge, and 0.25 a point a
            // quarter of the chord forward of the trailing edge.
            var liftLinePosRoot = wingRootTrailingEdge + (wingRootLeadingEdge - wingRootTrailingEdge) * data.liftLineChordPosition;
            var liftLinePosTip = wingTipTrailingEdge + (wingTipLeadingEdge - wingTipTrailingEdge) * data.liftLineChordPosition;

            // The stored collider box is center plus or minus half the extents. For center 0 and
            // extents (1,0.05,0.25), min is (-0.5,-0.025,-0.125).
            var boxMin = center - extents * 0.5f;
            var boxMax = center + extents * 0.5f;

            data.wingBoxColliderMin = new json.vec4(boxMin.x, boxMin.y, boxMin.z);
            data.wingBoxColliderMax = new json.vec4(boxMax.x, boxMax.y, boxMax.z);
            data.wingRootLeadingEdge = new json.vec4(wingRootLeadingEdge.x, wingRootLeadingEdge.y, wingRootLeadingEdge.z);
            data.wingRootTrailingEdge = new json.vec4(wingRootTrailingEdge.x, wingRootTrailingEdge.y, wingRootTrailingEdge.z);
            data.wingTipLeadingEdge = new json.vec4(wingTipLeadingEdge.x, wingTipLeadingEdge.y, wingTipLeadingEdge.z);
            data.wingTipTrailingEdge = new json.vec4(wingTipTrailingEdge.x, wingTipTrailingEdge.y, wingTipTrailingEdge.z);
        }

        /// <summary>
        /// Recomputes the geometry of each existing wing entry whose named child is found; entries
        /// with no matching child keep their previous values.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        [Sirenix.OdinInspector.GUIColor(0, 1, 0)]
        public void UpdateRig()
        {
            foreach (var wing_data in m_AircraftData.wingData)
            {
                var w = Util.FindChildByName(gameObject, wing_data.name);
                if (w == null) continue;
                UpdateWingGeometry(wing_data, w);
            }
        }

        /// <summary>
        /// Rebuilds rig data from the database for the Model component's reference id and writes it
        /// to StreamingAssets/models. The plane branch reads model, prop wash, wing, control
        /// surface, engine and wheel rows; the truck branch reads wheel rows. Any other model type
        /// does nothing. A parse error throws partway through, after the Dynamics child has already
        /// been cleared.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void CreateRigFromDB()
        {
            var model = GetComponent<Model>();
            int id = model.referenceModelSetupData.referenceId;

            switch (model.modelType)
            {
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    {
                        var right = new Vector3(0.0f, 0.0f, 1.0f);
                        var forward = new Vector3(1.0f, 0.0f, 0.0f);
                        var up = Vector3.Cross(forward, right);

                        // The "Dynamics" child is found or created, then emptied, so running this
                        // again does not stack up objects from earlier runs.
                        var dynamics = Util.FindChildByName(gameObject, "Dynamics");
                        if (dynamics == null)
                        {
                            dynamics = new GameObject("Dynamics");
                            dynamics.transform.SetParent(gameObject.transform);
                        }
                        Util.DestroyAllChildren(dynamics);

                        m_AircraftData = new json.aircraft_data();

                        var dbm = DatabaseManager.instance;
                        // Every model_data row writes cg and drag, both defaulting to zero per
                        // row, so the last row returned wins; with no rows, the aircraft data
                        // keeps its constructor defaults.
                        string sqlDetail = "select * from model_objects where model_id = " + id + "  and class = 'model_data'";
                        var rows = DatabaseManager.ExecuteQueryEditorRefDB(sqlDetail);
                        foreach (var detail in rows.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var cgPosition = Vector3.zero;
                            var drag = Vector3.zero;

                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            // Attribute rows are matched by exact name. Unknown names are ignored,
                            // and missing ones leave the defaults in place.
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                if (name == "cg_position")
                                {
                                    cgPosition = Util.StringToVector3(value, ',');
                                }
                                if (name == "drag")
                                {
                                    drag = Util.StringToVector3(value, ',');
                                }
                            }

                            m_AircraftData.cgPosition = new json.vec4(cgPosition.x, cgPosition.y, cgPosition.z);
                            m_AircraftData.drag = new json.vec4(drag.x, drag.y, drag.z);
                        }

                        string sqlProp = "select * from model_objects where model_id = " + id + "  and class = 'prop_wash_data'";
                        var prop = DatabaseManager.ExecuteQueryEditorRefDB(sqlProp);
                        foreach (var detail in prop.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var propWashProp = new json.aircraft_prop_wash_data();
                            propWashProp.name = Util.GetFieldValue(detail, "ident");

                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                if (name == "propwashSource")
                                {
                                    propWashProp.propwashSource = value;
                                }
                                if (name == "strength")
                                {
                                    // InvariantCulture makes "0.01" parse the same way under every
                                    // system locale.
                                    propWashProp.strength = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "affected_sections")
                                {
                                    // Example: "1,false,2" gives [1,0,1], since any non-zero
                                    // integer counts as true. A token that is neither an integer
                                    // nor a bool makes bool.Parse throw.
                                    var tmp0 = value.Split(',');
                                    // Each entry is "true"/"false" or 1/0, and is stored as 1 or
                                    // 0.
                                    var tmp1 = System.Array.ConvertAll(tmp0, s => { int n; return int.TryParse(s, out n) ? n != 0 : bool.Parse(s); });
                                    var tmp2 = new List<bool>(tmp1);
                                    var tmp3 = new List<int>(new int[tmp2.Count]);
                                    for (var i = 0; i < tmp2.Count; i++)
                                    {
                                        tmp3[i] = tmp2[i] ? 1 : 0;
                                    }
                                    propWashProp.affectedSections = tmp3;
                                }
                                if (name == "section_multipliers")
                                {
                                    var tmp0 = value.Split(',');
                                    // Example: "1,0.5" gives [1, 0.5]; a malformed token throws.
                                    propWashProp.sectionMultipliers = new List<float>(Array.ConvertAll(tmp0, x => float.Parse(x, CultureInfo.InvariantCulture)));
                                }
                            }

                            m_AircraftData.propWashData.Add(propWashProp);
                        }

                        string sqlWing = "select * from model_objects where model_id = " + id + " and class = 'wing_data'";
                        var wing = DatabaseManager.ExecuteQueryEditorRefDB(sqlWing);
                        foreach (var detail in wing.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var wingProp = new json.aircraft_wing_data();
                            wingProp.name = Util.GetFieldValue(detail, "ident");

                            var targetWorldPosition = Vector3.zero;
                            var targetETlerAngles = Vector3.zero;
                            var targetScale = Vector3.zero;

                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                if (name == "position")
                                {
                                    targetWorldPosition = Util.StringToVector3(value, ',');
                                }
                                if (name == "rotation")
                                {
                                    targetETlerAngles = Util.StringToVector3(value, ',');
                                }
                                if (name == "scale")
                                {
                                    targetScale = Util.StringToVector3(value, ',');
                                }

                                if (name == "sections")
                                {
                                    // Parsed with the current culture, unlike the float fields.
                                    wingProp.sectionCount = int.Parse(value);
                                }
                                if (name == "aoaMultiplier")
                                {
                                    wingProp.aoaMultiplier = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "cdMultiplier")
                                {
                                    wingProp.cdMultiplier = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "clMultiplier")
                                {
                                    wingProp.clMultiplier = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "cmMultiplier")
                                {
                                    wingProp.cmMultiplier = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "aerofoilName")
                                {
                                    wingProp.aerofoilName = value;
                                }
                                if (name == "subDivision")
                                {
                                    var v1 = Util.StringToVector3(value, ',');
                                    wingProp.subDivision = new json.vec4(v1.x, v1.y, v1.z);
                                }
                            }

                            // CreateRig stores each wing's scale as UpdateWingGeometry's size,
                            // which is the bounds extents (half the box), so doubling turns a
                            // stored 0.5 back into a full size of 1.
                            targetScale *= 2;

                            {
                                // A temporary object with the stored local pose lets
                                // UpdateWingGeometry measure the wing. GetBounds adds a default
                                // unit BoxCollider, so the measured size is that unit box scaled
                                // by targetScale. The object is destroyed afterwards.
                                var go = new GameObject(wingProp.name);
                                go.transform.SetParent(dynamics.transform, false);
                                go.transform.localPosition = targetWorldPosition;
                                go.transform.localRotation = Quaternion.Euler(targetETlerAngles);
                                go.transform.localScale = targetScale;
                                wingProp.localTransform = GetTransform(targetWorldPosition, Quaternion.Euler(targetETlerAngles), targetScale);

                                UpdateWingGeometry(wingProp, go);
                                Util.Destroy(go);
                            }

                            m_AircraftData.wingData.Add(wingProp);
                        }

                        string sqlAero = "select * from model_objects where model_id = " + id + "  and class = 'control_surface_data'";
                        var aero = DatabaseManager.ExecuteQueryEditorRefDB(sqlAero);
                        foreach (var detail in aero.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var aeroProp = new json.aircraft_control_surface_data();
                            aeroProp.name = Util.GetFieldValue(detail, "ident");

                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                // Both "invert" and "reverse" set the reverse flag, so when both
                                // rows exist, the one returned later wins.
                                if (name == "invert")
                                {
                                    aeroProp.reverse = bool.Parse(value);
                                }
                                if (name == "rootHingeDistanceFromTrailingEdge")
                                {
                                    aeroProp.rootHingeDistanceFromTrailingEdge = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "tipHingeDistanceFromTrailingEdge")
                                {
                                    aeroProp.tipHingeDistanceFromTrailingEdge = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "modelRotationAxis")
                                {
                                    var val = Util.StringToVector3(value, ',');
                                    aeroProp.modelRotationAxis = new json.vec4(val.x, val.y, val.z);
                                }
                                if (name == "surfaceId")
                                {
                                    aeroProp.surfaceId = int.Parse(value);
                                }
                                if (name == "aoaMultiplier")
                                {
                                    aeroProp.aoaMultiplier = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "reverse")
                                {
                                    aeroProp.reverse = bool.Parse(value);
                                }
                            }

                            m_AircraftData.controlSurfaceData.Add(aeroProp);
                        }

                        string sqlEng = "select * from model_objects where model_id = " + id + "  and class = 'engine_data'";
                        var eng = DatabaseManager.ExecuteQueryEditorRefDB(sqlEng);
                        foreach (var detail in eng.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var engProp = new json.aircraft_engine_data();
                            engProp.name = Util.GetFieldValue(detail, "ident");

                            var targetWorldPosition = Vector3.zero;
                            var targetETlerAngles = Vector3.zero;
                            var targetScale = Vector3.zero;
                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                if (name == "position")
                                {
                                    targetWorldPosition = Util.StringToVector3(value, ',');
                                }
                                if (name == "rotation")
                                {
                                    targetETlerAngles = Util.StringToVector3(value, ',');
                                }
                                if (name == "scale")
                                {
                                    targetScale = Util.StringToVector3(value, ',');
                                }
                            }

                            {
                                // The engine's temporary object is only used alongside recording
                                // its local transform and is destroyed straight away.
                                var go = new GameObject(engProp.name);
                                go.transform.SetParent(dynamics.transform, false);
                                go.transform.localPosition = targetWorldPosition;
                                go.transform.localRotation = Quaternion.Euler(targetETlerAngles);
                                go.transform.localScale = targetScale;
                                engProp.localTransform = GetTransform(targetWorldPosition, Quaternion.Euler(targetETlerAngles), targetScale);
                                Util.Destroy(go);
                            }

                            m_AircraftData.engineData.Add(engProp);
                        }

                        string sqlWheel = "select * from model_objects where model_id = " + id + "  and class = 'wheel_data'";
                        var sqlWheelQuery = DatabaseManager.ExecuteQueryEditorRefDB(sqlWheel);
                        foreach (var detail in sqlWheelQuery.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var wheelProp = new json.aircraft_wheel_data();
                            wheelProp.name = Util.GetFieldValue(detail, "ident");

                            var targetWorldPosition = Vector3.zero;
                            var targetETlerAngles = Vector3.zero;
                            var targetScale = Vector3.zero;
                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                if (name == "position")
                                {
                                    targetWorldPosition = Util.StringToVector3(value, ',');
                                }
                                if (name == "rotation")
                                {
                                    targetETlerAngles = Util.StringToVector3(value, ',');
                                }
                                if (name == "scale")
                                {
                                    targetScale = Util.StringToVector3(value, ',');
                                }

                                if (name == "radius")
                                {
                                    wheelProp.radius = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "wheelDamping")
                                {
                                    wheelProp.wheelDamping = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "mass")
                                {
                                    wheelProp.mass = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "suspensionDistance")
                                {
                                    wheelProp.suspensionDistance = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "springRate")
                                {
                                    wheelProp.springRate = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "suspensionDamper")
                                {
                                    wheelProp.suspensionDamper = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "forwardExtremumSlip")
                                {
                                    wheelProp.forwardExtremumSlip = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "forwardExtrememValue")
                                {
                                    wheelProp.forwardExtrememValue = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "forwardAsymptoteSlip")
                                {
                                    wheelProp.forwardAsymptoteSlip = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "forwardAsymptoteValue")
                                {
                                    wheelProp.forwardAsymptoteValue = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "forwardStiffness")
                                {
                                    wheelProp.forwardStiffness = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "sidewaysExtremumSlip")
                                {
                                    wheelProp.sidewaysExtremumSlip = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "sidewaysAsymptoteSlip")
                                {
                                    wheelProp.sidewaysAsymptoteSlip = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "sidewaysAsymptoteValue")
                                {
                                    wheelProp.sidewaysAsymptoteValue = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                                if (name == "sidewaysStiffness")
                                {
                                    wheelProp.sidewaysStiffness = float.Parse(value, CultureInfo.InvariantCulture);
                                }
                            }

                            {
                                var go = new GameObject(wheelProp.name);
                                go.transform.SetParent(dynamics.transform, false);
                                go.transform.localPosition = targetWorldPosition;
                                go.transform.localRotation = Quaternion.Euler(targetETlerAngles);
                                go.transform.localScale = targetScale;
                                wheelProp.localTransform = GetTransform(targetWorldPosition, Quaternion.Euler(targetETlerAngles), targetScale);
                                Util.Destroy(go);
                            }

                            m_AircraftData.wheelData.Add(wheelProp);
                        }

                        // Creates one lasting WheelCollider object per wheel under Dynamics. The
                        // stored local position and orientation are assigned as world position and
                        // rotation, while scale is set as local scale.
                        foreach (var wheel in m_AircraftData.wheelData)
                        {
                            var go = new GameObject(wheel.name);
                            go.transform.SetParent(dynamics.transform);
                            var c = go.AddComponent<WheelCollider>();
                            c.radius = wheel.radius;
                            c.suspensionDistance = wheel.suspensionDistance;

                            var transform = wheel.localTransform;
                            var worldPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
                            var worldRot = new Quaternion(transform.orientation.x, transform.orientation.y, transform.orientation.z, transform.orientation.w);
                            var worldScale = new Vector3(transform.scale.x, transform.scale.y, transform.scale.z);

                            go.transform.position = worldPos;
                            go.transform.rotation = worldRot;
                            go.transform.localScale = worldScale;
                        }

                        {
                            // "(Clone)" is removed so an instantiated prefab writes to the
                            // prefab's file name; "Glider(Clone)" writes Glider.modelrig.
                            // WriteAllText throws if the models folder does not exist.
                            var json = JsonUtility.ToJson(m_AircraftData, true);
                            var fileName = gameObject.name.Replace("(Clone)", string.Empty);
                            var path = Application.streamingAssetsPath + "/models/" + fileName + ".modelrig";
                            System.IO.File.WriteAllText(path, json);
                        }
                    }
                    break;

                case Model.ModelType.E_MODEL_TYPE_TRUCK:
                    {
                        // Same Dynamics reset as the plane branch, followed by fresh truck data.
                        var dynamics = Util.FindChildByName(gameObject, "Dynamics");
                        if (dynamics == null)
                        {
                            dynamics = new GameObject("Dynamics");
                            dynamics.transform.SetParent(gameObject.transform);
                        }
                        Util.DestroyAllChildren(dynamics);
                        m_TruckData = new json.truck_data();

                        string sqlWheel = "select * from model_objects where model_id = " + id + "  and class = 'wheel_data'";
                        var sqlWheelQuery = DatabaseManager.ExecuteQueryEditorRefDB(sqlWheel);
                        foreach (var detail in sqlWheelQuery.rows)
                        {
                            int objectId = Util.GetFieldValueAsInt(detail, "id");

                            var wheelProp = new json.vehicle_wheel_data();
                            wheelProp.name = Util.GetFieldValue(detail, "ident");

                            var targetWorldPosition = Vector3.zero;
                            var targetETlerAngles = Vector3.zero;
                            var targetScale = Vector3.zero;

                            string sqlAttr = "select * from object_attributes where object_id = " + objectId;
                            var attrRows = DatabaseManager.ExecuteQueryEditorRefDB(sqlAttr);
                            foreach (var attr in attrRows.rows)
                            {
                                var name = Util.GetFieldValue(attr, "name");
                                var value = Util.GetFieldValue(attr, "value");
                                if (name == "position")
                                {
                                    targetWorldPosition = Util.StringToVector3(value, ',');
                                }
                                if (name == "rotation")
                                {
                                    targetETlerAngles = Util.StringToVector3(value, ',');
                                }
                                if (name == "scale")
                                {
                                    targetScale = Util.StringToVector3(value, ',');
                                }
                            }

                            {
                                // Unlike the plane branch, these wheel objects are kept under
                                // Dynamics with their stored local pose.
                                var go = new GameObject(wheelProp.name);
                                go.transform.SetParent(dynamics.transform, false);
                                go.transform.localPosition = targetWorldPosition;
                                go.transform.localRotation = Quaternion.Euler(targetETlerAngles);
                                go.transform.localScale = targetScale;
                                wheelProp.localTransform = GetTransform(targetWorldPosition, Quaternion.Euler(targetETlerAngles), targetScale);
                            }

                            m_TruckData.wheelData.Add(wheelProp);
                        }

                        {
                            var json = JsonUtility.ToJson(m_TruckData, true);
                            var fileName = gameObject.name.Replace("(Clone)", string.Empty);
                            var path = Application.streamingAssetsPath + "/models/" + fileName + ".modelrig";
                            System.IO.File.WriteAllText(path, json);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a rig from this component's modelType. Helicopters get joint lookups, tail
        /// rigging and a hierarchy JSON file. Planes and trucks get rig data from child names under
        /// "Model", written as JSON plus a .sql file of INSERT statements.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void CreateRig()
        {
            if (modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
            {
                // BuildJointReferences must run before SetupTailRig, because the grip and fork
                // steps read the joints it stores.
                BuildJointReferences();
                SetupTailRig();
                SetupDataFile();
            }
            else
            {
                /////////////////////////////////////////////
                /// airplane or truck

                if (modelType == Model.ModelType.E_MODEL_TYPE_PLANE)
                {
                    m_AircraftData = new json.aircraft_data();

                    var dynamics = Util.FindChildByName(gameObject, "Dynamics");
                    if (dynamics == null)
                    {
                        dynamics = new GameObject("Dynamics");
                        dynamics.transform.SetParent(gameObject.transform);
                    }
                    Util.DestroyAllChildren(dynamics);

                    // Children are matched by case-sensitive substrings of their names, so one
                    // object can match several of the checks below.
                    var model = Util.FindChildByName(gameObject, "Model");
                    var children = Util.GetAllChildren(model);
                    foreach (var child in children)
                    {
                        // Each object whose name contains "SPINNER" becomes an engine entry with
                        // its local transform.
                        if (child.name.Contains("SPINNER"))
                        {
                            var engineData = new json.aircraft_engine_data();
                            engineData.name = child.name;
                            engineData.localTransform = GetLocalTransform(child);
                            m_AircraftData.engineData.Add(engineData);
                        }
                        if (child.name.Contains("AILERON"))
                        {
                            var aeroProp = new json.aircraft_control_surface_data();
                            aeroProp.name = child.name;
                            aeroProp.localTransform = GetLocalTransform(child);
                        }
                        if (child.name.Contains("ELEVATOR"))
                        {
                            var aeroProp = new json.aircraft_control_surface_data();
                            aeroProp.name = child.name;
                            aeroProp.localTransform = GetLocalTransform(child);
                        }
                        // A fuselage adds two wing entries with 8 sections: one with the child's
                        // local transform, and one from a root-level clone rotated to Euler
                        // (0,0,-90). The clone has no parent, so its local transform equals that
                        // world rotation. Instantiate appends "(Clone)" to the second entry's
                        // name.
                        if (child.name.Contains("FUSELAGE"))
                        {
                            var wingProp = new json.aircraft_wing_data();
                            wingProp.name = child.name;
                            wingProp.sectionCount = 8;
                            wingProp.localTransform = GetLocalTransform(child);

                            m_AircraftData.wingData.Add(wingProp);

                            var forwardWing = Instantiate(child);
                            var forwardWingProp = new json.aircraft_wing_data();
                            forwardWingProp.name = forwardWing.name;
                            forwardWingProp.sectionCount = 8;
                            var wingR = forwardWing.transform.rotation;
                            wingR = Quaternion.Euler(0, 0, -90);
                            forwardWing.transform.rotation = wingR;
                            forwardWingProp.localTransform = GetLocalTransform(forwardWing);
                            m_AircraftData.wingData.Add(forwardWingProp);
                            Util.Destroy(forwardWing);
                        }

                        // Wing, stabiliser and rudder objects get a 10-section entry with computed
                        // edge geometry; names that also contain "STRUT" are left out.
                        if (child.name.Contains("WING") || child.name.Contains("STAB") || child.name.Contains("RUDDER"))
                        {
                            if (!child.name.Contains("STRUT"))
                            {
                                var bounds = GetBounds(child);
                                var center = bounds.center;
                                var extents = bounds.size * 0.5f;

                                var min = center - extents;
                                var max = center + extents;

                                var wingProp = new json.aircraft_wing_data();
                                wingProp.name = child.name;
                                wingProp.sectionCount = 10;
                                wingProp.localTransform = GetLocalTransform(child);
                                UpdateWingGeometry(wingProp, child);

                                {
                                    // A rudder's orientation becomes 90 degrees about Z and its
                                    // scale becomes the rotated size. Example: size
                                    // (0.02,0.3,0.15) maps (x,y,z) to (-y,x,z), giving
                                    // (-0.3,0.02,0.15). Other wings get identity orientation and
                                    // scale equal to size.
                                    if (wingProp.name.Contains("RUDDER"))
                                    {
                                        var qq = Quaternion.AngleAxis(90.0f, Vector3.forward);
                                        var ss = qq * new Vector3(wingProp.size.x, wingProp.size.y, wingProp.size.z);

                                        wingProp.localTransform.orientation = new json.vec4(qq.x, qq.y, qq.z, qq.w);
                                        wingProp.localTransform.orientation = new json.vec4(qq.x, qq.y, qq.z, qq.w);
                                        wingProp.size = new json.vec4(ss.x, ss.y, ss.z);
                                        wingProp.localTransform.scale = new json.vec4(ss.x, ss.y, ss.z);
                                        wingProp.localTransform.scale = new json.vec4(ss.x, ss.y, ss.z);
                                    }
                                    else
                                    {
                                        var qq = Quaternion.identity;
                                        wingProp.localTransform.orientation = new json.vec4(qq.x, qq.y, qq.z, qq.w);
                                        wingProp.localTransform.orientation = new json.vec4(qq.x, qq.y, qq.z, qq.w);

                                        var ss = qq * new Vector3(wingProp.size.x, wingProp.size.y, wingProp.size.z);

                                        wingProp.localTransform.scale = new json.vec4(ss.x, ss.y, ss.z);
                                        wingProp.localTransform.scale = new json.vec4(ss.x, ss.y, ss.z);
                                    }
                                }

                                m_AircraftData.wingData.Add(wingProp);
                            }
                        }

                        // Each object whose name contains "WHEEL" becomes a wheel entry with its
                        // local transform.
                        if (child.name.Contains("WHEEL"))
                        {
                            var wheelData = new json.aircraft_wheel_data();
                            wheelData.name = child.name;
                            wheelData.localTransform = GetLocalTransform(child);
                            m_AircraftData.wheelData.Add(wheelData);
                        }
                    }

                    var json_str = JsonUtility.ToJson(m_AircraftData, true);
                    var fileName = gameObject.name.Replace("(Clone)", string.Empty);
                    // This branch writes ".modelrig.json", while CreateRigFromDB and the truck
                    // branch write ".modelrig".
                    var path = Application.streamingAssetsPath + "/models/" + fileName + ".modelrig.json";
                    System.IO.File.WriteAllText(path, json_str);

                    // In play mode, the application manager is told to reset the model after the
                    // file is written.
                    if (Application.isPlaying)
                    {
                        var am = ApplicationManager.instance;
                        am.ResetModel();
                    }

                    string sql = string.Empty;
                    string sqlFile = string.Empty;

                    var model_id = GetComponent<Model>().referenceModelSetupData.referenceId;

                    foreach (var wing in m_AircraftData.wingData)
                    {
                        var p = wing.localTransform.position;
                        var o = wing.localTransform.orientation;
                        var wingScale = new Vector3(wing.localTransform.scale.x, wing.localTransform.scale.y, wing.localTransform.scale.z);
                        var q = new Quaternion(o.x, o.y, o.z, o.w);
                        var e = q.eulerAngles;

                        // Each attribute insert finds its owner with (select max(id) from
                        // model_objects), so the statements have to run in the order written, with
                        // no other model_objects insert between them. EscapeSql doubles quotes in
                        // names: "Tom's wing" becomes "Tom''s wing".
                        sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'wing_data', '" + EscapeSql(wing.name) + "', 'Control', NULL);\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'position', '" + p.x.ToString(CultureInfo.InvariantCulture) + ", " + p.y.ToString(CultureInfo.InvariantCulture) + ", " + p.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        // Euler angles from Quaternion.eulerAngles lie in 0..360, so the identity
                        // gives "0, 0, 0" and the rudder orientation gives "0, 0, 90".
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'rotation', '" + e.x.ToString(CultureInfo.InvariantCulture) + ", " + e.y.ToString(CultureInfo.InvariantCulture) + ", " + e.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'scale', '" + wingScale.x.ToString(CultureInfo.InvariantCulture) + ", " + wingScale.y.ToString(CultureInfo.InvariantCulture) + ", " + wingScale.z.ToString(CultureInfo.InvariantCulture) + "');\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sections', '10');\n";
                        // Rudders, found by a case-insensitive name check, get the first aerofoil
                        // name; all other wings get the second.
                        if (wing.name.ToLower().Contains("rudder"))
                        {
                            sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'aerofoilName', 'NACA 0009 (symmetrical)');\n";
                        }
                        else
                        {
                            sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'aerofoilName', 'NACA 23016');\n";
                        }
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'controlSurfaceName', '');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'propWashName', '');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'groundEffectName', '');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'aoaMultiplier', '1.0');\n";
                        sql += "\n";
                    }

                    // One prop wash object is written per wing entry, with every section affected
                    // at multiplier 1. For sectionCount 10, both lists become ten comma-separated
                    // "1" values, since 1.0f formats as "1".
                    foreach (var prop in m_AircraftData.wingData)
                    {
                        var p = prop.localTransform.position;
                        var o = prop.localTransform.orientation;
                        var wingScale = new Vector3(prop.localTransform.scale.x, prop.localTransform.scale.y, prop.localTransform.scale.z);
                        var q = new Quaternion(o.x, o.y, o.z, o.w);
                        var e = q.eulerAngles;

                        var pp = new json.aircraft_prop_wash_data();
                        pp.affectedSections = new List<int>(new int[prop.sectionCount]);
                        pp.sectionMultipliers = new List<float>(new float[prop.sectionCount]);
                        for (var i = 0; i < pp.affectedSections.Count; i++)
                        {
                            pp.affectedSections[i] = 1;
                        }
                        for (var i = 0; i < pp.sectionMultipliers.Count; i++)
                        {
                            pp.sectionMultipliers[i] = 1.0f;
                        }

                        sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'prop_wash_data', '" + EscapeSql(prop.name) + "', 'Control', NULL);\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'propwashSource', '');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'strength', '0.01');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'affected_sections', '" + string.Join(",", Array.ConvertAll(pp.affectedSections.ToArray(), x => x.ToString())) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'section_multipliers', '" + string.Join(",", Array.ConvertAll(pp.sectionMultipliers.ToArray(), x => x.ToString(CultureInfo.InvariantCulture))) + "');\n";
                        sql += "\n";
                    }

                    // One control surface object per wing entry, each with the same fixed default
                    // attributes.
                    foreach (var aero in m_AircraftData.wingData)
                    {
                        sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'control_surface_data', '" + EscapeSql(aero.name) + "', 'Control', NULL);\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'invert', 'false');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'axisName', '');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'wingName', 'Rudder');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'maxDeflectionPos', '90.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'maxDeflectionNeg', '-90.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'rootHingeDistanceFromTrailingEdge', '0.1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'tipHingeDistanceFromTrailingEdge', '0.1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'modelRotationAxis', '0, 1, 0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'surfaceId', '-1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'aoaMultiplier', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'affectedSections', '');\n";
                        sql += "\n";
                    }

                    // Wheel objects are written with their stored pose plus fixed default physics
                    // values.
                    foreach (var wheel in m_AircraftData.wheelData)
                    {
                        var p = wheel.localTransform.position;
                        var o = wheel.localTransform.orientation;
                        var scale = wheel.localTransform.scale;
                        var q = new Quaternion(o.x, o.y, o.z, o.w);
                        var e = q.eulerAngles;
                        sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'wheel_data', '" + EscapeSql(wheel.name) + "', 'Control', NULL);\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'position', '" + p.x.ToString(CultureInfo.InvariantCulture) + ", " + p.y.ToString(CultureInfo.InvariantCulture) + ", " + p.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'rotation', '" + e.x.ToString(CultureInfo.InvariantCulture) + ", " + e.y.ToString(CultureInfo.InvariantCulture) + ", " + e.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'scale', '" + scale.x.ToString(CultureInfo.InvariantCulture) + ", " + scale.y.ToString(CultureInfo.InvariantCulture) + ", " + scale.z.ToString(CultureInfo.InvariantCulture) + "');\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'mass', '0.1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'radius', '0.02');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'wheelDamping', '0.25');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'suspensionDistance', '0.1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'springRate', '10.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'suspensionDamper', '0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardExtremumSlip', '0.4');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardExtrememValue', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardAsymptoteSlip', '0.8');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardAsymptoteValue', '0.5');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardStiffness', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysExtremumSlip', '0.2');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysExtrememValue', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysAsymptoteSlip', '0.5');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysAsymptoteValue', '0.5');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysStiffness', '1.0');\n";
                        sql += "\n";
                    }

                    // Engine objects are written with their stored pose and a fixed forceAtMaxRPM.
                    foreach (var eng in m_AircraftData.engineData)
                    {
                        var p = eng.localTransform.position;
                        var o = eng.localTransform.orientation;
                        var scale = new Vector3(eng.localTransform.scale.x, eng.localTransform.scale.y, eng.localTransform.scale.z);
                        var q = new Quaternion(o.x, o.y, o.z, o.w);
                        var e = q.eulerAngles;

                        sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'engine_data', '" + EscapeSql(eng.name) + "', 'Control', NULL);\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'position', '" + p.x.ToString(CultureInfo.InvariantCulture) + ", " + p.y.ToString(CultureInfo.InvariantCulture) + ", " + p.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'rotation', '" + e.x.ToString(CultureInfo.InvariantCulture) + ", " + e.y.ToString(CultureInfo.InvariantCulture) + ", " + e.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'scale', '" + scale.x.ToString(CultureInfo.InvariantCulture) + ", " + scale.y.ToString(CultureInfo.InvariantCulture) + ", " + scale.z.ToString(CultureInfo.InvariantCulture) + "');\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forceAtMaxRPM', '4000');\n";
                        sql += "\n";
                    }

                    // The model_data row uses the object's full name, escaped, while the file
                    // names below use the name without "(Clone)".
                    sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'model_data', '" + EscapeSql(gameObject.name) + "', 'Control', NULL);\n";

                    var cgPosition = Vector3.zero;
                    {
                        var drag = new Vector3(0.1f, 0.1f, 0.01f);
                        {
                            // cgPosition is zero here, so it prints as "0, 0, 0" under any culture
                            // even without InvariantCulture.
                            sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'cg_position', '" + cgPosition.x + ", " + cgPosition.y + ", " + cgPosition.z + "');\n";
                            sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'drag', '" + drag.x.ToString(CultureInfo.InvariantCulture) + ", " + drag.y.ToString(CultureInfo.InvariantCulture) + ", " + drag.z.ToString(CultureInfo.InvariantCulture) + "');\n";

                            var sqlPath = Application.streamingAssetsPath + "/models/" + fileName + ".sql";
                            System.IO.File.WriteAllText(sqlPath, sql + sqlFile);
                        }
                    }
                }
                else if (modelType == Model.ModelType.E_MODEL_TYPE_TRUCK)
                {
                    m_TruckData = new json.truck_data();

                    var model = Util.FindChildByName(gameObject, "Model");
                    var children = Util.GetAllChildren(model);
                    foreach (var child in children)
                    {
                        // Only children with one of these four exact names become truck wheel
                        // entries.
                        if (child.name == "WheelFrontLeft" || child.name == "WheelFrontRight" || child.name == "WheelRearLeft" || child.name == "WheelRearRight")
                        {
                            var wheelData = new json.vehicle_wheel_data();
                            wheelData.name = child.name;
                            wheelData.localTransform = GetLocalTransform(child);
                            m_TruckData.wheelData.Add(wheelData);
                        }
                    }

                    var json_str = JsonUtility.ToJson(m_TruckData, true);
                    var fileName = gameObject.name.Replace("(Clone)", string.Empty);
                    var path = Application.streamingAssetsPath + "/models/" + fileName + ".modelrig";
                    System.IO.File.WriteAllText(path, json_str);

                    string sql = string.Empty;
                    string sqlFile = string.Empty;

                    var model_id = GetComponent<Model>().referenceModelSetupData.referenceId;


                    foreach (var wheel in m_TruckData.wheelData)
                    {
                        var p = wheel.localTransform.position;
                        var o = wheel.localTransform.orientation;
                        var scale = wheel.localTransform.scale;
                        var q = new Quaternion(o.x, o.y, o.z, o.w);
                        var e = q.eulerAngles;
                        // Uses the same max(id) ordering rule as the plane inserts.
                        sql += "INSERT INTO `model_objects` VALUES(NULL, " + model_id + ", 'wheel_data', '" + wheel.name + "', 'Control', NULL);\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'position', '" + p.x.ToString(CultureInfo.InvariantCulture) + ", " + p.y.ToString(CultureInfo.InvariantCulture) + ", " + p.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'rotation', '" + e.x.ToString(CultureInfo.InvariantCulture) + ", " + e.y.ToString(CultureInfo.InvariantCulture) + ", " + e.z.ToString(CultureInfo.InvariantCulture) + "');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'scale', '" + scale.x.ToString(CultureInfo.InvariantCulture) + ", " + scale.y.ToString(CultureInfo.InvariantCulture) + ", " + scale.z.ToString(CultureInfo.InvariantCulture) + "');\n";

                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'mass', '0.1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'radius', '0.02');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'wheelDamping', '0.25');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'suspensionDistance', '0.1');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'springRate', '10.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'suspensionDamper', '0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardExtremumSlip', '0.4');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardExtrememValue', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardAsymptoteSlip', '0.8');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardAsymptoteValue', '0.5');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'forwardStiffness', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysExtremumSlip', '0.2');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysExtrememValue', '1.0');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysAsymptoteSlip', '0.5');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysAsymptoteValue', '0.5');\n";
                        sql += "INSERT INTO `object_attributes` VALUES(NULL, (select max(id) from model_objects), 'sidewaysStiffness', '1.0');\n";
                        sql += "\n";
                    }

                    {
                        var sqlPath = Application.streamingAssetsPath + "/models/" + fileName + ".sql";
                        System.IO.File.WriteAllText(sqlPath, sql + sqlFile);
                    }
                }
            }
        }

        /// <summary>
        /// Changing the servo joint's class removes it from BuildJointReferences'
        /// class='constraint' query; ConnentTailServo sets the class back.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void DisconnentTailServo()
        {
            var servoIdent = "D6.059";
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
            string sql = "Update model_objects set class='constraint_' where ident = '" + servoIdent + "' and model_id='" + data.referenceId + "'";
            PluginManager.ExecuteQueryEditorRefDB(sql);
        }

        /// <summary>
        /// Two-step lookup: find model_objects rows for the ident and reference id, then scan each
        /// row's attributes and return the first "actor0" value. Returns an empty string if none is
        /// found. GetActor1, GetAnchor0 and GetAnchor1 repeat this for their own attribute name.
        /// </summary>
        private string GetActor0(string ident)
        {
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
            string sql = "select * from model_objects where ident = '" + EscapeSql(ident) + "' and model_id = '" + data.referenceId + "'";
            var detailRows = PluginManager.ExecuteQueryEditorRefDB(sql);
            foreach (var detail in detailRows.rows)
            {
                var objId = Util.GetFieldValueAsInt(detail, "id");

                string sql2 = "select * from object_attributes where object_id = '" + objId + "'";
                var chainRows = PluginManager.ExecuteQueryEditorRefDB(sql2);
                foreach (var row in chainRows.rows)
                {
                    var name0 = Util.GetFieldValue(row, "name");
                    var value = Util.GetFieldValue(row, "value");
                    if (name0 == "actor0")
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same two-query lookup as GetActor0 for the "actor1" attribute, returning an empty string
        /// when none is found.
        /// </summary>
        private string GetActor1(string ident)
        {
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
            string sql = "select * from model_objects where ident = '" + EscapeSql(ident) + "' and model_id = '" + data.referenceId + "'";
            var detailRows = PluginManager.ExecuteQueryEditorRefDB(sql);
            foreach (var detail in detailRows.rows)
            {
                var objId = Util.GetFieldValueAsInt(detail, "id");

                string sql2 = "select * from object_attributes where object_id = '" + objId + "'";
                var chainRows = PluginManager.ExecuteQueryEditorRefDB(sql2);
                foreach (var row in chainRows.rows)
                {
                    var name0 = Util.GetFieldValue(row, "name");
                    var value = Util.GetFieldValue(row, "value");
                    if (name0 == "actor1")
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same two-query lookup for the "anchor0" attribute; SetupAnchor and SetupTailServo use
        /// the result as an object name.
        /// </summary>
        private string GetAnchor0(string ident)
        {
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
            string sql = "select * from model_objects where ident = '" + EscapeSql(ident) + "' and model_id = '" + data.referenceId + "'";
            var detailRows = PluginManager.ExecuteQueryEditorRefDB(sql);
            foreach (var detail in detailRows.rows)
            {
                var objId = Util.GetFieldValueAsInt(detail, "id");

                string sql2 = "select * from object_attributes where object_id = '" + objId + "'";
                var chainRows = PluginManager.ExecuteQueryEditorRefDB(sql2);
                foreach (var row in chainRows.rows)
                {
                    var name0 = Util.GetFieldValue(row, "name");
                    var value = Util.GetFieldValue(row, "value");
                    if (name0 == "anchor0")
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same two-query lookup for the "anchor1" attribute.
        /// </summary>
        private string GetAnchor1(string ident)
        {
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
            string sql = "select * from model_objects where ident = '" + EscapeSql(ident) + "' and model_id = '" + data.referenceId + "'";
            var detailRows = PluginManager.ExecuteQueryEditorRefDB(sql);
            foreach (var detail in detailRows.rows)
            {
                var objId = Util.GetFieldValueAsInt(detail, "id");

                string sql2 = "select * from object_attributes where object_id = '" + objId + "'";
                var chainRows = PluginManager.ExecuteQueryEditorRefDB(sql2);
                foreach (var row in chainRows.rows)
                {
                    var name0 = Util.GetFieldValue(row, "name");
                    var value = Util.GetFieldValue(row, "value");
                    if (name0 == "anchor1")
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Doubles each single quote so a name stays inside its quoted SQL literal; null is
        /// returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Sets the servo joint's class back to 'constraint', so BuildJointReferences picks it up
        /// again.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void ConnentTailServo()
        {
            var servoIdent = "TailBoomPushRod";

            var servoIdent0 = "D6.059";
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;

            string sql = "select * from model_objects where ident = '" + servoIdent0 + "' and model_id='" + data.referenceId + "'";
            var rows = PluginManager.ExecuteQueryEditorRefDB(sql);
            foreach (var row in rows.rows)
            {
                var objId = Util.GetFieldValueAsInt(row, "id");
                string sql2 = "select * from object_attributes where object_id = '" + objId + "'";
                var rows2 = PluginManager.ExecuteQueryEditorRefDB(sql2);
                foreach (var row0 in rows2.rows)
                {
                    var name0 = Util.GetFieldValue(row0, "name");
                    var value = Util.GetFieldValue(row0, "value");
                }
            }

            string sql1 = "Update model_objects set class='constraint' where ident = '" + servoIdent0 + "' and model_id='" + data.referenceId + "'";
            PluginManager.ExecuteQueryEditorRefDB(sql1);
        }

        /// <summary>
        /// Clears and rebuilds m_JointData from every constraint row of the reference model,
        /// reading each row's attributes into a JointData and choosing its pointName key. Running
        /// it again gives a fresh table and never merges with old entries.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void BuildJointReferences()
        {
            m_JointData.Clear();
            var model = GetComponent<Model>();
            var data = model.referenceModelSetupData;
            string sqlDetail = "select * from model_objects where model_id='" + data.referenceId + "' and class='constraint'";
            var rows = PluginManager.ExecuteQueryEditorRefDB(sqlDetail);
            foreach (var detail in rows.rows)
            {
                int objId = Util.GetFieldValueAsInt(detail, "id");
                string ident = Util.GetFieldValue(detail, "ident");

                string sqlAttr = "select * from object_attributes where object_id = '" + objId + "'";
                var attrRows = PluginManager.ExecuteQueryEditorRefDB(sqlAttr);

                var data0 = new JointData();
                data0.objectId = objId;
                data0.ident = ident;
                foreach (var attr in attrRows.rows)
                {
                    var name0 = Util.GetFieldValue(attr, "name");
                    var value = Util.GetFieldValue(attr, "value");
                    if (name0 == "actor0")
                    {
                        data0.actor0 = value;
                    }
                    if (name0 == "actor1")
                    {
                        data0.actor1 = value;
                    }
                    if (name0 == "anchor0")
                    {
                        data0.anchor0 = value;
                    }
                    if (name0 == "anchor1")
                    {
                        data0.anchor1 = value;
                    }
                    if (name0 == "scenenode")
                    {
                        data0.sceneNode = value;
                    }
                    if (name0 == "ctype")
                    {
                        data0.ctype = value;
                    }
                    if (name0 == "tlimits")
                    {
                        // Limits are space-separated, unlike the comma-separated vectors read
                        // elsewhere.
                        data0.tLimits = Util.StringToVector3(value, ' ');
                    }
                    if (name0 == "alimits")
                    {
                        data0.aLimits = Util.StringToVector3(value, ' ');
                    }
                }

                // pointName defaults to sceneNode; the rules below rename some Tail joints to the
                // keys SetupTailGrips and SetupTailFork ask for.
                var pointName = data0.sceneNode;
                if (data0.sceneNode.Contains("Tail"))
                {
                    // A Tail Holder/Grip joint with an actor equal to "null" becomes "tailHolder1"
                    // if sceneNode contains the digit 1 anywhere, otherwise "tailHolder0". So
                    // "TailGripHolder1" maps to tailHolder1 and "TailGripHolder" to tailHolder0.
                    // Without a "null" actor, the name stays as sceneNode.
                    if (data0.sceneNode.Contains("Holder") || data0.sceneNode.Contains("Grip"))
                    {
                        if (data0.actor0 == "null" || data0.actor1 == "null")
                        {
                            if (data0.sceneNode.Contains("1"))
                            {
                                pointName = "tailHolder1";
                            }
                            else
                            {
                                pointName = "tailHolder0";
                            }
                        }
                    }
                    // Fork or T-type arm joints attached to a slider, and slider joints attached
                    // to a fork or arm, all map to "tailForkToSlider"; when several match, the
                    // last one read is stored.
                    if (data0.sceneNode.Contains("Fork") || data0.sceneNode.Contains("T_TypeArm"))
                    {
                        if (data0.actor0.Contains("Slider") || data0.actor1.Contains("Slider"))
                        {
                            pointName = "tailForkToSlider";
                        }
                    }
                    if (data0.sceneNode.Contains("Slider"))
                    {
                        if (data0.actor0.Contains("Fork") || data0.actor1.Contains("T_TypeArm"))
                        {
                            pointName = "tailForkToSlider";
                        }
                        else if (data0.actor1.Contains("Fork") || data0.actor0.Contains("T_TypeArm"))
                        {
                            pointName = "tailForkToSlider";
                        }
                    }
                }

                data0.pointName = pointName;

                var json = JsonUtility.ToJson(data0);
                m_JointData[pointName] = data0;
            }
        }

        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void DisableConstraintBodies()
        {
        }

        /// <summary>
        /// Serializes this object's hierarchy through Util.ToJsonStruct to media/datafiles/models
        /// beside the Assets folder; "Heli(Clone)" writes Heli.json. Errors are logged rather than
        /// thrown.
        /// </summary>
        private void SetupDataFile()
        {
            try
            {
                var root = Util.ToJsonStruct(gameObject);
                var json = JsonUtility.ToJson(root, true);
                var fileName = gameObject.name.Replace("(Clone)", string.Empty);
                var path = System.IO.Path.Combine(Application.dataPath, "../media/datafiles/models/" + fileName + ".json");
                System.IO.File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Draws a green cross 0.2 units long along Z and Y at a world position, lasting 0.1
        /// seconds.
        /// </summary>
        public void DrawPoint(Vector3 positon)
        {
            var forward = Vector3.forward * 0.1f;
            var up = Vector3.up * 0.1f;
            if (Application.isPlaying)
            {
                GLDebug.DrawLine(positon + forward, positon - forward, Color.green, 0.1f);
                GLDebug.DrawLine(positon + up, positon - up, Color.green, 0.1f);
            }
            else
            {
                Debug.DrawLine(positon + forward, positon - forward, Color.green, 0.1f);
                Debug.DrawLine(positon + up, positon - up, Color.green, 0.1f);
            }
        }

        /// <summary>
        /// Draws a three-axis cross 0.02 units long, after converting a point in this object's
        /// local space to world space with rotation and position (no scale).
        /// </summary>
        public void DrawPoint(Vector3 positon, Color color)
        {
            var f = 0.01f;
            var forward = Vector3.forward * f;
            var up = Vector3.up * f;
            var right = Vector3.right * f;

            positon = gameObject.transform.rotation * positon;
            positon = positon + gameObject.transform.position;

            if (Application.isPlaying)
            {
                GLDebug.DrawLine(positon + forward, positon - forward, color, 0.1f);
                GLDebug.DrawLine(positon + up, positon - up, color, 0.1f);
                GLDebug.DrawLine(positon + right, positon - right, color, 0.1f);
            }
            else
            {
                Debug.DrawLine(positon + forward, positon - forward, color, 0.1f);
                Debug.DrawLine(positon + up, positon - up, color, 0.1f);
                Debug.DrawLine(positon + right, positon - right, color, 0.1f);
            }
        }

        /// <summary>
        /// Needs Camera.main, and GUI.Label only draws from OnGUI. The screen y is flipped because
        /// screen points start bottom-left and GUI rects start top-left; with a height of 1080, y
        /// 100 becomes 980.
        /// </summary>
        public void DrawText(GameObject go)
        {
            if (go)
            {
                var pt0 = Camera.main.WorldToScreenPoint(go.transform.position);
                GUI.Label(new Rect { position = new Vector2(pt0.x, Screen.height - pt0.y), size = Vector2.one * 200 }, go.name);
            }
        }

        /// <summary>
        /// Builds the same flipped 200-by-200 screen rect as DrawText at the object's position.
        /// </summary>
        public void DrawLabel(GameObject go)
        {
            if (go)
            {
                var pt0 = Camera.main.WorldToScreenPoint(go.transform.position);

                var displayRect = new Rect();
                displayRect.position = new Vector2(pt0.x, Screen.height - pt0.y);
                displayRect.size = Vector2.one * 200f;
            }
        }

        public void OnGUI()
        {
        }
    }
}
