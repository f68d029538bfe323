// Stand-in for Unity's UnityEngine lighting and drawing helpers: Light, ReflectionProbe, RenderSettings, LODGroup, LOD,
// DynamicGI, ScreenCapture, Graphics, GL, ComputeShader, ComputeBuffer, CullingGroup (engine not in this repository).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
	}

	public sealed class ReflectionProbe : Behaviour
	{
		static int s_RenderId;

		public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);

		// Nothing to render here; returns the render id Unity hands out.
		public int RenderProbe()
		{
			return ++s_RenderId;
		}
	}

	public sealed class RenderSettings : Object
	{
		public static Material skybox { get; set; }
	}

	// Global illumination is not computed here.
	public sealed class DynamicGI
	{
		public static void UpdateEnvironment()
		{
		}
	}

	// The screen holds no drawn image here: a capture is a black frame of the screen's size.
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename)
		{
			Texture2D frame = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			Color[] black = new Color[frame.width * frame.height];
			for (int i = 0; i < black.Length; i++)
				black[i] = Color.black;
			frame.SetPixels(black);
			try
			{
				System.IO.File.WriteAllBytes(filename, frame.EncodeToPNG());
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message);
			}
		}
	}

	public struct LOD
	{
		public Renderer[] renderers;
	}

	public class LODGroup : Component
	{
		LOD[] m_LODs = new LOD[0];

		public bool enabled { get; set; } = true;

		public LOD[] GetLODs()
		{
			return (LOD[])m_LODs.Clone();
		}
	}

	// Copies pixels between textures kept in memory; shaders cannot run here, so a material blit copies too.
	public sealed class Graphics
	{
		public static GraphicsTier activeTier { get; set; } = GraphicsTier.Tier3;

		// Like Unity, leaves dest as the active render texture.
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (source != null && dest != null)
				Texture.CopyScaled(source, dest);
			RenderTexture.active = dest;
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest);
		}

		// Draws the texture into the rect of the active render texture, through GL's pixel matrix. As in Unity, the
		// rect is in top-left-origin terms: the texture's top row goes to the rect's yMin edge.
		public static void DrawTexture(Rect screenRect, Texture texture)
		{
			RenderTexture rt = RenderTexture.active;
			if (rt == null || texture == null || texture.width == 0 || texture.height == 0)
				return;
			GL.ToTarget(screenRect.xMin, screenRect.yMin, rt, out float x0, out float y0);
			GL.ToTarget(screenRect.xMax, screenRect.yMax, rt, out float x1, out float y1);
			if (x0 == x1 || y0 == y1)
				return;
			int xs = Math.Max(0, (int)Math.Floor(Math.Min(x0, x1))), xe = Math.Min(rt.width, (int)Math.Ceiling(Math.Max(x0, x1)));
			int ys = Math.Max(0, (int)Math.Floor(Math.Min(y0, y1))), ye = Math.Min(rt.height, (int)Math.Ceiling(Math.Max(y0, y1)));
			for (int y = ys; y < ye; y++)
			{
				float v = (y + 0.5f - y1) / (y0 - y1);
				for (int x = xs; x < xe; x++)
				{
					float u = (x + 0.5f - x0) / (x1 - x0);
					if (u < 0f || u > 1f || v < 0f || v > 1f)
						continue;
					rt.m_Pixels[y * rt.width + x] = texture.PixelClamped((int)(u * texture.width), (int)(v * texture.height));
				}
			}
		}
	}

	// Immediate-mode state: the pixel matrix and clearing of the active render texture.
	public sealed class GL
	{
		static readonly Stack<float[]> s_Stack = new Stack<float[]>();
		static float[] s_Pixel;

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			RenderTexture rt = RenderTexture.active;
			if (clearColor && rt != null)
				for (int i = 0; i < rt.m_Pixels.Length; i++)
					rt.m_Pixels[i] = backgroundColor;
		}

		public static void PushMatrix()
		{
			s_Stack.Push(s_Pixel);
		}

		public static void PopMatrix()
		{
			s_Pixel = s_Stack.Count > 0 ? s_Stack.Pop() : null;
		}

		public static void LoadPixelMatrix(float left, float right, float bottom, float top)
		{
			s_Pixel = new float[] { left, right, bottom, top };
		}

		public static void End()
		{
		}

		// Maps a point of the pixel matrix to pixels of the target (bottom-left origin).
		internal static void ToTarget(float x, float y, RenderTexture rt, out float tx, out float ty)
		{
			if (s_Pixel == null)
			{
				tx = x;
				ty = y;
				return;
			}
			tx = (x - s_Pixel[0]) / (s_Pixel[1] - s_Pixel[0]) * rt.width;
			ty = (y - s_Pixel[2]) / (s_Pixel[3] - s_Pixel[2]) * rt.height;
		}
	}

	// No GPU: kernels are named and parameters kept, dispatch runs nothing.
	public sealed class ComputeShader : Object
	{
		readonly List<string> m_Kernels = new List<string>();
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public int FindKernel(string name)
		{
			int i = m_Kernels.IndexOf(name);
			if (i < 0)
			{
				m_Kernels.Add(name);
				i = m_Kernels.Count - 1;
			}
			return i;
		}

		public void SetInt(string name, int val)
		{
			m_Values[name] = val;
		}

		public void SetFloat(string name, float val)
		{
			m_Values[name] = val;
		}

		public void SetVector(string name, Vector4 val)
		{
			m_Values[name] = val;
		}

		public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer)
		{
			m_Values[kernelIndex + ":" + name] = buffer;
		}

		public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
		{
		}
	}

	public sealed class ComputeBuffer : IDisposable
	{
		Array m_Data;

		public ComputeBuffer(int count, int stride)
		{
		}

		public void SetData(Array data)
		{
			m_Data = (Array)data.Clone();
		}

		public void GetData(Array data)
		{
			if (m_Data != null)
				Array.Copy(m_Data, data, Math.Min(m_Data.Length, data.Length));
		}

		public void Release()
		{
			m_Data = null;
		}

		public void Dispose()
		{
			Release();
		}
	}

	public struct BoundingSphere
	{
		public Vector3 position;
		public float radius;
	}

	public struct CullingGroupEvent
	{
		internal int m_Index;
		internal int m_PrevDistance;
		internal int m_ThisDistance;

		public int index { get { return m_Index; } }
		public int currentDistance { get { return m_ThisDistance; } }
	}

	// Sorts spheres into distance bands from a reference point; Tick (once a frame) raises onStateChanged
	// for the spheres whose band changed.
	public class CullingGroup : IDisposable
	{
		public delegate void StateChanged(CullingGroupEvent sphere);

		static readonly List<CullingGroup> s_Groups = new List<CullingGroup>();

		BoundingSphere[] m_Spheres = new BoundingSphere[0];
		int m_Count;
		float[] m_Distances = new float[0];
		int[] m_Bands = new int[0];
		Transform m_ReferenceTransform;

		public CullingGroup()
		{
			s_Groups.Add(this);
		}

		public StateChanged onStateChanged { get; set; }
		public Camera targetCamera { get; set; }

		public void SetBoundingSpheres(BoundingSphere[] array)
		{
			m_Spheres = array;
		}

		public void SetBoundingSphereCount(int count)
		{
			m_Count = count;
		}

		public void SetBoundingDistances(float[] distances)
		{
			m_Distances = (float[])distances.Clone();
		}

		public void SetDistanceReferencePoint(Transform transform)
		{
			m_ReferenceTransform = transform;
		}

		// The band (0 = nearest) that the sphere is in now.
		public int GetDistance(int index)
		{
			Vector3 p = m_ReferenceTransform != null ? m_ReferenceTransform.position : Vector3.zero;
			BoundingSphere s = m_Spheres[index];
			float d = Math.Max(0f, Vector3.Distance(p, s.position) - s.radius);
			int band = 0;
			while (band < m_Distances.Length && d > m_Distances[band])
				band++;
			return band;
		}

		public void Dispose()
		{
			s_Groups.Remove(this);
			onStateChanged = null;
			m_Spheres = new BoundingSphere[0];
			m_Count = 0;
		}

		// Called once a frame: raises onStateChanged for every sphere whose band changed.
		internal static void Tick()
		{
			foreach (CullingGroup g in s_Groups.ToArray())
				g.Update();
		}

		void Update()
		{
			int n = Math.Min(m_Count, m_Spheres.Length);
			if (m_Bands.Length != n)
			{
				m_Bands = new int[n];
				for (int i = 0; i < n; i++)
					m_Bands[i] = -1;
			}
			if (m_ReferenceTransform == null && (object)m_ReferenceTransform != null)
				return;
			for (int i = 0; i < n; i++)
			{
				int band = GetDistance(i);
				if (band == m_Bands[i])
					continue;
				CullingGroupEvent e = new CullingGroupEvent { m_Index = i, m_PrevDistance = Math.Max(0, m_Bands[i]), m_ThisDistance = band };
				m_Bands[i] = band;
				if (onStateChanged != null)
					onStateChanged(e);
			}
		}
	}
}
