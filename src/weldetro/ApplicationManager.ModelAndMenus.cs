/*
 * Connects Unity scene objects and the UI singletons to a native plugin reached through
 * pluginManager and m_PluginManager, as part of the ApplicationManager class. Model resets,
 * collision contacts, settings, raycasts and database queries are passed to the plugin, most of
 * them inside try/catch blocks that log an exception and return normally. Menu click handlers
 * either call into UIStateManager and UIManager or start coroutines that load scenes, go back to
 * the workbench or shut down. Component selection first clears the previous selection with
 * DeselectComponent, then resolves the component's database row with queries run through
 * ExecuteQuery, writes it to sim_states, updates the config dialogs and sends the selection to the
 * plugin as JSON.
 */
using PRIBETRO;
using Rewired;
using weldetro.json;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

#nullable disable
namespace weldetro
{
  public partial class ApplicationManager : FBBehaviour
  {
    /// <summary>
    /// Forwards the orientation only when m_EnableDLL is set. Unlike GetActorData and the plugin
    /// branch of ResetModel, it does not also require m_IsInitialised. Exceptions from the plugin
    /// are logged and swallowed.
    /// </summary>
    public void SetModelStartOrientation(Quaternion orientation)
    {
      try
      {
        if (!this.m_EnableDLL)
          return;
        this.pluginManager.SetModelStartOrientation(orientation);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Chooses one of two reset paths from the avatar's physics type. C#-driven plane physics is
    /// reset here on the Unity transform and rigidbody; any other physics type is reset by the
    /// plugin, and only while it is enabled and initialised. The camera and modelReset listeners
    /// are then notified.
    /// </summary>
    public void ResetModel()
    {
      try
      {
        ModelController modelController = this.modelController;
        if (modelController)
        {
          Model modelAvatar = modelController.modelAvatar;
          if (modelAvatar)
          {
            // The plane is placed 5 units above modelStartPosition with identity rotation. For
            // example, a start of (0, 1, 0) puts it at (0, 6, 0).
            if (modelAvatar.referenceModelSetupData.physicsType == Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
            {
              modelController.transform.position = this.modelStartPosition + Vector3.up * 5f;
              modelController.transform.rotation = Quaternion.identity;
              Rigidbody component = modelController.GetComponent<Rigidbody>();
              // Zeroing both velocities stops the rigidbody from carrying its pre-reset motion
              // into the new pose.
              if (component)
              {
                component.velocity = Vector3.zero;
                component.angularVelocity = Vector3.zero;
              }
            }
            else if (this.m_EnableDLL && this.m_IsInitialised)
              this.pluginManager.ResetModel();
          }
        }
        // These notifications also run when there is no controller or avatar, so listeners get a
        // reset notice even when nothing was moved.
        CameraManager instance = CameraManager.instance;
        if (instance)
          instance.OnModelReset(false);
        // The static delegate is copied into a local before the null check, so a listener list
        // that changes between the check and the call cannot cause a null invoke. Listeners always
        // receive 0.
        UnityAction<int> modelResetHandler = ApplicationManager.modelReset;
        if (modelResetHandler == null)
          return;
        modelResetHandler(0);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// The coroutine is owned by this behaviour, so disabling or destroying it stops any pending
    /// RestartProcess work.
    /// </summary>
    public void ResetModel(float delay)
    {
      try
      {
        // The delay is handled by RestartProcess; exceptions thrown while starting it are
        // logged, not rethrown.
        this.StartCoroutine(this.RestartProcess(delay));
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    public WeldetroActorData GetActorData(int iActorId)
    {
      try
      {
        // While the plugin is disabled or not yet initialised, or when the call throws, a default
        // WeldetroActorData is returned.
        if (this.m_EnableDLL && this.m_IsInitialised)
          return this.pluginManager.GetActorData(iActorId);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
      return new WeldetroActorData();
    }

    /// <summary>
    /// Sends one WeldetroCollision to the plugin for each contact point of the Unity collision. For
    /// example, a hit with three contact points gives three calls that carry the same impulse and
    /// the same id and differ only in contact point, normal and other-collider position.
    /// </summary>
    public void AddWeldetroCollision(UnityEngine.Collision col)
    {
      try
      {
        foreach (ContactPoint contact in col.contacts)
        {
          WeldetroCollision collision;
          // Each vector starts as WeldetroVec.zero and then has x, y and z written separately
          // below. Separation is not written after this line, so it is sent as 0.
          collision = new WeldetroCollision();
          collision.positionA = WeldetroVec.zero;
          collision.positionB = WeldetroVec.zero;
          collision.contactPoint = WeldetroVec.zero;
          collision.normal = WeldetroVec.zero;
          collision.impulse = WeldetroVec.zero;
          collision.separation = 0.0f;
          // positionA is the model controller's position, not a position taken from col, so it is
          // the same whichever of the model's colliders was touched.
          Vector3 position1 = this.m_ModelController.transform.position;
          Vector3 position2 = contact.otherCollider.transform.position;
          Vector3 normal = contact.normal;
          // Collision.impulse is the total impulse for the whole contact pair, so every
          // per-contact record repeats that one value.
          Vector3 impulse = col.impulse;
          collision.positionA.x = position1.x;
          collision.positionA.y = position1.y;
          collision.positionA.z = position1.z;
          collision.positionB.x = position2.x;
          collision.positionB.y = position2.y;
          collision.positionB.z = position2.z;
          collision.contactPoint.x = contact.point.x;
          collision.contactPoint.y = contact.point.y;
          collision.contactPoint.z = contact.point.z;
          collision.normal.x = normal.x;
          collision.normal.y = normal.y;
          collision.normal.z = normal.z;
          collision.impulse.x = impulse.x;
          collision.impulse.y = impulse.y;
          collision.impulse.z = impulse.z;
          // The id is hashed from the other object's name, so two objects with the same name give
          // Util.hashInt the same input.
          collision.id = Util.hashInt(col.gameObject.name);
          this.pluginManager.AddWeldetroCollision(collision);
        }
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Builds each record field for field the same way as AddWeldetroCollision, so an add and a
    /// remove for one object carry the same id. Only the final plugin call is different.
    /// </summary>
    public void RemoveWeldetroCollision(UnityEngine.Collision col)
    {
      try
      {
        foreach (ContactPoint contact in col.contacts)
        {
          WeldetroCollision collision;
          collision = new WeldetroCollision();
          collision.positionA = WeldetroVec.zero;
          collision.positionB = WeldetroVec.zero;
          collision.contactPoint = WeldetroVec.zero;
          collision.normal = WeldetroVec.zero;
          collision.impulse = WeldetroVec.zero;
          collision.separation = 0.0f;
          Vector3 position1 = this.m_ModelController.transform.position;
          Vector3 position2 = contact.otherCollider.transform.position;
          Vector3 normal = contact.normal;
          Vector3 impulse = col.impulse;
          collision.positionA.x = position1.x;
          collision.positionA.y = position1.y;
          collision.positionA.z = position1.z;
          collision.positionB.x = position2.x;
          collision.positionB.y = position2.y;
          collision.positionB.z = position2.z;
          collision.contactPoint.x = contact.point.x;
          collision.contactPoint.y = contact.point.y;
          collision.contactPoint.z = contact.point.z;
          collision.normal.x = normal.x;
          collision.normal.y = normal.y;
          collision.normal.z = normal.z;
          collision.impulse.x = impulse.x;
          collision.impulse.y = impulse.y;
          collision.impulse.z = impulse.z;
          collision.id = Util.hashInt(col.gameObject.name);
          this.pluginManager.RemoveWeldetroCollision(collision);
        }
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    public void AddWeldetroCollision(Collider col)
    {
    }

    /// <summary>
    /// Does nothing unless Screen.width or Screen.height differs from the stored screenSize. For
    /// example, a stored 1920x1080 with a window now at 1280x720 triggers the update, while an
    /// unchanged size returns at once, so the method is cheap to call often. Errors are logged as
    /// message plus trace instead of through LogException.
    /// </summary>
    public void UpdateScreenSize()
    {
      try
      {
        // The return happens only when both width and height match. A change in either one falls
        // through to the update.
        if (this.screenSize.x == Screen.width)
        {
          if (this.screenSize.y == Screen.height)
            return;
        }
        this.screenSize = new Vector2I(Screen.width, Screen.height);
        // Re-applies the current size and keeps the present fullscreen mode.
        Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
        // FindObjectsOfType returns only active objects, so inactive reflection probes,
        // reflections and dialogs are not refreshed here.
        foreach (ReflectionProbe reflectionProbe in UnityEngine.Object.FindObjectsOfType<ReflectionProbe>())
          reflectionProbe.RenderProbe();
        foreach (RealtimeReflection realtimeReflection in UnityEngine.Object.FindObjectsOfType<RealtimeReflection>())
          realtimeReflection.isResetNeeded = true;
        CameraManager instance = CameraManager.instance;
        if (instance)
        {
          // The view is marked dirty twice, first with 0.5 and then with 1.
          instance.MakeViewDirty(0.5f);
          instance.MakeViewDirty(1f);
        }
        foreach (HtmlDialog htmlDialog in UnityEngine.Object.FindObjectsOfType<HtmlDialog>())
          htmlDialog.Reset();
        UIStateManager objectOfType = UnityEngine.Object.FindObjectOfType<UIStateManager>();
        if (objectOfType)
          objectOfType.UpdateScreenSize();
        // The plugin receives the new width and height as decimal strings, for example "1280" in
        // arg1 and "720" in arg2.
        PluginEvent pluginEvent = new PluginEvent();
        pluginEvent.arg1 = this.screenSize.x.ToString();
        pluginEvent.arg2 = this.screenSize.y.ToString();
        this.SendPluginEvent("setResolution", pluginEvent);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.Log(ex.Message + " trace: " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Calls m_PluginManager with no try/catch, so any exception from the plugin reaches the
    /// caller.
    /// </summary>
    public void SetKinematicTransform(int id, Vector3 pos, Quaternion rot)
    {
      this.m_PluginManager.SetKinematicTransform(id, pos, rot);
    }

    public WeldetroRigidBodyData GetRigidBodyData(int id)
    {
      WeldetroRigidBodyData weldetroRigidBodyData;
      // Ids with no cached entry get a default WeldetroRigidBodyData instead of throwing.
      return !this.rigidBodyData.TryGetValue(id, out weldetroRigidBodyData) ? new WeldetroRigidBodyData() : weldetroRigidBodyData;
    }

    /// <summary>
    /// Clears texture data on every active HtmlWindowCEF before setting isGuiTextureDataDirty. Any
    /// code that reads the flag therefore sees windows that have already been cleared.
    /// </summary>
    public void InvalidateGuiTextureData()
    {
      foreach (HtmlWindowCEF htmlWindowCef in UnityEngine.Object.FindObjectsOfType<HtmlWindowCEF>())
        htmlWindowCef.MakeTextureDataNull();
      this.isGuiTextureDataDirty = true;
    }

    /// <summary>
    /// Has no exception handling, unlike HandleSetting.
    /// </summary>
    public void SetSystemSetting(string name, string value)
    {
      this.pluginManager.SetSystemSetting(name, value);
    }

    /// <summary>
    /// Every setting is passed to the camera manager first. Only the exact, case-sensitive name
    /// "multirotor_airmode" is also forwarded to the plugin, under the same event name with the
    /// value in arg1.
    /// </summary>
    public void HandleSetting(string name, string value)
    {
      try
      {
        CameraManager instance = CameraManager.instance;
        if (instance)
          instance.HandleSetting(name, value);
        if (!(name == "multirotor_airmode"))
          return;
        PluginEvent pluginEvent = new PluginEvent();
        pluginEvent.arg1 = value;
        this.SendPluginEvent("multirotor_airmode", pluginEvent);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Sends the packageData event with an empty PluginEvent.
    /// </summary>
    public void PackageClick()
    {
      this.SendPluginEvent("packageData", new PluginEvent());
    }

    /// <summary>
    /// This lookup and the two below pass straight to pluginManager with no exception handling.
    /// </summary>
    public string GetModelComponentByIdJSON(string id)
    {
      return this.pluginManager.GetModelComponentByIdJSON(id);
    }

    public string GetModelComponentByTypeJSON(string type)
    {
      return this.pluginManager.GetModelComponentByTypeJSON(type);
    }

    public WeldetroRaycastResult RayCast(Vector3 origin, Vector3 direction)
    {
      return this.pluginManager.RayCast(origin, direction);
    }

    /// <summary>
    /// Each link from UIManager to the spectator UI is checked in turn. The UI is deactivated only
    /// when it is currently active in the hierarchy.
    /// </summary>
    public void HideSpectatorUI()
    {
      try
      {
        UIManager instance = UIManager.instance;
        if (!instance || !instance.spectatorUI || !instance.spectatorUI.activeInHierarchy)
          return;
        instance.spectatorUI.SetActive(false);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// activeInHierarchy is also false when a parent is inactive. In that case SetActive(true)
    /// turns on the object itself, but it stays hidden until the parent is active. Exceptions here
    /// are not caught.
    /// </summary>
    public void ShowSpectatorUI()
    {
      UIManager instance = UIManager.instance;
      if (!instance.spectatorUI || instance.spectatorUI.activeInHierarchy)
        return;
      instance.spectatorUI.SetActive(true);
    }

    [Sirenix.OdinInspector.Button(ButtonSizes.Medium)]
    public void BuildModelData()
    {
    }

    /// <summary>
    /// From the start menu, it goes back to the workbench through a coroutine. Otherwise the result
    /// depends on the application state: in flight it hides the pause menu, shows the loading
    /// dialog and asks the plugin for goToWorkbench; on the workbench it only hides the pause menu;
    /// in any other state it does nothing.
    /// </summary>
    public void ClickStartMenuWorkshop()
    {
      if (UIManager.instance.isStartMenu)
      {
        this.StartCoroutine(this.ProcessLoadBackToWorkbench());
      }
      else
      {
        ApplicationManager applicationManager = ApplicationManager.instance;
        UIStateManager uiStateManager = UIStateManager.instance;
        if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
        {
          uiStateManager.HidePauseMenu();
          uiStateManager.ShowLoadingDialog();
          PluginEvent pluginEvent = new PluginEvent();
          if (applicationManager == null)
            return;
          applicationManager.SendPluginEvent("goToWorkbench", pluginEvent);
        }
        else
        {
          if (applicationManager.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
            return;
          uiStateManager.HidePauseMenu();
        }
      }
    }

    /// <summary>
    /// Training mode is switched off before either path, so both the first load and the reload
    /// start outside training. The start menu loads the scene; anywhere else reloads it.
    /// </summary>
    public void ClickStartMenuCurrentScene()
    {
      TrainingManager.instance.isTrainingMode = false;
      if (UIManager.instance.isStartMenu)
        this.StartCoroutine(this.ProcessLoadSceneService());
      else
        this.StartCoroutine(this.ProcessReLoadSceneService());
    }

    /// <summary>
    /// Loads the given scene id through ProcessSelectedSceneService.
    /// </summary>
    public void StartAtScene(int sceneId)
    {
      this.StartCoroutine(this.ProcessSelectedSceneService(sceneId));
    }

    public void ClickStartMenuExit()
    {
      // Both exit handlers pass true to DestroyApplicationCoroutine.
      this.StartCoroutine(this.DestroyApplicationCoroutine(true));
    }

    /// <summary>
    /// Hides the start menu dialog, when there is one, before starting the same shutdown coroutine
    /// as ClickStartMenuExit.
    /// </summary>
    public void ClickFullscreenMenuExit()
    {
      UIManager instance = UIManager.instance;
      if (instance && instance.startMenu)
        instance.startMenu.dialog.Hide();
      this.StartCoroutine(this.DestroyApplicationCoroutine(true));
    }

    /// <summary>
    /// isRaceMode is cleared first, so leaving race mode happens even when no UIStateManager
    /// exists.
    /// </summary>
    public void ClickGotoMainMenu()
    {
      try
      {
        this.isRaceMode = false;
        UIStateManager instance = UIStateManager.instance;
        if (!instance)
          return;
        instance.ShowStartMenu();
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// The == null tests in these handlers use Unity's object equality, so a destroyed
    /// UIStateManager counts as missing and the handler simply returns.
    /// </summary>
    public void ClickStartMenuRace()
    {
      UIStateManager instance = UIStateManager.instance;
      if (instance == null)
        return;
      instance.ShowRaceSettings();
    }

    public void ClickStartMenuOnline()
    {
      UIStateManager instance = UIStateManager.instance;
      if (instance == null)
        return;
      instance.ShowOnlineMenu();
    }

    public void ClickSettings()
    {
      UIStateManager instance = UIStateManager.instance;
      if (instance == null)
        return;
      instance.ShowSystemSettings();
    }

    /// <summary>
    /// Closes the start and race-settings dialogs and opens the scenery selector. The race load
    /// itself starts from ClickRaceSceneryStart. enterRaceModeOnLevelLoad is set even without a
    /// UIManager.
    /// </summary>
    public void ClickRaceSettingsStart()
    {
      UIManager instance = UIManager.instance;
      if (instance)
      {
        if (instance.startMenu)
          instance.startMenu.dialog.Hide();
        if (instance.raceSettingsMenu)
          instance.raceSettingsMenu.dialog.Hide();
        // Shown through the UI state, which hides the selector again when the race track loads.
        if (instance.scenerySelector)
          UIStateManager.instance.ShowScenerySelector();
      }
      this.enterRaceModeOnLevelLoad = true;
    }

    /// <summary>
    /// Runs only for a selected scenery flagged as a race track. When not on the start menu, the
    /// StartMenu scene is loaded first; Unity completes LoadScene on the next frame. The plugin
    /// setup coroutine is then started with the scenery's sceneId and true.
    /// </summary>
    public void ClickRaceSceneryStart()
    {
      if (this.selectedScenery == null || !this.selectedScenery.isRaceTrack)
        return;
      UIManager instance = UIManager.instance;
      if (instance)
      {
        instance.ShowLoadingScreen();
        if (!instance.isStartMenu)
          UnityEngine.SceneManagement.SceneManager.LoadScene("StartMenu");
        if (instance.scenerySelector)
        {
          UnityDialog component = instance.scenerySelector.GetComponent<UnityDialog>();
          if (component)
            component.Hide();
        }
      }
      this.enterRaceModeOnLevelLoad = true;
      this.StartCoroutine(this.SetupPluginCoroutine(true, this.selectedScenery.sceneId));
    }

    /// <summary>
    /// Hides the race_session_start dialog when it exists, then asks RaceManager to set up the
    /// start. Failures are logged with only the stack trace.
    /// </summary>
    public void ClickRaceSessionStart()
    {
      try
      {
        UIManager uiManager = UIManager.instance;
        if (uiManager)
        {
          Dialog dialog = uiManager.GetDialog("race_session_start");
          if (dialog)
            dialog.Hide();
        }
        RaceManager raceManager = RaceManager.instance;
        if (!raceManager)
          return;
        raceManager.SetupRaceStart();
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogError(ex.StackTrace);
      }
    }

    /// <summary>
    /// In playback state the modelReset event is not sent to the plugin.
    /// </summary>
    private void ResetModelEvent()
    {
      if (this.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK)
        return;
      PluginEvent pluginEvent = new PluginEvent();
      this.SendPluginEvent("modelReset", pluginEvent);
    }

    /// <summary>
    /// The UI is told about the load before each active CameraController is reset.
    /// </summary>
    public void OnModelLoaded()
    {
      try
      {
        UIManager instance = UIManager.instance;
        if (instance)
          instance.OnModelLoaded();
        foreach (CameraController cameraController in UnityEngine.Object.FindObjectsOfType<CameraController>())
          cameraController.Reset();
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.Log(ex.Message + " trace: " + ex.StackTrace);
      }
    }

    public void OnModelComponentChanged()
    {
      UIManager instance = UIManager.instance;
      if (instance == null)
        return;
      instance.OnModelComponentChanged();
    }

    /// <summary>
    /// Clears the old selection, then resolves the ModelComponent by owner id, then by name, then
    /// by object reference. It finds the component's configured row with SQL, stores it and shows
    /// the config UI. If no ModelComponent is found, the raw Selectable is marked and its
    /// GameObject tracked. An inner catch lets the plugin event below go out even when the query or
    /// UI step throws.
    /// </summary>
    public void SelectComponent(Selectable selectable)
    {
      try
      {
        ApplicationManager applicationManager = ApplicationManager.instance;
        UIManager uiManager = UIManager.instance;
        ModelComponent modelComponent = null;
        if (applicationManager != null)
        {
          ModelController modelController = applicationManager.modelController;
          if (modelController != null)
          {
            Model modelAvatar = modelController.modelAvatar;
            if (modelAvatar != null)
            {
              try
              {
                this.DeselectComponent();
                // DeselectComponent has already emptied this list whenever a model controller
                // exists; clearing it again also covers the case where it did not run its
                // selection step.
                applicationManager.selectedComponents.Clear();
                modelComponent = modelAvatar.GetComponentById(selectable.ownerId);
                if (modelComponent == null)
                  modelComponent = modelAvatar.GetComponentByName(selectable.objectReference);
                if (modelComponent == null)
                  modelComponent = modelAvatar.GetComponentByReference(selectable.objectReference);
                // Selects rows inside the current model's nested-set range: lft between the lft
                // and rght of the row whose id is stored in sim_states under model_id. Only
                // applied attributes titled Image, Label, class or FlEqPinionGearTeeth are
                // included. A component row appears once for each such attribute, ordered by id.
                string query1 = "SELECT cm.id, cm.config_type, cm.ref_model_row_id, cm.scenenode, cm.ref_component_id, a.title, a.value, cm.channel, a.model_id,            (SELECT model_image FROM configured_models WHERE id = (select value from sim_states where param = 'model_id')) as main_image,  (SELECT name FROM configured_models WHERE id =                    (SELECT parent_id FROM configured_models WHERE id =                            (SELECT parent_id FROM configured_models WHERE id =                                (select value from sim_states where param = 'model_id')))) as model_type FROM configured_models cm JOIN attribs a ON a.configured_model_id = cm.id WHERE (cm.lft BETWEEN (select lft from configured_models where id =                    (select value from sim_states where param = 'model_id')) AND (select rght from configured_models where id = (select value from sim_states where param = 'model_id')) ) AND cm.ref_component_id NOT null AND cm.ref_component_id != '' AND a.title IN ('Image','Label','class','FlEqPinionGearTeeth') AND a.model_id = (select value from sim_states where param = 'model_id') AND a.applied = 'true' ORDER BY cm.id ASC";
                weldetro.json.query query2 = applicationManager.ExecuteQuery(query1);
                int componentRefId = -1;
                // The last row whose ref_model_row_id equals componentConfigId wins. For example,
                // with componentConfigId 12 and rows (id 40, ref 12), (id 40, ref 12), (id 41, ref
                // 13), the result is 40. With no match it stays -1, and -1 is stored and written
                // to selected_row.
                foreach (rows row in query2.rows)
                {
                  int fieldValueAsInt = Util.GetFieldValueAsInt(row, "ref_model_row_id");
                  if (fieldValueAsInt == selectable.componentConfigId)
                    componentRefId = Util.GetFieldValueAsInt(row, "id");
                }
                this.selectedComponentRefId = componentRefId;
                string query3 = "UPDATE sim_states SET value='" + componentRefId.ToString() + "' where param='selected_row'";
                applicationManager.ExecuteQuery(query3);
                string query4 = "SELECT id, name, config_type FROM configured_models WHERE id = " + componentRefId.ToString();
                weldetro.json.query query5 = applicationManager.ExecuteQuery(query4);
                // If several rows come back, the last config_type is kept. If none come back,
                // modelComponentConfigType keeps its previous value.
                foreach (rows row in query5.rows)
                {
                  string fieldValue = Util.GetFieldValue(row, "config_type");
                  applicationManager.modelComponentConfigType = fieldValue;
                }
                if (modelComponent != null)
                {
                  modelComponent.SelectComponent();
                  applicationManager.selectedComponents.Add(modelComponent);
                }
                else
                {
                  // Selectables with no ModelComponent are tracked here so that DeselectComponent
                  // can later clear their isSelected flag.
                  selectable.isSelected = true;
                  this.m_SelectedGameObjects.Add(selectable.gameObject);
                }
                CameraManager.instance.viewIsDirty = true;
                if (uiManager)
                {
                  if (uiManager.componentConfig)
                  {
                    // The selected type is copied to uiManager and componentChange only when a
                    // config exists for componentConfigId. The config dialog is shown either way,
                    // and the change and selector dialogs are hidden.
                    ModelComponentConfig configById = modelAvatar.GetConfigById(selectable.componentConfigId);
                    if (configById != null)
                    {
                      uiManager.selectedComponentConfig = selectable.componentConfigId;
                      ComponentChange componentChange = uiManager.componentChange;
                      ModelComponent.EModelComponentType componentType = configById.componentType;
                      uiManager.selectedComponentType = componentType;
                      componentChange.componentType = componentType;
                    }
                    uiManager.componentConfig.dialog.Show();
                  }
                  if (uiManager.componentChange)
                    uiManager.componentChange.dialog.Hide();
                  if (uiManager.componentSelector)
                    uiManager.componentSelector.dialog.Hide();
                }
              }
              catch (System.Exception ex)
              {
                UnityEngine.Debug.Log(ex.ToString());
              }
              component_data data = new component_data();
              data.rowId = this.selectedComponentRowId;
              data.ident = selectable.objectReference;
              Transform parent = selectable.gameObject.transform.parent;
              if (parent)
                data.parentName = parent.gameObject.name;
              data.objectReference = selectable.objectReference;
              // The selection goes to the plugin as component_data serialised with JsonUtility.
              // The parent name is included only when the selectable has a parent transform.
              string json = JsonUtility.ToJson(data);
              PluginEvent pluginEvent = new PluginEvent();
              pluginEvent.arg1 = json;
              // A componentConfigId of -1 sends componentSelected; any other id sends
              // componentSelectedById.
              if (selectable.componentConfigId != -1)
                applicationManager.SendPluginEvent("componentSelectedById", pluginEvent);
              else
                applicationManager.SendPluginEvent("componentSelected", pluginEvent);
            }
          }
        }
        // Runs even when no model or avatar is loaded; uiManager is dereferenced here without a
        // null check, so a missing UIManager is only caught by the outer handler.
        this.GetComponentConfigType();
        if (uiManager.componentConfig)
          uiManager.componentConfig.UpdateActivePanel();
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.Log(ex.ToString());
      }
    }

    /// <summary>
    /// Same flow as the Selectable overload, starting from a known ModelComponent, which is
    /// selected before the query runs. A missing Selectable is logged as an error but does not stop
    /// the method. It also prevents any row match and any plugin event. Dialogs are hidden through
    /// their UnityDialog components.
    /// </summary>
    public void SelectComponent(ModelComponent modelComponent)
    {
      try
      {
        UnityEngine.Debug.Log("ApplicationManager.SelectComponent start.");
        ApplicationManager applicationManager = ApplicationManager.instance;
        UIManager uiManager = UIManager.instance;
        Selectable selectable = modelComponent.GetSelectable();
        if (!selectable)
          UnityEngine.Debug.LogError("Selectable null");
        if (applicationManager != null)
        {
          ModelController modelController = applicationManager.modelController;
          if (modelController != null)
          {
            Model modelAvatar = modelController.modelAvatar;
            if (modelAvatar != null)
            {
              try
              {
                this.DeselectComponent();
                applicationManager.selectedComponents.Clear();
                if (modelComponent != null)
                {
                  modelComponent.SelectComponent();
                  applicationManager.selectedComponents.Add(modelComponent);
                }
                string query1 = "SELECT cm.id, cm.config_type, cm.ref_model_row_id, cm.scenenode, cm.ref_component_id, a.title, a.value, cm.channel, a.model_id,            (SELECT model_image FROM configured_models WHERE id = (select value from sim_states where param = 'model_id')) as main_image,  (SELECT name FROM configured_models WHERE id =                    (SELECT parent_id FROM configured_models WHERE id =                            (SELECT parent_id FROM configured_models WHERE id =                                (select value from sim_states where param = 'model_id')))) as model_type FROM configured_models cm JOIN attribs a ON a.configured_model_id = cm.id WHERE (cm.lft BETWEEN (select lft from configured_models where id =                    (select value from sim_states where param = 'model_id')) AND (select rght from configured_models where id = (select value from sim_states where param = 'model_id')) ) AND cm.ref_component_id NOT null AND cm.ref_component_id != '' AND a.title IN ('Image','Label','class','FlEqPinionGearTeeth') AND a.model_id = (select value from sim_states where param = 'model_id') AND a.applied = 'true' ORDER BY cm.id ASC";
                weldetro.json.query query2 = applicationManager.ExecuteQuery(query1);
                int componentRefId = -1;
                foreach (rows row in query2.rows)
                {
                  int fieldValueAsInt = Util.GetFieldValueAsInt(row, "ref_model_row_id");
                  if (selectable && fieldValueAsInt == selectable.componentConfigId)
                    componentRefId = Util.GetFieldValueAsInt(row, "id");
                }
                // With no match the previous selectedComponentRefId is written back to
                // selected_row instead of -1. For example, an earlier selection of 40 followed by
                // a failed match writes 40 again, and that row's config type is looked up.
                if (componentRefId != -1)
                {
                  this.selectedComponentRefId = componentRefId;
                  string query3 = "UPDATE sim_states SET value='" + componentRefId.ToString() + "' where param='selected_row'";
                  applicationManager.ExecuteQuery(query3);
                }
                else
                {
                  string query4 = "UPDATE sim_states SET value='" + this.selectedComponentRefId.ToString() + "' where param='selected_row'";
                  applicationManager.ExecuteQuery(query4);
                  componentRefId = this.selectedComponentRefId;
                }
                string query5 = "SELECT id, name, config_type FROM configured_models WHERE id = " + componentRefId.ToString();
                weldetro.json.query query6 = applicationManager.ExecuteQuery(query5);
                foreach (rows row in query6.rows)
                {
                  string fieldValue = Util.GetFieldValue(row, "config_type");
                  applicationManager.modelComponentConfigType = fieldValue;
                }
                CameraManager.instance.viewIsDirty = true;
                if (uiManager)
                {
                  UnityEngine.Debug.Log("ApplicationManager.SelectComponent setup ui.");
                  if (uiManager.componentConfig)
                  {
                    if (selectable)
                    {
                      ModelComponentConfig configById = modelAvatar.GetConfigById(selectable.componentConfigId);
                      if (configById != null)
                      {
                        uiManager.selectedComponentConfig = selectable.componentConfigId;
                        ComponentChange componentChange = uiManager.componentChange;
                        ModelComponent.EModelComponentType componentType = configById.componentType;
                        uiManager.selectedComponentType = componentType;
                        componentChange.componentType = componentType;
                      }
                    }
                    uiManager.componentConfig.dialog.Show();
                  }
                  if (uiManager.componentChange)
                  {
                    UnityDialog component = uiManager.componentChange.GetComponent<UnityDialog>();
                    if (component)
                      component.Hide();
                  }
                  if (uiManager.componentSelector)
                  {
                    UnityDialog component = uiManager.componentSelector.GetComponent<UnityDialog>();
                    if (component)
                      component.Hide();
                  }
                }
              }
              catch (System.Exception ex)
              {
                UnityEngine.Debug.Log(ex.ToString());
              }
              if (selectable)
              {
                component_data data = new component_data();
                data.rowId = this.selectedComponentRowId;
                data.ident = selectable.objectReference;
                Transform parent = selectable.gameObject.transform.parent;
                if (parent)
                  data.parentName = parent.gameObject.name;
                data.objectReference = selectable.objectReference;
                string json = JsonUtility.ToJson(data);
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = json;
                // This overload always uses componentSelectedById, whatever componentConfigId is.
                applicationManager.SendPluginEvent("componentSelectedById", pluginEvent);
              }
            }
          }
        }
        this.GetComponentConfigType();
        if (uiManager.componentConfig)
          uiManager.componentConfig.UpdateActivePanel();
        UnityEngine.Debug.Log("ApplicationManager.SelectComponent end.");
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.Log(ex.ToString());
      }
    }

    /// <summary>
    /// The selection is cleared only when a model controller exists. The dialog step still runs
    /// whenever UIManager exists: it hides the config and change dialogs and shows the component
    /// selector.
    /// </summary>
    public void DeselectComponent()
    {
      try
      {
        ModelController modelController = this.modelController;
        if (modelController)
        {
          // Enumerates a copy, because removing items from selectedComponents while looping over
          // it directly would throw InvalidOperationException.
          foreach (ModelComponent modelComponent in new List<ModelComponent>(this.selectedComponents))
          {
            this.selectedComponents.Remove(modelComponent);
            modelComponent.DeselectComponent();
          }
          foreach (UnityEngine.GameObject selectedGameObject in this.m_SelectedGameObjects)
          {
            if (selectedGameObject)
            {
              Selectable component = selectedGameObject.GetComponent<Selectable>();
              if (component)
                component.isSelected = false;
            }
          }
          // Also clears isSelected on every object that Util.GetAllChildren returns for the
          // controller. This catches selectables that were flagged without being tracked in the
          // lists above.
          foreach (UnityEngine.GameObject allChild in Util.GetAllChildren(modelController.gameObject))
          {
            if (allChild)
            {
              Selectable component = allChild.GetComponent<Selectable>();
              if (component)
                component.isSelected = false;
            }
          }
        }
        UIManager instance = UIManager.instance;
        if (!instance)
          return;
        if (instance.componentConfig)
        {
          UnityDialog component = instance.componentConfig.GetComponent<UnityDialog>();
          if (component)
            component.Hide();
        }
        if (instance.componentChange)
        {
          UnityDialog component = instance.componentChange.GetComponent<UnityDialog>();
          if (component)
            component.Hide();
        }
        if (!instance.componentSelector)
          return;
        UnityDialog selectorDialog = instance.componentSelector.GetComponent<UnityDialog>();
        if (!selectorDialog)
          return;
        selectorDialog.Show();
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    public void SetRate(float fps) => this.pluginManager.SetRate(fps);

    /// <summary>
    /// Returns false when there is no model controller. Only the controller's own GameObject
    /// matches, so a child collider's GameObject returns false.
    /// </summary>
    public bool IsPlayer(UnityEngine.GameObject go)
    {
      return this.modelController && this.modelController.gameObject == go;
    }

    /// <summary>
    /// Null becomes an empty string and each single quote is doubled before the values are placed
    /// in quotes. For example, it's becomes 'it''s'. The query runs synchronously with the NoResult
    /// tag, and its result is discarded.
    /// </summary>
    public void UpdateSettings(string param, string value)
    {
      if (!this.m_PluginManager)
        return;
      string safeValue = (value ?? string.Empty).Replace("'", "''");
      string safeParam = (param ?? string.Empty).Replace("'", "''");
      string query = "UPDATE settings SET `value` = '" + safeValue + "' WHERE `param` = '" + safeParam + "'";
      this.m_PluginManager.ExecuteQuery("NoResult", query);
    }

    /// <summary>
    /// Uses the NoResult tag; the overload below is identical except that it takes the tag from the
    /// caller.
    /// </summary>
    public void ExecuteQueryAsync(string query)
    {
      try
      {
        if (this.m_PluginManager == null)
          return;
        this.m_PluginManager.ExecuteQueryAsync("NoResult", query);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    public void ExecuteQueryAsync(string tag, string query)
    {
      try
      {
        if (this.m_PluginManager == null)
          return;
        this.m_PluginManager.ExecuteQueryAsync(tag, query);
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// The plugin returns the result JSON in arg2, which is parsed with JsonUtility. An empty arg2,
    /// a missing plugin manager or any exception gives a new query object instead of null.
    /// </summary>
    public weldetro.json.query ExecuteQuery(string query)
    {
      try
      {
        if (this.m_PluginManager != null)
        {
          PluginEvent pluginEvent = this.m_PluginManager.ExecuteQuery("NoResult", query);
          return !string.IsNullOrEmpty(pluginEvent.arg2) ? JsonUtility.FromJson<weldetro.json.query>(pluginEvent.arg2) : new weldetro.json.query();
        }
      }
      catch (System.Exception ex)
      {
        UnityEngine.Debug.LogException(ex);
      }
      return new weldetro.json.query();
    }
  }
}
