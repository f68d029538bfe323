/*
 * Keeps the live state of one control channel in two serializable classes whose members and
 * methods match, with channel_object also holding an array of channel_object_sub. Raw input enters
 * through SetChannelValue, which stores a step only when it is larger than 0.05. Update then
 * recomputes derived_channel_value from the throw multipliers and adds the last step to
 * totalDelta. Reset clears the mapping, throw extremes and delta, and timeSinceInput reads the
 * input_time stamp.
 */
using System;
using UnityEngine;

namespace weldetro
{
	namespace json
	{
        /// <summary>
        /// Sub-function record with the same members and logic as channel_object but no
        /// subFunctions of its own, so nesting stops one level down.
        /// </summary>
        [Serializable]
        public class channel_object_sub
        {
			/// <summary>
			/// Heli through Misc take the values 0 to 4, and Count is 5, the number of real
			/// entries.
			/// </summary>
			public enum ModelType
			{
				Heli,
				Plane,
				Drone,
				Car,
				Misc,
				Count
			}

			public int id;
			public int currentFunction;
            public int channel_number;
			public int cmap;
			public int realValue;
			public int progressValue;
			public int displayValue;
			public int output;

			public float totalDelta;
			public float db_offset;
			public float newOffset;
			public float db_multiplier;
			public float max_throw_multiplier;
			public float min_throw_multiplier;
			public float prev_channel_value;
			public float channel_value;
			public float derived_channel_value;
			public float input_time;

			public bool reverse = false;
			public int buttonValues;
			public int prevButtonValues;
			public int changedButtons;
			public bool isButton;
			public bool hasChangedSinceInit;

			/// <summary>
			/// max_throw starts at float.MinValue, the most negative float, and min_throw starts at
			/// float.MaxValue, so any real reading lies above the first and below the second. Reset
			/// restores the same pair.
			/// </summary>
			public float max_throw = float.MinValue;
			public float min_throw = float.MaxValue;
			public string value = string.Empty;
			public string txMake = string.Empty;
			public string stickDirectionLabel = string.Empty;

			public string color = string.Empty;
			public string emulation = string.Empty;
			/// <summary>
			/// Each call adds prev_channel_value minus channel_value to totalDelta, so a rise from
			/// 0.2 to 0.5 subtracts 0.3. Both values change only in SetChannelValue, so every call
			/// before the next accepted input adds that same step again. Exceptions are logged
			/// through Debug.LogException instead of reaching the caller.
			/// </summary>
			public void Update()
			{
				try
				{
					derived_channel_value = GetDerivedValue();

					totalDelta += GetDelta();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}

			public float GetDelta()
			{
				return (prev_channel_value - channel_value);
			}

			/// <summary>
			/// In both reverse branches, decMult comes from min_throw_multiplier and incMult from
			/// max_throw_multiplier. When the two differ, each becomes 0.8 over its multiplier
			/// (negated for decMult), or 1 when the multiplier is 0. For example, -0.4 and 0.8 give
			/// factors 2 and 1, so -0.3 maps to -0.6 and 0.5 stays 0.5, and reverse then negates
			/// the result. When they are equal, including both 0, channel_value comes back unscaled
			/// and uninverted.
			/// </summary>
			public float GetDerivedValue()
			{
				float chVal = channel_value;

				float decMult = 0.0f;
				float incMult = 0.0f;

				if (reverse == false)
				{
					decMult = min_throw_multiplier;
					incMult = max_throw_multiplier;
				}
				else
				{
					decMult = min_throw_multiplier;
					incMult = max_throw_multiplier;
				}


				if (!object.Equals(decMult, incMult) == true)
				{
					if (decMult != 0.0f)
						decMult = -0.8f / decMult;
					else
						decMult = 1.0f;

					if (incMult != 0.0f)
						incMult = 0.8f / incMult;
					else
						incMult = 1.0f;

					// apply multiplier
					if (chVal < 0.0f)
						chVal *= decMult;
					else
						chVal *= incMult;

					// invert if need be
					if (reverse == true)
					{
						chVal = -chVal;
					}

					return chVal;

				}

				return channel_value;
			}

			/// <summary>
			/// cmap becomes -1, and the throw extremes and accumulated delta are cleared. Channel
			/// values, multipliers, reverse and input_time are left as they are.
			/// </summary>
			public void Reset()
			{
				cmap = -1;
				max_throw = float.MinValue;
				min_throw = float.MaxValue;
				totalDelta = 0.0f;
			}

			/// <summary>
			/// The dead band is measured from the stored value. With channel_value at 0.50, an
			/// input of 0.53 is ignored, while 0.56 is stored, 0.50 moves into prev_channel_value
			/// and input_time is stamped. A slow drift is therefore taken once it gets more than
			/// 0.05 from the last stored value.
			/// </summary>
			public void SetChannelValue(float chVal)
			{
				float sgn = chVal - channel_value;
				if (Mathf.Abs(sgn) > 0.05f)
				{
					prev_channel_value = channel_value;
					channel_value = chVal;
					hasChangedSinceInit = true;
					input_time = Time.time;
				}
			}

			/// <summary>
			/// Seconds of Time.time since the last accepted change or the last ResetInputTime call.
			/// </summary>
			public float timeSinceInput
			{
				get { return Time.time - input_time; }
			}

			/// <summary>
			/// Restarts the timer and sets hasChangedSinceInit without changing any channel value.
			/// </summary>
			public void ResetInputTime()
			{
				hasChangedSinceInit = true;
				input_time = Time.time;
			}
        }
		
