// Stand-in for Unity's UnityEngine.GameObject (engine not in this repository).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal int m_Scene;
		string m_Tag = "Untagged";
		int m_Layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Transform())
		{
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		GameObject(string name, Transform transform)
		{
			this.name = name;
			m_Scene = SceneManagement.SceneManager.ActiveHandle;
			m_Transform = transform;
			AttachComponent(m_Transform);
		}

		// A GameObject whose transform is of the given Transform type (Instantiate of a RectTransform tree).
		internal static GameObject CreateWithTransform(string name, Type transformType)
		{
			return new GameObject(name, (Transform)Activator.CreateInstance(transformType, true));
		}

		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			EngineState.RegisterComponent(c);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted as a tag here, while Unity throws for a tag not defined in
			// the project.
			set { m_Tag = value; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any number is kept as the layer, while Unity accepts only 0 to 31 and logs an error
			// otherwise.
			set { m_Layer = value; }
		}

		public bool isStatic { get; set; }

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		// active state

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			bool after = activeInHierarchy;
			if (before != after)
				EngineState.HierarchyActiveChanged(this, after);
		}

		// components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type req = ((RequireComponent)a).m_Type0;
				if (GetComponent(req) == null)
					AddComponent(req);
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
				return ReplaceTransform(componentType);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			if (activeInHierarchy)
				EngineState.Activate(c);
			return c;
		}

		Transform ReplaceTransform(Type transformType)
		{
			if (transformType.IsInstanceOfType(m_Transform))
				return m_Transform;
			Transform old = m_Transform;
			Transform t = (Transform)Activator.CreateInstance(transformType, true);
			t.m_GameObject = this;
			t.CopyFrom(old);
			m_Components[m_Components.IndexOf(old)] = t;
			m_Transform = t;
			old.m_GameObject = null;
			old.m_Destroyed = true;
			EngineState.Unregister(old);
			EngineState.RegisterComponent(t);
			return t;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
				if (c is T)
					list.Add((T)(object)c);
			return list.ToArray();
		}

		// depth first, the object itself first; inactive objects only if asked for
		void CollectInChildren<T>(bool includeInactive, List<T> results)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
				if (c is T)
					results.Add((T)(object)c);
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.m_GameObject.CollectInChildren(includeInactive, results);
		}

		public T GetComponentInChildren<T>()
		{
			List<T> list = new List<T>();
			CollectInChildren(false, list);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(includeInactive, list);
			return list.ToArray();
		}

		// the object itself, then its parents; active objects only
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy)
					continue;
				foreach (Component c in t.m_GameObject.m_Components)
					if (c is T)
						return (T)(object)c;
			}
			return default(T);
		}

		// find

		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			bool rootOnly = name.StartsWith("/");
			int first = rootOnly ? 1 : 0;
			foreach (Object o in EngineState.LiveObjects())
			{
				GameObject go = o as GameObject;
				if (go == null || go.name != path[first] || !go.activeInHierarchy)
					continue;
				if (rootOnly && go.m_Transform.m_Parent != null)
					continue;
				if (path.Length == first + 1)
					return go;
				Transform found = go.m_Transform.Find(string.Join("/", path, first + 1, path.Length - first - 1));
				if (found != null && found.gameObject.activeInHierarchy)
					return found.gameObject;
			}
			return null;
		}

		// As Unity makes it: mesh filter (an empty mesh named as the built-in one), renderer, collider of the shape.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			// Only spheres, cubes, planes and quads get a collider here, whereas Unity also gives
			// its capsule and cylinder primitives a CapsuleCollider.
			if (type == PrimitiveType.Sphere)
				go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Cube)
				go.AddComponent<BoxCollider>();
			else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// An undefined tag simply yields null here, while Unity throws for a tag not defined
			// in the project.
			foreach (Object o in EngineState.LiveObjects())
			{
				GameObject go = o as GameObject;
				if (go != null && go.m_Tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
