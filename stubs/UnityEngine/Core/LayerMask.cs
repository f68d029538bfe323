// Stand-in for Unity's UnityEngine.LayerMask (engine not in this repository). Unity's built-in layers have names;
// the project's own layers get theirs from the start (FrameLoop.SetLayerName), else -1 as undefined layers do in Unity.

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		[SerializeField]
		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m;
			m.m_Mask = intVal;
			return m;
		}

		internal static void SetName(int layer, string name)
		{
			s_Names[layer] = name;
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_Names.Length; i++)
				if (s_Names[i] == layerName)
					return i;
			return -1;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= s_Names.Length)
				return "";
			return s_Names[layer] ?? "";
		}
	}
}