        /// <summary>
        /// The methods below repeat those of channel_object_sub line for line, so a change to the
        /// logic of one class has to be made in the other as well.
        /// </summary>
        [Serializable]
        public class channel_object
        {
			public enum ModelType
			{
				Heli,
				Plane,
				Drone,
				Car,
				Misc,
				Count
			}

			public int id;
			public int currentFunction;
            public int channel_number;
			public int cmap;
			public int realValue;
			public int progressValue;
			public int displayValue;
			public int output;

			public float totalDelta;
			public float db_offset;
			public float newOffset;
			public float db_multiplier;
			public float max_throw_multiplier;
			public float min_throw_multiplier;
			public float prev_channel_value;
			public float channel_value;
			public float derived_channel_value;
			public float input_time;

			public bool reverse = false;
			public int buttonValues;
			public int prevButtonValues;
			public int changedButtons;
			public bool isButton;
			public bool hasChangedSinceInit;

			public float max_throw = float.MinValue;
			public float min_throw = float.MaxValue;
			public string value = string.Empty;
			public string txMake = string.Empty;
			public string stickDirectionLabel = string.Empty;

			public string color = string.Empty;
			public string emulation = string.Empty;

			/// <summary>
			/// Starts as an empty array rather than null, so it can be iterated before any
			/// sub-functions are assigned.
			/// </summary>
			public channel_object_sub[] subFunctions = new channel_object_sub[0];
			
			public void Update()
			{
				try
				{
					derived_channel_value = GetDerivedValue();

					totalDelta += GetDelta();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}

			public float GetDelta()
			{
				return (prev_channel_value - channel_value);
			}

			public float GetDerivedValue()
			{
				float chVal = channel_value;

				float decMult = 0.0f;
				float incMult = 0.0f;

				if (reverse == false)
				{
					decMult = min_throw_multiplier;
					incMult = max_throw_multiplier;
				}
				else
				{
					decMult = min_throw_multiplier;
					incMult = max_throw_multiplier;
				}


				if (!object.Equals(decMult, incMult) == true)
				{
					if (decMult != 0.0f)
						decMult = -0.8f / decMult;
					else
						decMult = 1.0f;

					if (incMult != 0.0f)
						incMult = 0.8f / incMult;
					else
						incMult = 1.0f;

					// apply multiplier
					if (chVal < 0.0f)
						chVal *= decMult;
					else
						chVal *= incMult;

					// invert if need be
					if (reverse == true)
					{
						chVal = -chVal;
					}

					return chVal;

				}

				return channel_value;
			}

			public void Reset()
			{
				cmap = -1;
				max_throw = float.MinValue;
				min_throw = float.MaxValue;
				totalDelta = 0.0f;
			}

			public void SetChannelValue(float chVal)
			{
				float sgn = chVal - channel_value;
				if (Mathf.Abs(sgn) > 0.05f)
				{
					prev_channel_value = channel_value;
					channel_value = chVal;
					hasChangedSinceInit = true;
					input_time = Time.time;
				}
			}

			public float timeSinceInput
			{
				get { return Time.time - input_time; }
			}

			public void ResetInputTime()
			{
				hasChangedSinceInit = true;
				input_time = Time.time;
			}
		}
	} // end of namespace json
} // end of namespace weldetro
