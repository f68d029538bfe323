/*
 * Declares the enums that classify models, their states, parts, physics and sizes, and gathers
 * helper methods of the partial Model component. Two static methods first write the model id into
 * the sim_states table of the reference database. They then run a query whose subqueries read that
 * id back, and walk the matching components to derive a model size or a main blade length.
 * Instance methods walk the model's child game objects or its ModelComponents to compute world
 * bounds, pick objects for colour shifting, set shadow casting and render queues by render
 * quality, build default LOD levels and test whether an object belongs to the model. Several of
 * them catch exceptions and log them through Debug.LogException instead of letting them propagate.
 */
namespace weldetro
{
    using UnityEngine;                          // MonoBehaviour
    using System;                               // Serializable
    using System.Globalization;                 // CultureInfo
    using System.Collections.Generic;           // List<>
    using json;                                 // component_data
    using Sirenix.OdinInspector;
   
    /// <summary>Base model component, which all composite models are made of.</summary>
    public partial class Model : MonoBehaviour
    {
        /// <summary>
        /// Members run from ULTRA_LOW = 0 to ULTRA_HIGH = 4, UNASSIGNED is 5 and the closing COUNT
        /// member is 6, so it counts every member before it, UNASSIGNED included.
        /// </summary>
        public enum ELodQuality
        {
            E_LOD_QUALITY_ULTRA_LOW, E_LOD_QUALITY_LOW, E_LOD_QUALITY_MEDIUM, E_LOD_QUALITY_HIGH, E_LOD_QUALITY_ULTRA_HIGH, E_LOD_QUALITY_UNASSIGNED, E_RENDER_QUALITY_COUNT
        }

        public enum MeshType
        {
            MESH_SPHERES,
            MESH_SHADOW,
            MESH_COLLISION,
            MESH_MAINROTORATSPEED,
            MESH_TAILROTORATSPEED,
            MESH_TAILBOOMFIXING2,
            MESH_CANOPYFIXING,
            MESH_PITCHGUAGE,
        }

        /// <summary>
        /// UNKNOWN is pinned to -1, so INITIALISE starts at 0 and COUNT comes out as 12, the number
        /// of states after UNKNOWN; members take implicit values in order, so inserting one shifts
        /// the number behind every later member.
        /// </summary>
        public enum ModelStates
        {
            MODEL_STATE_UNKNOWN = -1,
            MODEL_STATE_INITIALISE,
            MODEL_STATE_READY,
            MODEL_STATE_IDLE,
            MODEL_STATE_TRANSITION,
            MODEL_STATE_PREVIEW,
            MODEL_STATE_FLIGHT,
            MODEL_STATE_WORKBENCH,
            MODEL_STATE_PLAYBACK,
            MODEL_STATE_CAPTURE,
            MODEL_STATE_CG,
            MODEL_STATE_IN_ACTIVE,
            MODEL_STATE_AVATAR,
            MODEL_STATE_COUNT,
        }

        /// <summary>
        /// NONE is 0 and CRASH is 5, which makes COUNT 6; as with the other enums here, reordering
        /// changes the value of every later member.
        /// </summary>
        public enum ModelFlightStates
        {
            MODEL_FLIGHT_STATE_NONE,
            MODEL_FLIGHT_STATE_NORMAL,
            MODEL_FLIGHT_STATE_DESTROYED,
            MODEL_FLIGHT_STATE_RESET,
            MODEL_FLIGHT_STATE_LAUNCH,
            MODEL_FLIGHT_STATE_CRASH,
            MODEL_FLIGHT_STATE_COUNT,
        }

        public enum ModelWorkbenchStates
        {
            MODEL_WORKBENCH_STATE_NONE,
            MODEL_WORKBENCH_STATE_NORMAL,
            MODEL_WORKBENCH_STATE_RESET,
            MODEL_WORKBENCH_STATE_COUNT,
        }

        public enum ConstraintType
		{
			NONE,
			ROTATION_LIMIT_HINGE
		}

		public enum PartType
		{
			NONE,
            GEAR,
			PINION,
			WISHBONE,
			SUSPENSION_SPRING,
			SUSPENSION_UPPER,
			SUSPENSION_LOWER,
			WHEEL_HUB,
			SERVO_HORN,
			STEERING_SERVO_HORN,
			THROTTLE_SERVO_HORN,
			STEERING_ARM,
		}

