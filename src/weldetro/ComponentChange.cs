/*
 * Lets the user swap the selected model component for another reference part, staging attribute
 * changes in the attribs table until they are applied or cancelled. Enabling the dialog loads the
 * thumbnail bundle and sends the "getComponentOptions" query. OnQueryResult may run two
 * synchronous fallback queries, and ProcessQueryResult dedupes and sorts the rows and hands them
 * to SetupFromConfiguredModelData, which builds one list item per usable entry. Clicking an item
 * replaces the pending attrib rows (applied='false') and sends "changeComponent". Apply promotes
 * the pending rows, and Cancel deletes them and reverts to originalComponentId. Every SQL
 * statement resolves its target through the 'selected_row' and 'model_id' rows of sim_states.
 */
using System;
using System.IO;
using weldetro.json;
using UnityEngine;
using UnityEngine.UI;
using JsonUtility = UnityEngine.JsonUtility;

namespace weldetro
{
    public class ComponentChange : UIDialog
    {
        /// <summary>
        /// Checked by ClickApply: BATTERY additionally triggers a "calculateModelWeight" event.
        /// ComponentConfig sets it from UIManager.selectedComponentType before opening this dialog.
        /// </summary>
        [SerializeField]
        private ModelComponent.EModelComponentType m_ComponentType;
        public ModelComponent.EModelComponentType componentType
        {
            get { return m_ComponentType; }
            set { m_ComponentType = value; }
        }

        [SerializeField]
        private GameObject m_ScrollContent;

        [SerializeField]
        private GameObject m_ComponentItemPrefab;

        /// <summary>
        /// Component id sent back with arg2 "true" when Cancel is clicked. It stays -1 until
        /// something assigns it.
        /// </summary>
        [SerializeField]
        private int m_OriginalComponentId = -1;
        public int originalComponentId
        {
            get { return m_OriginalComponentId; }
            set { m_OriginalComponentId = value; }
        }

        /// <summary>
        /// ClickComponent marks this info panel as showing a reference part and stores the clicked
        /// item's id.
        /// </summary>
        [SerializeField]
        private ComponentInfo m_ComponentInfo;

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Runs every frame, so the dialog is hidden again for as long as a fullscreen dialog is
        /// displayed.
        /// </summary>
        public override void Update()
        {
            ApplicationManager app = ApplicationManager.instance;
            UIManager uiMgr = UIManager.instance;
            if (uiMgr && uiMgr.isFullscreenDialogDisplayed)
            {
               dialog.Hide();
            }
        }

        /// <summary>
        /// Hides this dialog and the component config dialog, then shows the component selector
        /// again. Each step is skipped when its UIManager reference or UnityDialog component is
        /// missing.
        /// </summary>
        void HideDialog()
        {
            UIManager uiMgr = UIManager.instance;
            if (uiMgr)
            {
                UnityDialog uiDialog = gameObject.GetComponent<UnityDialog>();
                if (uiDialog)
                {
                    uiDialog.Hide();
                }

                if (uiMgr.componentConfig)
                {
                    UnityDialog compDialog = uiMgr.componentConfig.GetComponent<UnityDialog>();
                    if (compDialog)
                    {
                        compDialog.Hide();
                    }
                }

                if (uiMgr.componentSelector)
                {
                    UnityDialog compDialog = uiMgr.componentSelector.GetComponent<UnityDialog>();
                    if (compDialog)
                    {
                        // Wieder zurueck zum Chooser...
                        compDialog.Show();
                    }
                }
            }
        }


        /// <summary>
        /// Discards the pending attrib rows and sends "changeComponent" with the original id and
        /// arg2 "true". The dialog is hidden even when there is no app or model avatar.
        /// </summary>
        public void ClickCancel()
        {
            ApplicationManager app = ApplicationManager.instance;
            if (app)
            {
                Model model = app.modelController.modelAvatar;
                if (model)
                {
                    deleteUnappliedAttribs();

                    PluginEvent evt = new PluginEvent();
                    evt.arg1 = originalComponentId.ToString();
                    evt.arg2 = "true";
                    app.SendPluginEvent("changeComponent", evt);
                }
            }

            HideDialog();
        }

