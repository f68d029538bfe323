// Stand-in for Unity's UnityEngine.Object (engine not in this repository).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_NextInstanceID;

		internal int m_InstanceID;
		internal bool m_Destroyed;
		string m_Name = "";

		public Object()
		{
			InitAsNew();
		}

		// What the constructor does, for copies made without running a constructor.
		internal void InitAsNew()
		{
			m_InstanceID = ++s_NextInstanceID;
			m_Name = "";
			EngineState.Register(this);
		}

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value ?? ""; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_Destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object))
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Instantiate

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, false, true, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		// Destroy

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			EngineState.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineState.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go == null)
				return;
			// Marks the root of the whole hierarchy, so a child object carries its root along with
			// it; Unity instead warns and does nothing for an object that is not a root.
			go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
		}

		// Find

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineState.LiveObjects())
				if (type.IsInstanceOfType(o) && EngineState.IsFindable(o))
					return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in EngineState.LiveObjects())
				if (type.IsInstanceOfType(o) && EngineState.IsFindable(o))
					list.Add(o);
			Object[] result = (Object[])Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
				result[i] = list[i];
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}
}