		public enum ModelPhysicsType
		{
			E_MODEL_PHYSICS_TYPE_HELICOPTER,
			E_MODEL_PHYSICS_TYPE_HELICOPTER_CSHARP,
			E_MODEL_PHYSICS_TYPE_HELICOPTER_CPLUSPLUS,
			E_MODEL_PHYSICS_TYPE_PLANE,
			E_MODEL_PHYSICS_TYPE_PLANE_CSHARP,
			E_MODEL_PHYSICS_TYPE_PLANE_CPLUSPLUS,
			E_MODEL_PHYSICS_TYPE_CAR,
			E_MODEL_PHYSICS_TYPE_CAR_CSHARP,
			E_MODEL_PHYSICS_TYPE_CAR_CUSTOM,
			E_MODEL_PHYSICS_TYPE_COUNT,
		}

		/// <summary>
		/// Enum values are positions, not the sizes themselves: E_SIZE_120 is 0, E_SIZE_700 is 11
		/// and E_SIZE_800 is 12, then E_SIZE_1_32TH = 13 to E_SIZE_1_5TH = 21, and E_SIZE_UNKNOWN
		/// is 22.
		/// </summary>
		public enum ModelSize
		{
			E_SIZE_120,
			E_SIZE_130,
			E_SIZE_180,
			E_SIZE_250,
			E_SIZE_280,
			E_SIZE_380,
			E_SIZE_450,
			E_SIZE_480,
			E_SIZE_500,
			E_SIZE_550,
			E_SIZE_600,
			E_SIZE_700,
			E_SIZE_800,
			E_SIZE_1_32TH,
			E_SIZE_1_27TH,
			E_SIZE_1_24TH,
			E_SIZE_1_18TH,
			E_SIZE_1_12TH,
			E_SIZE_1_10TH,
			E_SIZE_1_8TH,
			E_SIZE_1_6TH,
			E_SIZE_1_5TH,
			E_SIZE_UNKNOWN
		}
		public enum ModelType
        {
            E_MODEL_TYPE_BASIC,
            E_MODEL_TYPE_HELICOPTER,
            E_MODEL_TYPE_PLANE,
            E_MODEL_TYPE_GLIDER,
            E_MODEL_TYPE_CAR,
            E_MODEL_TYPE_BASIC_RIG,
            E_MODEL_TYPE_MULTI_ROTOR,
            E_MODEL_TYPE_MISC,
            E_MODEL_TYPE_TRUCK,
            E_MODEL_TYPE_BOAT,
            E_MODEL_TYPE_MOTOR_CYCLE,
            E_MODEL_TYPE_UNKNOWN,
            E_MODEL_TYPE_EXTERNAL,
            E_MODEL_TYPE_TRANSMITTER,
            E_MODEL_TYPE_COUNT,
        }

        /// <summary>
        /// Exponent used by SliderToScreenCoverage; the higher it is, the faster coverage falls as
        /// the slider moves away from 0. With 16, a slider of 0.5 gives 0.5^16, about 0.000015.
        /// </summary>
        static private float COVERAGEPOWER = 16f;
        /// <summary>
        /// Scales every default LOD's vertex fraction in CreateDefaultLODS, so even the first level
        /// keeps only half the vertices (1 × 0.5).
        /// </summary>
        static private float QUALITY_MULTIPLIER	= 0.5f;


		static private int RotatingGraphics_Hash = WeldetroStringUtil.Hash("RotatingGraphics");