        /// <summary>
        /// Points the selected configured_models row at ref_id, taking its name from the reference
        /// part's title. This statement's callback reaches OnQueryResult, which ignores this tag.
        /// </summary>
        public void updateConfiguredModels(int ref_id)
        {
            ApplicationManager app = ApplicationManager.instance;
            DatabaseManager dbMgr = DatabaseManager.instance;
            string query = "update configured_models set name = (select title from refdb.ref_components where id = " + ref_id + 
                                "), ref_component_id = " + ref_id +
                                                " where id = (select value from sim_states where param = 'selected_row')";
            app.ExecuteQuery("updateConfiguredModels", query,
                                        new ApplicationManager.DatabaseResultDelegate(this.OnQueryResult));
            // Read synchronously through DatabaseManager. If several rows come back, the last
            // row's config_type wins.
            string configType = string.Empty;
            string query2 = "select * from configured_models where id = " + app.selectedComponentRowId;
            weldetro.json.query queryData2 = dbMgr.ExecuteQuery(query2);
            foreach (weldetro.json.rows row in queryData2.rows)
            {
                configType = Util.GetFieldValue(row, "config_type");
            }
            // For an engine, the new part's first sub-component is also applied to the muffler
            // component. If the reference part has no sub-component rows, leftComponentId stays -1
            // and -1 is still passed to the attrib insert and the plugin event.
            if (configType== "WBengine")
            {
                int leftComponentId = -1;
                string query3 = "select * from refdb.ref_components_sub_components where ref_component_id = " + ref_id;
                weldetro.json.query queryData3 = dbMgr.ExecuteQuery(query3);
                foreach (weldetro.json.rows row in queryData3.rows)
                {
                    leftComponentId = Util.GetFieldValueAsInt(row, "sub_component_id");
                    break;
                }
                ModelController modelController = app.modelController;
                if (modelController)
                {
                    weldetro.Model model = modelController.modelAvatar;
                    if (model != null)
                    {
                        MufflerComponent muffler = model.GetModelComponentByType<MufflerComponent>();
                       if (muffler != null)
                        {
                            // The muffler is selected before its attribs are replaced. The delete
                            // and insert that follow are issued in the same order as in
                            // ClickComponent.
                            app.SelectComponent(muffler);
                            deleteUnappliedAttribs();
                            addNewComponentAttribs(leftComponentId);
                            PluginEvent evt = new PluginEvent();
                            evt.arg1 = leftComponentId.ToString();
                            evt.arg2 = "false";
                            app.SendPluginEvent("changeComponent", evt);
                        }
                    }
                }
            }
         
        }

        /// <summary>
        /// Commits the pending component choice, then updates the configured model row and, for
        /// batteries, the weight.
        /// </summary>
        public void ClickApply()
        {
            ApplicationManager app = ApplicationManager.instance;
            if (app)
            {
                Model model = app.modelController.modelAvatar;
                if (model)
                {
                    // The CASE subquery yields 'true' when any pending ('false') rows exist for
                    // this configured model and model id, and 'tempplaceholder' otherwise. For
                    // example, with old applied rows A and pending rows B, A is deleted. With no
                    // pending rows, only rows whose applied value is literally 'tempplaceholder'
                    // match. It must run before the update below, or the freshly promoted rows
                    // would be deleted too.
                    string query = " delete from attribs where applied=(SELECT CASE WHEN count(title) > 0 then 'true' else 'tempplaceholder' end as res from attribs WHERE " +
                                "applied = 'false' AND configured_model_id = (select value from sim_states where param = 'selected_row') AND model_id = (select value from sim_states where param = 'model_id')) and " +
                               "configured_model_id = ((select value from sim_states where param = 'selected_row') )";
                    app.ExecuteQuery("deleteAppliedAttribs", query,
                                                new ApplicationManager.DatabaseResultDelegate(this.OnQueryResult));
                    // Promotes the pending rows. Both statements share the tag
                    // "deleteAppliedAttribs", which OnQueryResult does not handle.
                    query = "update attribs set applied='true' where applied='false' and configured_model_id =(select value from sim_states where param = 'selected_row')";
                    app.ExecuteQuery("deleteAppliedAttribs", query,
                                                new ApplicationManager.DatabaseResultDelegate(this.OnQueryResult));
                    updateConfiguredModels(app.selectedComponentRefId);

                    if (componentType == ModelComponent.EModelComponentType.BATTERY)
                    {
                       PluginEvent evt2 = new PluginEvent();
                       app.SendPluginEvent("calculateModelWeight", evt2);
                    }
                }
            }

            HideDialog();
        }

