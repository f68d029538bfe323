/*
 * Hosts one configuration panel per component config type and shows the one matching
 * ApplicationManager.modelComponentConfigType. OnQueryResult stores config_type from
 * "getConfigType" results into that property, and UpdateActivePanel reads it to choose which
 * panels to activate, falling back to the default panel. Apply, Cancel and Close forward to every
 * self-active panel before hiding this dialog and reshowing the component selector. The canopy and
 * bodyshell change buttons reuse the ComponentChange dialog, passing the currently selected
 * component type.
 */
using System;
using weldetro.json;
using UnityEngine;
using UnityEngine.UI;
using JsonUtility = UnityEngine.JsonUtility;

namespace weldetro
{
	public class ComponentConfig : UIDialog
   {
      [SerializeField]
		ComponentConfigButtons m_ComponentConfigButtons;
		public ComponentConfigButtons componentConfigButtons
      {
         get { return m_ComponentConfigButtons;}
         set { m_ComponentConfigButtons = value;}
      }
       
      [SerializeField]
      ComponentInfo m_ComponentInfo;
      public ComponentInfo componentInfo
      {
         get { return m_ComponentInfo; }
      }

      [SerializeField]
      private ModelComponent.EModelComponentType m_ComponentType;
      [SerializeField]
      private ComponentConfigPanel[] m_Panels;
      [SerializeField]
      private ComponentConfigPanel m_DefaultPanel;

        /// <summary>
        /// Requests the component config type when the dialog becomes visible, in the same way
        /// OnEnable does.
        /// </summary>
        private void OnBecameVisible()
	     {
		    ApplicationManager app = ApplicationManager.instance;
		    if (app)
		      {
                app.GetComponentConfigType();
		      }
	     }

      [SerializeField]
      private ComponentConfigCanopy m_CanopyPanel;
      public ComponentConfigCanopy canopyPanel
      {
          get { return m_CanopyPanel; }
          set { m_CanopyPanel = value; }
      }

      public ModelComponent.EModelComponentType componentType
      {
         get { return m_ComponentType; }
         set { m_ComponentType = value; }
      }

      public ComponentConfigPanel[] panels
      {
         get { return m_Panels; }
         set { m_Panels = value; }
      }
      public ComponentConfigPanel defaultPanel
      {
         get { return m_DefaultPanel; }
         set { m_DefaultPanel = value; }
      }



      /// <summary>
      /// Refreshes the config type request. The info panel's id is taken only when an
      /// ApplicationManager exists, while the flag on the following line is always set.
      /// </summary>
      void OnEnable()
      {
         ApplicationManager app = ApplicationManager.instance;
         if (app)
          {
             app.GetComponentConfigType();
          }
         // Marks the info panel as showing the configured row rather than a reference part.
         m_ComponentInfo.isReferenceComponent = false;
         if (app)
         {
            m_ComponentInfo.selectedComponentId = app.selectedComponentRowId;
         }
      }
      /// <summary>
      /// activeInHierarchy is false whenever a parent is inactive, so ShowUI can call
      /// SetActive(true) on an object whose own flag is already set.
      /// </summary>
      private void HideUI(GameObject ui)
      {
         if (ui && ui.activeInHierarchy)
         {
            ui.SetActive(false);
         }
      }
      private void ShowUI(GameObject ui)
      {
         if (ui && !ui.activeInHierarchy)
         {
            ui.SetActive(true);
         }
      }

      private void HideUI(ComponentConfigPanel ui)
      {
         if (ui && ui.gameObject.activeInHierarchy)
         {
            ui.gameObject.SetActive(false);
         }
      }
      private void ShowUI(ComponentConfigPanel ui)
      {
         if (ui && !ui.gameObject.activeInHierarchy)
         {
            ui.gameObject.SetActive(true);
         }
      }

      // Use this for initialization
      public override void Start()
      {
         base.Start();
      }