        /* Find the model size from the titles of the component groups, or from the governor capacity */
        public static int GetModelSizeFromRefDB(int modelId)
        {
            // -1 is returned when no component group title matches, and callers must treat it as
            // an unknown size. A match returns a plain number such as 700, not a ModelSize value.
            int size = -1;
            /*Start with the selected row*/
            string queryPluginSelection = "UPDATE sim_states SET value='"  + modelId +  "' where param='selected_row'";
            // Both updates must run before the main query, because its subqueries read the model
            // id back from sim_states by param = 'model_id'. Without them the query would select
            // the parts of whichever model id was stored there last.
            PluginManager.ExecuteQueryEditorRefDB(queryPluginSelection);

            string modelIdQuery = "UPDATE sim_states SET value='"  + modelId +  "' where param='model_id'";
            PluginManager.ExecuteQueryEditorRefDB(modelIdQuery);


            // Selects the configured_models rows whose lft lies between the model row's lft and
            // rght and that have a ref_component_id and an applied attribute titled Image, Label,
            // class or FlEqPinionGearTeeth, ordered by id. The join yields one row per matching
            // attribute, so a component with several such attributes appears several times.
            string query = "SELECT " +
            "cm.id, cm.config_type, cm.ref_model_row_id, cm.scenenode, cm.ref_component_id, a.title, a.value, cm.channel, a.model_id, " +
            "           (SELECT model_image FROM configured_models WHERE id = (select value from sim_states where param = 'model_id')) as main_image, " +
            " (SELECT name FROM configured_models WHERE id = " +
            "                   (SELECT parent_id FROM configured_models WHERE id = " +
            "                           (SELECT parent_id FROM configured_models WHERE id = " +
            "                               (select value from sim_states where param = 'model_id')))) as model_type " +
            "FROM configured_models cm " +
            "JOIN attribs a ON a.configured_model_id = cm.id " +
            "WHERE (cm.lft BETWEEN (select lft from configured_models where id = " +
            "                   (select value from sim_states where param = 'model_id')) AND (select rght from configured_models where id = (select value from sim_states where param = 'model_id')) ) " +
            "AND cm.ref_component_id NOT null AND cm.ref_component_id != '' AND a.title IN ('Image','Label','class','FlEqPinionGearTeeth') AND a.model_id = (select value from sim_states where param = 'model_id') AND a.applied = 'true' " +
            "ORDER BY cm.id ASC";

            var result = PluginManager.ExecuteQueryEditorRefDB(query);
                    
            // Rows are visited in ascending id and the first matching group title ends the whole
            // search, so when several components match, the lowest-id one decides the size.
            foreach (var row in result.rows)
            {
                int findModelId = Util.GetFieldValueAsInt(row, "id");
                int refId = Util.GetFieldValueAsInt(row, "ref_component_id");

                //Search and find ref_component_id based upon model component channel that is set.
                string queryRefComponent = "select * from ref_components where id = '" + refId + "';";
                // The ref_components lookup only gates the group search: if no ref_components row
                // has this id, the component is skipped.
                var queryResultRefComponent = PluginManager.ExecuteQueryEditorRefDB(queryRefComponent);
                            
                foreach (var rowRefComponent in queryResultRefComponent.rows)
                {               
                    //Select the multiple component group Ids using the ref_component_id that is selected in configured models.
                    string queryComponentGroups = "select * from component_groups_ref_components where ref_component_id='" + refId + "';";
                    var queryResultComponentGroups = PluginManager.ExecuteQueryEditorRefDB(queryComponentGroups);

                    foreach (var rowComponentGroup in queryResultComponentGroups.rows)
                    {
                        int componentGroupId = Util.GetFieldValueAsInt(rowComponentGroup, "component_group_id");

                        //Get values for selected group type and category. This allows us to switch Group type. 
                        string queryComponentGroupComponents = "select * from component_groups where id = '" + componentGroupId + "';";
                        var queryResultComponentGroupComponents = PluginManager.ExecuteQueryEditorRefDB(queryComponentGroupComponents);

                        foreach (var rowComponentGroupComponents in queryResultComponentGroupComponents.rows)
                        {
                            string title = Util.GetFieldValue(rowComponentGroupComponents, "title");
                            string group_type = Util.GetFieldValue(rowComponentGroupComponents, "group_type");

                            // Titles are compared exactly, case included. Both "Heli ESC 600Plus"
                            // and "Heli ESC 600" give 600, and a title that matches nothing lets
                            // the loops carry on to the next group.
                            if(title == "Heli ESC 700")
                            {
                                size = 700;
                                return size;
                            }
                            else if(title == "Heli ESC 600Plus")
                            {
                                size = 600;
                                return size;
                            }
                            else if(title == "Heli ESC 600")
                            {
                                size = 600;
                                return size;
                            }
                            else if(title == "Heli ESC 500")
                            {
                                size = 500;
                                return size;
                            }
                            else if(title == "Heli ESC 450")
                            {
                                size = 450;
                                return size;
                            }
                            else if(title == "Heli ESC 130")
                            {
                                size = 130;
                                return size;
                            }
                            else if(title == "Govenors")/*Find out based on govenor capacity - capacities are 0.5 for 600 and 0.9 for the 700*/
                            {
                                // Capacity is looked up by model_id and title alone, not by the
                                // group or component, so every "Govenors" group of the same model
                                // yields the same size.
                                string queryAttribs = "select * from attribs where model_id = '" + modelId + "' and title='Capacity';";
                           
                                var queryResultAttribs = PluginManager.ExecuteQueryEditorRefDB(queryAttribs);
                                // Stays 0 when no Capacity row exists, which leads to size 500
                                // below.
                                float capacity = 0.0f; 
                                // If no row lies inside the accepted range, the loop ends with
                                // capacity holding the last value read, even when that value is
                                // out of range.
                                foreach(var rowAttribs in queryResultAttribs.rows)
                                {
                                    capacity = Util.GetFieldValueAsFloat(rowAttribs, "value");

                                    /* check for data reading error - we have seen
                                    6.984063e-10 so check in limits and break if found
                                    needs to be between 0 (exclusive) and 2 (exclusive) */
                                    if ( capacity > 0.0f && capacity < 2.0f )
                                    {
                                        break;
                                    }
                                }

                                // For example, 0.9 gives 700, 0.5 or 0.7 gives 600, and 0.3 gives
                                // 500. A lone out-of-range value such as 6.984063e-10 also ends in
                                // 500, while a lone 2.5 gives 700.
                                if(capacity >= 0.9f)
                                {
                                    size = 700;
                                }
                                else if(capacity >= 0.5f)
                                {
                                    size = 600;
                                }
                                else
                                {
                                    size = 500;
                                }
                                // This branch always returns, so once a "Govenors" group is
                                // reached no later group or component is examined.
                                return size;
                            }
                        }
                    }
                }
            }

            return size;
        }