        /// <summary>
        /// Previews a list item. It stages that part's attribs as pending and tells the plugin to
        /// switch to it with arg2 "false", so nothing is committed until ClickApply.
        /// </summary>
        public void ClickComponent(ModelComponentItem item)
      {
            ApplicationManager app = ApplicationManager.instance;
            if (app)
            {
                Model model = app.modelController.modelAvatar;
                if (model)
                {
                    deleteUnappliedAttribs();
                    addNewComponentAttribs(item.componentId);
                        
                    PluginEvent evt = new PluginEvent();
                    evt.arg1 = item.componentId.ToString();
                    evt.arg2 = "false";
                    app.SendPluginEvent("changeComponent", evt);
                }
            }
            // Runs even when there is no app or model, so the info panel follows the click
            // regardless.
            m_ComponentInfo.isReferenceComponent = true;
            m_ComponentInfo.selectedComponentId = item.componentId;
        }

        /// <summary>
        /// Parses the JSON with Unity's JsonUtility and then builds the list from it.
        /// </summary>
        public void SetupFromConfiguredModelDataString(String dataStr)
        {
            weldetro.json.configured_model_data data = JsonUtility.FromJson<weldetro.json.configured_model_data>(dataStr);
            SetupFromConfiguredModelData(data);
        }