      /// <summary>
      /// Activates every panel whose configType equals the stored type either exactly or after
      /// lower-casing it. For example, "WBpinion" matches a "wbpinion" panel, but "wbpinion" does
      /// not match a "WBpinion" panel. Several panels can end up active. With an empty type, only
      /// the default panel is shown and the other panels keep their state.
      /// </summary>
      public void UpdateActivePanel()
      {
         ApplicationManager app = ApplicationManager.instance;
         UIManager uiMgr = UIManager.instance;

         if (uiMgr)
         {
            // The dialog is hidden under a fullscreen dialog, but panel selection below still
            // runs.
            if (uiMgr.isFullscreenDialogDisplayed)
            {
               dialog.Hide();
            }
            String configType = app.modelComponentConfigType;
            if (!String.IsNullOrEmpty(configType))
            {
               // The default panel is hidden first and re-enabled only when no panel matched.
               if (defaultPanel)
               {
                  defaultPanel.gameObject.SetActive(false);
               }

               bool configTypeFound = false;
               foreach (ComponentConfigPanel panel in m_Panels)
               {
                  if (panel)
                  {
                     if (configType == panel.configType || configType.ToLower() == panel.configType)
                     {
                        panel.gameObject.SetActive(true);
                        configTypeFound = true;
                     }
                     else
                     {
                        panel.gameObject.SetActive(false);
                     }
                  }
               }

               if (!configTypeFound && defaultPanel)
               {
                  defaultPanel.gameObject.SetActive(true);
               }
            }
            else if (defaultPanel)
            {
               defaultPanel.gameObject.SetActive(true);
            }
         }
      }

      // Update is called once per frame
      public override void Update()
      {
      }

      /// <summary>
      /// Hides this dialog and shows the component selector. Both steps need a UIManager, and each
      /// needs its UnityDialog component.
      /// </summary>
      void HideDialog()
      {
         UIManager uiMgr = UIManager.instance;
         if (uiMgr)
         {
            UnityDialog thisDialog = gameObject.GetComponent<UnityDialog>();
            if (thisDialog)
            {
               thisDialog.Hide();
            }

            if (uiMgr.componentSelector)
            {
               UnityDialog compDialog = uiMgr.componentSelector.GetComponent<UnityDialog>();
               if (compDialog)
               {
                  compDialog.Show();
               }
            }
         }
      }

      /// <summary>
      /// activeSelf is used here, so a panel counts as active by its own flag even if a parent is
      /// inactive.
      /// </summary>
      public void ClickConfigClose()
      {
         foreach (ComponentConfigPanel panel in m_Panels)
         {
            // if this panel is active
            if (panel && panel.gameObject.activeSelf)
            {
               panel.OnConfigClose();
            }
         }

         HideDialog();
      }

      /// <summary>
      /// Lets each active panel commit its changes before the dialog closes.
      /// </summary>
      public void ClickApply()
      {
         foreach (ComponentConfigPanel panel in m_Panels)
         {
            // if this panel is active
            if (panel && panel.gameObject.activeSelf)
            {
               panel.OnClickApply();
            }
         }

         HideDialog();
      }

      /// <summary>
      /// Lets each active panel discard its changes before the dialog closes.
      /// </summary>
      public void ClickCancel()
      {
         foreach (ComponentConfigPanel panel in m_Panels)
         {
            // if this panel is active
            if (panel && panel.gameObject.activeSelf)
            {
               panel.OnClickCancel();
            }
         }

         HideDialog();
      }
      
    /// <summary>
    /// Hands the selected component type to ComponentChange before asking UIManager to open it. The
    /// change is still requested when no ComponentChange reference is set.
    /// </summary>
    public void ClickCanopyChange()
    {
      var uiMgr = UIManager.instance;
      if (uiMgr)
      {
        if (uiMgr.componentChange)
        {
          uiMgr.componentChange.componentType = uiMgr.selectedComponentType;
        }
        uiMgr.ClickChangeComponent();
      }
    }

    /// <summary>
    /// Sends a "toggleCanopyVisibility" plugin event with an empty payload.
    /// </summary>
    public void ClickCanopyToggleVisibility()
    {
      var app = ApplicationManager.instance;
      app.SendPluginEvent("toggleCanopyVisibility", new PluginEvent());
    }

    /// <summary>
    /// Same routing as ClickCanopyChange, through the same ComponentChange dialog.
    /// </summary>
    public void ClickBodyshellChange()
    {
      var uiMgr = UIManager.instance;
      if (uiMgr)
      {
        if (uiMgr.componentChange)
        {
          uiMgr.componentChange.componentType = uiMgr.selectedComponentType;
        }
        uiMgr.ClickChangeComponent();
      }
    }

    public void ClickBodyshellToggleVisibility()
    {
    }

       /// <summary>
       /// With several rows, the last config_type is the one stored. With no rows, the previous
       /// value is kept.
       /// </summary>
       public override void OnQueryResult(String tag, String queryStr)
       {
          try
          {
             ApplicationManager app = ApplicationManager.instance;
             if (tag == "getConfigType")
             {
                weldetro.json.query queryData = JsonUtility.FromJson<weldetro.json.query>(queryStr);
                foreach (weldetro.json.rows row in queryData.rows)
                {       
                   String configType = Util.GetFieldValue(row, "config_type");
                   app.modelComponentConfigType = configType;
                }
             }
          }
          catch (System.Exception ex)
          {
             Debug.LogException(ex);
          }
       }

    }

}