        public static int GetBladeLengthFromRefDB(int modelId)
        {
            // -1 means no main-blade Length attribute was found.
            int mainBladeLength = -1;

            /*Start with the selected row*/
            string queryPluginSelection = "UPDATE sim_states SET value='"  + modelId +  "' where param='selected_row'";
            // As in GetModelSizeFromRefDB, these updates must come first, because the query below
            // reads the model id back from sim_states.
            PluginManager.ExecuteQueryEditorRefDB(queryPluginSelection);

            string modelIdQuery = "UPDATE sim_states SET value='"  + modelId +  "' where param='model_id'";
            PluginManager.ExecuteQueryEditorRefDB(modelIdQuery);


            // Same component query as in GetModelSizeFromRefDB; here config_type decides which
            // rows are searched for a length.
            string query = "SELECT " +
            "cm.id, cm.config_type, cm.ref_model_row_id, cm.scenenode, cm.ref_component_id, a.title, a.value, cm.channel, a.model_id, " +
            "           (SELECT model_image FROM configured_models WHERE id = (select value from sim_states where param = 'model_id')) as main_image, " +
            " (SELECT name FROM configured_models WHERE id = " +
            "                   (SELECT parent_id FROM configured_models WHERE id = " +
            "                           (SELECT parent_id FROM configured_models WHERE id = " +
            "                               (select value from sim_states where param = 'model_id')))) as model_type " +
            "FROM configured_models cm " +
            "JOIN attribs a ON a.configured_model_id = cm.id " +
            "WHERE (cm.lft BETWEEN (select lft from configured_models where id = " +
            "                   (select value from sim_states where param = 'model_id')) AND (select rght from configured_models where id = (select value from sim_states where param = 'model_id')) ) " +
            "AND cm.ref_component_id NOT null AND cm.ref_component_id != '' AND a.title IN ('Image','Label','class','FlEqPinionGearTeeth') AND a.model_id = (select value from sim_states where param = 'model_id') AND a.applied = 'true' " +
            "ORDER BY cm.id ASC";

            var result = PluginManager.ExecuteQueryEditorRefDB(query);

            foreach (var row in result.rows)
            {
                int findModelId = Util.GetFieldValueAsInt(row, "id");
                int refId = Util.GetFieldValueAsInt(row, "ref_component_id");
                string config_type = Util.GetFieldValue(row, "config_type");

                //Search the "mainblades" object, only look at component channel of 'mainblades'
                if (!string.IsNullOrEmpty(config_type) && config_type.Contains("mainblades"))
                {
                    string queryRefAttribs = "select * from ref_attribs where ref_component_id = " + refId + " and title = 'Length'";
                    var queryResultRefAttribs = PluginManager.ExecuteQueryEditorRefDB(queryRefAttribs);

                    foreach (var rowRefAttribs in queryResultRefAttribs.rows)
                    {
                        string lengthString= Util.GetFieldValue(rowRefAttribs, "value");
                        // A value such as "690mm" or "690 mm" becomes 690, and "690.6" the nearest
                        // millimetre, 691.
                        lengthString = lengthString.Replace("mm", string.Empty);
                        // float.Parse throws FormatException for a value that is not a number once
                        // "mm" is removed, such as "690cm", and that exception leaves this method
                        // uncaught.
                        mainBladeLength = Mathf.RoundToInt(float.Parse(lengthString, CultureInfo.InvariantCulture));
                        return mainBladeLength;
                    }
                }
                {
                    //Search and find ref_component_id based upon model component channel that is set.
                    string queryRefComponent = "select * from ref_components where id = '" + refId + "';";
                    var queryResultRefComponent = PluginManager.ExecuteQueryEditorRefDB(queryRefComponent);

                    foreach (var rowRefComponent in queryResultRefComponent.rows)
                    {

                    }
                }
            }

            return mainBladeLength;
        }