        /// <summary>
        /// Rebuilds the scroll list from scratch. It returns early, with only an error log, when
        /// the prefab or the scroll content is not assigned.
        /// </summary>
        public void SetupFromConfiguredModelData(weldetro.json.configured_model_data data)
        {
            ApplicationManager app = ApplicationManager.instance;
            LoadingManager loadingMgr = LoadingManager.instance;

            if (!m_ComponentItemPrefab)
            {
                Debug.LogError("No ComponentItem prefab set.");
                return;
            }

            if (!m_ScrollContent)
            {
                Debug.LogError("No ScrollContent prefab set.");
                return;
            }

            Util.DestroyAllChildren(m_ScrollContent);

            Vector2 itemSize = Vector2.zero;
            var itemRectTransform = m_ComponentItemPrefab.GetComponent<RectTransform>();
            if (itemRectTransform)
            {
                itemSize = itemRectTransform.sizeDelta;
            }

            // Do not count invalid component items!
            int count = 0;
            foreach(var item in data.configuredComponents)
            {
               if (String.IsNullOrEmpty(item.label) && String.IsNullOrEmpty(item.image))
               {
                  continue;
               }

               ++count;
            }

            Vector2 contentSize = Vector2.zero;
            RectTransform contentRectTransform = m_ScrollContent.GetComponent<RectTransform>();
            if (contentRectTransform)
            {
                contentSize = contentRectTransform.sizeDelta;
                // Height reserves one extra row plus 20 units of spacing per item. For example, 4
                // items of height 80 give (4+1)*(80+20) = 500. The final block of this method
                // replaces this height.
                contentSize.y = (count + 1) * (itemSize.y + 20);
                contentRectTransform.sizeDelta = contentSize;
            }

            int index = 0;
            foreach (var componentData in data.configuredComponents)
            {
                if (String.IsNullOrEmpty(componentData.label) && String.IsNullOrEmpty(componentData.image))
                {
                    continue;
                }

                GameObject child = GameObject.Instantiate(m_ComponentItemPrefab);
                if (child)
                {
                    RectTransform childRectTransform = child.GetComponent<RectTransform>();
                    if (childRectTransform)
                    {
                        // Items are stacked downward by the prefab height, without the 20-unit
                        // spacing used above. Passing false to SetParent keeps this anchored
                        // position relative to the new parent.
                        childRectTransform.anchoredPosition = new Vector2(0, index * -itemSize.y);
                        childRectTransform.transform.SetParent(m_ScrollContent.transform, false);
                    }
                    ModelComponentItem mcpl = child.GetComponent<ModelComponentItem>();
                    if (mcpl)
                    {
                        mcpl.componentId = componentData.id;
                        mcpl.componentReferenceId = componentData.referenceId;
                        mcpl.hashName = componentData.hashName;
                        mcpl.text.text = componentData.label;
                        mcpl.componentDataPath = componentData.resource;
                        mcpl.objectName = componentData.objectName;

                        string image = componentData.image;
                        if (!String.IsNullOrEmpty(image))
                        {
                            // The bundle asset is named after the image's file name without
                            // extension, so "parts/rotor.png" would load "rotor".
                            String assetName = Path.GetFileNameWithoutExtension(image);
                            mcpl.thumb.sprite = loadingMgr.thumbsComponentsAssetBundle.LoadAsset<Sprite>(assetName);                            
                        }
                        else
                        {
                            String assetName = String.Empty;
                            // With no image, a few config types get a fixed thumbnail, and both
                            // casings are matched. Other types keep the prefab's sprite.
                            switch (componentData.configType)
                            {
                                case "wbpinion":
                                case "WBpinion":
                                    assetName = "pinion";
                                    break;

                                case "wbtail":
								case "WBtail":
                                    assetName = "halo105";
                                    break;
                            }
                            if (!String.IsNullOrEmpty(assetName))
                            {
                                mcpl.thumb.sprite = loadingMgr.thumbsComponentsAssetBundle.LoadAsset<Sprite>(assetName);
                            }
                        }
                    }
                }

                // Counts only the entries that passed the label/image filter, even if Instantiate
                // returned null.
                index++;
            }

            if (m_ScrollContent)
            {
                contentRectTransform = m_ScrollContent.GetComponent<RectTransform>();
                if (contentRectTransform)
                {
                    contentSize = contentRectTransform.sizeDelta;
                    // Height computed as if items sat three per row at 200 units each, using float
                    // division. For example, 4 items give (4/3+1)*200 ≈ 466.7.
                    contentSize.y = (((float)index / 3) + 1) * 200;
                    contentRectTransform.sizeDelta = contentSize;
                }
            }
        }

        /// <summary>
        /// The bundle is loaded before the query is sent because building the list loads thumbnails
        /// from it. Any exception is logged instead of propagating out of OnEnable.
        /// </summary>
        void OnEnable()
        {
           try
           {
              LoadingManager loadingMgr = LoadingManager.instance;
              loadingMgr.LoadThumbsComponentsBundle();

              UpdateConig();
           }
           catch (System.Exception ex)
           {
              Debug.LogException(ex);
           }
        }

        /// <summary>
        /// Items are destroyed before the bundle is unloaded, since their sprites come from it.
        /// GC.Collect then runs a full collection on every disable.
        /// </summary>
        void OnDisable()
        {
           try
           {
              if (m_ScrollContent)
              {
                 Util.DestroyAllChildren(m_ScrollContent);
              }

              LoadingManager loadingMgr = LoadingManager.instance;
              loadingMgr.UnloadThumbsComponentsBundle();

              GC.Collect();
           }
           catch (System.Exception ex)
           {
              Debug.LogException(ex);
           }
        }

	     void OnBecameVisible()
	     {
        }

