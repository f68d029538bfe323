// Stand-in for Unity's UnityEngine.Camera (engine not in this repository).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3
	}

	// Holds the view set-up and computes its projections; Render draws nothing.
	public sealed class Camera : Behaviour
	{
		public enum StereoscopicEye
		{
			Left,
			Right
		}

		static readonly List<Camera> s_Cameras = new List<Camera>();

		readonly Matrix4x4[] m_StereoView = new Matrix4x4[2];
		float[] m_LayerCullDistances = new float[32];
		Shader m_ReplacementShader;
		string m_ReplacementTag;

		public Camera()
		{
			s_Cameras.Add(this);
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public float[] layerCullDistances
		{
			get { return (float[])m_LayerCullDistances.Clone(); }
			set { m_LayerCullDistances = (float[])value.Clone(); }
		}

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				s_Cameras.RemoveAll(c => c.m_Destroyed);
				foreach (Camera c in s_Cameras)
				{
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		// The camera that is rendering now (set during Render), else null.
		public static Camera current { get; private set; }

		internal Rect pixelRectInternal
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				float xMin = Mathf.Clamp01(r.xMin), yMin = Mathf.Clamp01(r.yMin);
				float xMax = Mathf.Clamp01(r.xMax), yMax = Mathf.Clamp01(r.yMax);
				return new Rect(xMin * w, yMin * h, (xMax - xMin) * w, (yMax - yMin) * h);
			}
		}

		internal float aspectInternal
		{
			get
			{
				Rect p = pixelRectInternal;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// World to view space: the camera looks down -z (OpenGL convention), as in Unity.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 world = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * world.inverse;
			}
		}

		// The view matrix is always computed from the transform, so there is nothing to reset.
		public void ResetWorldToCameraMatrix()
		{
		}

		public Matrix4x4 projectionMatrix
		{
			get { return Matrix4x4.Perspective(fieldOfView, aspectInternal, nearClipPlane, farClipPlane); }
		}

		// Distance between the eyes, in world units.
		public float stereoSeparation { get; set; } = 0.022f;

		public void SetStereoViewMatrix(StereoscopicEye eye, Matrix4x4 matrix)
		{
			m_StereoView[(int)eye] = matrix;
		}

		public void ResetStereoViewMatrices()
		{
			m_StereoView[0] = m_StereoView[1] = Matrix4x4.identity;
		}

		public void SetReplacementShader(Shader shader, string replacementTag)
		{
			m_ReplacementShader = shader;
			m_ReplacementTag = replacementTag;
		}

		// Nothing is drawn; the camera is current while it "renders".
		public void Render()
		{
			Camera previous = current;
			current = this;
			current = previous;
		}

		// Screen space: pixels from the bottom left; z is the distance in world units in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector4 view = worldToCameraMatrix * new Vector4(position.x, position.y, position.z, 1f);
			Vector4 clip = projectionMatrix * view;
			Rect p = pixelRectInternal;
			float w = clip.w != 0f ? clip.w : 1f;
			float x = p.x + (clip.x / w + 1f) * 0.5f * p.width;
			float y = p.y + (clip.y / w + 1f) * 0.5f * p.height;
			return new Vector3(x, y, -view.z);
		}

		// Ray from the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect p = pixelRectInternal;
			float nx = p.width > 0f ? (position.x - p.x) / p.width * 2f - 1f : 0f;
			float ny = p.height > 0f ? (position.y - p.y) / p.height * 2f - 1f : 0f;
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			Vector3 near = Unproject(inv, nx, ny, -1f);
			Vector3 far = Unproject(inv, nx, ny, 1f);
			return new Ray(near, far - near);
		}

		static Vector3 Unproject(Matrix4x4 inv, float x, float y, float z)
		{
			Vector4 v = inv * new Vector4(x, y, z, 1f);
			return new Vector3(v.x / v.w, v.y / v.w, v.z / v.w);
		}
	}
}