        /// <summary>Returns the total bounds of all the active renderer children, by extends.</summary>
        public Bounds GetWorldBoundsFromActiveChildren()
        {
            var gameObject				= base.gameObject;
            // Starts as a 1 mm box at the world position, so the result is never empty even with
            // no renderers, and always includes that point.
            var bounds			        = new Bounds(gameObject.transform.position, Vector3.one * 0.001f);
        	// Only the first Renderer on each object is used, and a disabled one adds nothing.
        	var renderer		        = gameObject.GetComponent<Renderer>();
            
            /* Also, grab bounds from containing gameobject incase we have missed any colliders */
            if (renderer && renderer.enabled)
            {
                Bounds tmpBounds		= renderer.bounds;
                
                FBBoundsUtil.TransformBounds(gameObject.transform, tmpBounds);
                bounds.Encapsulate(tmpBounds);
            }

            var childrenList = Util.GetAllChildren(gameObject);

	        foreach (var child in childrenList)
	        {
                // activeSelf checks only the child's own flag, so a child switched on under an
                // inactive parent still adds its bounds.
                if (child.activeSelf)
	            {
			        var childRenderer		= child.GetComponent<Renderer>();
			        if(childRenderer && childRenderer.enabled)
			        {
                        var tmpBounds		    = childRenderer.bounds;
                        FBBoundsUtil.TransformBounds(child.transform, tmpBounds);
				        bounds.Encapsulate(tmpBounds);
			        }
			    }
		    }
			
            // Encapsulate only grows the box, so the result covers the starting 1 mm box plus
            // every enabled renderer on the root and on the active children.
            return bounds;
        }

        // For colour shifting, we need game objects of different Types, bodyshell is a different class to modelcomponent
        // This function is used outside and try and sort out the differences;
        public List<GameObject> GetHueObjects()
        {
            // Only the helicopter, car and multi-rotor types add anything. Planes and every other
            // type, trucks and boats included, get an empty list.
            List<GameObject> hueObjects = new List<GameObject>();

            switch (modelType)
            {
                case ModelType.E_MODEL_TYPE_HELICOPTER:
                    // For helicopters, canopy objects are added first, then boom objects, then
                    // frame panels.
                    CanopyComponent canopy = this.canopy;
                    if (canopy != null)
                    {
                        var objectArray = new List<GameObject>(canopy.GetGameObjects());
                        hueObjects.AddRange(objectArray);
                    }
                    ModelComponent boomComponent = GetBoomComponent();
                    if (boomComponent != null)
                    {
                        var objectArray = new List<GameObject>(boomComponent.GetGameObjects());
                        hueObjects.AddRange(objectArray);
                    }
                    var modelObjects = GetComponentDictionary();
                    foreach (var objectRef in modelObjects.Values)
                    {
                        // Entries are matched on configType lowercased, so "WBFramePanel" and
                        // "wbframepanels" both count. Only the entry's single game object is
                        // added, and it is skipped when null or destroyed.
                        string configTypeIxdato = objectRef.configType.ToLower();
                        if (configTypeIxdato == "wbframepanel" || configTypeIxdato == "wbframepanels")
                        {
                            var gameObject = objectRef.GetGameObject();
                            if (gameObject)
                            {
                                hueObjects.Add(gameObject);
                            }
                        }
                    }
                    break;
                case ModelType.E_MODEL_TYPE_PLANE:
                    // Planes don't have hudes, so no need to worry about it
                    break;
                case ModelType.E_MODEL_TYPE_CAR:
                    // Shall we look at bodyshell?
                    foreach (var item in m_BodyParts)
                    {
                        var objectArray = new List<GameObject>(item.GetGameObjects());
                        hueObjects.AddRange(objectArray);
                    }
                    break;
                case ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    foreach (var item in m_BodyParts)
                    {
                        var objectArray = new List<GameObject>(item.GetGameObjects());
                        hueObjects.AddRange(objectArray);
                    }
                    break;
            }
            return hueObjects;
        }