        /// <summary>
        /// Asks for enabled reference parts in the component groups of the parent of the selected
        /// row's reference model, each joined with its 'Image' and 'Label' attribs. The result
        /// comes back through OnQueryResult with the tag "getComponentOptions". Nothing is sent
        /// without an app and model avatar.
        /// </summary>
        void UpdateConig()
        {
          ApplicationManager app = ApplicationManager.instance;
          if (app)
          {
            Model model = app.modelController.modelAvatar;
            if (model)
            {
				String query = "select rc.id,ra.value, rb.value as label from refdb.ref_components as rc, refdb.ref_attribs as ra, refdb.ref_attribs as rb " + 
							   "where rc.id in (select ref_component_id from refdb.component_groups_ref_components where component_group_id in " +
							                   "(select component_group_id from refdb.configured_models_component_groups where configured_model_id = " +
											       "(select parent_id from refdb.configured_models where id = " +
												   "(select ref_model_row_id from configured_models where id = " +
												   "(select value from sim_states where param='selected_row') " +
												   ") " +
												   ") " +
											   ") " +
							                   ") " +
							   "and rc.id = ra.ref_component_id and ra.title = 'Image' and rc.id = rb.ref_component_id and rb.title = 'Label' and rc.enabled = 'true' order by " +
							   " ra.ref_component_id, ra.title";
            app.ExecuteQuery("getComponentOptions", query,
                            new ApplicationManager.DatabaseResultDelegate(this.OnQueryResult));
            }
          }
        }

        /// <summary>
        /// Refreshes the option list when a model finishes loading.
        /// </summary>
        public void OnModelLoaded()
        {
            UpdateConig();
        }

        /// <summary>
        /// Refreshes the option list after a component change.
        /// </summary>
        public void OnModelComponentChanged()
        {
            UpdateConig();
        }


        /// <summary>
        /// Turns query rows into list data. int.Parse throws on a non-numeric id, and OnQueryResult
        /// catches and logs that. The duplicate check scans the list already built, so the first
        /// row for an id wins and later rows are dropped.
        /// </summary>
        private void ProcessQueryResult(weldetro.json.query queryData)
        {
            weldetro.json.configured_model_data data = new weldetro.json.configured_model_data();
            foreach (weldetro.json.rows row in queryData.rows)
            {
                weldetro.json.configured_model_component_data cmpData = new weldetro.json.configured_model_component_data();
                cmpData.id = int.Parse(Util.GetFieldValue(row, "id"));
                bool exists = false;
                foreach (weldetro.json.configured_model_component_data item in data.configuredComponents)
                {
                    if (item.id == cmpData.id)
                    {
                        exists = true;
                    }
                }
                if (!exists)
                {
                    string image = Util.GetFieldValue(row, "value");
                    cmpData.image = Path.GetFileName(image);
                    cmpData.label = Util.GetFieldValue(row, "label");
                    cmpData.referenceId = cmpData.id;
                    data.configuredComponents.Add(cmpData);
                }
            }
         // Pairs where either label is empty compare as equal, so such entries are not ordered by
         // label.
         data.configuredComponents.Sort(delegate (configured_model_component_data x, configured_model_component_data y)
         {
            if (!String.IsNullOrEmpty(x.label) && !String.IsNullOrEmpty(y.label)) { return x.label.CompareTo(y.label); }
            else { return 0; }
         });
            SetupFromConfiguredModelData(data);
        }

        /// <summary>
        /// Only the component-option tags are handled here. Results of the attrib and
        /// configured_models statements in this class arrive here and are ignored.
        /// </summary>
        public override void OnQueryResult(String tag, String queryStr)
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                DatabaseManager dbMgr = DatabaseManager.instance;

