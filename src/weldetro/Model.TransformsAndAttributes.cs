/*
 * Keeps a model's moving parts in step with per-part transform data held by the plugin manager,
 * relays lifecycle events to the model's components, and reads and writes named attributes in
 * attribs tables through SQL text built here. BuildTransformationData fills m_TransformationData
 * with ModelObjectData entries for child objects found through reference database rows, or for the
 * whole hierarchy when there is no reference id. UpdateTransformations then copies positions and
 * rotations onto those entries in batches, flipping the Z axis to change handedness. A batch pass
 * resumes across calls through the currentTransform and isUpdatingTransformations fields, so the
 * list must be built before passes can move anything.
 */
using System;
using System.Collections.Generic;
using weldetro.json;
using UnityEngine;

namespace weldetro
{
	public partial class Model : MonoBehaviour
	{
		/// <summary>
		/// The crash sound is started or stopped before components hear of the state. Any exception
		/// is logged, so a throwing component ends the loop and the remaining components are not
		/// told.
		/// </summary>
		public void OnEnterFlightState( ModelFlightStates state )
		{
			try
			{
				switch( state )
				{
				case ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
				{
					// Stops the crash sound when returning to normal flight, but only if it is
					// still playing.
					if( crashSoundEvent && crashSoundEvent.IsPlaying() )
						crashSoundEvent.Stop();
				}
				break;
				case ModelFlightStates.MODEL_FLIGHT_STATE_CRASH:
				{
					if( crashSoundEvent )
						crashSoundEvent.Play();
				}
				break;
				}

				foreach( ModelComponent component in m_ModelComponents.Values )
				{
					if( component != null )
						component.OnEnterFlightState( state );
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// Leaving normal flight does nothing here, and leaving a crash stops the crash sound.
		/// Components are still notified for either state, with the same logging behaviour as
		/// OnEnterFlightState.
		/// </summary>
		public void OnLeaveFlightState( ModelFlightStates state )
		{
			try
			{
				switch( state )
				{
				case ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
					break;
				case ModelFlightStates.MODEL_FLIGHT_STATE_CRASH:
				{
					if( crashSoundEvent )
						crashSoundEvent.Stop();
				}
				break;
				}

				foreach( ModelComponent component in m_ModelComponents.Values )
				{
					if( component != null )
						component.OnLeaveFlightState( state );
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// Relays the fullscreen menu opening to each non-null component; an exception is logged
		/// and skips the components after the one that threw.
		/// </summary>
		public void OnEnterFullscreenMenu()
		{
			try
			{
				foreach( ModelComponent component in m_ModelComponents.Values )
				{
					if( component != null )
						component.OnEnterFullscreenMenu();
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// Counterpart of OnEnterFullscreenMenu, with the same null check and exception handling.
		/// </summary>
		public void OnLeaveFullscreenMenu()
		{
			try
			{
				foreach( ModelComponent component in m_ModelComponents.Values )
				{
					if( component != null )
						component.OnLeaveFullscreenMenu();
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		// Usually rigid bodies or the tranforms that influence the objects in this model
		public void BuildTransformationData()
		{
			// Clearing first lets repeated calls rebuild the list instead of appending duplicate
			// entries.
			if( m_TransformationData != null )
				m_TransformationData.Clear();

			// With no setup data, or with a reference id of zero or less, the whole hierarchy is
			// added recursively, and components are not asked to build their own data.
			if( referenceModelSetupData )
			{
				if( referenceModelSetupData.referenceId > 0 )
				{
					var dbm = DatabaseManager.instance;

					// Each rigid body row's id is used in a second query that fetches that
					// object's attributes.
					string rigidBodyQuery = "select * from refdb.model_objects where class = 'rigidbody' and model_id = " + referenceModelSetupData.referenceId;
					query query = dbm.ExecuteQuery( rigidBodyQuery );

					foreach( rows rigidBodyData in query.rows )
					{
						int referenceId = Util.GetFieldValueAsInt( rigidBodyData, "id" );
						string objectAttributesQuery = "select * from refdb.object_attributes where object_id = " + referenceId;

						query queryAttributes = dbm.ExecuteQuery( objectAttributesQuery );
						foreach( rows fieldAttributeData in queryAttributes.rows )
						{
							string name = Util.GetFieldValue( fieldAttributeData, "name" );
							string value = Util.GetFieldValue( fieldAttributeData, "value" );

							if( value != "Model" )
							{
								// Only attributes named "scenenode" point at a child. The child is
								// looked up by name, and names with no matching child are skipped
								// without error.
								if( name == "scenenode" )
								{
									// The model will be added automatically in AddToGameObjectList
									// so make sure they aren't added as the child as well.
									GameObject childGameObject = Util.FindChildByName( gameObject, value );
									if( childGameObject )
									{
										// Passing false adds only the named object and none of its
										// descendants.
										AddToGameObjectList( childGameObject, false );
									}
								}
							}
						}
					}

					// Each model type adds its own extra objects. Helicopters add two children
					// found by fixed names, if they exist.
					if( modelType == ModelType.E_MODEL_TYPE_HELICOPTER )
					{
						GameObject rotatingGraphics = Util.FindChildByName( gameObject, "RotatingGraphics" );
						if( rotatingGraphics )
						{
							AddToGameObjectList( rotatingGraphics, false );
						}

						GameObject tailRotor = Util.FindChildByName( gameObject, "TailRotor" );
						if( tailRotor )
						{
							AddToGameObjectList( tailRotor, false );
						}
					}
					else if( modelType == ModelType.E_MODEL_TYPE_PLANE )
					{
						// Plane control surfaces name their child under the attribute key "node"
						// rather than "scenenode".
						string objectsQuery = "select * from refdb.model_objects where class = 'controlsurface' and model_id = " + referenceModelSetupData.referenceId;

						query queryPlane = dbm.ExecuteQuery( objectsQuery );
						foreach( rows rigidBodyData in queryPlane.rows )
						{
							int referenceId = Util.GetFieldValueAsInt( rigidBodyData, "id" );
							string objectAttributesQuery = "select * from refdb.object_attributes where object_id = " + referenceId;

							query queryAttributes = dbm.ExecuteQuery( objectAttributesQuery );
							foreach( rows fieldAttributeData in queryAttributes.rows )
							{
								string name = Util.GetFieldValue( fieldAttributeData, "name" );
								string value = Util.GetFieldValue( fieldAttributeData, "value" );

								if( name == "node" )
								{
									GameObject childGameObject = Util.FindChildByName( gameObject, value );
									if( childGameObject )
									{
										AddToGameObjectList( childGameObject, false );
									}
								}
							}
						}

						// planes need to track their thrust vector line
						GameObject thrustLine = Util.FindChildByName( gameObject, "ThrustLine" );
						if( thrustLine )
						{
							AddToGameObjectList( thrustLine, false );
						}
					}
					else if( modelType == ModelType.E_MODEL_TYPE_CAR )
					{
						// Car wheels use the key "sceneNode". The string comparison is
						// case-sensitive, so this spelling and "scenenode" above each match only
						// themselves.
						string wheelDataQuery = "select * from refdb.model_objects where class = 'wheel_data' and model_id = " + referenceModelSetupData.referenceId;

						query queryWheelData = dbm.ExecuteQuery( wheelDataQuery );
						foreach( rows rigidBodyData in queryWheelData.rows )
						{
							int referenceId = Util.GetFieldValueAsInt( rigidBodyData, "id" );
							string objectAttributesQuery = "select * from refdb.object_attributes where object_id = " + referenceId;

							query queryAttributes = dbm.ExecuteQuery( objectAttributesQuery );
							foreach( rows fieldAttributeData in queryAttributes.rows )
							{
								string name = Util.GetFieldValue( fieldAttributeData, "name" );
								string value = Util.GetFieldValue( fieldAttributeData, "value" );

								if( name == "sceneNode" )
								{
									GameObject childGameObject = Util.FindChildByName( gameObject, value );
									if( childGameObject )
									{
										AddToGameObjectList( childGameObject, false );
									}
								}
							}
						}
					}
					else if( modelType == ModelType.E_MODEL_TYPE_TRUCK )
					{
						// Trucks take the same wheel_data path as cars.
						string wheelDataQuery = "select * from refdb.model_objects where class = 'wheel_data' and model_id = " + referenceModelSetupData.referenceId;

						query queryWheelData = dbm.ExecuteQuery( wheelDataQuery );
						foreach( rows rigidBodyData in queryWheelData.rows )
						{
							int referenceId = Util.GetFieldValueAsInt( rigidBodyData, "id" );
							string objectAttributesQuery = "select * from refdb.object_attributes where object_id = " + referenceId;

							query queryAttributes = dbm.ExecuteQuery( objectAttributesQuery );
							foreach( rows fieldAttributeData in queryAttributes.rows )
							{
								string name = Util.GetFieldValue( fieldAttributeData, "name" );
								string value = Util.GetFieldValue( fieldAttributeData, "value" );

								if( name == "sceneNode" )
								{
									GameObject childGameObject = Util.FindChildByName( gameObject, value );
									if( childGameObject )
									{
										AddToGameObjectList( childGameObject, false );
									}
								}
							}
						}
					}

					// Components build their transformation data only after the model's own list
					// has been filled, and only on the reference-id path.
					foreach( ModelComponent component in m_ModelComponents.Values )
					{
						if( component != null )
							component.BuildTransformationData();
					}
				}
				else
				{
					AddToGameObjectList( gameObject, true );
				}
			}
			else
			{
				AddToGameObjectList( gameObject, true );
			}
		}

		/// <summary>
		/// Adds go, and when cascade is true adds every descendant depth-first. For example, a root
		/// with children A and B, where A has child C, yields entries in the order root, A, C, B.
		/// An exception is logged and stops further adding from that call, but entries already
		/// added remain.
		/// </summary>
		public void AddToGameObjectList( GameObject go, bool cascade )
		{
			try
			{
				m_TransformationData.Add( new ModelObjectData( go ) );

				if( cascade )
				{
					foreach( Transform child in go.transform )
					{
						AddToGameObjectList( child.gameObject, cascade );
					}
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// Applies one budgeted batch of a pass, starting at the currentTransform field, and
		/// returns false if the budget ran out or true once the end is reached. The check compares
		/// before it increments, so with numberOfUpdates = 2 the counter values 0, 1 and 2 pass and
		/// the fourth iteration returns. That means numberOfUpdates + 1 entries are examined per
		/// call, and skipped entries count too. Returning before currentTransform advances makes
		/// the next call retry the same entry.
		/// </summary>
		private bool UpdateTransformData( int numberOfUpdates )
		{
			var appManager = ApplicationManager.instance;
			var appState = appManager.applicationState;

			var pluginManager = PluginManager.instance;

			// One data object is reused for every lookup and filled by reference.
			WeldetroComponentData componentData = new WeldetroComponentData();

			if( m_TransformationData != null )
			{
				int numberOfUpdatesThisFrame = 0;
				// Snapshot of the count. If the list changes size during the pass, the guard below
				// skips every remaining entry, the loop still runs to this value, and the method
				// returns true.
				int lastTransform = m_TransformationData.Count;

				// make sure the transformation data doesn't have modifiers after the for loop starts.
				for( ; currentTransform < lastTransform; currentTransform++ )
				{
					if( numberOfUpdatesThisFrame++ > numberOfUpdates )
					{
						numberOfUpdatesThisFrame = 0;
						return false;
					}

					// make sure the transformation data doesn't have modifiers in-between access, otherwise
					// this will crash through an exception.
					if( lastTransform == m_TransformationData.Count )
					{
						ModelObjectData objectData = m_TransformationData[currentTransform];
						if( !objectData.enableTransform )
							continue;

						GameObject pair = objectData.gameObject;
						if( pair == null )
							continue;

						int hash = objectData.hashName;
						// Entries for the model itself, entries with a zero hash, and lookups that
						// come back with a zero hashName are skipped.
						if( hash == m_ModelNameHash )
							continue;

						if( hash == 0 )
							continue;

						pluginManager.GetComponentDataById( hash, ref componentData );

						if( componentData.hashName == 0 )
						{
							continue;
						}

						// flip the handedness
						var tweenPosition = new Vector3( componentData.localTransform.position.x,
															   componentData.localTransform.position.y,
															   -componentData.localTransform.position.z );

						// flip the handedness
						var tweenRotation = new Quaternion(	-componentData.localTransform.orientation.x,
															   -componentData.localTransform.orientation.y,
																componentData.localTransform.orientation.z,
																componentData.localTransform.orientation.w );

						// The converted values are written only when hasTransform is 1, and they
						// are applied as local values relative to the parent. For example, a
						// position of (1, 2, 3) becomes (1, 2, -3), and a rotation (x, y, z, w)
						// becomes (-x, -y, z, w).
						if( componentData.hasTransform == 1 )
						{
							if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH )
							{
								// On the work bench, a change beyond 0.01 in position or 1.0 in
								// rotation, as measured by the Util helpers against the current
								// world values, marks the camera view dirty.
								if( !Util.IsEqualVector3( tweenPosition, pair.transform.position, 0.01f ) || !Util.IsEqualRotation( tweenRotation, pair.transform.rotation, 1.0f ) )
								{
									var camMgrInst = CameraManager.instance;
									if( camMgrInst )
										camMgrInst.viewIsDirty = true;
								}
							}

							pair.transform.localPosition = tweenPosition;
							pair.transform.localRotation = tweenRotation;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// While a pass is pending, each call only continues that pass and returns. A new pass can
		/// start only on a later call, and only when moving parts are enabled and this side owns
		/// the model.
		/// </summary>
		private void UpdateTransformations( int numberOfUpdates )
		{
			try
			{
				if( isUpdatingTransformations )
				{
					bool result = UpdateTransformData( numberOfUpdates );
					if( result )
						isUpdatingTransformations = false;

					return;
				}

				if( !m_EnableMovingParts )
					return;

				var appManager = ApplicationManager.instance;
				var appState = appManager.applicationState;

				// Ownership is assumed when offline, or when in a room and the controller's
				// PhotonView is mine. Either way, the state must also be work bench, flight or
				// playback; any other state starts no pass.
				bool isMultiplayerMaster = false;
				if( !MultiplayerConnector.inRoom )
				{
					if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH )
						isMultiplayerMaster = true;
					else if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT )
						isMultiplayerMaster = true;
					else if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK )
						isMultiplayerMaster = true;
				}
				else
				{
					PhotonView view = modelController.photonView;
					if( view && view.isMine )
					{
						if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH )
							isMultiplayerMaster = true;
						else if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT )
							isMultiplayerMaster = true;
						else if( appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK )
							isMultiplayerMaster = true;
					}
				}

				if( isMultiplayerMaster )
				{
					// Before each new pass, the parent's world position is recorded for every
					// enabled entry that has a live object and a parent. The same count guard
					// skips the rest if the list changes size.
					if( m_TransformationData != null )
					{
						int transformationDataCount = m_TransformationData.Count;
						for( int i = 0; i < transformationDataCount; i++ )
						{
							if( transformationDataCount == m_TransformationData.Count )
							{
								ModelObjectData objectData = m_TransformationData[i];
								if( !objectData.enableTransform )
									continue;

								GameObject pair = objectData.gameObject;
								if( pair == null )
									continue;

								var parent = pair.transform.parent;
								if( parent )
								{
									objectData.parentPositionWS = parent.position;
								}
							}
						}
					}

					// A new pass starts from the first entry and runs its first batch at once. If
					// that batch reaches the end, the pending flag is cleared in the same call.
					currentTransform = 0;
					isUpdatingTransformations = true;
					bool result = UpdateTransformData( numberOfUpdates );
					if( result )
						isUpdatingTransformations = false;
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// Applies world-space plugin transforms to go, skipping any object named "Model" and any
		/// with no data or hasTransform not equal to 1. It then handles the rotor names and
		/// recurses into every child, even when go itself had no data.
		/// </summary>
		private void UpdateChildTransform( GameObject go )   //recursive method to update child transform
		{
			int hashName = go.name.Hash();

			// the call to UpdateComponentData must be done already...
			WeldetroComponentData componentData = new WeldetroComponentData();
			var pluginManager = PluginManager.instance;
			pluginManager.GetComponentDataById( hashName, ref componentData );

			if( componentData.hashName != 0 && go.name != "Model" && componentData.hasTransform == 1 )
			{
				// flip the handedness
				var tweenPosition = new Vector3( componentData.worldTransform.position.x,
													   componentData.worldTransform.position.y,
													   -componentData.worldTransform.position.z );

				// flip the handedness
				var tweenRotation = new Quaternion(	-componentData.worldTransform.orientation.x,
													   -componentData.worldTransform.orientation.y,
														componentData.worldTransform.orientation.z,
														componentData.worldTransform.orientation.w );

				var vectorFromInst = new Vector3( componentData.vec3.x, componentData.vec3.y, componentData.vec3.z );
				var vectorToInst = new Vector3( componentData.vec2.x, componentData.vec2.y, componentData.vec2.z );
				var vectorOriginInst = new Vector3( componentData.vec1.x, componentData.vec1.y, componentData.vec1.z );

				// The view-dirty test below compares against go's current world position and
				// rotation, using the same tolerances as UpdateTransformData.
				var parent = go.transform.parent.gameObject;
				var parentPos = parent.transform.position;
				var parentRot = parent.transform.rotation;
				if( !Util.IsEqualVector3( tweenPosition, go.transform.position, 0.01f ) || !Util.IsEqualRotation( tweenRotation, go.transform.rotation, 1.0f ) )
				{
					var camMgrInst2 = CameraManager.instance;
					if( camMgrInst2 )
						camMgrInst2.viewIsDirty = true;
				}

				var invRot = Quaternion.Inverse( parentRot ) * tweenRotation;

				var localPos = Quaternion.Inverse( parentRot ) * ( tweenPosition - parentPos );

				go.transform.position = tweenPosition;
				go.transform.rotation = tweenRotation;
			}

			// The main rotor's value4 is negated, converted from radians to degrees and set as the
			// local Z Euler angle, keeping X and Y. For example, a value4 of 1.5708 gives a Z
			// angle of about -90 degrees.
			if( hashName == RotatingGraphics_Hash )
			{
				var appManager = ApplicationManager.instance;
				if( appManager )
				{
					WeldetroComponentData componentData2 = new WeldetroComponentData();
					int rotorAngleHashName = "MainRotor".Hash();
					UpdateComponentData( rotorAngleHashName, ref componentData2 );
					Quaternion localRotor1 = go.transform.localRotation;
					float rotorValue1 = -componentData2.value4;
					Vector3 rotorEul1 = localRotor1.eulerAngles;
					rotorEul1.z = rotorValue1 * Mathf.Rad2Deg;
					localRotor1.eulerAngles = rotorEul1;
					go.transform.localRotation = localRotor1;
				}
			}
			else if( hashName == "MainRotorAtSpeed".Hash() )
			{
				var appManagerInst = ApplicationManager.instance;
				if( appManagerInst )
				{
					WeldetroComponentData bodyData6 = new WeldetroComponentData();
					UpdateComponentData( "MainRotor".Hash(), ref bodyData6 );
					Quaternion tweenRot = go.transform.localRotation;
					float rotValue = -bodyData6.value4;
					Vector3 tempRot = tweenRot.eulerAngles;
					tempRot.z = rotValue * Mathf.Rad2Deg;
					tweenRot.eulerAngles = tempRot;
					go.transform.localRotation = tweenRot;
				}
			}
			else if( hashName == "TailRotorAtSpeed".Hash() )
			{
				var appManagerInst = ApplicationManager.instance;
				if( appManagerInst )
				{
					WeldetroComponentData bodyData6 = new WeldetroComponentData();
					UpdateComponentData( "TailRotor".Hash(), ref bodyData6 );
					Quaternion tweenRot = go.transform.localRotation;
					float rotValue = -bodyData6.value4;
					Vector3 tempRot = tweenRot.eulerAngles;
					tempRot.x = -0.0f; //image flipped
					tempRot.y = 270.0f;
					tempRot.z = -0.0f;
					tweenRot.eulerAngles = tempRot;
					go.transform.localRotation = tweenRot;
				}
			}

			// Recursion covers the whole subtree below go.
			foreach( Transform childTransform in go.transform )  //for each child
			{
				UpdateChildTransform( childTransform.gameObject );
			}

		}

		private void UpdateChildTransformDebug( GameObject go )
		{
		}

		/// <summary>
		/// Every entry whose hashName matches the object's name hash is enabled, so objects that
		/// share a name are toggled together.
		/// </summary>
		public void EnableTransfromation( GameObject obj )
		{
			int hash = Util.hashInt( obj.name );

			if( m_TransformationData != null )
			{
				foreach( ModelObjectData objectData in m_TransformationData )
				{
					if( objectData.hashName == hash )
					{
						objectData.enableTransform = true;
					}
				}
			}
		}

		/// <summary>
		/// The same name-hash match as EnableTransfromation, but returns early for a missing
		/// object.
		/// </summary>
		public void DisableTransfromation( GameObject obj )
		{
			if( !obj )
				return;

			int hash = Util.hashInt( obj.name );

			if( m_TransformationData != null )
			{
				foreach( ModelObjectData objectData in m_TransformationData )
				{
					if( objectData.hashName == hash )
					{
						objectData.enableTransform = false;
					}
				}
			}
		}

		/// <summary>
		/// Creates one default ModelComponentConfig per row across all component queries and
		/// replaces modelComponentConfig with them. For example, two queries with 3 and 2 rows give
		/// 5 configs.
		/// </summary>
		public void SetModelComponentConfigFromData( configured_model_data modelData )
		{
			// component queries are json objects...
			List<ModelComponentConfig> tempComponentConfigs = new List<ModelComponentConfig>();

			foreach( var componentQuery in modelData.componentQueries )
			{
				foreach( rows fieldRow in componentQuery.rows )
				{
					ModelComponentConfig newConfig = new ModelComponentConfig();

					foreach( var fieldPair in fieldRow.fieldPairs )
					{
						string fieldName = fieldPair.name;
						string fieldValue = fieldPair.value;

						if( fieldName == "name" )
						{

						}
					}

					tempComponentConfigs.Add( newConfig );
				}
			}

			modelComponentConfig = tempComponentConfigs.ToArray();
		}

		// this seems to update the model component config based on setup data.
		public void UpdateComponentConfigFromSetup()
		{
			try
			{
				if( modelType == ModelType.E_MODEL_TYPE_CAR || modelType == ModelType.E_MODEL_TYPE_MULTI_ROTOR )
				{
					List<ModelComponentConfig> tempComponents = new List<ModelComponentConfig>();

					modelComponentConfig = tempComponents.ToArray();


				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// Refreshes the configs first, so car and multi-rotor models yield no components. A config
		/// that throws is logged and left out while the rest continue, and a failure outside the
		/// loop returns a new, empty result.
		/// </summary>
		public configured_model_data GetComponentConfigAsJsonStruct()
		{
			try
			{
				UpdateComponentConfigFromSetup();

				configured_model_data result = new configured_model_data();
				foreach( ModelComponentConfig config in modelComponentConfig )
				{
					try
					{
						configured_model_component_data compData = new configured_model_component_data();
						compData.label = config.label;
						compData.image = config.thumbResource;
						compData.componentType = (int)config.componentType;

						compData.referenceId = config.id;

						// The hash comes from the config's name via Util.hashInt, the same hashing
						// EnableTransfromation uses.
						compData.hashName = Util.hashInt( config.name ); // note this is not a reference id at all.
						compData.objectName = config.name;

						result.configuredComponents.Add( compData );
					}
					catch( Exception exception )
					{
						Debug.LogException( exception );
					}
				}

				return result;
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}

			return new configured_model_data();
		}

		/// <summary>
		/// Returns an empty array when no exception occurs, and null only when one is caught.
		/// </summary>
		public configured_model_component_data[] GetOptionalComponentsAsJsonStruct( int configId, ModelComponent.EModelComponentType type )
		{
			try
			{
				List<configured_model_component_data> result = new List<configured_model_component_data>();

				return result.ToArray();
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}

			return null;
		}

		/// <summary>
		/// Refreshes the setup configs first, then returns an empty array, or null if an exception
		/// is caught.
		/// </summary>
		public configured_model_component_data[] GetOptionalComponentsAsJsonStruct( ModelComponent.EModelComponentType type )
		{
			try
			{
				UpdateComponentConfigFromSetup();
				List<configured_model_component_data> result = new List<configured_model_component_data>();

				return result.ToArray();
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}

			return null;
		}

		/// <summary>
		/// Never returns null. An unknown class id gets a fresh list that is not stored, so adding
		/// to it does not register anything.
		/// </summary>
		public List<WeldetroComponentData> GetComponentDataByClass( int classId )
		{
			List<WeldetroComponentData> dataClass;
			if( componentDataByClass.TryGetValue( classId, out dataClass ) )
				return dataClass;

			return new List<WeldetroComponentData>();
		}

		/// <summary>
		/// Stores the data under hashName when that is nonzero, and also under objectReferenceHash
		/// when the two differ. For example, hashes 0 and 0 store nothing, 0 and 5 store under 5
		/// only, and 5 and 5 store once under 5.
		/// </summary>
		public void SetComponentDataById( ref WeldetroComponentData componentData )
		{
			if( componentData.hashName != 0 )
			{
				m_ComponentDataById[componentData.hashName] = componentData;
			}

			if( componentData.hashName != componentData.objectReferenceHash )
			{
				m_ComponentDataById[componentData.objectReferenceHash] = componentData;
			}
		}

		public void ChangeComponent( WeldetroComponentData componentData )
		{
		}

		// Use this method to clean up all the components that have been stored from the weldetro engine
		private void ClearComponentData()
		{
			// Both maps are cleared together, so lookups by id and by class stay in step.
			m_ComponentDataById.Clear();
			componentDataByClass.Clear();
		}

		/// <summary>
		/// Car and multi-rotor are the same types for which UpdateComponentConfigFromSetup empties
		/// the configs.
		/// </summary>
		public bool GetUseSetupData()
		{
			return ( modelType == ModelType.E_MODEL_TYPE_CAR ||
					 modelType == ModelType.E_MODEL_TYPE_MULTI_ROTOR );
		}

		public void SaveModelSetup()
		{
		}

		private void LoadComponentsFromModelSetup()
		{
		}

		/// <summary>
		/// For setup-data types it returns early when there is no ApplicationManager. Only the
		/// exception's stack trace is logged, not its message.
		/// </summary>
		public void LoadModelSetup()
		{
			try
			{
				if( GetUseSetupData() )
				{
					var appMgrInst = ApplicationManager.instance;
					if( appMgrInst == null )
						return;
				}
			}
			catch( Exception exception )
			{
				Debug.LogError( exception.StackTrace );
			}
		}

		/// <summary>
		/// Forwards UpdateSetup to each entry in m_Components in order.
		/// </summary>
		public virtual void UpdateSetup()
		{
			foreach( DefaultModelComponent comp in m_Components )
			{
				comp.UpdateSetup();
			}
		}

		public void SetupLodModelMaterials()
		{
		}

		/// <summary>
		/// Returns the first active descendant, in the order Util.GetAllChildren gives, whose
		/// bounds the ray hits; it is not necessarily the nearest. The out parameter hides the
		/// inherited gameObject property, so base.gameObject names the root. On a miss it returns
		/// default bounds and null.
		/// </summary>
		public bool CastRayAgainstBounds( Ray ray, out Bounds bounds, out GameObject gameObject )
		{
			List<GameObject> allChildren = Util.GetAllChildren( base.gameObject );
			foreach( GameObject go in allChildren )
			{
				if( go.activeInHierarchy )
				{
					Bounds tempBounds = Util.GetBoundsWithTransforms( go );
					if( tempBounds.IntersectRay( ray ) )
					{
						bounds = tempBounds;
						gameObject = go;
						return true;
					}
				}
			}

			bounds = new Bounds();
			gameObject = null;
			return false;
		}

		private void OnValidate()
		{
			try
			{
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		public void WriteToDatabase()
		{
		}

		/// <summary>
		/// An exception from one weapon is logged and skips the weapons after it.
		/// </summary>
		public void SetupInput()
		{
			try
			{
				if( m_Weapons != null )
				{
					foreach( ModelComponentWeapon weapon in m_Weapons )
					{
						weapon.SetupInput();
					}
				}
			}
			catch( Exception exception )
			{
				Debug.LogException( exception );
			}
		}

		/// <summary>
		/// True if any rotor is of the flybar type; an empty list gives false.
		/// </summary>
		public bool HasFlybar()
		{
			foreach( RotorComponent rotor in m_Rotors )
			{
				if( rotor.rotorType == RotorComponent.ERotorType.EROTOR_TYPE_FLYBAR )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True as soon as any glow rope has its lights enabled.
		/// </summary>
		public bool IsNightLightOn()
		{
			foreach( GlowRopeComponent rope in m_GlowRopes )
			{
				if( rope.enableLights )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Forwards Unity's enable event to each engine when the engine list exists.
		/// </summary>
		public virtual void OnEnable()
		{
			if( m_Engines != null )
			{
				foreach( EngineComponent engine in m_Engines )
				{
					engine.OnEnable();
				}
			}
		}

		/// <summary>
		/// Forwards Unity's disable event to each engine when the engine list exists.
		/// </summary>
		public virtual void OnDisable()
		{
			if( m_Engines != null )
			{
				foreach( EngineComponent engine in m_Engines )
				{
					engine.OnDisable();
				}
			}
		}

		public void SyncToMesh()
		{
		}

		/// <summary>
		/// Sound is enabled only for multi-rotor, car, plane and helicopter models.
		/// </summary>
		public bool IsSoundEnabled()
		{
			return ( modelType == ModelType.E_MODEL_TYPE_MULTI_ROTOR ) ||
					( modelType == ModelType.E_MODEL_TYPE_CAR ) ||
					( modelType == ModelType.E_MODEL_TYPE_PLANE ) ||
					( modelType == ModelType.E_MODEL_TYPE_HELICOPTER );
		}

		/// <summary>
		/// Components are called with no null check and no exception handling, so a throw here
		/// reaches the caller.
		/// </summary>
		public virtual void OnSceneLoadStart()
		{
			foreach( ModelComponent component in m_ModelComponents.Values )
			{
				component.OnSceneLoadStart();
			}
		}

		/// <summary>
		/// Same direct forwarding as OnSceneLoadStart.
		/// </summary>
		public virtual void OnSceneLoadEnd()
		{
			foreach( ModelComponent component in m_ModelComponents.Values )
			{
				component.OnSceneLoadEnd();
			}
		}

		/// <summary>
		/// Doubles each single quote, so "O'Neil" becomes "O''Neil". A null value stays null and
		/// adds nothing when concatenated.
		/// </summary>
		private static string EscapeSqlValue( string text )
		{
			return text == null ? null : text.Replace( "'", "''" );
		}

		/// <summary>
		/// Looks for a row in the editor reference database's attribs table keyed by modelId and
		/// title; any row counts.
		/// </summary>
		public bool HasRefAttribute( string name )
		{
			var query = "SELECT * FROM attribs WHERE " +
				   "configured_model_id = '" + modelId + "'" +
				   " AND " +
				   "title = '" + EscapeSqlValue( name ) + "'";

			query result = PluginManager.ExecuteQueryEditorRefDB( query );

			return result.rows.Count > 0;
		}

		/// <summary>
		/// Updates the value when the title exists and inserts it otherwise, which takes two round
		/// trips. Inserts use ref_component_id 0, modelId for both model columns and applied set to
		/// 'true'.
		/// </summary>
		public void SetRefAttribute( string name, string value )
		{
			if( HasRefAttribute( name ) )
			{
				var query = "UPDATE attribs SET " +
						   "value = '" + EscapeSqlValue( value ) + "'" +
						   " WHERE " +
						   "configured_model_id = '" + modelId + "'" + " and title = '" + EscapeSqlValue( name ) + "'";

				PluginManager.ExecuteQueryEditorRefDB( query );
			}
			else
			{
				var query = "INSERT INTO attribs (" +
										   "title, value, ref_component_id, model_id, configured_model_id, applied" +
										   ") VALUES (" +

										   "'" + EscapeSqlValue( name ) + "', " +
										   "'" + EscapeSqlValue( value ) + "', " +
										   "'" + 0 + "', " +
										   "'" + modelId + "', " +
										   "'" + modelId + "', " +
										   "'" + "true" + "')";

				PluginManager.ExecuteQueryEditorRefDB( query );
			}
		}

		/// <summary>
		/// Same update-or-insert as SetRefAttribute, but run through ApplicationManager and keyed
		/// by its modelConfigId, which HasAttribute also uses.
		/// </summary>
		public void SetAttribute( string name, string value )
		{
			var appMgr = ApplicationManager.instance;

			if( HasAttribute( name ) )
			{
				var query = "UPDATE attribs SET " +
						   "value = '" + EscapeSqlValue( value ) + "'" +
						   " WHERE " +
						   "configured_model_id = '" + appMgr.modelConfigId + "'" + " and title = '" + EscapeSqlValue( name ) + "'";

				appMgr.ExecuteQuery( query );
			}
			else
			{
				var query = "INSERT INTO attribs (" +
										   "title, value, ref_component_id, model_id, configured_model_id, applied" +
										   ") VALUES (" +

										   "'" + EscapeSqlValue( name ) + "', " +
										   "'" + EscapeSqlValue( value ) + "', " +
										   "'" + 0 + "', " +
										   "'" + appMgr.modelConfigId + "', " +
										   "'" + appMgr.modelConfigId + "', " +
										   "'" + "true" + "')";

				appMgr.ExecuteQuery( query );
			}
		}

		/// <summary>
		/// Reads refdb.attribs keyed by the setup data's reference id and returns the first
		/// non-empty value. Rows with empty values are passed over, and an empty string means
		/// nothing was found.
		/// </summary>
		public string GetReferenceAttribute( string name )
		{
			var appMgrInst = ApplicationManager.instance;

			var query = "SELECT * FROM refdb.attribs WHERE " +
						"configured_model_id = '" + referenceModelSetupData.referenceId + "'" +
						" AND " +
						"title = '" + EscapeSqlValue( name ) + "'";

			query result = appMgrInst.ExecuteQuery( query );
			foreach( rows row in result.rows )
			{
				string title = Util.GetFieldValue( row, "title" );
				string valueField = Util.GetFieldValue( row, "value" );

				if( !string.IsNullOrEmpty( valueField ) )
				{
					return valueField;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Same lookup as GetReferenceAttribute, but against attribs and the application's
		/// modelConfigId.
		/// </summary>
		public string GetAttribute( string name )
		{
			var appMgrInst = ApplicationManager.instance;

			var query = "SELECT * FROM attribs WHERE " +
						"configured_model_id = '" + appMgrInst.modelConfigId + "'" +
						" AND " +
						"title = '" + EscapeSqlValue( name ) + "'";

			query result = appMgrInst.ExecuteQuery( query );

			foreach( rows row in result.rows )
			{
				string title = Util.GetFieldValue( row, "title" );
				string valueField = Util.GetFieldValue( row, "value" );

				if( !string.IsNullOrEmpty( valueField ) )
				{
					return valueField;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Counts rows even when their value is empty, so this can be true while GetAttribute
		/// returns an empty string.
		/// </summary>
		public bool HasAttribute( string name )
		{
			var appMgrInst = ApplicationManager.instance;

			var query = "SELECT * FROM attribs WHERE " +
						"configured_model_id = '" + appMgrInst.modelConfigId + "'" +
						" AND " +
						"title = '" + EscapeSqlValue( name ) + "'";

			query result = appMgrInst.ExecuteQuery( query );

			return result.rows.Count > 0;
		}

		/// <summary>
		/// Fills data from the plugin manager's entry for hashReference; UpdateChildTransform uses
		/// it for the rotor angles.
		/// </summary>
		public void UpdateComponentData( int hashReference, ref WeldetroComponentData data )
		{
			var pluginManager = PluginManager.instance;
			pluginManager.GetComponentDataById( hashReference, ref data );
		}

		/// <summary>
		/// Removes every "(Clone)" from the object name, so "Heli(Clone)" becomes "Heli".
		/// </summary>
		public string GetCombinedFolderName()
		{
			var result = gameObject.name;
			result = result.Replace( "(Clone)", string.Empty );
			return result;
		}

		/// <summary>
		/// Forwards the function toggle to every component, with no null check.
		/// </summary>
		public void OnFunctionActivate( int functionId, bool bActive )
		{
			foreach( ModelComponent component in m_ModelComponents.Values )
			{
				component.OnFunctionActivate( functionId, bActive );
			}
		}
	}
}