        public ModelComponent GetBoomComponent()
        {
            // Linear search that returns the first component whose reference is exactly
            // "BoomMesh", case included, or null if none matches.
            foreach (var modelComponent in m_Components)
            {
                if (modelComponent.reference == "BoomMesh")
                {
                    return modelComponent;
                }
            }
            return null;
        }

        private static float SliderToScreenCoverage(float fSlider)
        {
            // Maps a slider in [0,1] to 1 at 0 and to 0 at 1, falling steeply: (1 - 0.25)^16 ≈
            // 0.01.
            return Mathf.Pow(1f - fSlider, COVERAGEPOWER);
        }

        public void CreateMeshLOD()
        {
	        try
	        {
	        }
	        catch (Exception exception)
	        {
		        Debug.LogException(exception);
		        return;
	        }
	        finally
	        {
	        }
        }

        public void SetMeshLOD()
        {
	        try
	        {
	        }
	        catch (Exception exception)
	        {
		        Debug.LogException(exception);
	        }
	    }

        /// <summary>Created LOD levels and sets them to defaults, interpolated across all LODs</summary>
        public static void CreateDefaultLODS(int nLevels, WeldetroLOD root, bool bRecurseIntoChildren)
        {
            try
            {
                // Builds nLevels levels from best (i = 0) to worst; an nLevels of 0 or less passes
                // an empty list to SetLODLevels.
                var levels              = new List<WeldetroLOD.LODLevelData>();
                for (int i = 0; i < nLevels; ++i)
                {
                    var level                   = new WeldetroLOD.LODLevelData();
                    // The two assignments together give coverage = ((nLevels - i) / nLevels)^16,
                    // since SliderToScreenCoverage(1 - f) equals f^16. With nLevels = 3 this is 1,
                    // about 0.0015 and about 2.3e-8.
                    level.m_fScreenCoverage     = (float)(nLevels - i) / (float)nLevels;
                    level.m_fScreenCoverage     = SliderToScreenCoverage(1f - level.m_fScreenCoverage);
                    // Camera distances step by 100, giving 0, 100 and 200 for three levels.
                    level.m_fMaxCameraDistance  = (i != 0) ? i * 100f : 0f;
                    // The vertex fraction falls linearly and is then halved, giving 0.5, about
                    // 0.33 and about 0.17 for three levels.
                    level.m_fMeshVerticesAmount = (float)(nLevels - i) / (float)nLevels;
					level.m_fMeshVerticesAmount *= QUALITY_MULTIPLIER;
                    level.m_mesh                = null;
                    level.m_nColorEditorBarIndex= i;

                    levels.Add(level);
                }

                // Levels are evaluated by screen coverage; 1000 and the recurse flag pass through
                // to SetLODLevels unchanged. Any exception, including one from SetLODLevels, is
                // logged and swallowed, so the caller sees no failure.
                root.SetLODLevels(levels, WeldetroLOD.EvalMode.ScreenCoverage, 1000, bRecurseIntoChildren);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private static bool SaveMeshAssetsRecursive(GameObject root, GameObject gameObject, string strFile, bool bRecurseIntoChildren, 
            bool bAssetAlreadyCreated, ref int nProgressElementsCounter)
        {
            return false;
        }

        [Button]
		public void SetCurrentLOD()
		{
			try
			{
				// Switches only a WeldetroLOD on this game object, not on children.
				var previewLOD 			= gameObject.GetComponent<WeldetroLOD>();
				
				if(previewLOD)
				{
					previewLOD.SwitchToLOD(currentLOD, true);
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
			
		}

        public void SetupVolume()
        {
            // Set the value of every modelcomponent that is being tracked in the collidable model component list
            var modelComponents = GetComponents();
            foreach (var component in modelComponents)
            {
                component.SetupVolume();
            }
        }

        [Button]
        public void OnReloadConstraints()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            // Sends "reloadComponent" with arg1 set to "All" through the application manager;
            // nothing is reloaded inside this method itself.
            PluginEvent pluginEvent = new PluginEvent();
            pluginEvent.arg1 = "All";
            appManager.SendPluginEvent("reloadComponent", pluginEvent);
        }

        public void SetupShadowVolumes()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            // Picks one of four passes by render quality. Any other quality value skips straight
            // to the per-component step at the end.
            switch (appManager.renderQuality)
            {
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                    {
                        // Low qualities turn shadow casting and receiving off on every renderer of
                        // every child. They also deactivate objects whose name contains "SV_"
                        // (case-sensitive, anywhere in the name).
                        var allChildren = Util.GetAllChildren(this.gameObject);

                        foreach (GameObject go in allChildren)
                        {
                            Renderer[] renderers = go.GetComponents<Renderer>();

                            foreach (Renderer renderer in renderers)
                            {
                                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                renderer.receiveShadows = false;
                            }

                            if (go.name.Contains("SV_"))
                            {
                                go.SetActive(false);
                            }
                        }
                    }
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                    {
                        // Medium reactivates the "SV_" objects and makes them shadow-only, so they
                        // cast shadows without being drawn, while all other renderers neither cast
                        // nor receive. At this level only the "SV_" objects produce shadows.
                        var allChildren = Util.GetAllChildren(this.gameObject);

                        foreach (GameObject go in allChildren)
                        {
                            if (go.name.Contains("SV_"))
                            {

                                go.SetActive(true);

                            }

                            if (go.name.Contains("SV_"))
                            {
                                Renderer[] renderers = go.GetComponents<Renderer>();

                                foreach (Renderer renderer in renderers)
                                {
                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                                    renderer.receiveShadows = false;
                                }

                            }
                            else
                            {
                                Renderer[] renderers = go.GetComponents<Renderer>();

                                foreach (Renderer renderer in renderers)
                                {
                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                    renderer.receiveShadows = false;
                                }
                            }
                        }
                    }
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                    {
                        // High lets every renderer cast but none receive, and hides the "SV_"
                        // objects again, which undoes the medium setup when quality is raised.
                        var allChildren = Util.GetAllChildren(this.gameObject);

                        foreach (GameObject go in allChildren)
                        {
                            Renderer[] renderers = go.GetComponents<Renderer>();

                            foreach (Renderer renderer in renderers)
                            {
                                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                                renderer.receiveShadows = false;
                            }

                            if (go.name.Contains("SV_"))
                            {
                                go.SetActive(false);
                            }
                        }
                    }
                    break;
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                    {
                        // Ultra high is the only level where renderers also receive shadows.
                        var allChildren = Util.GetAllChildren(this.gameObject);

                        foreach (GameObject go in allChildren)
                        {
                            Renderer[] renderers = go.GetComponents<Renderer>();

                            foreach (Renderer renderer in renderers)
                            {
                                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                                renderer.receiveShadows = true;
                            }

                            if (go.name.Contains("SV_"))
                            {
                                go.SetActive(false);
                            }
                        }
                    }
                    break;
            }

            // Runs after the quality pass, so anything SetupShadowCasting sets on a component's
            // renderers overrides the settings above; null entries are skipped.
            List<ModelComponent> modelComponents = this.GetComponents();
            foreach(ModelComponent comp in modelComponents)
            {
                if(comp!=null)
                comp.SetupShadowCasting();
            }
        }

        public void SetupRenderQueue()
        {
	        try
	        {
                RenderQueueManager renderQueueManager           = RenderQueueManager.instance;

                var allChildren = Util.GetAllChildren(this.gameObject);
                foreach (GameObject go in allChildren)
                {
                    // Only the first Renderer on each child is handled.
                    Renderer rend                               = go.GetComponent<Renderer>();
                    if (rend)
                    {
                        // sharedMaterials are the material assets themselves, so a changed
                        // renderQueue applies to every renderer using the same material, inside
                        // this model or not.
                        for (int j = 0; j < rend.sharedMaterials.Length; ++j)
                        {
                            Material mat                        = rend.sharedMaterials[j];
                            if (mat && mat.shader)
                            {
                                // Shaders whose names contain "rotor", "Rotor", "prop" or "Prop"
                                // are left alone. The check is case-sensitive, so "ROTOR" is not
                                // excluded.
                                if (mat.shader.name.Contains("rotor"))
                                    continue;
                                if (mat.shader.name.Contains("Rotor"))
                                    continue;
                                if (mat.shader.name.Contains("prop"))
                                    continue;
                                if (mat.shader.name.Contains("Prop"))
                                    continue;

                                // Remaining shaders whose name contains "Standard" get queue 2000
                                // plus the manager's offset; for example, an offset of 50 gives
                                // 2050. Other shaders keep their queue.
                                if (mat.shader.name.Contains("Standard"))
                                    mat.renderQueue             = 2000 + renderQueueManager.modelsRenderQueue;
                            }
                        }
                    }
                }
            }
	        catch (Exception exception)
	        {
                // An exception stops the walk, so children after the failing one keep their old
                // queues.
                Debug.LogException(exception);
	        }
        }

        [Button]
        public void CreateModelRig()
        {
            // Reuses an existing ModelRig on this object or adds one, then copies modelType into
            // it before CreateRig runs.
            var rig                 = GetComponent<ModelRig>();
            if(rig == null)
            {
                rig                 = gameObject.AddComponent<ModelRig>();
            }
            rig.modelType           = this.modelType;
            rig.CreateRig();
        }

        /// <summary>
        /// Button lets this private method be run from the inspector; each tracked component sets
        /// its own network defaults.
        /// </summary>
        [Button]
		private void SetupComponentNetworkDefaults()
		{
			// Set the value of every modelcomponent that is being tracked in the collidable model component list
			var modelComponents = GetComponents();
			foreach (var component in modelComponents)
			{
				component.SetupComponentNetworkDefaults();
			}

		}

        public bool IsSwappable(GameObject obj)
        {

            // For each of our modelcomponents, check if the passed in gameobject is it (i.e. drop down list pointing at one piece when the component list has other pieces. Returning them is wasteful/slow
            // As can be hundreds of them. 1 million checks gets $hit slow, even in Release mode with optimisation.
                foreach (var rotor in m_Rotors)
                {
                    // Rotor static objects, then dynamic ones, are compared by reference first.
                    // Only the listed objects themselves count here, not their children.
                    foreach (var go in rotor.m_StaticObjects)
                    {
                        if (go == obj)
                        {
                            return true;
                        }
                    }
                }
                foreach (var rotor in m_Rotors)
                {
                    foreach (var go in rotor.m_DynamicObjects)
                    {
                        if (go == obj)
                        {
                            return true;
                        }
                    }
                }

                // RotorComponent entries are skipped in this pass, so a rotor's objects can only
                // match through the m_Rotors lists above.
                var modelObjects = this.GetComponentDictionary();
                foreach (var child in modelObjects.Values)
                {
                    // Exclude componenets with a component. Can't change models with a component on the root. Well it does..very slow..
                    // So have to check every child componenent
                    var modelComponent = child as RotorComponent;
                    if (modelComponent != null)
                    {
                        continue;
                    }
                    // A component's own game object and every object Util.GetAllChildren returns
                    // for it count as swappable, and so does each object from GetGameObjects along
                    // with its children.
                    var go = child.GetGameObject();
                    if (go != null)
                    {
                        if (go == obj)
                        {
                            return true;
                        }
                        // Cost grows with the total number of descendants of every component. The
                        // first match returns at once, and false means nothing matched.
                        var children = Util.GetAllChildren(go);
                        foreach (var childInner in children)
                        {
                            // If its in a drop dow list, its interactable. Identical to the like above, but any child of a node with a component on it.
                            // This is slow and shouldn't exist, but it does.
                            if (childInner == obj)
                            {
                                return true;
                            }
                        }
                    }
                    var gameObjects = child.GetGameObjects();
                    if (gameObjects != null)
                    {
                        foreach (var go2 in gameObjects)
                        {
                            if (go2 == obj)
                            {
                                return true;
                            }
                            var children = Util.GetAllChildren(go2);
                                foreach (var childInner in children)
                                {
                                    // If its in a drop dow list, its interactable. Identical to the like above, but any child of a node with a component on it.
                                    // This is slow and shouldn't exist, but it does.
                                    if (childInner == obj)
                                    {
                                        return true;
                                    }
                                }
                        }
                    }
                }

            return false; // Generic for everything else
        }
    }
}
