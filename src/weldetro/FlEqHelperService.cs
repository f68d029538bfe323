/*
 * Holds a helicopter model's flybarless gyro settings: a value set per response mode in
 * _VBarModes, plus single settings converted between the simulator's scale and the dialog's scale.
 * Dialog edits go through SetDialogFlEqValue, which records the dialog value; through updateSim it
 * converts the value back and sends an updateFlybarless plugin event. Mode values arrive as a
 * comma-separated string whose positions follow fourteen names, FlEqVBarStickSensitivity to
 * FlEqRL40MainGain, in the same order as EVBarModes. ApplyVBarModeValues scales such values and
 * writes them into the attribs table for a model through DatabaseManager.
 */
using UnityEngine;
using System;
using weldetro;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace weldetro
{
/*
 * I am creating this to mock out the FlEqHelperService class in the simulator code.
 */

public class FlEqHelperService : MonoBehaviour
{
	
	/// <summary>
	/// The numbers are the mode keys used as text in _VBarModes ("1" to "4") and the index into
	/// VBarModeTitles. Mode 0 holds no values.
	/// </summary>
	public enum ResponseModes
	{
		Unused = 0,
		Sport = 1,
		Expert = 2,
		Pro = 3,
        Extreme = 4,
	}
	
	/// <summary>
	/// Same order as the comma-separated positions read by SetVBarModeValues and
	/// ApplyVBarModeValues.
	/// </summary>
	public enum EVBarModes
	{
		FlEqVBarStickSensitivity,
        FlEqVBarAilGain,
        FlEqVBarEleGain,
        FlEqVBarDecayTime,
        FlybarCtrlCollectiveLow,
        FlybarCtrlCollectiveHigh,
        FlEqVBarStickExponential,
        FlEqVBarStabGain,
        FlEqVBarDirectMix,
        FlEqVBarAilStickFilter,
        FlEqVBarEleStickFilter,
        FlEqVBarStickDeadband,
        FlEqGyroServoOffset,
        FlEqRL40MainGain
	}

    [System.Serializable]
	public class VBarMode
	{
        [SerializeField]
        Dictionary<string, string> m_Values = new Dictionary<string, string>();
	}

    [System.Serializable]
	public class VBarModes
    {
        [SerializeField]
		Dictionary<string, VBarMode> m_Modes = new Dictionary<string, VBarMode>();
    }

    [SerializeField]
    List<string> m_ResponseModes = new List<string>()
    {
        "unused",
        "sport",
        "expert",
        "pro",
        "custom"
    };

    public List<string> _responseModes = new List<string>()
    {
        "unused",
        "sport",
        "expert",
        "pro",
        "custom"
    };

	private List<string> propertyNames = new List<string>()
    {
        "FlEqVBarStickSensitivity",
        "FlEqVBarAilGain",
        "FlEqVBarEleGain",
        "FlEqVBarDecayTime",
        "FlybarCtrlCollectiveLow",
        "FlybarCtrlCollectiveHigh",
        "FlEqVBarStickExponential",
        "FlEqVBarStabGain",
        "FlEqVBarDirectMix",
        "FlEqVBarAilStickFilter",
        "FlEqVBarEleStickFilter",
        "FlEqVBarStickDeadband",
        "FlEqGyroServoOffset",
        "FlEqRL40MainGain"
    };

    public List<string> _AllowedVBarModeValues = new List<string>()
    {
        "FlEqVBarStickSensitivity",
        "FlEqVBarAilGain",
        "FlEqVBarEleGain",
        "FlEqVBarDecayTime",
        "FlybarCtrlCollectiveLow",
        "FlybarCtrlCollectiveHigh",
        "FlEqVBarStickExponential",
        "FlEqVBarStabGain",
        "FlEqVBarDirectMix",
        "FlEqVBarAilStickFilter",
        "FlEqVBarEleStickFilter",
        "FlEqVBarStickDeadband",
        "FlEqGyroServoOffset",
        "FlEqRL40MainGain"
    };

    [SerializeField]
    List<string> m_AllowedVBarModeValues = new List<string>()
    {
        "FlEqVBarStickSensitivity",
        "FlEqVBarAilGain",
        "FlEqVBarEleGain",
        "FlEqVBarDecayTime",
        "FlybarCtrlCollectiveLow",
        "FlybarCtrlCollectiveHigh",
        "FlEqVBarStickExponential",
        "FlEqVBarStabGain",
        "FlEqVBarDirectMix",
        "FlEqVBarAilStickFilter",
        "FlEqVBarEleStickFilter",
        "FlEqVBarStickDeadband",
        "FlEqGyroServoOffset",
        "FlEqRL40MainGain"
    };

    /// <summary>
    /// Read only by SetVBarModeValues to resolve the mode "undefined". It is separate from
    /// m_CurrentResponseMode behind currentResponseMode.
    /// </summary>
    int _currentResponseMode = 0;

    [SerializeField]
    ResponseModes m_CurrentResponseMode;

    public ResponseModes currentResponseMode {
        get
        {
            return m_CurrentResponseMode;
        }
        set
        {
            m_CurrentResponseMode = value;
        }
    }

    /// <summary>
    /// Settings that convertDialogToFlEq passes through unchanged; m_IgnoreList serves
    /// convertFlEqToDialog. Both start with the same names but are separate lists, so changing one
    /// leaves the other direction as it was.
    /// </summary>
    [Sirenix.OdinInspector.ShowInInspector]
    List<string> _ignoreList = new List<string>
    {
        "FlEqGyroStickSensitivity",
        "FlEqGyroStickExponential",
        "FlEqGyroStickDeadBand",
        "FlEqVBarStabilize",
        "VBarCCPMLeftElevatorGain",
        "VBarCCPMLeftAileronGain",
        "VBarCCPMRightAileronGain",
        "VBarCCPMRightElevatorGain",
        "VBarCCPMCentreElevatorGain",
        "VBarCCPMLeftServoTrim",
        "VBarCCPMRightServoTrim",
        "VBarCCPMCentreServoTrim",
        "FlEqGyroConventionalGain",
        "FlEqGyroHLGain",
        "FlEqGyroThrowLimit1",
        "FlEqGyroThrowLimit2",
        "FlEqGyroLeftStopGain",
        "FlEqGyroRightStopGain",
        "FlEqGyroAccTermLimit",
        "FlEqGyroYawErrorLimit",
        "FlEqGyroHLRange",
        "VBarCCPMLeftAileron",
        "VBarCCPMLeftElevator",
        "VBarCCPMLeftPitch",
        "VBarCCPMRightAileron",
        "VBarCCPMRightElevator",
        "VBarCCPMRightPitch",
        "VBarCCPMMidElevator",
        "VBarCCPMMidPitch",
        "FlEqGyroAccTimeConst",
        "FlEqGyroDirectCoupling",
        "FlEqGyroHLKillTime",
        "FlEqGyroAccGain",
        "FlEqGyroHLDecay",
        "FlEqAutoHang",
        "eleMixing",
        "rudMixing",
        "ailMixing",
        "FlEqPlaneGyroElevatorHeadingGain",
        "FlEqPlaneGyroElevatorRateGain",
        "FlEqPlaneGyroRudderHeadingGain",
        "FlEqPlaneGyroRudderRateGain",
        "FlEqPlaneGyroAileronHeadingGain",
        "FlEqPlaneGyroAileronRateGain",
        "FlEqPlaneGyroEngagementAttitude",
        "FlEqPlaneGyroDeadBand"
    };

    [Sirenix.OdinInspector.ShowInInspector]
    List<string> m_IgnoreList = new List<string>
    {
        "FlEqGyroStickSensitivity",
        "FlEqGyroStickExponential",
        "FlEqGyroStickDeadBand",
        "FlEqVBarStabilize",
        "VBarCCPMLeftElevatorGain",
        "VBarCCPMLeftAileronGain",
        "VBarCCPMRightAileronGain",
        "VBarCCPMRightElevatorGain",
        "VBarCCPMCentreElevatorGain",
        "VBarCCPMLeftServoTrim",
        "VBarCCPMRightServoTrim",
        "VBarCCPMCentreServoTrim",
        "FlEqGyroConventionalGain",
        "FlEqGyroHLGain",
        "FlEqGyroThrowLimit1",
        "FlEqGyroThrowLimit2",
        "FlEqGyroLeftStopGain",
        "FlEqGyroRightStopGain",
        "FlEqGyroAccTermLimit",
        "FlEqGyroYawErrorLimit",
        "FlEqGyroHLRange",
        "VBarCCPMLeftAileron",
        "VBarCCPMLeftElevator",
        "VBarCCPMLeftPitch",
        "VBarCCPMRightAileron",
        "VBarCCPMRightElevator",
        "VBarCCPMRightPitch",
        "VBarCCPMMidElevator",
        "VBarCCPMMidPitch",
        "FlEqGyroAccTimeConst",
        "FlEqGyroDirectCoupling",
        "FlEqGyroHLKillTime",
        "FlEqGyroAccGain",
        "FlEqGyroHLDecay",
        "FlEqAutoHang",
        "eleMixing",
        "rudMixing",
        "ailMixing",
        "FlEqPlaneGyroElevatorHeadingGain",
        "FlEqPlaneGyroElevatorRateGain",
        "FlEqPlaneGyroRudderHeadingGain",
        "FlEqPlaneGyroRudderRateGain",
        "FlEqPlaneGyroAileronHeadingGain",
        "FlEqPlaneGyroAileronRateGain",
        "FlEqPlaneGyroEngagementAttitude",
        "FlEqPlaneGyroDeadBand"
    };

    /// <summary>
    /// Keyed by mode number as text. Each inner map goes from setting name to the value in
    /// simulator scale, as SetVBarModeValues parsed it.
    /// </summary>
    public Dictionary<string, Dictionary<string, float>> _VBarModes = new Dictionary<string, Dictionary<string, float>>();

    /// <summary>
    /// Original values already converted to dialog scale by setOriginalSimFlEqValue, stored as
    /// current-culture text.
    /// </summary>
    [SerializeField]
    Dictionary<string, string> m_OriginalFlEqs = new Dictionary<string, string>();

    /// <summary>
    /// Dialog-scale values as last set by SetDialogFlEqValue, stored as current-culture text.
    /// </summary>
    [SerializeField]
	Dictionary<string, string> m_FlEqs = new Dictionary<string, string>();


	/// <summary>
	/// Parses with the current culture; a null or empty string gives false.
	/// </summary>
	public bool isNumber( string val )
	{

		double AsNumber = 0;
		return double.TryParse(val, out AsNumber);

	}

	/// <summary>
	/// Checks the public _AllowedVBarModeValues list, not m_AllowedVBarModeValues.
	/// </summary>
	public bool isVBarModeValue(string name)
	{
		var index = _AllowedVBarModeValues.IndexOf(name);
		var isVBarModeValue = false;
		if( index >= 0 )
		{
			isVBarModeValue = true;
		}
		return isVBarModeValue;
	}

	public void setVBarModeValues( string valueString, string mode )
	{
	}

	public string getCurrentVBarModeValues(string mode)
	{
	    return string.Empty;

    }
	
	public string getCurrentVBarModeValues()
	{
		// The current response mode's values, comma-separated in modeNames order as SetVBarModeValues stored them;
		// mode 0 (unused) has none, as SetVBarModeValues stores nothing for it.
		if (currentResponseMode == ResponseModes.Unused)
			return string.Empty;
		// Throws KeyNotFoundException to the caller when SetVBarModeValues has not yet stored the
		// current mode.
		return string.Join(",", _VBarModes[((int)currentResponseMode).ToString()].Values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
	}

	public string getCurrentVBarModeValue(string name, string mode)
	{
	    return string.Empty;
    }

	public string getCurrentVBarModeName()
	{
		// Indexed by the enum's number, so Unused gives the empty title and Extreme (4) gives
		// VBarCustomMode.
		return VBarModeTitles[(int)currentResponseMode];
	}

	/// <summary>
	/// The attribs row of each response mode's values, at the mode's number: Sport = 1 ... Custom = 4, as
	/// QuickFlybarless keys them (Unused has none).
	/// </summary>
	public static readonly string[] VBarModeTitles = { string.Empty, "VBarSportMode", "VBarExpertMode", "VBarProMode", "VBarCustomMode" };

	/// <summary>
	/// Mode "0" is ignored. Any other mode must already exist in _VBarModes, or the indexer throws
	/// KeyNotFoundException. The value is parsed with the current culture, unlike in
	/// SetVBarModeValues.
	/// </summary>
	public void setVBarModeValue(string name, string value, string mode)
	{
		if (mode == "0")
			return;
		_VBarModes[mode][name] = float.Parse(value);
	}

	public void setVBarModeValue(string valueString, string mode)
	{
	}

	public void getFlEqValue(string name)
	{
	}

	public List<string> getFlEqValues()
	{
        return new List<string>();
	}

	/// <summary>
	/// Maps a simulator value to the dialog's scale, and convertDialogToFlEq inverts it. Examples:
	/// FlEqVBarDecayTime 5 gives (50 - 101) * -1 = 51, FlEqGyroServoOffset 0.2 gives 10,
	/// FlEqVBarStickSensitivity 1 gives 0.861, and any other setting at 0.35 gives 35. Names on
	/// m_IgnoreList return as given.
	/// </summary>
	public float convertFlEqToDialog(string id, float value) 
	{

		if( m_IgnoreList.IndexOf(id) > -1 )
		{
			return value;
		}
		if (id == "FlEqVBarDecayTime") {
			value = (((value*10f) - 101f) * -1f);
		} 
		else if (id == "FlEqGyroServoOffset") {
			value = (value*50f);
		} 
		else if (id == "FlEqVBarStickSensitivity") {
			value = (value*0.861f);
		} 
		else {
			value = (value*100f);
		}
		return value;
	}
	
	/// <summary>
	/// Inverse of convertFlEqToDialog. Dialog 51 for FlEqVBarDecayTime gives (101 - 51) / 10 = 5.
	/// 1.1614401 is about 1 / 0.861, so 0.861 comes back as about 1.
	/// </summary>
	public float convertDialogToFlEq(string id, float value) 
	{
		if( _ignoreList.IndexOf(id) > -1 )
		{
			return value;
		}
		if (id == "FlEqVBarDecayTime") {
			value = (101f-value)/10f;
		} 
		else if (id == "FlEqGyroServoOffset") {
			value = (value/50f);
		} 
		else if (id == "FlEqVBarStickSensitivity") {
			value = value * 1.1614401f;
		} 
		else {
			value = (value/100f);
		}
		return value;
	}

	/// <summary>
	/// Converts from simulator to dialog scale before storing, so the stored original is in the
	/// same scale as m_FlEqs.
	/// </summary>
	public void setOriginalSimFlEqValue(string name, float value)
	{
		value = convertFlEqToDialog(name, value);
		m_OriginalFlEqs[name] = value.ToString();
	}


	public void applyNewSettings()
	{
		// As the flybarless panel's apply: once the attribs are written, the core takes them up.
		ApplicationManager.instance.SendPluginEvent("applyFlybarless", new PluginEvent());
	}


	/// <summary>
	/// Takes the value in dialog scale and stores it as is; only the copy sent to the simulator is
	/// converted. Pass false for sendUpdateSim to record the value without sending it.
	/// </summary>
	public void SetDialogFlEqValue(string name, float value, bool sendUpdateSim = true)
	{
		m_FlEqs[name] = value.ToString();

		if (sendUpdateSim) {
			updateSim(name, value);
		}
	}

	/// <summary>
	/// Example: FlEqGyroServoOffset 10 from the dialog is sent with arg1 "FlEqGyroServoOffset" and
	/// arg2 "0.2". arg2 is formatted with the current culture.
	/// </summary>
	public void updateSim(string id, float value)
	{
		value = convertDialogToFlEq (id, value);

		var app = ApplicationManager.instance;

        var pe = new PluginEvent();

        pe.arg1 = id;
        pe.arg2 = value.ToString();

        app.SendPluginEvent("updateFlybarless", pe);
    }

	/// <summary>
	/// The name argument is not used; only the flag decides the text.
	/// </summary>
	public string BooleanToDatabase( string name, bool val )
	{
		return (val) ? "true" : "false";
	}

	/// <summary>
	/// Exact, case-sensitive match on "true", "yes" or "1". Anything else, including null, gives
	/// false.
	/// </summary>
	public bool BooleanFromDatabase( string name, string val )
	{
		return (val == "true" || val == "yes" || val == "1");
	}

    /// <summary>
    /// Each position is parsed, multiplied by its entry in valuesMultipliers and written as one
    /// UPDATE for that setting. Parsing and formatting use the current culture. Example: "40,50"
    /// writes 40 for FlEqVBarStickSensitivity and 0.5 for FlEqVBarAilGain.
    /// </summary>
    public void ApplyVBarModeValues(string valueString, int modelId)
    {
        try
        {                        
            var values = valueString.Split(new char[] { ',' });
            
            var modeNames = new List<string>();

            modeNames.Add("FlEqVBarStickSensitivity");
            modeNames.Add("FlEqVBarAilGain");
            modeNames.Add("FlEqVBarEleGain");
            modeNames.Add("FlEqVBarDecayTime");
            modeNames.Add("FlybarCtrlCollectiveLow");
            modeNames.Add("FlybarCtrlCollectiveHigh");
            modeNames.Add("FlEqVBarStickExponential");
            modeNames.Add("FlEqVBarStabGain");
            modeNames.Add("FlEqVBarDirectMix");
            modeNames.Add("FlEqVBarAilStickFilter");
            modeNames.Add("FlEqVBarEleStickFilter");
            modeNames.Add("FlEqVBarStickDeadband");
            modeNames.Add("FlEqGyroServoOffset");
            modeNames.Add("FlEqRL40MainGain");

            var valuesMultipliers = new List<float>();

            valuesMultipliers.Add(1.0f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.1f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);

            var databaseManager = DatabaseManager.instance;

            // The loop stops at the shortest of the three lists. valuesMultipliers here has
            // thirteen entries, so at most thirteen settings are written by this overload.
            for (var i = 0; i < modeNames.Count && i < values.Length && i < valuesMultipliers.Count; i++)
            {
                var modeName = modeNames[i];
                // An unparsable entry throws, and the catch logs it. Settings after it stay
                // unwritten, while rows already updated keep their new values.
                var value = (float.Parse(values[i]) * valuesMultipliers[i]);

                var query = "UPDATE attribs SET value='" + value + "' where title='" + modeName + "' and model_id = '" + modelId + "'";
                               
                databaseManager.ExecuteQuery(query);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Same as the string overload, but takes numbers directly and formats them with the invariant
    /// culture. Here the fourteen names bound the loop.
    /// </summary>
    public void ApplyVBarModeValues(List<float> fValues, int modelId)
    {
        try
        {
            var modeNames = new List<string>();

            modeNames.Add("FlEqVBarStickSensitivity");
            modeNames.Add("FlEqVBarAilGain");
            modeNames.Add("FlEqVBarEleGain");
            modeNames.Add("FlEqVBarDecayTime");
            modeNames.Add("FlybarCtrlCollectiveLow");
            modeNames.Add("FlybarCtrlCollectiveHigh");
            modeNames.Add("FlEqVBarStickExponential");
            modeNames.Add("FlEqVBarStabGain");
            modeNames.Add("FlEqVBarDirectMix");
            modeNames.Add("FlEqVBarAilStickFilter");
            modeNames.Add("FlEqVBarEleStickFilter");
            modeNames.Add("FlEqVBarStickDeadband");
            modeNames.Add("FlEqGyroServoOffset");
            modeNames.Add("FlEqRL40MainGain");

            var valuesMultipliers = new List<float>();

            valuesMultipliers.Add(1.0f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.1f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);
            valuesMultipliers.Add(0.01f);

            var databaseManager = DatabaseManager.instance;

            for (var i = 0; i < modeNames.Count && i < fValues.Count && i < valuesMultipliers.Count; i++)
            {
                var modeName = modeNames[i];
                var value = (fValues[i] * valuesMultipliers[i]);

                var query = "UPDATE attribs SET value='" + value.ToString(CultureInfo.InvariantCulture) + "' where title='" + modeName + "' and model_id = '" + modelId + "'";

                databaseManager.ExecuteQuery(query);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Replaces the mode's whole value set, parsing each position with the invariant culture and
    /// storing it in name order. Positions beyond fourteen are ignored, and a shorter string leaves
    /// the later names absent.
    /// </summary>
    public void SetVBarModeValues(string valueString, string mode)
    {
        try
        {
            var values = valueString.Split(new char[] { ',' });

            // "undefined" falls back to _currentResponseMode as text, which starts at 0 and so
            // reaches the return below.
            if (mode == "undefined")
            {
                mode = _currentResponseMode.ToString();
            }
            if (mode == "0")
            {
                return;
            }
            var modeNames = new List<string>();

            modeNames.Add("FlEqVBarStickSensitivity");
            modeNames.Add("FlEqVBarAilGain");
            modeNames.Add("FlEqVBarEleGain");
            modeNames.Add("FlEqVBarDecayTime");
            modeNames.Add("FlybarCtrlCollectiveLow");
            modeNames.Add("FlybarCtrlCollectiveHigh");
            modeNames.Add("FlEqVBarStickExponential");
            modeNames.Add("FlEqVBarStabGain");
            modeNames.Add("FlEqVBarDirectMix");
            modeNames.Add("FlEqVBarAilStickFilter");
            modeNames.Add("FlEqVBarEleStickFilter");
            modeNames.Add("FlEqVBarStickDeadband");
            modeNames.Add("FlEqGyroServoOffset");
            modeNames.Add("FlEqRL40MainGain");

            // The new map is installed before parsing, so a bad entry leaves the mode holding only
            // the names parsed before it.
            _VBarModes[mode] = new Dictionary<string, float>();
            for (var i = 0; i < modeNames.Count && i < values.Length; i++)
            {
                var property = modeNames[i];
                var value = float.Parse(values[i], CultureInfo.InvariantCulture);
                _VBarModes[mode].Add(property, value);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}
}
