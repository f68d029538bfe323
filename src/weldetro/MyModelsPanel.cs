/*
 * Shows the user's configured models as a grid of ModelIcon items and handles selection, type
 * filtering, import, export and deletion. PopulateModels runs a fixed database query through
 * ApplicationManager and hands the rows to SetQueryResult, which maps each row to a ModelSetupData
 * via GetModelSetup, drops rows rejected by the filter flags the type buttons set, and
 * instantiates one icon per remaining row. ClickModelIcon combines the modifier state tracked in
 * OnGUI with m_LowIndex/m_HighIndex to choose plain, Ctrl or Shift range selection. Import, export
 * and delete go out as plugin events, and import and delete repopulate the grid afterwards. Setup
 * repopulates whenever the panel is enabled or becomes visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace weldetro
{
	public class MyModelsPanel : ModelHangerPanel
	{
		//
		// Private data
		//

		[SerializeField]
		private GameObject m_ItemPrefab;

		[SerializeField]
		private GameObject m_ScrollContent;
		[SerializeField]
		private InputField m_ModelNameText;

		/// <summary>
		/// Overwritten from the GridLayoutGroup's constraintCount in SetQueryResult when one is
		/// present, and then used as the divisor for the scroll content height.
		/// </summary>
		[SerializeField]
		int m_numItemsWidth = 5;
		[SerializeField]
		Vector2 m_BorderSize = new Vector2(20, 20);

		/// <summary>
		/// The icon picked by the last plain click, kept apart from m_Selected; export and delete
		/// take its configModelId, and it is cleared after a delete.
		/// </summary>
		[SerializeField]
		ModelIcon m_CurrentModel;

		[SerializeField]
		Button m_DeleteButton;

		[SerializeField]
		bool m_MultipleSelection;

		/// <summary>
		/// Set only by mouse events in OnGUI, so the Ctrl state is sampled at click time rather
		/// than on key presses.
		/// </summary>
		[SerializeField]
		bool m_ControlPressed;
		[SerializeField]
		bool m_ShiftPressed;

		//
		// Multiple Selection Mode
		//
		[SerializeField]
		int m_HighIndex = -1;

		[SerializeField]
		int m_LowIndex = -1;

		/// <summary>
		/// Icons added by Ctrl or Shift clicks; while it is non-empty the workbench and fly buttons
		/// stay disabled.
		/// </summary>
		[SerializeField]
		List<ModelIcon>	m_Selected = new List<ModelIcon>();

        //
        // Public Properties
        //

        public bool multipleSelection
		{
			get { return m_MultipleSelection; }
			set { m_MultipleSelection = value; }
		}

		//
		// Number of items wide
		//
		public int numItemsWidth
		{
			get { return m_numItemsWidth; }
			set { m_numItemsWidth = value; }
		}

		//
		// Private Methods
		//
		private void AddSelection(ModelIcon m)
		{
			m_Selected.Add(m);
		}

		private void RemoveSelection(ModelIcon m)
		{
			m_Selected.Remove(m);
		}

		private void ClearSelection()
		{
			m_Selected.Clear();
		}

		//
		// When this panel is displayed
		//
		public override void OnGUI()
		{
			base.OnGUI();

			// The modifier state is read from IMGUI events because this runs once per event,
			// before the UI click handler sees the same click.
			Event evt = Event.current;

			switch (evt.type)
			{

				//
				// 	KeyDown events may trigger even if key is being held down.
				//
				case EventType.KeyDown:
					//
					// Shift key was pressed.
					//
					m_ShiftPressed = evt.shift;
					// Takes the current Shift state on every key event, so it also follows the key
					// while it is held down.
					break;
				//
				// KeyUp event happens when the key is released
				//
				case EventType.KeyUp:
					//
					// Shift key was released.
					//
					m_ShiftPressed = evt.shift;
					break;
				//
				// Used for MouseDown, MouseUp, MouseMove, MouseDrag, ContextClick, MouseEnterWindow, and MouseLeaveWindow events.
				//
				case EventType.MouseDown:
					//
					// Shift key was pressed.
					//
					if (evt.shift)
					{
						// A mouse press can only turn the flags on, and a release can only turn
						// them off, so a modifier held through the press stays in effect until the
						// mouse is released without it.
						m_ShiftPressed = true;
					}

					//
					// Ctrl key was pressed.
					//
					if (evt.control)
					{
						m_ControlPressed = true;
					}
					break;

				//
				// Used for MouseDown, MouseUp, MouseMove, MouseDrag, ContextClick, MouseEnterWindow, and MouseLeaveWindow events.
				//
				case EventType.MouseUp:
					//
					// Shift key was released.
					//
					if (!evt.shift)
					{
						m_ShiftPressed = false;
					}
					//
					// Ctrl key was released.
					//
					if (!evt.control)
					{
						m_ControlPressed = false;
					}

					break;
			}
		}

		// ---------------------------------------------------
		// Name: GetModelSetup
		// ---------------------------------------------------
		private ModelSetupData GetModelSetup( json.rows row, out int modelId, out string modelName  )
        {
			// Parse the ref_model_row_id from the row
			int refModel = 0;
			string id = null;
			// Links the database row to a ModelSetupData asset; a missing or non-numeric value
			// makes TryParse fail and the method returns null.
			string refModelRowId = Util.GetFieldValue(row, "ref_model_row_id");
			modelName = Util.GetFieldValue(row, "name");

			id = Util.GetFieldValue(row, "id");
			// The row's id has to be an integer string, because int.Parse throws otherwise and the
			// exception leaves through SetQueryResult.
			modelId = int.Parse(id);

			ApplicationManager appManager = ApplicationManager.instance;

			if (int.TryParse(refModelRowId, out refModel))
			{

				// Need to find the model setup data with refModel as ID
				string[] modelSetupDatas = appManager.modelsSetupData;
				// Searches linearly through every named setup and loads each one from
				// Resources/data/Model/ until its referenceId matches, so the cost grows with the
				// number of setups for every row.
				foreach (string modelSetupName in modelSetupDatas)
				{

					// Load the model setup data
					ModelSetupData modelSetup = Resources.Load<ModelSetupData>("data/Model/" + modelSetupName);
					// Names that fail to load as a ModelSetupData are skipped rather than ending
					// the search.
					if (!modelSetup)
						continue;

					if (refModel == modelSetup.referenceId)
					{
						return modelSetup;
					}
				}
			}

			return null;
		}

		//
		// Set the results of a query
		//
		public void SetQueryResult(json.query query)
		{
			// The icon list and selection are reset before the early returns, so a missing prefab
			// or SceneryManager leaves an empty list while the old child objects stay in the
			// scroll view.
			m_ModelIcons.Clear();
			ClearSelection();

			ApplicationManager appManager = ApplicationManager.instance;
			if (!m_ItemPrefab)
				return;

			Vector2 itemSize = Vector2.zero;

			// Get the icon size
			RectTransform itemIconRect = m_ItemPrefab.GetComponent<RectTransform>();
			if (itemIconRect)
			{
				itemSize = itemIconRect.sizeDelta;
			}

			// Get the setup data list
			SceneryManager sceneryMgr = SceneryManager.instance;
			if (!sceneryMgr)
				return;


			// Clear all of the children
			Util.DestroyAllChildren(m_ScrollContent);


			// Get the list of model setups.
			string[] modelSetupDatas = appManager.modelsSetupData;

			GridLayoutGroup viewportLayout;
			if (m_ScrollContent != null)
			{
				// Get the layout
				viewportLayout = m_ScrollContent.GetComponent<GridLayoutGroup>();
				if (viewportLayout)
				{
					// This keeps the height calculation below in step with the grid's actual
					// column count.
					numItemsWidth = viewportLayout.constraintCount;
				}
			}

			int configRowId = 0;
			string modelName = string.Empty;
			// Iterate all of the setup data.
			int modelIndex = 0;
			// modelIndex counts only the rows that get an icon, because filtered rows continue
			// before the increment.
			foreach (json.rows row in query.rows)
            {
				// Load the model setup data
				ModelSetupData modelSetup = GetModelSetup(row, out configRowId, out modelName);

				if (modelSetup == null)
					continue;

				if (!enableAll && !modelSetup.isEnabled)
					continue;

				// Only the first raised flag in this chain is honoured; when showAllModels is
				// false and no flag is set, every type passes.
				if (!showAllModels)
				{
					if ( showHelicopters )
                    {
						if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_HELICOPTER)
							continue;
                    }
					else if (showPlanes)
                    {
						if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_PLANE)
							continue;
					}
					else if (showDrones)
                    {
						if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
							continue;
					}
					else if (showCars)
                    {
						if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_CAR)
							continue;
					}
				}

				GameObject itemObj = Instantiate(m_ItemPrefab);
				if (itemObj)
				{
					itemObj.transform.SetParent(m_ScrollContent.transform, false);

					ModelIcon itemIcon = itemObj.GetComponent<ModelIcon>();
					if (itemIcon)
					{
						itemIcon.isModelHanger = false;
						itemIcon.SetModelSetup(modelSetup);
						itemIcon.SetModelName(modelName);
						itemIcon.configModelId = configRowId;
					}
					// The icon is added even when the prefab has no ModelIcon component, so
					// m_ModelIcons indices match the grid's child order.
					m_ModelIcons.Add(itemIcon);


					RectTransform itemRect = itemObj.GetComponent<RectTransform>();
					if (itemRect)
					{
						itemRect.transform.SetParent(m_ScrollContent.transform, false);
					}
				}

				modelIndex++;
			}

			// Update the scroll content size.
			if (m_ScrollContent)
			{
				RectTransform contentSizeRect = m_ScrollContent.GetComponent<RectTransform>();
				if (contentSizeRect)
				{
					Vector2 contentSize = contentSizeRect.sizeDelta;
					// Allows one extra row plus a 40-unit gap per row: for example 12 icons, 5 per
					// row and an icon height of 100 give (12/5 + 1) * 140 = 3.4 * 140 = 476.
					contentSize.y = ((float)modelIndex / (float)m_numItemsWidth + 1.0f) * (itemSize.y + 40.0f);
					contentSizeRect.sizeDelta = contentSize;
				}
			}
		}

		public void PopulateModels()
		{
			ApplicationManager appMgr = ApplicationManager.instance;

			// The parent ids are fixed in the query, so the panel lists only configured models
			// under these three parents.
			string query = "select * from configured_models where parent_id = '217' or parent_id = '220'or parent_id = '2666';";
			json.query queryResult = appMgr.ExecuteQuery(query)	;
			SetQueryResult(queryResult);
		}

		//
		// Populate the models and deselect all of them
		//
		public override void Setup()
		{
			PopulateModels();

			// Deselect all
			ApplicationManager appMgr = ApplicationManager.instance;
			// Clearing the selected model here means the workbench and fly actions have nothing to
			// act on until an icon is clicked again.
			appMgr.selectedModelData = null;

			foreach (ModelIcon mi in m_ModelIcons)
			{
				mi.Deselect();
			}

			if (m_ModelIcons.Count == 0)
			{
                
				// The buttons are disabled only when the list is empty; otherwise their state is
				// left as the last click set it.
				m_WorkbenchButton.interactable = false;
				m_FlyButton.interactable = false;				

			}
		}

		private void OnBecameVisible()
		{
			Setup();
		}
	
		/// <summary>
		/// Setup runs on each enable, and also from OnBecameVisible, so the list is rebuilt every
		/// time the panel is shown.
		/// </summary>
		private void OnEnable()
		{			
			Setup();
		}

		private void OnDisable()
		{
		}

		private void Awake()
		{

		}

		// Use this for initialization
		public override void Start()
		{
			base.Start();

			// The static submit event holds a reference to this panel, which is why OnDestroy
			// removes the same handler.
			FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
		}

		public override void OnDestroy()
		{
			FileBrowserDialog.submitClicked -= ClickFileDialogSubmit;
		}

		// Update is called once per frame
		public override void Update()
		{
			base.Update();
		}


		//
		// Show all models.
		//
		public void ClickAllModels()
		{
			showAllModels = true;

			showHelicopters = false;
			showPlanes = false;
			showDrones = false;
			showCars = false;

			PopulateModels();
		}

		//
		// Toggle showing only helicopters.
		//
		public void ClickHelicopters()
        {
			showAllModels = false;

			showHelicopters = true;
			showPlanes = false;
			showDrones = false;
			showCars = false;

			PopulateModels();
		}
		//
		// Toggle showing only planes.
		//
		public void ClickPlanes()
		{
			showAllModels = false;

			showHelicopters = false;
			showPlanes = true;
			showDrones = false;
			showCars = false;

			PopulateModels();
		}

		//
		// Toggle showing only drones.
		//
		public void ClickDrones()
		{
			showAllModels = false;

			showHelicopters = false;
			showPlanes = false;
			showDrones = true;
			showCars = false;

			PopulateModels();
		}

		//
		// Toggle showing only cars.
		//
		public void ClickCars()
		{
			showAllModels = false;

			showHelicopters = false;
			showPlanes = false;
			showDrones = false;
			showCars = true;

			PopulateModels();
		}

		//
		// Open the file dialog to import a model.
		//
		public void ClickImport()
		{
			try
			{

				ApplicationManager appMgr = ApplicationManager.instance;
				string filePath = appMgr.pathData.mydocumentsPath + "/Exports/";

				UIStateManager uiMgr = UIStateManager.instance;
				if ( uiMgr)
					uiMgr.ShowFileOpenDialog(filePath, "*.mxp");
			}
			catch (Exception ex)
            {
				Debug.LogException(ex);
            }
		}

		public void ClickExport()
		{
			ApplicationManager appMgr = ApplicationManager.instance;

			if (appMgr)
			{
				PluginEvent evt = new PluginEvent();
				evt.arg1 = (m_CurrentModel != null) ? m_CurrentModel.configModelId.ToString() : string.Empty;

				appMgr.SendPluginEvent("modelExport", evt);
			}
			UIManager.instance.ShowInformation("Model Exported.", 3f);
		}

		public void ClickDelete()
		{
			ApplicationManager appMgr = ApplicationManager.instance;

			PluginEvent evt = new PluginEvent();
			// The current model is sent first (an empty id when there is none), then the same
			// event object is reused with each selected icon's id in turn.
			evt.arg1 = (m_CurrentModel != null) ? m_CurrentModel.configModelId.ToString() : string.Empty;

			appMgr.SendPluginEvent("modelDelete", evt);

			foreach (ModelIcon s in m_Selected)
			{
				evt.arg1 = s.configModelId.ToString();
				appMgr.SendPluginEvent("modelDelete", evt);
			}
			appMgr.selectedModelData = null;
			m_CurrentModel = null;

			// Repopulating rebuilds the icons, so m_ModelIcons and m_Selected are replaced and the
			// deleted models drop out of the grid.
			PopulateModels();

			m_WorkbenchButton.interactable = false;
			m_FlyButton.interactable = false;
		}

		public void ClickSelectModelWB()
		{
			ApplicationManager appMgr = ApplicationManager.instance;

			LoadingManager loadingMgr = LoadingManager.instance;
			loadingMgr.SelectModelAndGoToWB(appMgr.selectedModelId);
		}

		public void ClickSelectModel()
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			LoadingManager loadingMgr = LoadingManager.instance;
			loadingMgr.SelectModelAndGoToScene(appMgr.selectedModelId);
		}


		public override void ClickModelIcon(ModelIcon item)
		{
			try
			{
				// Shift takes priority over Ctrl when both are held. The range runs from the
				// anchor to the clicked index in either direction: with anchor 2, clicking 5
				// selects 2 to 5, and clicking 0 selects 0 to 2.
				if (m_ShiftPressed)
				{
					ClearSelection();
					foreach (ModelIcon b in m_ModelIcons)
					{
						b.Deselect();
					}
					// The current m_LowIndex serves as the anchor, so after a Shift click upwards
					// the new low end becomes the anchor for the next Shift click.
					int newHigh = m_LowIndex;
					int newIndex = m_ModelIcons.IndexOf(item);

					if (newHigh < newIndex)
					{
						m_LowIndex = newHigh;
						m_HighIndex = newIndex;
					}
					else
					{
						m_LowIndex = newIndex;
						m_HighIndex = newHigh;
					}

					for (int i = m_LowIndex; i <= m_HighIndex; i++)
					{
						ModelIcon m = m_ModelIcons[i];
						m.Select();
						AddSelection(m);
					}
				}
				else if (m_ControlPressed)
				{
					// A Ctrl click extends m_Selected and leaves m_CurrentModel and the range
					// anchor as they were.
					item.Select();
					AddSelection(item);
				}
				else
				{
					ClearSelection();

					// A plain click resets the range to this single icon, and it becomes the
					// anchor for later Shift clicks.
					m_LowIndex = m_HighIndex = m_ModelIcons.IndexOf(item);

					base.ClickModelIcon(item);
					m_CurrentModel = item;

					ApplicationManager appManager = ApplicationManager.instance;
					if (appManager)
					{

						// Deleting is disabled when the clicked model is the one
						// ApplicationManager holds as the user's reference model.
						if (appManager.userModelReferenceId == m_CurrentModel.configModelId)
							m_DeleteButton.interactable = false;
						else
							m_DeleteButton.interactable = true;
					}


				}

				// Update the button states.
				if (m_Selected.Count > 0)
				{
					m_WorkbenchButton.interactable = false;
					m_FlyButton.interactable = false;
				}
				else if (m_CurrentModel != null)
				{
					m_WorkbenchButton.interactable = true;
					m_FlyButton.interactable = true;
				}
				else
				{
					m_WorkbenchButton.interactable = false;
					m_FlyButton.interactable = false;
				}
			}catch (Exception ex)
            {
				Debug.LogException(ex);
            }
		}


		public void ClickFileDialogSubmit(string filePath)
		{
			// Only submissions whose path contains ".mxp" are imported; other files are ignored.
			if (filePath.Contains(".mxp"))
			{
				ApplicationManager appMgr = ApplicationManager.instance;
				if (appMgr)
				{
					PluginEvent evt = new PluginEvent();

					// Backslashes become forward slashes, and the name sent is the file name with
					// ".mxp" removed, so "Exports\Plane.mxp" gives the path "Exports/Plane.mxp"
					// and the name "Plane".
					filePath = filePath.Replace("\\", "/");
					evt.arg1 = filePath;

					string fileName = System.IO.Path.GetFileName(filePath);
					string newName = fileName.Replace(".mxp", string.Empty);

					evt.arg2 = newName;

					appMgr.SendPluginEvent("modelImport", evt);

					PopulateModels();
				}
			}
		}
	};
}