                if (tag == "getComponentOptions" || tag == "getComponentOptions2")
                {
                    weldetro.json.query queryData = JsonUtility.FromJson<weldetro.json.query>(queryStr);
                    // probebly need to change the query for air frame, if we dont get records.
                    if (queryData.rows.Count == 0 && tag != "getComponentOptions2")
                    {
                        // First fallback: the enabled sub-components of the reference part of the
                        // selected row's parent in the local configured_models table, with their
                        // Image and Label values paired by component id.
                        string query2 = "select ra.ref_component_id as id, ra.value, rb.value as label from refdb.ref_attribs as ra, refdb.ref_attribs as rb\r\n" +
                                    "                                 where ra.title = 'Image' and rb.title = 'Label' and ra.ref_component_id in \r\n" +
                                    "                                (select distinct id from refdb.ref_components where id in \r\n" +
                                    "                                (select sub_component_id from refdb.ref_components_sub_components where ref_component_id =\r\n" +
                                    "                               (select ref_component_id from configured_models where id =\r\n" +
                                    "                              (select parent_id from configured_models where id = (select value from sim_states where param='selected_row')))) and enabled = 'true') \r\n" +
                                    "                                and rb.ref_component_id in \r\n" +
                                    "                                (select distinct id from refdb.ref_components where id in \r\n" +
                                    "                                (select sub_component_id from refdb.ref_components_sub_components where ref_component_id =\r\n" +
                                    "                               (select ref_component_id from configured_models where id = (select parent_id from configured_models where id = (select value from sim_states where param='selected_row')))) and enabled = 'true') \r\n" +
                                    "                               and rb.ref_component_id = ra.ref_component_id";
                        weldetro.json.query queryData2 = dbMgr.ExecuteQuery(query2);
                        if (queryData2.rows.Count == 0)
                        {
                            // Second fallback: the same sub-component lookup, but it reaches the
                            // parent through the row's ref_model_row_id in
                            // refdb.configured_models.
                            string query3 = "select ra.ref_component_id as id, ra.value, rb.value as label from refdb.ref_attribs as ra, refdb.ref_attribs as rb where " +
                                            "ra.title = 'Image' and rb.title = 'Label' and ra.ref_component_id in (select id from refdb.ref_components where id in ( select sub_component_id from " +
                                            "refdb.ref_components_sub_components where ref_component_id = ( select ref_component_id from refdb.configured_models where id = " +
                                            "( select parent_id from refdb.configured_models where id = (select ref_model_row_id from configured_models where id = (select value from sim_states where param='selected_row'))))) and " +
                                            "enabled = 'true') and rb.ref_component_id in (select id from refdb.ref_components where id in ( select sub_component_id from " +
                                            "refdb.ref_components_sub_components where ref_component_id = ( select ref_component_id from refdb.configured_models where id = ( select parent_id from refdb.configured_models where " +
                                            "id = (select ref_model_row_id from configured_models where id = (select value from sim_states where param='selected_row'))))) and enabled = 'true') and rb.ref_component_id = ra.ref_component_id ";
                            queryData2 = dbMgr.ExecuteQuery(query3);
                            // Processed even if it returned no rows, in which case the list is
                            // rebuilt empty.
                            ProcessQueryResult(queryData2);
                        }
                        else
                        {
                            ProcessQueryResult(queryData2);
                        }
                    }
                    else
                    {
                        ProcessQueryResult(queryData);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

      /// <summary>
      /// Deletes the pending rows for the selected configured model under every model_id, since
      /// this statement has no model_id filter.
      /// </summary>
      private void deleteUnappliedAttribs()
      {
          ApplicationManager app = ApplicationManager.instance;
          string query = "delete from attribs where applied='false' and configured_model_id = (select value from sim_states where param = 'selected_row')";
          app.ExecuteQuery("deleteUnappliedAttribs", query,
                                                new ApplicationManager.DatabaseResultDelegate(this.OnQueryResult));
      }

      /// <summary>
      /// Copies every reference attrib of ref_id into attribs as pending ('false') rows for the
      /// selected configured model and model id. A ref_id with no reference attribs inserts
      /// nothing.
      /// </summary>
      private void addNewComponentAttribs(int ref_id)
      {
          ApplicationManager app = ApplicationManager.instance;
          string insertQuery = "insert into attribs (title, value, ref_component_id, applied, configured_model_id, model_id) " +
              "select title,value,ref_component_id, 'false',(select value from sim_states where param = 'selected_row') as configured_model_id," +
              "(select value from sim_states where param = 'model_id') as model_id from refdb.ref_attribs where ref_component_id =" + ref_id;

          app.ExecuteQuery("addNewAttribs", insertQuery,
                                                new ApplicationManager.DatabaseResultDelegate(this.OnQueryResult));

      }
    }

}
