// Stand-in for Unity's native object registry and component life cycle (engine not in this repository).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Finds and sends Unity messages (Awake, Start, Update...) by name, as Unity does.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			MethodInfo found;
			if (s_Cache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			s_Cache[key] = found;
			return found;
		}

		internal static void Send(Object target, string name)
		{
			Send(target, name, null);
		}

		internal static void Send(Object target, string name, object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name, args == null ? 0 : args.Length);
			if (m == null)
				return;
			object r;
			try
			{
				r = m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return;
			}
			if (name == "Start" && r is System.Collections.IEnumerator && target is MonoBehaviour)
				((MonoBehaviour)target).StartCoroutine((System.Collections.IEnumerator)r);
		}
	}

	internal static class EngineState
	{
		struct PendingDestroy
		{
			public Object target;
			public float time;
		}

		static List<Object> s_Objects = new List<Object>();
		static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static List<PendingDestroy> s_Destroys = new List<PendingDestroy>();

		internal static void Register(Object o)
		{
			s_Objects.Add(o);
		}

		internal static void Unregister(Object o)
		{
			s_Objects.Remove(o);
			MonoBehaviour b = o as MonoBehaviour;
			if (b != null)
			{
				s_Behaviours.Remove(b);
				s_StartQueue.Remove(b);
			}
		}

		internal static Object[] LiveObjects()
		{
			return s_Objects.ToArray();
		}

		internal static bool IsFindable(Object o)
		{
			if (o.m_Destroyed)
				return false;
			GameObject go = o as GameObject;
			if (go != null)
				return go.activeInHierarchy;
			Component c = o as Component;
			if (c != null)
				return c.m_GameObject != null && c.m_GameObject.activeInHierarchy;
			return true;
		}

		internal static void RegisterComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
				s_Behaviours.Add(b);
		}

		// life cycle

		// Set while an editor set-up runs (FrameLoop.Edit).
		internal static bool s_Editing;

		internal static void Activate(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.m_Destroyed)
				return;
			// In the editor only scripts that run in edit mode hear of it; the rest wake when the scene plays.
			if (s_Editing && !b.GetType().IsDefined(typeof(ExecuteInEditMode), true))
				return;
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				Messages.Send(b, "Awake");
			}
			if (b.m_Destroyed || !b.isActiveAndEnabled || b.m_EnableCalled)
				return;
			b.m_EnableCalled = true;
			Messages.Send(b, "OnEnable");
			if (!b.m_Started && !b.m_StartQueued)
			{
				b.m_StartQueued = true;
				s_StartQueue.Add(b);
			}
		}

		internal static void Deactivate(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || !b.m_EnableCalled)
				return;
			b.m_EnableCalled = false;
			Messages.Send(b, "OnDisable");
		}

		internal static void UpdateEnabledState(Behaviour c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || !b.m_Awoken || b.m_Destroyed)
				return;
			if (b.isActiveAndEnabled)
				Activate(b);
			else
				Deactivate(b);
		}

		static void CollectActiveSubtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
				if (child.m_GameObject.m_ActiveSelf)
					CollectActiveSubtree(child.m_GameObject, list);
		}

		// go's activeInHierarchy became 'active'; so did that of its descendants that are active themselves.
		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			List<GameObject> list = new List<GameObject>();
			CollectActiveSubtree(go, list);
			foreach (GameObject g in list)
			{
				if (g.m_Destroyed)
					continue;
				foreach (Component c in g.m_Components.ToArray())
				{
					if (active)
					{
						if (g.activeInHierarchy)
							Activate(c);
					}
					else
					{
						Deactivate(c);
						if (c is MonoBehaviour)
							Coroutines.StopAll((MonoBehaviour)c);
					}
				}
			}
		}

		internal static void RunPendingStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour b in batch)
				{
					b.m_StartQueued = false;
					if (b.m_Destroyed || b.m_Started || !b.isActiveAndEnabled)
						continue;
					b.m_Started = true;
					Messages.Send(b, "Start");
				}
			}
		}

		internal static void SendToAll(string message)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.m_Started && b.isActiveAndEnabled)
					Messages.Send(b, message);
		}

		// Messages sent to every script of the active game objects (OnLevelWasLoaded).
		internal static void SendToActive(string message, object arg)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.m_Awoken && b.gameObject.activeInHierarchy)
					Messages.Send(b, message, new object[] { arg });
		}

		internal static void SendToEveryObject(string message)
		{
			foreach (Object o in s_Objects.ToArray())
				if (!o.m_Destroyed && (o is ScriptableObject || (o is MonoBehaviour && ((MonoBehaviour)o).m_Awoken)))
					Messages.Send(o, message);
		}

		// destruction

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			s_Destroys.Add(new PendingDestroy { target = obj, time = Time.time + delay });
		}

		internal static void RunPendingDestroys()
		{
			if (s_Destroys.Count == 0)
				return;
			PendingDestroy[] batch = s_Destroys.ToArray();
			s_Destroys.Clear();
			foreach (PendingDestroy d in batch)
			{
				if (d.time <= Time.time)
					DestroyNow(d.target);
				else if (!d.target.m_Destroyed)
					s_Destroys.Add(d);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy)
					HierarchyActiveChanged(go, false);
				Transform t = go.m_Transform;
				if (t.m_Parent != null)
					t.m_Parent.m_Children.Remove(t);
				t.m_Parent = null;
				DestroyTree(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				Deactivate(c);
				DestroyComponent(c);
				if (c.m_GameObject != null)
					c.m_GameObject.m_Components.Remove(c);
				return;
			}
			if (obj is ScriptableObject)
			{
				Messages.Send(obj, "OnDisable");
				Messages.Send(obj, "OnDestroy");
			}
			obj.m_Destroyed = true;
			Unregister(obj);
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				DestroyTree(child.m_GameObject);
			foreach (Component c in go.m_Components.ToArray())
				DestroyComponent(c);
			go.m_Destroyed = true;
			Unregister(go);
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				Coroutines.StopAll(b);
				Coroutines.CancelInvokes(b);
				if (b.m_Awoken)
					Messages.Send(b, "OnDestroy");
			}
			c.m_Destroyed = true;
			Unregister(c);
		}

		// destroys everything (FrameLoop.Reset)
		internal static void Clear()
		{
			foreach (Object o in s_Objects.ToArray())
			{
				GameObject go = o as GameObject;
				if (go != null && !go.m_Destroyed && go.m_Transform.m_Parent == null)
					DestroyNow(go);
			}
			foreach (Object o in s_Objects.ToArray())
				DestroyNow(o);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_StartQueue.Clear();
			s_Destroys.Clear();
		}
	}
}
