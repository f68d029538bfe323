/*
 * Runs a menu scene as one state machine, in which the menuState field decides which panels are
 * shown and which widgets are refreshed. Button callbacks change menuState and call UpdateUIPanels
 * once to switch panels. Update calls UpdateUIElements every frame to redraw the selected vehicle
 * or track and to apply settings. Vehicle, track and settings choices are kept in PlayerPrefs,
 * currency and unlocks go through PlayerData, and CheckUnlockState reconciles the inspector lists
 * with the stored values. LoadTrack writes the race setup to PlayerPrefs, then loads the track
 * scene asynchronously while filling a progress bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using weldetro;

namespace weldetro
{
    public class MenuManager : MonoBehaviour
    {
        /// <summary>
        /// Current screen. Update and the callbacks switch on it, and only UpdateUIPanels turns a
        /// new value into visible panels.
        /// </summary>
        public MenuState menuState;
        [Header("Panels")]
        public GameObject mainPanel;
        public GameObject garagePanel;
        public GameObject trackPanel;
        public GameObject settingsPanel;
        /// <summary>
        /// Optional: UpdateUIPanels checks it before activating it, while the other panels are used
        /// without a check.
        /// </summary>
        public GameObject loadingPanel;

        /// <summary>
        /// vehicleSelectionPanel and customizationPanel both sit under garagePanel and are swapped
        /// between the Garage and Customization states.
        /// </summary>
        [Header("Vehicle Panel UI")]
        public GameObject vehicleSelectionPanel;
        public GameObject customizationPanel;
        public Text vehicleName;
        public Text vehiclePrice;
        public Text playerCurrency;
        public Text upgradeLevel;
        public Text upgradePrice;
        public Image vehicleLockedImage;

        public Button selectButton;
        public Button buyButton;
        public Button customizeButton;
        /// <summary>
        /// The _Statbar images show the current stats and the _Upgradebar images preview the next
        /// upgrade level. Their fillAmount runs from 0 to 1, matching the [Range(0,1)] stat fields.
        /// </summary>
        public Image topspeed_Statbar;
        public Image topspeed_Upgradebar;
        public Image acceleration_Statbar;
        public Image acceleration_Upgradebar;
        public Image handling_Statbar;
        public Image handling_Upgradebar;
        public Image braking_Statbar;
        public Image braking_Upgradebar;

        [Header("Track Panel UI")]
        public Image trackpanelImage;
        public Image trackLockedImage;
        public Text trackNameText;
        public Text trackRaceType;
        public Text trackLaps;
        public Text trackOpponents;
        public Text trackBestTime;
        public Button raceButton;

        /// <summary>
        /// List order defines playerVehicleIndex, and the index saved under "PlayerVehicleIndex"
        /// points into it, so reordering changes which vehicle a stored index selects.
        /// </summary>
        [Header("Vehicle Settings")]
        public List<MenuVehicle> menuVehicles = new List<MenuVehicle>();

        /// <summary>
        /// Entries are edited at runtime by AddLaps, AddOpponent and AddRaceType, so LoadTrack
        /// saves the edited values rather than only the inspector defaults.
        /// </summary>
        [Header("Track Settings")]
        public List<RaceTracks> raceTracks = new List<RaceTracks>();


        [Header("Settings Panel UI")]
        public InputField playerNameField;
        public Slider soundVolumeSlider;
        public Toggle touchToggle;
        public Toggle tiltToggle;
        public Toggle autoAcceleration;

        [Header("Loading Panel UI")]
        public Image loadPercentageBar;
        public Text loadPercentageText;

        /// <summary>
        /// Index into menuVehicles of the vehicle on show. Next and Prev wrap it so it stays inside
        /// a non-empty list.
        /// </summary>
        int playerVehicleIndex;
        /// <summary>
        /// Index into raceTracks. It starts at 0 and is wrapped by Next and Prev.
        /// </summary>
        int trackIndex;

        /// <summary>
        /// Step counter for AddRaceType, starting at 1 (Circuit). It is one value shared by all
        /// tracks and is never read back from the selected track.
        /// </summary>
        int raceIndex = 1;

        [Header("Misc")]
        public bool shouldRotateVehicle = true;
        public float rotateSpeed = 2f;
        /// <summary>
        /// Upper bound of AddOpponent's clamp; the lower bound is 0.
        /// </summary>
        public int maxOpponents = 5;
        /// <summary>
        /// InitializeVehicles writes this for each vehicle in turn, so afterwards it holds the last
        /// vehicle's Euler angles.
        /// </summary>
        Vector3 initialRotation;

        /// <summary>
        /// Scene load started by LoadLevelWithBar; its progress drives the loading bar and text.
        /// </summary>
        AsyncOperation async;

        bool touch;
        bool tilt;

        /// <summary>
        /// Count of upgradeLevels for the current vehicle, set only while UpdateUIElements runs in
        /// Customization. UpgradeVehicle compares against it, so it stays 0 and upgrades return
        /// early until that state has drawn a frame.
        /// </summary>
        float maxUpgradeLevel;

        //Ai Difficulty
        public Ai.AiDifficulty m_AiDifficulty = Ai.AiDifficulty.NORMAL;
        /// <summary>
        /// Optional: Update checks it before writing. m_AiDifficulty above is copied to
        /// AiManager.instance by AddAiDifficulty.
        /// </summary>
        public Text m_AiDifficultyText;



        void Start ()
        {
            

        }


        /// <summary>
        /// Shows only the saved vehicle's model and hides the rest. Next and Prev rely on exactly
        /// one model being active.
        /// </summary>
        void InitializeVehicles ()
        {
            // With no saved key, GetInt yields 0, which selects the first vehicle.
            playerVehicleIndex = LoadVehicleIndex();

            for (int i = 0; i < menuVehicles.Count; i++)
            {
                initialRotation = menuVehicles[i].vehicle.transform.eulerAngles;

                if (i != playerVehicleIndex)
                    menuVehicles[i].vehicle.SetActive(false);
            }
        }

       
		/// <summary>
		/// UpdateUIElements runs and the label is rewritten from m_AiDifficulty every frame. Changes
		/// made anywhere therefore show without an explicit refresh.
		/// </summary>
		void Update ()
		{
            // Runs before the label update, and whatever menuState holds this frame decides which
            // widgets are redrawn.
            UpdateUIElements();

            // A value outside the three cases leaves the label text unchanged.
            switch (m_AiDifficulty)
            {
                case Ai.AiDifficulty.EASY:
                    if (m_AiDifficultyText)
                    {
                        m_AiDifficultyText.text = "Easy";
                    }
                    break;

                case Ai.AiDifficulty.NORMAL:
                    if (m_AiDifficultyText)
                    {
                        m_AiDifficultyText.text = "Normal";
                    }
                    break;

                case Ai.AiDifficulty.HARD:
                    if (m_AiDifficultyText)
                    {
                        m_AiDifficultyText.text = "Hard";
                    }
                    break;
            }
        }


        /// <summary>
        /// Only panel activation happens here, once per state change from a callback rather than
        /// every frame. Garage and Customization share garagePanel and differ only in which
        /// sub-panel is active.
        /// </summary>
        void UpdateUIPanels ()
        {
            switch (menuState)
            {
                case MenuState.Main:
                    mainPanel.SetActive(true);
                    garagePanel.SetActive(false);
                    trackPanel.SetActive(false);
                    settingsPanel.SetActive(false);
                    break;
                case MenuState.Garage:
                    mainPanel.SetActive(false);
                    garagePanel.SetActive(true);
                    trackPanel.SetActive(false);
                    settingsPanel.SetActive(false);
                    vehicleSelectionPanel.SetActive(true);
                    customizationPanel.SetActive(false);
                    break;
                case MenuState.Customization:
                    mainPanel.SetActive(false);
                    garagePanel.SetActive(true);
                    trackPanel.SetActive(false);
                    settingsPanel.SetActive(false);
                    vehicleSelectionPanel.SetActive(false);
                    customizationPanel.SetActive(true);
                    break;
                case MenuState.TrackSelection:
                    mainPanel.SetActive(false);
                    garagePanel.SetActive(false);
                    trackPanel.SetActive(true);
                    settingsPanel.SetActive(false);
                    break;
                case MenuState.Settings:
                    mainPanel.SetActive(false);
                    garagePanel.SetActive(false);
                    trackPanel.SetActive(false);
                    settingsPanel.SetActive(true);
                    break;
                // No case here deactivates loadingPanel; the scene load that follows replaces the
                // menu.
                case MenuState.Loading:
                    mainPanel.SetActive(false);
                    garagePanel.SetActive(false);
                    trackPanel.SetActive(false);
                    settingsPanel.SetActive(false);
                    if (loadingPanel)
                        loadingPanel.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Redraws from the current index and lists every frame rather than caching, so changes
        /// made by callbacks show on the next frame. Main and Loading do nothing here.
        /// </summary>
        void UpdateUIElements ()
        {
            switch (menuState)
            {
                case MenuState.Garage:
                    
                    // Same name string that CheckUnlockState uses as this vehicle's unlock key.
                    vehicleName.text = menuVehicles[playerVehicleIndex].name;
                    


                    // Level 0 means nothing is bought, so the base stats are shown. Level n reads
                    // upgradeLevels[n - 1]; for example, upgradedLevel 2 reads upgradeLevels[1].
                    if (menuVehicles[playerVehicleIndex].upgradedLevel <= 0)
                    {
                        // Lerp with Time.deltaTime * 5 closes a fraction of the remaining gap each
                        // frame. At 60 fps t is about 0.083, so a bar at 0 aiming for 0.8 reaches
                        // about 0.067 after one frame and then eases in. Any t above 1 snaps to
                        // the target.
                        topspeed_Statbar.fillAmount = Mathf.Lerp(topspeed_Statbar.fillAmount, menuVehicles[playerVehicleIndex].topSpeed, Time.deltaTime * 5);
                        acceleration_Statbar.fillAmount = Mathf.Lerp(acceleration_Statbar.fillAmount, menuVehicles[playerVehicleIndex].acceleration, Time.deltaTime * 5);
                        handling_Statbar.fillAmount = Mathf.Lerp(handling_Statbar.fillAmount, menuVehicles[playerVehicleIndex].handling, Time.deltaTime * 5);
                        braking_Statbar.fillAmount = Mathf.Lerp(braking_Statbar.fillAmount, menuVehicles[playerVehicleIndex].braking, Time.deltaTime * 5);
                    }
                    else
                    {
                        topspeed_Statbar.fillAmount = Mathf.Lerp(topspeed_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].topSpeed, Time.deltaTime * 5);
                        acceleration_Statbar.fillAmount = Mathf.Lerp(acceleration_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].acceleration, Time.deltaTime * 5);
                        handling_Statbar.fillAmount = Mathf.Lerp(handling_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].handling, Time.deltaTime * 5);
                        braking_Statbar.fillAmount = Mathf.Lerp(braking_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].braking, Time.deltaTime * 5);
                    }

                    // A locked vehicle can only be bought: select and customize are hidden and its
                    // price is shown instead.
                    if (menuVehicles[playerVehicleIndex].unlocked)
                    {
                        selectButton.gameObject.SetActive(true);
                        buyButton.gameObject.SetActive(false);
                        customizeButton.gameObject.SetActive(true);
                        vehicleLockedImage.enabled = false;
                        vehiclePrice.text = string.Empty;
                    }
                    else
                    {
                        selectButton.gameObject.SetActive(false);
                        buyButton.gameObject.SetActive(true);
                        customizeButton.gameObject.SetActive(false);
                        vehicleLockedImage.enabled = true;
                        // "N0" formats with no decimals and the current culture's group
                        // separators, so 25000 becomes "$ 25,000" where commas group digits.
                        vehiclePrice.text = "$ " + menuVehicles[playerVehicleIndex].price.ToString("N0");
                    }
                    break;
                // Unlike Garage, this case also sets panel visibility, on every frame.
                case MenuState.TrackSelection:
                    mainPanel.SetActive(false);
                    garagePanel.SetActive(false);
                    trackPanel.SetActive(true);
                    trackpanelImage.sprite = raceTracks[trackIndex].trackImage;
                    trackNameText.text = raceTracks[trackIndex].trackName;
                    trackRaceType.text = raceTracks[trackIndex].raceType.ToString();
                    trackLaps.text = raceTracks[trackIndex].laps.ToString();
                    trackOpponents.text = raceTracks[trackIndex].opponents.ToString();
                    // The key uses sceneName, not trackName. PlayerPrefs returns an empty string
                    // when no best time is stored, so the text is blank.
                    trackBestTime.text = PlayerPrefs.GetString("BestTime" + raceTracks[trackIndex].sceneName);

                    // Locked tracks can still be browsed, but raceButton cannot be pressed.
                    if (raceTracks[trackIndex].unlocked)
                    {
                        trackLockedImage.enabled = false;
                        raceButton.interactable = true;
                    }
                    else
                    {
                        trackLockedImage.enabled = true;
                        raceButton.interactable = false;
                    }
                    break;
                case MenuState.Customization:
               
                     
                     
                    // Stored as a float and read by UpgradeVehicle to stop at the last level.
                    maxUpgradeLevel = menuVehicles[playerVehicleIndex].upgradeLevels.Count;

                    

                    if (menuVehicles[playerVehicleIndex].upgradedLevel <= 0)
                    {
                        topspeed_Statbar.fillAmount = Mathf.Lerp(topspeed_Statbar.fillAmount, menuVehicles[playerVehicleIndex].topSpeed, Time.deltaTime * 5);
                        acceleration_Statbar.fillAmount = Mathf.Lerp(acceleration_Statbar.fillAmount, menuVehicles[playerVehicleIndex].acceleration, Time.deltaTime * 5);
                        handling_Statbar.fillAmount = Mathf.Lerp(handling_Statbar.fillAmount, menuVehicles[playerVehicleIndex].handling, Time.deltaTime * 5);
                        braking_Statbar.fillAmount = Mathf.Lerp(braking_Statbar.fillAmount, menuVehicles[playerVehicleIndex].braking, Time.deltaTime * 5);
                    }
                    else
                    {
                        topspeed_Statbar.fillAmount = Mathf.Lerp(topspeed_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].topSpeed, Time.deltaTime * 5);
                        acceleration_Statbar.fillAmount = Mathf.Lerp(acceleration_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].acceleration, Time.deltaTime * 5);
                        handling_Statbar.fillAmount = Mathf.Lerp(handling_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].handling, Time.deltaTime * 5);
                        braking_Statbar.fillAmount = Mathf.Lerp(braking_Statbar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel - 1].braking, Time.deltaTime * 5);
                    }


                    // Previews the next level. With 3 levels and upgradedLevel 1, it shows
                    // "Upgrade Level : 2" with the price and stats of upgradeLevels[1]. At
                    // upgradedLevel 3 it shows "Fully Upgraded!" instead.
                    if (maxUpgradeLevel > menuVehicles[playerVehicleIndex].upgradedLevel)
                    {
                        upgradeLevel.text = "Upgrade Level : " + (menuVehicles[playerVehicleIndex].upgradedLevel + 1);
                        upgradePrice.text = "Price : $" + menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].price.ToString("N0");

                        // Eases twice as fast (factor 10) as the stat bars. When fully upgraded
                        // these bars keep their last fill until Back resets them.
                        topspeed_Upgradebar.fillAmount = Mathf.Lerp(topspeed_Upgradebar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].topSpeed, Time.deltaTime * 10);
                        acceleration_Upgradebar.fillAmount = Mathf.Lerp(acceleration_Upgradebar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].acceleration, Time.deltaTime * 10);
                        handling_Upgradebar.fillAmount = Mathf.Lerp(handling_Upgradebar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].handling, Time.deltaTime * 10);
                        braking_Upgradebar.fillAmount = Mathf.Lerp(braking_Upgradebar.fillAmount, menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].braking, Time.deltaTime * 10);
                    }
                    else
                    {
                        upgradeLevel.text = "Fully Upgraded!";
                        upgradePrice.text = string.Empty;
                    }

                    break;
                case MenuState.Settings:
                    // Applied every frame, so moving the slider changes the volume at once;
                    // storing it waits for Back.
                    if (soundVolumeSlider)
                        AudioListener.volume = soundVolumeSlider.value;

                    // Touch is checked first, so if both toggles are on, tilt is turned off and
                    // touch wins.
                    if (touchToggle.isOn)
                        tiltToggle.isOn = false;
            
                    if (tiltToggle.isOn)
                        touchToggle.isOn = false;
            
                             break;
                default:
                    break;
            }
        }


        #region ButtonCallbacks
        /// <summary>
        /// Each To... callback sets the state and switches panels once. UpdateUIElements picks up
        /// the new state on the next frame.
        /// </summary>
        public void ToGarage ()
        {
            PlayButtonSFX();
            menuState = MenuState.Garage;
            UpdateUIPanels();
        }

        public void ToTrackSelection ()
        {
            PlayButtonSFX();
            menuState = MenuState.TrackSelection;
            UpdateUIPanels();
        }

        public void ToSettings ()
        {
            PlayButtonSFX();
            menuState = MenuState.Settings;
            UpdateUIPanels();
        }

        public void ToCustomization ()
        {
            PlayButtonSFX();
            menuState = MenuState.Customization;
            UpdateUIPanels();
        }

        /// <summary>
        /// UpdateUIElements shows buyButton only for locked vehicles. The price is taken from the
        /// selected entry and checked against PlayerData.currency before anything is deducted.
        /// </summary>
        public void BuyVehicle ()
        {
            if (PlayerData.currency >= menuVehicles[playerVehicleIndex].price)
            {
                PlayerData.DeductCurrency(menuVehicles[playerVehicleIndex].price);
                PlayerData.Unlock(menuVehicles[playerVehicleIndex].name);
                
                // Re-reads every unlock flag, upgrade level and colour from PlayerPrefs, so the
                // garage redraws the bought vehicle on the next frame.
                CheckUnlockState();
            }
            else
            {
                Debug.Log("You don't have enough currency to buy this vehicle!");
            }
        }

        /// <summary>
        /// Saving first matters: in Garage, Back reloads the index from PlayerPrefs, so without
        /// this the browsed choice would be replaced by the previously saved vehicle.
        /// </summary>
        public void SelectVehicle ()
        {
            SaveVehicleIndex(playerVehicleIndex);
            Back();
        }

        /// <summary>
        /// The index is stepped here and wraps at either end of the list. It is used directly to
        /// index menuVehicles or raceTracks in UpdateUIElements.
        /// </summary>
        public void Next ()
        {
            PlayButtonSFX();

            switch (menuState)
            {
                case MenuState.Garage:
                    // The current model is hidden before stepping and the new one shown after,
                    // keeping one vehicle visible. With 3 vehicles, index 2 steps to 3 and wraps
                    // to 0.
                    menuVehicles[playerVehicleIndex].vehicle.SetActive(false);
                    playerVehicleIndex++;
                    if (playerVehicleIndex >= menuVehicles.Count)
                        playerVehicleIndex = 0;
                    menuVehicles[playerVehicleIndex].vehicle.SetActive(true);
                    break;
                case MenuState.TrackSelection:
                    // Only the index changes; UpdateUIElements redraws the track details on the
                    // next frame.
                    trackIndex++;
                    if (trackIndex >= raceTracks.Count)
                        trackIndex = 0;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror of Next: stepping below 0 wraps to Count - 1, which is 2 for three entries.
        /// </summary>
        public void Prev ()
        {
            PlayButtonSFX();

            switch (menuState)
            {
                case MenuState.Garage:
                    menuVehicles[playerVehicleIndex].vehicle.SetActive(false);
                    playerVehicleIndex--;
                    if (playerVehicleIndex < 0)
                        playerVehicleIndex = menuVehicles.Count - 1;
                    menuVehicles[playerVehicleIndex].vehicle.SetActive(true);
                    break;
                case MenuState.TrackSelection:
                    trackIndex--;
                    if (trackIndex < 0)
                        trackIndex = raceTracks.Count - 1;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Adds the step to the enum's integer value, passes it through Util.Wrap with bounds 0 and
        /// 2, and pushes the result to AiManager.instance. That instance must exist when this runs.
        /// </summary>
        public void AddAiDifficulty(int index)
        {
            m_AiDifficulty += index;
            m_AiDifficulty = (Ai.AiDifficulty)Util.Wrap((int)m_AiDifficulty, 0, 2);
            AiManager.instance.aiDifficulty = m_AiDifficulty;
        }

        /// <summary>
        /// index is the step, such as +1 or -1. With laps at 1 and index -1, Mathf.Max(1, 0) keeps
        /// 1.
        /// </summary>
        public void AddLaps (int index)
        {
            PlayButtonSFX();
            // Laps and opponents change the track entry itself. Laps stay at least 1 and
            // opponents stay between 0 and maxOpponents. LoadTrack later saves the value they hold.
            raceTracks[trackIndex].laps = Mathf.Max(1, raceTracks[trackIndex].laps + index);
        }

        public void AddOpponent (int index)
        {
            PlayButtonSFX();
            // With maxOpponents 5 and 5 opponents, a step of +1 gives Clamp(6, 0, 5) = 5.
            raceTracks[trackIndex].opponents = Mathf.Clamp(raceTracks[trackIndex].opponents + index, 0, maxOpponents);
        }

        public void AddRaceType (int index)
        {
            PlayButtonSFX();
            // raceIndex is not clamped. Values 1 to 6 set the current track's race type and any
            // other value leaves it unchanged. From 6, +1 gives 7 with no change, and a later -1
            // returns to 6 (Elimination).
            raceIndex += index;
            switch (raceIndex)
            {
                case 1:
                    raceTracks[trackIndex].raceType = RaceManager.RaceType.Circuit;
                    break;
                case 2:
                    raceTracks[trackIndex].raceType = RaceManager.RaceType.LapKnockout;
                    break;
                case 3:
                    raceTracks[trackIndex].raceType = RaceManager.RaceType.TimeTrial;
                    break;
                case 4:
                    raceTracks[trackIndex].raceType = RaceManager.RaceType.SpeedTrap;
                    break;
                case 5:
                    raceTracks[trackIndex].raceType = RaceManager.RaceType.Checkpoints;
                    break;
                case 6:
                    raceTracks[trackIndex].raceType = RaceManager.RaceType.Elimination;
                    break;
                default:
                    break;
            }
        }

        public void LoadTrack ()
        {
            // Panels switch first, so the loading panel is up before the prefs are written and the
            // load begins.
            menuState = MenuState.Loading;
            UpdateUIPanels();

            // These keys pass the race setup to the next scene: the vehicle by resourceName, the
            // race type by enum name, and the opponent and lap counts from the edited track entry.
            PlayerPrefs.SetString("PlayerVehicle", menuVehicles[playerVehicleIndex].resourceName);
            PlayerPrefs.SetString("RaceType", raceTracks[trackIndex].raceType.ToString());
            PlayerPrefs.SetInt("Opponents", raceTracks[trackIndex].opponents);
            PlayerPrefs.SetInt("Laps", raceTracks[trackIndex].laps);

            StartCoroutine(LoadLevelWithBar());
        }

        /// <summary>
        /// Loops once per frame until the load is done, updating the bar and text only when they
        /// are assigned.
        /// </summary>
        IEnumerator LoadLevelWithBar ()
        {
            async = SceneManager.LoadSceneAsync(raceTracks[trackIndex].sceneName);
            while (!async.isDone)
            {
                if (loadPercentageBar)
                    loadPercentageBar.fillAmount = async.progress;
                // The cast truncates, so a progress of 0.456 shows "45%".
                if (loadPercentageText)
                    loadPercentageText.text = (int)(async.progress * 100) + "%";
                yield return null;
            }
        }

        /// <summary>
        /// The bool argument is not read; the matching toggle is forced on and the other off.
        /// </summary>
        public void ToggleTouch (bool b)
        {
            touchToggle.isOn = true;
            tiltToggle.isOn = false;
        }

        public void ToggleTilt (bool b)
        {
            tiltToggle.isOn = true;
            touchToggle.isOn = false;
        }

        /// <summary>
        /// Moves from the current state to its parent, then refreshes panels. Loading falls into
        /// default and keeps its state.
        /// </summary>
        public void Back ()
        {
            PlayButtonSFX();

            switch (menuState)
            {
                case MenuState.Main:
                    // Application.Quit has no effect when running in the Unity Editor.
                    Application.Quit();
                    break;
                case MenuState.Garage:
                    // Returns to the saved vehicle index, dropping a choice that was browsed but
                    // not selected.
                    playerVehicleIndex = LoadVehicleIndex();
                    menuState = MenuState.Main;
                    break;
                case MenuState.Customization:
                    menuState = MenuState.Garage;
                    // Resetting makes the preview bars grow from empty the next time Customization
                    // opens.
                    topspeed_Upgradebar.fillAmount = 0;
                    acceleration_Upgradebar.fillAmount = 0;
                    handling_Upgradebar.fillAmount = 0;
                    braking_Upgradebar.fillAmount = 0;
                    break;
                case MenuState.TrackSelection:
                    menuState = MenuState.Main;
                    break;
                case MenuState.Settings:
                    if (playerNameField)
                    {
                        PlayerPrefs.SetString("PlayerName", playerNameField.text);
                    }

                    if (soundVolumeSlider)
                    {
                        PlayerPrefs.SetFloat("Sound", soundVolumeSlider.value);
                    }

                    // Tilt is written after touch, so if both were on, "Tilt" would be stored. The
                    // Settings case of UpdateUIElements normally keeps only one on.
                    if (touchToggle.isOn)
                    {
                        PlayerPrefs.SetString("MobileControlType", "Touch");
                    }

                    if (tiltToggle.isOn)
                    {
                        PlayerPrefs.SetString("MobileControlType", "Tilt");
                    }

                    // Stored as the strings "True" or "False"; LoadPreferenceValues compares
                    // against "True".
                    if (autoAcceleration.isOn)
                    {
                        PlayerPrefs.SetString("AutoAcceleration", "True");
                    }
                    else
                    {
                        PlayerPrefs.SetString("AutoAcceleration", "False");
                    }

                    menuState = MenuState.Main;
                    break;
                default:
                    break;
            }
            

            UpdateUIPanels();
        }

        /// <summary>
        /// After PlayerData clears its data, CheckUnlockState rebuilds unlock flags, upgrade levels
        /// and colours from PlayerPrefs and the inspector defaults.
        /// </summary>
        public void ClearData ()
        {
            PlayerData.ClearData();
            CheckUnlockState();
        }

        public void UpgradeVehicle ()

        {
          

            // Stops at the last level. It also returns while maxUpgradeLevel is still 0, before
            // Customization has drawn a frame.
            if (maxUpgradeLevel <= menuVehicles[playerVehicleIndex].upgradedLevel)
                return;

            PlayButtonSFX();

            // The next level's price is upgradeLevels[upgradedLevel]; at level 0 this buys
            // upgradeLevels[0].
            if (PlayerData.currency >= menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].price)
            {
                PlayerData.DeductCurrency(menuVehicles[playerVehicleIndex].upgradeLevels[menuVehicles[playerVehicleIndex].upgradedLevel].price);
                menuVehicles[playerVehicleIndex].upgradedLevel++;
                // Stored under resourceName + "UpgradeLevel", the key that
                // LoadVehicleUpgradeLevels reads back.
                PlayerPrefs.SetInt(menuVehicles[playerVehicleIndex].resourceName + "UpgradeLevel", menuVehicles[playerVehicleIndex].upgradedLevel);
            }
            else
            {
                Debug.Log("You do not have enough currency to purcahse this upgrade!");
            }
        }

        /// <summary>
        /// Swaps the body material's texture and stores the index under "VehicleColor" +
        /// resourceName. Any exception, such as colorIndex falling outside vehicleColors, is caught
        /// and ignored, leaving the texture and stored index unchanged.
        /// </summary>
        public void ChangeVehicleColor (int colorIndex)
        {
            try
            {
                PlayButtonSFX();

                menuVehicles[playerVehicleIndex].bodyMaterial.mainTexture = menuVehicles[playerVehicleIndex].vehicleColors[colorIndex];
                PlayerPrefs.SetInt("VehicleColor" + menuVehicles[playerVehicleIndex].resourceName, colorIndex);
            }
            catch { }
        }

        public void PlayButtonSFX ()
        {
            // No sound is played when no SoundManager instance exists.
            if (SoundManager.instance)
            {
                SoundManager.instance.PlaySound("Button", true);
            }
        }

        #endregion


        void SaveVehicleIndex (int index)
        {
            PlayerPrefs.SetInt("PlayerVehicleIndex", index);
        }

        /// <summary>
        /// GetInt returns 0 for a missing key, so a first run selects the first vehicle.
        /// </summary>
        int LoadVehicleIndex ()
        {
            return PlayerPrefs.GetInt("PlayerVehicleIndex");
        }

        void LoadVehicleUpgradeLevels ()
        {
            for (int i = 0; i < menuVehicles.Count; i++)
            {
                // A missing key gives 0, which means base stats with no upgrade.
                menuVehicles[i].upgradedLevel = PlayerPrefs.GetInt(menuVehicles[i].resourceName + "UpgradeLevel");
            }
        }

        void LoadVehicleColors ()
        {
            for (int i = 0; i < menuVehicles.Count; i++)
            {
                // Without a saved colour, the material keeps its current texture.
                if (PlayerPrefs.HasKey("VehicleColor" + menuVehicles[i].resourceName))
                    menuVehicles[i].bodyMaterial.mainTexture = menuVehicles[i].vehicleColors[PlayerPrefs.GetInt("VehicleColor" + menuVehicles[i].resourceName)];
            }
        }

        /// <summary>
        /// Fills the settings widgets from PlayerPrefs and writes defaults where keys are missing.
        /// </summary>
        void LoadPreferenceValues ()
        {
            if (PlayerPrefs.HasKey("Sound"))
            {
                if (soundVolumeSlider)
                {
                    soundVolumeSlider.value = PlayerPrefs.GetFloat("Sound");
                }
            }
            else
            {
                // Without a saved value, the slider starts at full volume, 1.
                soundVolumeSlider.value = 1;
            }

            if (PlayerPrefs.HasKey("PlayerName"))
            {
                if (playerNameField)
                {
                    playerNameField.text = PlayerPrefs.GetString("PlayerName");
                }
            }

            if (!PlayerPrefs.HasKey("MobileControlType"))
            {
                // The first run stores "Touch", so later reads find a key.
                PlayerPrefs.SetString("MobileControlType", "Touch");
                touchToggle.isOn = true;
                tiltToggle.isOn = false;
            }
            else
            {
                // A stored string other than "Touch" or "Tilt" leaves both toggles as they were.
                if (PlayerPrefs.GetString("MobileControlType") == "Touch")
                {
                    touchToggle.isOn = true;
                    tiltToggle.isOn = false;
                }
                if (PlayerPrefs.GetString("MobileControlType") == "Tilt")
                {
                    touchToggle.isOn = false;
                    tiltToggle.isOn = true;
                }
            }

            // A missing key yields an empty string, so auto acceleration starts off.
            autoAcceleration.isOn = PlayerPrefs.GetString("AutoAcceleration") == "True";
        }

        /// <summary>
        /// An entry flagged unlocked in the inspector writes 1 under its name, then the flag is
        /// re-read: a stored 1 unlocks and a missing or 0 key locks. Vehicles use name and tracks
        /// use trackName, so a vehicle and a track with equal names share one key.
        /// </summary>
        void CheckUnlockState ()
        {
            for (int i = 0; i < menuVehicles.Count; i++)
            {
                if (menuVehicles[i].unlocked)
                {
                    PlayerPrefs.SetInt(menuVehicles[i].name, 1);
                }

                // With the inspector flag false and no key, GetInt returns 0 and the vehicle stays
                // locked; once 1 is stored it becomes unlocked.
                if (PlayerPrefs.GetInt(menuVehicles[i].name) == 0)
                {
                    menuVehicles[i].unlocked = false;
                }
                else
                {
                    menuVehicles[i].unlocked = true;
                }
            }

            for (int i = 0; i < raceTracks.Count; i++)
            {
                if (raceTracks[i].unlocked)
                {
                    PlayerPrefs.SetInt(raceTracks[i].trackName, 1);
                }

                if (PlayerPrefs.GetInt(raceTracks[i].trackName) == 0)
                {
                    raceTracks[i].unlocked = false;
                }
                else
                {
                    raceTracks[i].unlocked = true;
                }
            }

            // Runs after the unlock flags so that upgrade levels and colours load for every
            // vehicle in the same pass.
            LoadVehicleUpgradeLevels();
            LoadVehicleColors();
        }


        #region Classes
        /// <summary>
        /// One garage entry: display data, the scene object shown as its model, the resourceName
        /// passed to the race through PlayerPrefs, and 0–1 stats for the bars.
        /// </summary>
        [System.Serializable]
        public class MenuVehicle
        {
            [Header("Details")]
            public string name;
            public GameObject vehicle;
            public string resourceName;
            public int price;
            public bool unlocked;

            [Header("Stats")]
            [Range(0,1)]
            public float topSpeed;
            [Range(0, 1)]
            public float acceleration;
            [Range(0, 1)]
            public float handling;
            [Range(0, 1)]
            public float braking;

            [Header("Upgrades")]
            public Material bodyMaterial;
            /// <summary>
            /// Number of upgrades bought, 0 for none. It is loaded from PlayerPrefs rather than set
            /// in the inspector.
            /// </summary>
            [HideInInspector]
            public int upgradedLevel;
            [Space(5)]
            public List<Texture> vehicleColors = new List<Texture>();
            /// <summary>
            /// Level n's stats are upgradeLevels[n - 1], and Count is the highest reachable level.
            /// </summary>
            public List<UpgradeLevels> upgradeLevels = new List<UpgradeLevels>();
        }

        /// <summary>
        /// Once a level is reached, its stats replace the base stats in the bars, and price is what
        /// buying it costs.
        /// </summary>
        [System.Serializable]
        public class UpgradeLevels
        {
            [Range(0, 1)]
            public float topSpeed;
            [Range(0, 1)]
            public float acceleration;
            [Range(0, 1)]
            public float handling;
            [Range(0, 1)]
            public float braking;
            public int price;
        }


        /// <summary>
        /// laps 3 and opponents 4 are starting values that AddLaps and AddOpponent change at
        /// runtime; unlocked is persisted under trackName.
        /// </summary>
        [System.Serializable]
        public class RaceTracks
        {
            

            public string trackName;
            public RaceManager.RaceType raceType;
            public int laps = 3;
            public int opponents = 4;
            public Sprite trackImage;

            public string sceneName;
            public bool unlocked;
        }

        /// <summary>
        /// The code here switches on member names only; declaration order fixes their integer
        /// values.
        /// </summary>
        public enum MenuState
        {
            Main,
            Garage,
            Customization,
            TrackSelection,
            Settings,
            Loading
            
        }
        #endregion
    }
}
