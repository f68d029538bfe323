// Stand-in for Unity's UnityEngine.Transform (engine not in this repository).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		protected internal Transform()
		{
		}

		internal void CopyFrom(Transform old)
		{
			m_LocalPosition = old.m_LocalPosition;
			m_LocalRotation = old.m_LocalRotation;
			m_LocalScale = old.m_LocalScale;
			m_Parent = old.m_Parent;
			if (m_Parent != null)
				m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
			m_Children = old.m_Children;
			old.m_Children = new List<Transform>();
			foreach (Transform c in m_Children)
				c.m_Parent = this;
		}

		internal void CopyLocal(Transform from)
		{
			m_LocalPosition = from.m_LocalPosition;
			m_LocalRotation = from.m_LocalRotation;
			m_LocalScale = from.m_LocalScale;
		}

		// hierarchy

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent)
				return;
			bool wasActive = m_GameObject.activeInHierarchy;
			Link(parent, worldPositionStays);
			bool isActive = m_GameObject.activeInHierarchy;
			if (wasActive != isActive)
				EngineState.HierarchyActiveChanged(m_GameObject, isActive);
		}

		// Re-parents without sending activation messages.
		internal void Link(Transform parent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			m_GameObject.m_Scene = root.m_GameObject.m_Scene;
			if (m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if (parent != null)
				parent.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null)
					t = t.m_Parent;
				return t;
			}
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children)
					if (c.name == part)
					{
						next = c;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator()
		{
			// Walks a copy of the child list, so re-parenting inside a foreach still visits every
			// original child; Unity walks the live list by index and can skip some.
			return m_Children.ToArray().GetEnumerator();
		}

		public int GetSiblingIndex()
		{
			// A root always gives 0 here, and SetSiblingIndex leaves a root alone; Unity orders
			// root objects within their scene.
			return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0;
		}

		public void SetSiblingIndex(int index)
		{
			if (m_Parent == null)
				return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			if (index < 0)
				index = 0;
			if (index > list.Count)
				index = list.Count;
			list.Insert(index, this);
		}

		public bool hasChanged { get; set; }

		// local and world pose

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; hasChanged = true; }
		}

		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
			set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent != null ? m_Parent.localToWorldMatrix * m : m;
			}
		}

		// space conversions

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent != null ? m_Parent.TransformPoint(w) : w;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
			return InverseScale(Quaternion.Inverse(m_LocalRotation) * (q - m_LocalPosition));
		}

		public Vector3 TransformVector(Vector3 v)
		{
			Vector3 w = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
			return m_Parent != null ? m_Parent.TransformVector(w) : w;
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public Vector3 InverseTransformDirection(Vector3 d)
		{
			return Quaternion.Inverse(rotation) * d;
		}

		Vector3 InverseScale(Vector3 v)
		{
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}

		// movement

		public void Translate(float x, float y, float z)
		{
			position += TransformDirection(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 eulers)
		{
			localRotation = m_LocalRotation * Quaternion.Euler(eulers);
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
