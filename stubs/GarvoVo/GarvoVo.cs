// Stand-in for the GarvoVo light/shadow helpers (Singleton<T>, LightCenter, ShadowUtil).
using System.Collections.Generic;
using UnityEngine;

namespace GarvoVo
{
	public static class Singleton<T> where T : class, new()
	{
		private static T s_Instance;

		public static T Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new T();
				}
				return s_Instance;
			}
		}
	}

	// Keeps the lights of the scene that the attached-light shader uses.
	public class LightCenter
	{
		private readonly List<Light> m_Lights = new List<Light>();

		public void ClearLights()
		{
			m_Lights.Clear();
		}

		public void FillLights()
		{
			m_Lights.AddRange(Object.FindObjectsOfType<Light>());
		}
	}

	public static class ShadowUtil
	{
		// Hands the planar shadow's ground height, light position and strength to the shadow shader; there is
		// no renderer here, so nothing draws them.
		public static void SetGlobalShadow(float groundHeight, Vector3 lightPosition, float alpha, int layer)
		{
		}
	}
}
