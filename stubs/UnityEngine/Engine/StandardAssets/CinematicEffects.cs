// Stand-in for Unity's Cinematic Image Effects UnityStandardAssets.CinematicEffects (package not in this repository):
// the anti-aliasing component and its two methods hold their settings.
using System;
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
	public interface IAntiAliasing
	{
	}

	public class SMAA : IAntiAliasing
	{
		public enum QualityPreset
		{
			Low = 0,
			Medium = 1,
			High = 2,
			Ultra = 3,
			Custom = 4
		}

		[Serializable]
		public struct GlobalSettings
		{
			public QualityPreset quality;
		}

		public GlobalSettings settings = new GlobalSettings { quality = QualityPreset.High };
	}

	public class FXAA : IAntiAliasing
	{
		// A named set of FXAA parameters.
		[Serializable]
		public struct Preset
		{
			internal string m_Name;

			public static Preset extremePerformancePreset { get { return new Preset { m_Name = "extremePerformance" }; } }
			public static Preset performancePreset { get { return new Preset { m_Name = "performance" }; } }
			public static Preset defaultPreset { get { return new Preset { m_Name = "default" }; } }
			public static Preset qualityPreset { get { return new Preset { m_Name = "quality" }; } }
		}

		public Preset preset = Preset.defaultPreset;
	}

	// Holds the chosen method (SMAA by default).
	public class AntiAliasing : MonoBehaviour
	{
		readonly SMAA m_SMAA = new SMAA();
		readonly FXAA m_FXAA = new FXAA();

		[SerializeField]
		int m_Method;

		public IAntiAliasing current
		{
			get { return m_Method == 0 ? (IAntiAliasing)m_SMAA : m_FXAA; }
		}
	}
}
