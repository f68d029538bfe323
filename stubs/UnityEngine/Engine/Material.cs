// Stand-in for Unity's UnityEngine.Material, Shader and MaterialPropertyBlock (engine not in this repository).
using System.Collections.Generic;

namespace UnityEngine
{
	// A shader is known by name only: there is no shader compiler here.
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();
		internal static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();
		internal static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();
		internal static readonly Dictionary<string, Texture> s_GlobalTextures = new Dictionary<string, Texture>();

		public int maximumLOD { get; set; } = -1;
		// Any shader found by name runs here.
		public bool isSupported { get { return true; } }
		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		// The shader of that name (one object per name).
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			Shader s;
			// Any name gets a Shader, even a name that no shader has; Unity's Shader.Find returns
			// null for a shader it cannot find.
			if (!s_Shaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				s_Shaders[name] = s;
			}
			return s;
		}

		public static void EnableKeyword(string keyword)
		{
			s_GlobalKeywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			s_GlobalKeywords.Remove(keyword);
		}

		public static void SetGlobalFloat(string name, float value)
		{
			s_GlobalFloats[name] = value;
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
			s_GlobalVectors[name] = value;
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			s_GlobalTextures[name] = value;
		}
	}

	// Material properties are kept by name; a property "exists" once it has been set.
	public class Material : Object
	{
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		HashSet<string> m_Keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyProperties(source);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get
			{
				Vector2 v;
				return m_Scales.TryGetValue("_MainTex", out v) ? v : Vector2.one;
			}
			set { m_Scales["_MainTex"] = value; }
		}

		// -1 means "the shader's queue" (Geometry, 2000, for a shader known by name only).
		public int renderQueue
		{
			get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; }
			set { m_RenderQueue = value; }
		}

		public bool HasProperty(string name)
		{
			return m_Floats.ContainsKey(name) || m_Colors.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		public float GetFloat(string name)
		{
			float v;
			return m_Floats.TryGetValue(name, out v) ? v : 0f;
		}

		public void SetInt(string name, int value)
		{
			m_Floats[name] = value;
		}

		public void SetColor(string name, Color value)
		{
			m_Colors[name] = value;
			m_Vectors[name] = new Vector4(value.r, value.g, value.b, value.a);
		}

		internal Color GetColor(string name)
		{
			Color c;
			return m_Colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public void SetVector(string name, Vector4 value)
		{
			m_Vectors[name] = value;
			m_Colors[name] = new Color(value.x, value.y, value.z, value.w);
		}

		internal Vector4 GetVector(string name)
		{
			Vector4 v;
			return m_Vectors.TryGetValue(name, out v) ? v : new Vector4(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string name, Texture value)
		{
			m_Textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Texture t;
			return m_Textures.TryGetValue(name, out t) ? t : null;
		}

		public void EnableKeyword(string keyword)
		{
			m_Keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			m_Keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return m_Keywords.Contains(keyword);
		}

		internal void CopyProperties(Material mat)
		{
			m_Floats = new Dictionary<string, float>(mat.m_Floats);
			m_Colors = new Dictionary<string, Color>(mat.m_Colors);
			m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
			m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
			m_Scales = new Dictionary<string, Vector2>(mat.m_Scales);
			m_Keywords = new HashSet<string>(mat.m_Keywords);
			m_RenderQueue = mat.m_RenderQueue;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		internal readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		public void SetVector(string name, Vector4 value)
		{
			m_Vectors[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			m_Textures[name] = value;
		}
	}
}
