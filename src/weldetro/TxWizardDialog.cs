/*
 * Runs a page-by-page wizard that binds the axes and buttons of the first joystick to the
 * simulator's control functions and stores the result in the rx_map table. Each frame, Update
 * copies raw axis values and the button bitmask from the application's player input state into
 * per-axis and per-button channel_object lists. On the CenterSticks page it records centre
 * offsets; on the other pages it picks the axis or button the user just moved and copies its
 * index, offset, throw limits and reverse flag into the channel_object for the page's function.
 * MakePageActive sets that function and the expected direction for each page, and on the Gyro page
 * the Previous, Next and Skip buttons step through TxSwitchWizardPanel's own sub-pages first.
 * OnEnable must run InitChannels before any of the lists are read. ClickFinish rebuilds rx_map
 * from reference rows for the "Custom" emulation, then overwrites each function's row with the
 * captured mapping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using weldetro.json;

namespace weldetro
{
public class TxWizardDialog : PRIBETRO.FBWizardBase
{
	/// <summary>
	/// The numeric values also act as indexes: (int)Pages.Gyro selects the Gyro page object from
	/// m_Pages, and UpdateInputAssignment stops at page index 14, which is Finish. Reordering or
	/// inserting values shifts both.
	/// </summary>
	public enum Pages
	{
		CenterSticks,
		ThrottleUp,
		ThrottleDown,
		RudderLeft,
		RudderRight,
		AileronLeft,
		AileronRight,
		ElevatorUp,
		ElevatorDown,
		Gyro,
		Gear,
		Flaps,
		Aux2,
		Aux3,
		Finish,
	}




	/// <summary>
	/// Holds the axis or button object that UpdateDetectedChannel last chose. UpdateInputAssignment
	/// reads its isButton flag and its cmap.
	/// </summary>
	[SerializeField] channel_object m_DetectedChannel;
	[SerializeField] Transmitter2d m_Transmitter;
	/// <summary>
	/// When this is not assigned, the Gyro-page code looks it up from the Gyro page's GameObject
	/// the first time it is needed.
	/// </summary>
	[SerializeField] TxSwitchWizardPanel m_TxSwitchWizardPanel;
	/// <summary>
	/// Maps the base class's pageIdx to a Pages value, so it needs an entry for every page index
	/// that can be reached.
	/// </summary>
	[SerializeField] List<Pages> m_CurrentPages = new List<Pages>();
	[SerializeField] Text m_ResultText;
	/// <summary>
	/// Names the function the current page assigns. Write it through currentFunction so the
	/// transmitter's constraint stays in step.
	/// </summary>
	[SerializeField] Transmitter2d.EFunctions m_CurrentFunction;
	[SerializeField] bool m_FindCenters;
	[SerializeField] bool m_AssignControls;
	/// <summary>
	/// Gives the direction the current page asks the user to move. UpdateInputAssignment flips the
	/// function's reverse flag when the measured direction disagrees with it.
	/// </summary>
	[SerializeField] bool m_IsPositive;
	[SerializeField] bool m_IsAdvanced;
	/// <summary>
	/// Starts as a row of nulls so that InitChannels can assign each slot by index. After that,
	/// slot i holds the channel_object for function index i.
	/// </summary>
	[SerializeField] List<channel_object> m_ChannelObjects = new List<channel_object>(32) { null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
	/// <summary>
	/// Slot i mirrors playerInput.rawAxes[i] and accumulates that axis's centre offset and observed
	/// throw range.
	/// </summary>
	[SerializeField] List<channel_object> m_AxisObjects = new List<channel_object>(32) { null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
	/// <summary>
	/// Slot i stands for bit i of the player's button bitmask, as UpdateButtonObjects sets cmap =
	/// i.
	/// </summary>
	[SerializeField] List<channel_object> m_ButtonObjects = new List<channel_object>(32) { null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
	/// <summary>
	/// Lists the rx_map type values that ResetDBOffset resets. These are the same five types that
	/// WriteRxMap copies from refdb.
	/// </summary>
	[SerializeField] List<string> m_TxModes = new List<string>() { "heli", "plane", "drone", "car", "misc" };
	/// <summary>
	/// A value of -1 means no channel has been picked yet; UpdateInputAssignment skips its mapping
	/// block while the index is negative.
	/// </summary>
	[SerializeField] int m_ChannelIndex = -1;
	[SerializeField] int m_ButtonIndex = -1;





    public channel_object detectedChannel
    {
        get { return m_DetectedChannel; }
        set { m_DetectedChannel = value; }
    }

    public bool isAdvanced
    {
        get { return m_IsAdvanced; }
        set { m_IsAdvanced = value; }
    }

    /// <summary>
    /// Looks up the page through m_CurrentPages, so the Pages value can differ from the raw pageIdx
    /// if the list is ordered differently.
    /// </summary>
    public Pages currentPage
    {
        get { return m_CurrentPages[pageIdx]; }
    }

	/// <summary>
	/// The setter also pushes the function to m_Transmitter.functionConstraint. Assigning
	/// m_CurrentFunction directly, as UpdateInputAssignment's reads do, does not update the
	/// transmitter.
	/// </summary>
	public Transmitter2d.EFunctions currentFunction
	{
		get { return m_CurrentFunction; }
		set 
		{ 
			m_CurrentFunction = value;
			m_Transmitter.functionConstraint = value;
		}
	}

    public int channelIndex
    {
        get { return m_ChannelIndex; }
        set { m_ChannelIndex = value; }
    }

    public int buttonIndex
    {
        get { return m_ButtonIndex; }
        set { m_ButtonIndex = value; }
    }

    public bool isPositive
	{
		get { return m_IsPositive; }
		set { m_IsPositive = value; }
	}

    /// <summary>
    /// Only a real change of value resets the stored offsets and multipliers through ResetDBOffset.
    /// Setting the same value again does nothing.
    /// </summary>
    public bool findCenters
	{
		get { return m_FindCenters; }
		set
		{
			if (m_FindCenters != value)
			{
				m_FindCenters = value;
				ResetDBOffset();
			}
		}
	}

    public bool assignControls
	{
		get { return m_AssignControls; }
		set { m_AssignControls = value; }
	}


    public Text resultText
    {
		get { return m_ResultText; }
		set { m_ResultText = value; }
	}


	public List<channel_object> axisObjects
	{
		get { return m_AxisObjects; }
		set { m_AxisObjects = value; }
	}

	/// <summary>
	/// Returns null for the -1 "nothing detected" index or any index past the axis list, so callers
	/// must check before reading offsets or throws.
	/// </summary>
	channel_object GetAxis(int idx)
	{
		if ((idx >= 0) && (idx < m_AxisObjects.Count))
		{
			return m_AxisObjects[idx];
		}
		return null;
	}

	/// <summary>
	/// Uses the enum value as an index into the transmitter's functionNames, then finds the channel
	/// object by that name. Returns null if the enum value is past the end of that list.
	/// </summary>
	channel_object GetFunction(Transmitter2d.EFunctions func)
	{
		if ((int)func < m_Transmitter.functionNames.Count)
		{
			string function = m_Transmitter.functionNames[(int)func];
			return GetFunction(function);
		}
		return null;
	}

	/// <summary>
	/// Linear search; the first channel object whose value equals the name wins, and null means no
	/// match.
	/// </summary>
	channel_object GetFunction(string functionName)
	{
		foreach (var channelObj in m_ChannelObjects)
		{
			if (channelObj.value == functionName)
			{
				return channelObj;
			}
		}
		return null;
	}

	/// <summary>
	/// Doubles every single quote so the value cannot close the quoted literal in the statements
	/// built below, e.g. a'b becomes a''b. A null value is returned unchanged.
	/// </summary>
	static string EscapeSql(string value)
	{
		return (value == null) ? value : value.Replace("'", "''");
	}

	/// <summary>
	/// Replaces every slot with a fresh object, which drops any detection state, ranges and
	/// mappings from an earlier run. Function slots start with cmap -1, so they count as unmapped
	/// until UpdateInputAssignment assigns them.
	/// </summary>
	void InitChannels()
	{
	    try
	    {
		    for (var i = 0; i < m_AxisObjects.Count; i++)
		    {
			    var channel = new channel_object();
			    m_AxisObjects[i] = channel;
		    }
		    for (var i = 0; i < m_ButtonObjects.Count; i++)
		    {
			    var channel = new channel_object();
			    channel.isButton = true;
			    m_ButtonObjects[i] = channel;
		    }
		    for (var i = 0; i < m_ChannelObjects.Count; i++)
		    {
			    var channel = new channel_object();
			    channel.cmap = -1;
			    // Channel numbers are 1-based while slots are 0-based, e.g. slot 0 is channel 1.
			    // currentFunction is the slot index, which UpdateDetectedChannel compares against
			    // 0–3.
			    channel.channel_number = i + 1;
			    channel.currentFunction = i;
			    // Slots beyond the transmitter's function names get no value, so a name lookup
			    // cannot return them for a named function.
			    if (i < m_Transmitter.functionNames.Count)
			    {
				    channel.value = m_Transmitter.functionNames[i];
			    }
			    m_ChannelObjects[i] = channel;
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}


	/// <summary>
	/// Only wraps the base Start so an exception there is logged instead of propagating.
	/// </summary>
	public override void Start()
	{
	    try
	    {
        base.Start();
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Refreshes the button objects from the current bitmask. Each object keeps the whole previous
	/// and current mask, and their XOR marks the bits that changed this frame. For example,
	/// previous 0b0100 and current 0b0110 give changedButtons 0b0010, so bit 1 changed.
	/// </summary>
	void UpdateButtonObjects()
	{
	    try
	    {
		    var application = ApplicationManager.instance;
		    var state = application.weldetroState;
		    var playerInput = state.playerInputState;
		    // The 128 cap only matters if the list grows past that size; otherwise the list length
		    // bounds the loop.
		    for (var i = 0; (i < m_ButtonObjects.Count) && (i < 128); i++)
		    {
			    var obj = m_ButtonObjects[i];
			    obj.isButton = true;
			    obj.cmap = i;
			    // Extracts this object's own bit i from the mask.
			    var curState = (playerInput.buttonValues >> i) & 1;
			    obj.prevButtonValues = obj.buttonValues;
			    obj.buttonValues = playerInput.buttonValues;
			    obj.changedButtons = obj.prevButtonValues ^ obj.buttonValues;

			    // A pressed button reads as full positive and a released one as full negative, so
			    // a button looks like an axis at one of its ends.
			    var state2 = (curState == 1) ? 1.0f : -1.0f;
			    obj.SetChannelValue(state2);
			    obj.Update();
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}


	/// <summary>
	/// Feeds each raw axis value into its object and widens the recorded throw range. For example,
	/// once the stick reaches 0.9, max_throw and max_throw_multiplier stay 0.9 unless a larger
	/// value arrives or the object is rebuilt.
	/// </summary>
	void UpdateAxisObjects()
	{
	    try
	    {
		    var application = ApplicationManager.instance;
		    var state = application.weldetroState;
		    var playerInput = state.playerInputState;
		    for (var i = 0; (i < m_AxisObjects.Count) && (i < 128); i++)
		    {
			    var obj = m_AxisObjects[i];
			    var raw = playerInput.rawAxes[i];
			    obj.SetChannelValue(raw);
			    obj.Update();
			    if (raw > obj.max_throw)
			    {
				    obj.max_throw = raw;
				    obj.max_throw_multiplier = raw;
			    }

			    if (raw < obj.min_throw)
			    {
				    obj.min_throw = raw;
				    obj.min_throw_multiplier = raw;
			    }

			    // Any multiplier that is not finite falls back to 1.0, so later divisions by
			    // multiplier plus offset start from a usable number.
			    if (!PRIBETRO.FBMath.IsFinite(obj.min_throw_multiplier))
			    {
				    obj.min_throw_multiplier = 1.0f;
			    }

			    if (!PRIBETRO.FBMath.IsFinite(obj.max_throw_multiplier))
			    {
				    obj.max_throw_multiplier = 1.0f;
			    }
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Runs only on the CenterSticks page. It stores the negated resting value so that raw +
	/// newOffset is zero at rest, e.g. a rest reading of 0.05 gives an offset of -0.05. It
	/// overwrites every frame, so the last frame before leaving the page wins.
	/// </summary>
	void UpdateAxisCenters()
	{
	    try
	    {
		    var application = ApplicationManager.instance;
		    var state = application.weldetroState;
		    var playerInput = state.playerInputState;
		    for (var i = 0; (i < m_AxisObjects.Count) && (i < 128); i++)
		    {
			    var obj = m_AxisObjects[i];
			    var raw = playerInput.rawAxes[i];
			    var newOffset = raw * -1.0f;
			    obj.newOffset = newOffset;
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Picks the channel the user is moving for the current function. It skips channels that are
	/// untouched since init, and channels already bound to an earlier function. A button needs a
	/// fresh press; an axis needs enough movement, and among qualifying axes the one that also
	/// improves both running bests is kept.
	/// </summary>
	void UpdateDetectedChannel()
	{
	    try
	    {
		    var application = ApplicationManager.instance;
		    var state = application.weldetroState;
		    var playerInput = state.playerInputState;
		    var smallestDelta = float.MaxValue;
		    var bestDelta = float.MinValue;
		    // Axes come first and buttons after them. The combined index i is the value compared
		    // against cmap and stored in channelIndex.
		    var tempChannelList = new List<channel_object>();
		    tempChannelList.AddRange(m_AxisObjects);
		    tempChannelList.AddRange(m_ButtonObjects);
		    for (var i = 0; i < tempChannelList.Count; i++)
		    {
			    var channel = tempChannelList[i];
			    if (!channel.hasChangedSinceInit)
			    {
				    continue;
			    }
			    var found = false;
			    // For the four stick functions, any function slot before the current one in enum
			    // order whose cmap equals i marks this channel as taken. The j <
			    // (int)currentFunction bound limits the check to those earlier slots.
			    if ((currentFunction == Transmitter2d.EFunctions.Throttle) ||
			        (currentFunction == Transmitter2d.EFunctions.Aileron) ||
			        (currentFunction == Transmitter2d.EFunctions.Elevator) ||
			        (currentFunction == Transmitter2d.EFunctions.Rudder))
			    {
				    for (var j = 0; (j < m_ChannelObjects.Count) && (j < (int)currentFunction); j++)
				    {
					    var channelObj = m_ChannelObjects[j];
					    if (channelObj.cmap == i)
					    {
						    found = true;
						    break;
					    }
				    }
			    }
			    else
			    {
				    // For switch-type functions, only earlier slots whose currentFunction is 0–3
				    // are checked. Because InitChannels sets currentFunction to the slot index,
				    // these are the first four slots.
				    for (var j = 0; (j < m_ChannelObjects.Count) && (j < (int)currentFunction); j++)
				    {
					    var channelObj = m_ChannelObjects[j];
					    if ((channelObj.currentFunction == 0) ||
					        (channelObj.currentFunction == 1) ||
					        (channelObj.currentFunction == 2) ||
					        (channelObj.currentFunction == 3))
					    {
						    if (channelObj.cmap == i)
						    {
							    found = true;
							    break;
						    }
					    }
				    }
			    }
			    if (found)
			    {
				    continue;
			    }
			    if (channel.isButton)
			    {
				    // Chooses a button only when bit i changed this frame and is now set, i.e. on
				    // a press, not on a release. A later qualifying button in the list replaces an
				    // earlier one.
				    if ((((channel.changedButtons >> i) & 1) == 1) && (((playerInput.buttonValues >> i) & 1) == 1))
				    {
					    detectedChannel = channel;
					    channelIndex = i;
				    }
			    }
			    else 
			    {
				    // The axis thresholds are: total movement over 0.2, current value over 0.1
				    // away from zero, timeSinceInput over 0.5, and both a smaller timeSinceInput
				    // and a larger magnitude than the best candidate so far. For example, if the
				    // first qualifying axis has value 0.6 and time t, a later axis must have time
				    // below t and magnitude above 0.6 to replace it.
				    if ((Mathf.Abs(channel.totalDelta) > 0.2f) &&
				        (Mathf.Abs(channel.channel_value) > 0.1f) &&
				        (channel.timeSinceInput > 0.5f) &&
				        (channel.timeSinceInput < smallestDelta) && 
				        (Mathf.Abs(channel.channel_value) > bestDelta))
				    {
					    bestDelta = Mathf.Abs(channel.channel_value);
					    smallestDelta = channel.timeSinceInput;
					    if (!found)
					    {
						    detectedChannel = channel;
						    channelIndex = i;
					    }
				    }	
			    }
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Copies the detected channel's mapping into the current function's channel object each frame
	/// and mirrors the result to the transmitter display. It returns early on the Finish page or
	/// when the function has no channel object.
	/// </summary>
	void UpdateInputAssignment()
	{
	    try
	    {
		    if (pageIdx >= 14)
            {
                return;
            }
            var application = ApplicationManager.instance;
            var state = application.weldetroState;
            var playerInput = state.playerInputState;

            var simChannelValue = GetFunction(m_CurrentFunction);
            if (simChannelValue == null)
            {
                return;
            }

            // This is null when no axis is detected or channelIndex points at a button bit past
            // the axis list. In that case the offset stays 0 and the throw limits are not copied.
            var axis = GetAxis(channelIndex);

            // Keeps press-edge bits on the function object itself, in the same way
            // UpdateButtonObjects does for each button object.
            simChannelValue.prevButtonValues = simChannelValue.buttonValues;
            simChannelValue.buttonValues = playerInput.buttonValues;
            simChannelValue.changedButtons = simChannelValue.prevButtonValues ^ simChannelValue.buttonValues;

            // The Gyro function gets three sub-functions, Normal, IdleUp and ThrottleHold. The
            // panel's currentButton selects the sub-function being bound.
            if (currentPage == Pages.Gyro)
            {
	            if (m_TxSwitchWizardPanel == null)
	            {
            		var go = m_Pages[(int)Pages.Gyro];
		            m_TxSwitchWizardPanel = go.GetComponent<TxSwitchWizardPanel>();
	            }
	            // The array is rebuilt only when its length is not 3, so sub-mappings captured on
	            // earlier frames survive.
	            if (simChannelValue.subFunctions.Length != 3)
	            {
		            simChannelValue.subFunctions = new channel_object_sub[3];
		            var names = new List<string>() {"Normal", "IdleUp", "ThrottleHold"};
		            for (var i = 0; i < simChannelValue.subFunctions.Length; i++)
		            {
			            var sub = new channel_object_sub();
			            sub.value = names[i];
			            simChannelValue.subFunctions[i] = sub;
		            }
	            }

	            // Moving an axis by more than 0.1 switches the Gyro function back to axis mode.
	            if ((axis != null) && (Mathf.Abs(axis.GetDelta()) > 0.1f))
	            {
		            simChannelValue.isButton = false;
	            }

	            if (m_TxSwitchWizardPanel) m_TxSwitchWizardPanel.simChannelValue = simChannelValue;
            }

            // For switch-type functions, a detected button converts channelIndex from the
            // combined-list index to the button's bit index, which UpdateButtonObjects stored in
            // cmap. On the Gyro page the binding goes to the selected sub-function; on other pages
            // it goes to the function itself.
            if ((m_CurrentFunction == Transmitter2d.EFunctions.Gyro) ||
                (m_CurrentFunction == Transmitter2d.EFunctions.Gear) ||
                (m_CurrentFunction == Transmitter2d.EFunctions.Flaps) ||
                (m_CurrentFunction == Transmitter2d.EFunctions.Aux2) ||
                (m_CurrentFunction == Transmitter2d.EFunctions.Aux3))
            {
	            if ((detectedChannel != null) && (detectedChannel.isButton))
	            {
		            var cmap = detectedChannel.cmap;
		            simChannelValue.isButton = true;
		            channelIndex = cmap;
		            if (currentPage == Pages.Gyro)
		            {
			            if (m_TxSwitchWizardPanel && (int) m_TxSwitchWizardPanel.currentButton < 3)
			            {
				            var sub = simChannelValue.subFunctions[(int) m_TxSwitchWizardPanel.currentButton];
				            sub.isButton = true;
				            sub.cmap = cmap;
			            }
		            }
		            else
		            {
			            simChannelValue.isButton = true;
			            simChannelValue.cmap = cmap;
		            }
	            }
            }

            if (channelIndex >= 0)
            {
            if (currentPage == Pages.Gyro)
            {
	            if (m_TxSwitchWizardPanel && (int)m_TxSwitchWizardPanel.currentButton < 3)
	            {
		            var sub = simChannelValue.subFunctions[(int)m_TxSwitchWizardPanel.currentButton];
		            sub.isButton = detectedChannel.isButton;
		            sub.cmap = channelIndex;
	            }
            }

            // The position is the raw axis value, or ±1.0 from the buttons array when the detected
            // channel is a button.
            var curPosition = playerInput.rawAxes[channelIndex];
            if (detectedChannel.isButton)
            {
	            curPosition = (playerInput.buttons[channelIndex] == 1) ? 1.0f : -1.0f;
            }

            simChannelValue.channel_value = curPosition;

            var offset = 0.0f;
            if (axis != null)
            {
	            offset = axis.newOffset;
            }

            // When the mapped index changes, the throw range is set to empty (MinValue/MaxValue)
            // so the old channel's limits do not carry over. The range is then overwritten from
            // the axis when one exists.
            if (simChannelValue.cmap != channelIndex)
            {
                simChannelValue.cmap = channelIndex;
	            simChannelValue.max_throw = float.MinValue;
	            simChannelValue.min_throw = float.MaxValue;
            }

            simChannelValue.newOffset = offset;
            if (axis != null)
            {
	            simChannelValue.max_throw = axis.max_throw;
	            simChannelValue.max_throw_multiplier = axis.max_throw_multiplier;
	            simChannelValue.min_throw = axis.min_throw;
	            simChannelValue.min_throw_multiplier = axis.min_throw_multiplier;
            }

            // These are the same non-finite fallbacks as in UpdateAxisObjects, applied again
            // because the values may come from the function object rather than an axis.
            if (!PRIBETRO.FBMath.IsFinite(simChannelValue.min_throw_multiplier))
            {
	            simChannelValue.min_throw_multiplier = 1.0f;
            }

            if (!PRIBETRO.FBMath.IsFinite(simChannelValue.max_throw_multiplier))
            {
	            simChannelValue.max_throw_multiplier = 1.0f;
            }

            // Scales each side of the reading to ±0.8. The negative side uses -0.8/(min multiplier
            // + offset) and the positive side 0.8/(max multiplier + offset). Example: min -1.0,
            // max 1.0, offset 0 gives 0.4 for a position of 0.5, and -0.4 for -0.5.
            var multipliers = new Vector3(simChannelValue.min_throw_multiplier,
	            simChannelValue.max_throw_multiplier,
	            simChannelValue.newOffset);
            var multiplier = 1.0f;
            if (curPosition < 0.0f)
            {
	            multiplier = -0.8f / (multipliers.x + multipliers.z);
            }
            else
            {
	            multiplier = 0.8f / (multipliers.y + multipliers.z);
            }

            var multResult = curPosition * multiplier;
            // The stored reverse flag is applied first. Rudder and Aileron are then negated once
            // more, so their expected sign is opposite to the raw direction.
            var reverseResult = (simChannelValue.reverse) ? -multResult : multResult ;

            switch (m_CurrentFunction)
            {
                case Transmitter2d.EFunctions.Rudder:
                case Transmitter2d.EFunctions.Aileron:
                    reverseResult = -reverseResult;
                    break;
            }

            // Once the result passes ±0.2 against the page's expected direction, reverse is
            // toggled. Because reverse feeds back into reverseResult, the next frame agrees, so a
            // held stick does not keep flipping. Example: on ThrottleUp (isPositive) a result of
            // -0.5 toggles reverse, and the next frame reads +0.5 with no further change.
            if ((reverseResult > 0.2f) || (reverseResult < -0.2f))
            {
	            if (isPositive && (reverseResult < -0.2f))
	            {
		            simChannelValue.reverse = !simChannelValue.reverse;
	            }
	            else if (!isPositive && (reverseResult > 0.2f))
	            {
		            simChannelValue.reverse = !simChannelValue.reverse;
	            }
            }
            
            // On the Gyro page an axis sub-function is reversed when the result is zero or below,
            // and a button sub-function is never reversed. On other pages a button function has
            // its reverse cleared.
            if (currentPage == Pages.Gyro)
            {
	            if (m_TxSwitchWizardPanel && (int)m_TxSwitchWizardPanel.currentButton < 3)
	            {
		            if (!simChannelValue.isButton)
		            {
			            var reverse = false;
			            if (reverseResult <= 0.0f)
			            {
				            reverse = true;
			            }
			            else
			            {
				            reverse = false;
			            }
			            var sub = simChannelValue.subFunctions[(int)m_TxSwitchWizardPanel.currentButton];
			            sub.reverse = reverse;
		            }
		            else
		            {
			            var sub = simChannelValue.subFunctions[(int)m_TxSwitchWizardPanel.currentButton];
			            sub.reverse = false;
		            }
	            }
            }
            else
            {
	            if (simChannelValue.isButton)
	            {
		            simChannelValue.reverse = false;
	            }
            }

            // Hands the function object and its scaling to the transmitter so the on-screen
            // control follows the bound input.
            m_Transmitter.simChannelValue = simChannelValue;
            m_Transmitter.functionMultiplier = new Vector3(simChannelValue.min_throw_multiplier,
                simChannelValue.max_throw_multiplier, simChannelValue.newOffset);
            m_Transmitter.functionReverse = simChannelValue.reverse;

            m_Transmitter.functionIndex = channelIndex;
            // Throttle's mapping, range and reverse are copied to the Collective function, so both
            // follow the same input.
            if (m_CurrentFunction == Transmitter2d.EFunctions.Throttle)
            {
	            var colSimChannel = GetFunction(Transmitter2d.EFunctions.Collective);
	            if (colSimChannel != null)
	            {
		            colSimChannel.reverse = simChannelValue.reverse;
		            colSimChannel.cmap = simChannelValue.cmap;
		            colSimChannel.max_throw = simChannelValue.max_throw;
		            colSimChannel.max_throw_multiplier = simChannelValue.max_throw_multiplier;
		            colSimChannel.min_throw = simChannelValue.min_throw;
		            colSimChannel.min_throw_multiplier = simChannelValue.min_throw_multiplier;
	            }
            }

            }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Sampling must run before detection and assignment so they see this frame's deltas. The
	/// CenterSticks page only records offsets and never detects or assigns.
	/// </summary>
	public override void Update()
	{
		try
        {
            base.Update();
            UpdateInputDisplay();
            UpdateAxisObjects();
            UpdateButtonObjects();
            if (currentPage == Pages.CenterSticks)
            {
                UpdateAxisCenters();
            }
            else
            {
                UpdateDetectedChannel();
                UpdateInputAssignment();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
	}

    /// <summary>
    /// Sends the setAdapterMode plugin event with "setTxData", enables assignControls, then calls
    /// InitChannels. The order of these steps is fixed here.
    /// </summary>
    public override void OnEnable()
    {
	    try
	    {
		    base.OnEnable();
		    var application = ApplicationManager.instance;
		    var evt = new PluginEvent();
		    evt.arg1 = "setTxData";
		    application.SendPluginEvent("setAdapterMode", evt);
		    assignControls = true;
		    InitChannels();
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
    }

    void OnDisable()
    {
	    assignControls = false;
    }


    /// <summary>
    /// Shows channelIndex and the matching element name from the first joystick of player 0. It
    /// uses the axis list or the button list depending on whether the function, or on the Gyro page
    /// the selected sub-function, is a button. The name is left empty when the index is out of that
    /// list's range.
    /// </summary>
    void UpdateInputDisplay()
    {
	    try
	    {
		    var function = GetFunction(currentFunction);
		    if (function != null)
		    {
			    var isButton = function.isButton;
			    if ((function.subFunctions.Length > 0) && (currentPage == Pages.Gyro) && ((int) m_TxSwitchWizardPanel.currentButton < 3))
			    {
				    var subFunction = function.subFunctions[(int) m_TxSwitchWizardPanel.currentButton];
				    if (subFunction.isButton)
				    {
					    isButton = true;
				    }
			    }
			    if (isButton == false)
			    {
				    var channel = string.Empty;
				    var player = ReInput.players.GetPlayer(0);
				    if (player != null)
				    {
					    if (player.controllers.joystickCount > 0)
					    {
						    var joystick = player.controllers.Joysticks[0];
						    if ((channelIndex >= 0) && (channelIndex < joystick.axisCount))
						    {
							    var element = joystick.Axes[channelIndex];
							    channel = element.name;
						    }
					    }
				    }

				    resultText.text = "Current Channel: No. " + channelIndex + " " + channel;
			    }
			    else
			    {
				    var channel = string.Empty;
				    var player = ReInput.players.GetPlayer(0);
				    if (player != null)
				    {
					    if (player.controllers.joystickCount > 0)
					    {
						    var joystick = player.controllers.Joysticks[0];
						    if ((channelIndex >= 0) && (channelIndex < joystick.buttonCount))
						    {
							    var element = joystick.Buttons[channelIndex];
							    channel = element.name;
						    }
					    }
				    }

				    resultText.text = "Current Button: No. " + channelIndex + " " + channel;
			    }
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
    }




	/// <summary>
	/// On the Gyro page this first steps back through the panel's sub-pages and leaves the page
	/// only from the panel's first sub-page. The page index is clamped, so going back from page 0
	/// stays on page 0.
	/// </summary>
	public override void ClickPreviousPage()
	{
	    try
	    {
		    var movePages = true;
		    if (currentPage == Pages.Gyro)
		    {
			    if (m_TxSwitchWizardPanel == null)
			    {
				    var go = m_Pages[(int) Pages.Gyro];
				    m_TxSwitchWizardPanel = go.GetComponent<TxSwitchWizardPanel>();
			    }

			    if (m_TxSwitchWizardPanel && !m_TxSwitchWizardPanel.IsFirstPage())
			    {
				    m_TxSwitchWizardPanel.PrevFunction();
				    movePages = false;
			    }
		    }

		    if (movePages)
		    {
			    m_PageIdx--;
			    m_PageIdx = Mathf.Clamp(m_PageIdx, 0, m_Pages.Length - 1);
			    MakePageActive();
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Mirrors ClickPreviousPage: on the Gyro page it moves forward through the panel's sub-pages
	/// until the last one before leaving. The index is clamped to the last page.
	/// </summary>
	public override void ClickNextPage()
	{
	    try
	    {
		    var movePages = true;
		    if (currentPage == Pages.Gyro)
		    {
			    if (m_TxSwitchWizardPanel == null)
			    {
				    var go = m_Pages[(int) Pages.Gyro];
				    m_TxSwitchWizardPanel = go.GetComponent<TxSwitchWizardPanel>();
			    }

			    if (m_TxSwitchWizardPanel && !m_TxSwitchWizardPanel.IsLastPage())
			    {
				    m_TxSwitchWizardPanel.NextFunction();
				    movePages = false;
			    }
		    }

		    if (movePages)
		    {
			    m_PageIdx++;
			    m_PageIdx = Mathf.Clamp(m_PageIdx, 0, m_Pages.Length - 1);
			    MakePageActive();
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Marks the current function unmapped with cmap -1, and on the Gyro page also the selected
	/// sub-function. It then advances within the panel or to the next page, like ClickNextPage.
	/// </summary>
	public override void ClickSkipPage()
	{
	    try
	    {
		    var movePages = true;
		    if (currentPage == Pages.Gyro)
		    {
			    if (m_TxSwitchWizardPanel == null)
			    {
				    var go = m_Pages[(int) Pages.Gyro];
				    m_TxSwitchWizardPanel = go.GetComponent<TxSwitchWizardPanel>();
			    }

			    var function = GetFunction(m_CurrentFunction);
			    if (function != null)
			    {
				    var buttonIdx = (int) m_TxSwitchWizardPanel.currentButton;
				    if ((buttonIdx >= 0) && (buttonIdx < function.subFunctions.Length))
				    {
					    function.subFunctions[buttonIdx].cmap = -1;
				    }
				    function.cmap = -1;
			    }

			    if (m_TxSwitchWizardPanel.IsLastPage() == false)
			    {
				    m_TxSwitchWizardPanel.NextFunction();
				    movePages = false;
			    }
		    }
		    else
		    {
			    var function = GetFunction(m_CurrentFunction);
			    if (function != null)
			    {
				    function.cmap = -1;
			    }
		    }

		    if (movePages)
		    {
			    m_PageIdx++;
			    m_PageIdx = Mathf.Clamp(m_PageIdx, 0, m_Pages.Length - 1);
			    MakePageActive();
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }


    }
    /// <summary>
    /// Clears hasChangedSinceInit on every axis object, so detection on the new page needs fresh
    /// movement. It then activates the page through the base class and configures the function,
    /// direction and transmitter visuals for it. The button objects' flags are not cleared here.
    /// </summary>
    public override void MakePageActive()
    {
	    try
	    {
		    for (var j = 0; (j < m_AxisObjects.Count) && (j < 128); j++)
		    {
			    var obj = m_AxisObjects[j];
			    if (obj != null)
			    {
				    obj.hasChangedSinceInit = false;
			    }
		    }

		    // Callers change m_PageIdx before calling this, so this switch and the one after the
		    // base call see the same page. Only the Finish case does anything before the base
		    // runs.
		    switch (currentPage)
		    {
			    case Pages.CenterSticks:
				    break;
			    case Pages.ThrottleUp:
				    break;
			    case Pages.ThrottleDown:
				    break;
			    case Pages.AileronLeft:
				    break;
			    case Pages.AileronRight:
				    break;
			    case Pages.RudderLeft:
				    break;
			    case Pages.RudderRight:
				    break;
			    case Pages.ElevatorUp:
				    break;
			    case Pages.ElevatorDown:
				    break;
			    case Pages.Finish:

				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(false);
				    m_Transmitter.rightSwitch.SetVisible(false);
				    break;
		    }

		    base.MakePageActive();

		    switch (currentPage)
		    {
			    case Pages.CenterSticks:
				    // auto find centers of sticks
				    currentFunction = Transmitter2d.EFunctions.None;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.SetSwitchesVisible(false);
				    break;
			    case Pages.ThrottleUp:
				    currentFunction = Transmitter2d.EFunctions.Throttle;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftStick.SetArrowVisible(TransmitterStick.Arrows.UP, true);
				    break;
			    case Pages.ThrottleDown:
				    currentFunction = Transmitter2d.EFunctions.Throttle;
				    isPositive = false;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftStick.SetArrowVisible(TransmitterStick.Arrows.DOWN, true);
				    break;
			    case Pages.AileronLeft:
				    currentFunction = Transmitter2d.EFunctions.Aileron;
				    isPositive = false;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.rightStick.SetArrowVisible(TransmitterStick.Arrows.LEFT, true);
				    break;
			    case Pages.AileronRight:
				    currentFunction = Transmitter2d.EFunctions.Aileron;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.rightStick.SetArrowVisible(TransmitterStick.Arrows.RIGHT, true);
				    break;
			    case Pages.RudderLeft:
				    currentFunction = Transmitter2d.EFunctions.Rudder;
				    isPositive = false;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftStick.SetArrowVisible(TransmitterStick.Arrows.LEFT, true);
				    break;
			    case Pages.RudderRight:
				    currentFunction = Transmitter2d.EFunctions.Rudder;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftStick.SetArrowVisible(TransmitterStick.Arrows.RIGHT, true);
				    break;
			    case Pages.ElevatorUp:
				    currentFunction = Transmitter2d.EFunctions.Elevator;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.rightStick.SetArrowVisible(TransmitterStick.Arrows.UP, true);
				    break;
			    case Pages.ElevatorDown:
				    currentFunction = Transmitter2d.EFunctions.Elevator;
				    isPositive = false;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.rightStick.SetArrowVisible(TransmitterStick.Arrows.DOWN, true);
				    break;
			    case Pages.Gyro:
				    currentFunction = Transmitter2d.EFunctions.Gyro;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(true);
				    m_Transmitter.rightSwitch.SetVisible(false);
				    break;
			    case Pages.Gear:
				    currentFunction = Transmitter2d.EFunctions.Gear;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(false);
				    m_Transmitter.rightSwitch.SetVisible(true);
				    break;
			    case Pages.Flaps:
				    currentFunction = Transmitter2d.EFunctions.Flaps;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(true);
				    m_Transmitter.rightSwitch.SetVisible(false);
				    break;
			    case Pages.Aux2:
				    currentFunction = Transmitter2d.EFunctions.Aux2;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(false);
				    m_Transmitter.rightSwitch.SetVisible(true);
				    break;
			    case Pages.Aux3:
				    currentFunction = Transmitter2d.EFunctions.Aux3;
				    isPositive = true;
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(true);
				    m_Transmitter.rightSwitch.SetVisible(false);
				    break;
			    case Pages.Finish:
				    m_Transmitter.SetStickArrowVisible(false);
				    m_Transmitter.leftSwitch.SetVisible(false);
				    m_Transmitter.rightSwitch.SetVisible(false);
				    break;
		    }

		    // Resets the function's channel object every time one of its pages is entered,
		    // including the second page of a pair such as ThrottleDown.
		    if (m_CurrentFunction != Transmitter2d.EFunctions.None)
		    {
			    var function = GetFunction(m_CurrentFunction);
			    if (function != null)
			    {
				    function.Reset();
			    }
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
    }

	public override void ClickClose()
	{
	}


    /// <summary>
    /// WriteRxMap runs first because it deletes and reinserts the rows that WriteToDb then updates.
    /// The finally block fires the finish event and saves the current profile even if a write step
    /// threw.
    /// </summary>
    public override void ClickFinish()
    {
	    try
	    {
		    DeactiveAll();
		    gameObject.SetActive(false);
		    // when closing this wizard, write the rx map to the databse.
		    WriteRxMap();
		    WriteToDb();
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	    finally
	    {
		    TriggerFinishEvent();

		    var transmitter = weldetro.Transmitter.instance;
		    transmitter.SaveCurrentProfile();
	    }

    }

	/// <summary>
	/// Writes one axis mapping as a series of UPDATE statements matched on value = function name.
	/// It stores cmap as CMapData JSON with the axis field, the offset, the low and high
	/// multipliers, and reverse as "true" or "false".
	/// </summary>
	void WriteChannel(ref channel_object simChannelValue, string currentFunctionName)
	{
		var application = ApplicationManager.instance;
		var minMultiplier = 0.0f;
		var maxMultiplier = 0.0f;
		minMultiplier = simChannelValue.min_throw_multiplier;
		maxMultiplier = simChannelValue.max_throw_multiplier;


		var cmapObj = new CMapData();
		cmapObj.axis = simChannelValue.cmap;
		var json = JsonUtility.ToJson(cmapObj);
		var cmapStatement = "UPDATE rx_map SET cmap = '" + EscapeSql(json) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
		application.ExecuteQuery(cmapStatement);

		// InvariantCulture keeps a dot as the decimal separator in every locale, e.g. -0.05 rather
		// than -0,05.
		var offsetStr = simChannelValue.newOffset.ToString(CultureInfo.InvariantCulture);
		var offsetStatement = "UPDATE rx_map SET offset = '" + EscapeSql(offsetStr) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
		application.ExecuteQuery(offsetStatement);

		// Uses the same formula as the live preview in UpdateInputAssignment. Example: a min throw
		// of -0.9 with offset 0.1 gives -0.8/(-0.8) = 1.0, and a max of 0.5 with offset 0 gives
		// 1.6.
		minMultiplier = -0.8f / (minMultiplier + simChannelValue.newOffset);
		maxMultiplier = 0.8f / (maxMultiplier + simChannelValue.newOffset);

		// A zero denominator produces infinity, and NaN can also arise; both are stored as 1.
		if (!PRIBETRO.FBMath.IsFinite(maxMultiplier))
		{
			maxMultiplier = 1.0f;
		}

		if (!PRIBETRO.FBMath.IsFinite(minMultiplier))
		{
			minMultiplier = 1.0f;
		}

		var statement3 = "UPDATE rx_map SET multiplier = '1', low_multiplier = '" + minMultiplier.ToString(CultureInfo.InvariantCulture) + 
		                 "', high_multiplier = '" + maxMultiplier.ToString(CultureInfo.InvariantCulture) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";

		application.ExecuteQuery(statement3);

		var reverse = (!simChannelValue.reverse) ? "false" : "true";

		var statement = "UPDATE rx_map SET reverse = '" + reverse + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
		application.ExecuteQuery(statement);

		// The test is on the object's own value, not on the name parameter. For Throttle, the heli
		// row's cmap is then set to '-1' after the JSON mapping has been written.
		if (simChannelValue.value == "Throttle")
		{
			var minus1 = -1;
			var statement2 = "UPDATE rx_map SET cmap = '" + minus1 + "' WHERE value = '" + EscapeSql(currentFunctionName) + "' and type='heli';";
			application.ExecuteQuery(statement2);
		}
	}

	/// <summary>
	/// Same statements as the channel_object overload, for a Gyro sub-function written under its
	/// own name (Normal, IdleUp or ThrottleHold).
	/// </summary>
	void WriteChannel(ref channel_object_sub simChannelValue, string currentFunctionName)
	{
		var application = ApplicationManager.instance;
		var minMultiplier = 0.0f;
		var maxMultiplier = 0.0f;
		minMultiplier = simChannelValue.min_throw_multiplier;
		maxMultiplier = simChannelValue.max_throw_multiplier;

		var cmapObj = new CMapData();
		cmapObj.axis = simChannelValue.cmap;
		var json = JsonUtility.ToJson(cmapObj);
		var cmapStatement = "UPDATE rx_map SET cmap = '" + EscapeSql(json) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
		application.ExecuteQuery(cmapStatement);

		var offsetStr = simChannelValue.newOffset.ToString(CultureInfo.InvariantCulture);
		var offsetStatement = "UPDATE rx_map SET offset = '" + EscapeSql(offsetStr) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
		application.ExecuteQuery(offsetStatement);

		minMultiplier = -0.8f / (minMultiplier + simChannelValue.newOffset);
		maxMultiplier = 0.8f / (maxMultiplier + simChannelValue.newOffset);

		if (!PRIBETRO.FBMath.IsFinite(maxMultiplier))
		{
			maxMultiplier = 1.0f;
		}

		if (!PRIBETRO.FBMath.IsFinite(minMultiplier))
		{
			minMultiplier = 1.0f;
		}

		var statement3 = "UPDATE rx_map SET multiplier = '1', low_multiplier = '" + minMultiplier.ToString(CultureInfo.InvariantCulture) + 
		                 "', high_multiplier = '" + maxMultiplier.ToString(CultureInfo.InvariantCulture) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";

		application.ExecuteQuery(statement3);

		var reverse = (!simChannelValue.reverse) ? "false" : "true";

		var statement = "UPDATE rx_map SET reverse = '" + reverse + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
		application.ExecuteQuery(statement);

		if (simChannelValue.value == "Throttle")
		{
			var minus1 = -1;
			var statement2 = "UPDATE rx_map SET cmap = '" + minus1 + "' WHERE value = '" + EscapeSql(currentFunctionName) + "' and type='heli';";
			application.ExecuteQuery(statement2);
		}
	}

	/// <summary>
	/// Stores a button binding with the CMapData button field instead of axis, and fixed low and
	/// high multipliers of 1. The sub-function's own value is used as the row name.
	/// </summary>
	void WriteButton(ref channel_object_sub simChannelValue, int btnIdx)
	{
        try
        {
            var application = ApplicationManager.instance;
            var lowMultiplier = 1.0f;
            var highMultiplier = 1.0f;
            var currentFunctionName = simChannelValue.value;
            var channelIdx = simChannelValue.cmap;

            var cmapObj = new CMapData();
            cmapObj.button = (channelIdx);
            var json = JsonUtility.ToJson(cmapObj);
            var cmapStatement = "UPDATE rx_map SET cmap = '" + EscapeSql(json) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
            application.ExecuteQuery(cmapStatement);

            var reverse = (!simChannelValue.reverse) ? "false" : "true";

            var statement = "UPDATE rx_map SET reverse = '" + reverse + "' WHERE value = '" + EscapeSql(currentFunctionName) + "'";
            application.ExecuteQuery(statement);

            var statement3 = "UPDATE rx_map SET multiplier = '1', low_multiplier = '" + lowMultiplier +
                             "', high_multiplier = '" + highMultiplier + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";

            application.ExecuteQuery(statement3);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
	}

	/// <summary>
	/// Same as the sub-function overload, for a whole function bound to a button.
	/// </summary>
	void WriteButton(ref channel_object simChannelValue, int btnIdx)
	{
		try
		{
			var  application = ApplicationManager.instance;
			var lowMultiplier = 1.0f;
			var highMultiplier = 1.0f;
			var currentFunctionName = simChannelValue.value;
			var channelIdx = simChannelValue.cmap;

			var cmapObj = new CMapData();
			cmapObj.button = (channelIdx);
			var json = JsonUtility.ToJson(cmapObj);
			var cmapStatement = "UPDATE rx_map SET cmap = '" + EscapeSql(json) + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";
			application.ExecuteQuery(cmapStatement);

			var reverse = (!simChannelValue.reverse) ? "false" : "true";

			var statement = "UPDATE rx_map SET reverse = '" + reverse + "' WHERE value = '" + EscapeSql(currentFunctionName) + "'";
			application.ExecuteQuery(statement);

			var statement3 = "UPDATE rx_map SET multiplier = '1', low_multiplier = '" + lowMultiplier +
			                 "', high_multiplier = '" + highMultiplier + "' WHERE value = '" + EscapeSql(currentFunctionName) + "';";

			application.ExecuteQuery(statement3);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Chooses how a function is written. An axis function without sub-functions gets one
	/// WriteChannel. If all three sub cmaps are equal, only the main channel is written. Otherwise
	/// each sub-function is written under its own name and the main row gets cmap -1. A button
	/// function with sub-functions writes the main row as unmapped first and then the subs; a plain
	/// button gets one WriteButton.
	/// </summary>
	void WriteFunction(ref channel_object simChannelValue, string currentFunctionName)
	{
        try
        {
            if (simChannelValue == null)
            {
                return;
            }

            if (simChannelValue.isButton == false)
            {
                var ignoreMainChannelValue = false;
                if ((simChannelValue.subFunctions.Length == 3) &&
                    (simChannelValue.subFunctions[0].cmap == simChannelValue.subFunctions[1].cmap) &&
                    (simChannelValue.subFunctions[1].cmap == simChannelValue.subFunctions[2].cmap) &&
                    (simChannelValue.subFunctions[2].cmap == simChannelValue.subFunctions[0].cmap))
                {
                    ignoreMainChannelValue = true;
                }

                if ((ignoreMainChannelValue == false) && (simChannelValue.subFunctions.Length > 0))
                {
                    for (var i = 0; i < simChannelValue.subFunctions.Length; i++)
                    {
                        var simChannelValue2 = simChannelValue.subFunctions[i];
                        if (simChannelValue2.isButton)
                        {
                            WriteButton(ref simChannelValue2, i);
                        }
                        else
                        {
                            WriteChannel(ref simChannelValue2, simChannelValue2.value);
                        }
                    }

                    if (simChannelValue.subFunctions.Length > 0)
                    {
                        // This sets cmap to -1 on the live object, not only in the stored row, so
                        // the sub-function rows carry the actual bindings.
                        simChannelValue.cmap = -1;
                        WriteChannel(ref simChannelValue, currentFunctionName);
                    }
                }
                else
                {
                    WriteChannel(ref simChannelValue, currentFunctionName);
                }
            }
            else
            {
                if (simChannelValue.subFunctions.Length > 0)
                {
                    simChannelValue.cmap = -1;
                    WriteChannel(ref simChannelValue, currentFunctionName);

                    for (var i = 0; i < simChannelValue.subFunctions.Length; i++)
                    {
                        var simChannelValue2 = simChannelValue.subFunctions[i];
                        if (simChannelValue2.isButton)
                        {
                            WriteButton(ref simChannelValue2, i);
                        }
                        else
                        {
                            WriteChannel(ref simChannelValue2, simChannelValue2.value);
                        }
                    }
                }
                else
                {
                    WriteButton(ref simChannelValue, simChannelValue.cmap);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
	}

	/// <summary>
	/// Sets the txmake setting to "Custom" and empties rx_map. It then copies every refdb.rx_map
	/// row of the five types whose emulation is "Custom", which gives the baseline rows that
	/// WriteToDb updates.
	/// </summary>
	void WriteRxMap()
	{
	    try
	    {
		    // write out the new channel mappings
		    var application = ApplicationManager.instance;
		    
		    // mark as custom tx
		    var customTx = "Custom";
		    application.SetSetting("txmake", customTx);

		    // clear rx map
		    var sql1 = "DELETE FROM rx_map";
		    application.ExecuteQuery(sql1);

		    var sql2 =
			    "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
			    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier` " + 
			    " FROM refdb.rx_map WHERE `type` = 'heli' AND `emulation` = '" + customTx + "'";
		    application.ExecuteQuery(sql2);

		    var sql3 =
			    "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
			    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier` " + 
			    " FROM refdb.rx_map WHERE `type` = 'plane' AND `emulation` = '" + customTx + "'";
		    application.ExecuteQuery(sql3);

		    var sql4 =
			    "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
			    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier` " + 
			    " FROM refdb.rx_map WHERE `type` = 'drone' AND `emulation` = '" + customTx + "'";
		    application.ExecuteQuery(sql4);

		    var sql5 =
			    "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
			    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier` " + 
			    " FROM refdb.rx_map WHERE `type` = 'car' AND `emulation` = '" + customTx + "'";
		    application.ExecuteQuery(sql5);

		    var sql6 =
			    "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
			    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier` " + 
			    " FROM refdb.rx_map WHERE `type` = 'misc' AND `emulation` = '" + customTx + "'";
		    application.ExecuteQuery(sql6);
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}

	/// <summary>
	/// Writes the functions with enum values 0 through 9, skipping any whose name is empty. It then
	/// sends the same setAdapterMode event as OnEnable. functionNames must hold at least ten
	/// entries for this loop.
	/// </summary>
	void WriteToDb()
	{
	    try
	    {
		    var application = ApplicationManager.instance;
		    for (var i = 0; i < 10; i++)
		    {
			    var functionIdx = (Transmitter2d.EFunctions)i;
			    var simChannelValue = GetFunction(functionIdx);
			    var currentFunctionName = m_Transmitter.functionNames[(int) functionIdx];
			    if (!string.IsNullOrEmpty(currentFunctionName))
			    {
				    WriteFunction(ref simChannelValue, currentFunctionName);
			    }
		    }

		    var channelEvt = new PluginEvent();
		    channelEvt.arg1 = "setTxData";
		    application.SendPluginEvent("setAdapterMode", channelEvt);
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}


	/// <summary>
	/// For each type in m_TxModes, sets offset to 0 and every multiplier to 1 in the stored map.
	/// This clears earlier calibration in rx_map; the in-memory channel objects are not touched.
	/// </summary>
	public void ResetDBOffset()
	{
	    try
	    {
		    var application = ApplicationManager.instance;
		    foreach (var mode in m_TxModes)
		    {
			    var statement = "UPDATE rx_map SET offset = '0', multiplier = '1', low_multiplier = '1', high_multiplier = '1' WHERE type = '" + EscapeSql(mode) + "'";
			    application.ExecuteQuery(statement);
		    }
        }
	    catch (Exception e)
        {
	        Debug.LogException(e);
        }
	}
}

}
