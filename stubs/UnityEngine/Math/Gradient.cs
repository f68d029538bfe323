// Stand-in for Unity's UnityEngine.Gradient (engine not in this repository).
using System;

namespace UnityEngine
{
	// Colour keys and alpha keys blended linearly over time in [0, 1]; by default white, opaque.
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set { m_ColorKeys = Sorted(value); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set { m_AlphaKeys = Sorted(value); }
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_ColorKeys[i].time < time)
					i++;
				if (i == 0)
					c = m_ColorKeys[0].color;
				else if (i == n)
					c = m_ColorKeys[n - 1].color;
				else
				{
					GradientColorKey k0 = m_ColorKeys[i - 1], k1 = m_ColorKeys[i];
					c = Color.Lerp(k0.color, k1.color, Mathf.InverseLerp(k0.time, k1.time, time));
				}
			}
			float a = 1f;
			n = m_AlphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_AlphaKeys[i].time < time)
					i++;
				if (i == 0)
					a = m_AlphaKeys[0].alpha;
				else if (i == n)
					a = m_AlphaKeys[n - 1].alpha;
				else
				{
					GradientAlphaKey k0 = m_AlphaKeys[i - 1], k1 = m_AlphaKeys[i];
					a = Mathf.Lerp(k0.alpha, k1.alpha, Mathf.InverseLerp(k0.time, k1.time, time));
				}
			}
			c.a = a;
			return c;
		}

		static GradientColorKey[] Sorted(GradientColorKey[] keys)
		{
			GradientColorKey[] k = (GradientColorKey[])keys.Clone();
			Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
			return k;
		}

		static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
		{
			GradientAlphaKey[] k = (GradientAlphaKey[])keys.Clone();
			Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
			return k;
		}
	}
}
