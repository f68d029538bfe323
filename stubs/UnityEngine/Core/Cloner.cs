// Stand-in for Unity's Object.Instantiate copying (engine not in this repository): clones a GameObject tree with
// its components, copying serialized fields and remapping references that point inside the cloned tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 pos, Quaternion rot)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null)
				go = comp.gameObject;
			if (go == null)
				return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CreateTree(go, map);
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component)
					CopyComponent((Component)kv.Key, (Component)kv.Value, map);
			root.name = go.name + "(Clone)";

			Transform t = root.m_Transform, o = go.m_Transform;
			// A given position and rotation are used only when there is no parent, whereas Unity's
			// Instantiate with position, rotation and parent places the clone at them in world
			// space under that parent.
			if (parent == null)
			{
				t.position = hasPose ? pos : o.position;
				t.rotation = hasPose ? rot : o.rotation;
			}
			else if (worldSpace)
			{
				t.position = o.position;
				t.rotation = o.rotation;
				t.localScale = o.lossyScale;
				t.Link(parent, true);
			}
			else
				t.Link(parent, false);

			if (root.activeInHierarchy)
				EngineState.HierarchyActiveChanged(root, true);
			return comp != null ? map[comp] : root;
		}

		static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = GameObject.CreateWithTransform(src.name, src.m_Transform.GetType());
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			map[src] = dst;
			map[src.m_Transform] = dst.m_Transform;
			dst.m_Transform.CopyLocal(src.m_Transform);
			foreach (Component c in src.m_Components)
			{
				if (c is Transform)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				dst.AttachComponent(n);
				map[c] = n;
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				GameObject cd = CreateTree(child.m_GameObject, map);
				cd.m_Transform.m_Parent = dst.m_Transform;
				dst.m_Transform.m_Children.Add(cd.m_Transform);
			}
			return dst;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour)
				((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
			CopyFields(src, dst, src.GetType(), map, 0);
		}

		static Object CloneAsset(Object original)
		{
			Type type = original.GetType();
			Object copy;
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				copy = (Object)Activator.CreateInstance(type, true);
			else
			{
				copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
				copy.InitAsNew();
			}
			CopyFields(original, copy, original.GetType(), new Dictionary<Object, Object>(), 0);
			copy.name = original.name + "(Clone)";
			copy.hideFlags = original.hideFlags;
			if (copy is ScriptableObject)
			{
				Messages.Send(copy, "Awake");
				Messages.Send(copy, "OnEnable");
			}
			return copy;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
		}

		// Copies the fields Unity would copy: every field of the engine's own types, the serialized fields
		// (public or [SerializeField], not [NonSerialized]) of the project's types.
		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool engine = t.Assembly == s_EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (!engine && !IsSerialized(f))
						continue;
					object v = f.GetValue(src);
					if (!engine && v != null && !IsSerializableType(f.FieldType))
						continue;
					f.SetValue(dst, CopyValue(v, map, depth + 1));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.Assembly == s_EngineAssembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t.Assembly != typeof(object).Assembly && !t.IsAbstract;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null stays null here, whereas Unity's serializer does not keep null in a field of
			// a plain [Serializable] class and gives the clone a default instance there.
			if (v == null)
				return null;
			Type t = v.GetType();
			Object o = v as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType)
				return v;
			if (depth > 10)
				return null;
			if (v is UnityEventBase)
			{
				// Runtime listeners are not copied; the calls set in the editor are, on the copies of their targets.
				UnityEventBase copied = (UnityEventBase)Activator.CreateInstance(t, true);
				foreach (Delegate call in ((UnityEventBase)v).m_PersistentCalls)
				{
					Object target = call.Target as Object, mapped;
					copied.m_PersistentCalls.Add((object)target != null && map.TryGetValue(target, out mapped)
						? Delegate.CreateDelegate(call.GetType(), mapped, call.Method) : call);
				}
				return copied;
			}
			Array a = v as Array;
			if (a != null)
			{
				if (a.Rank != 1)
					return a.Clone();
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
					n.Add(CopyValue(e, map, depth));
				return n;
			}
			if (!IsSerializableType(t) || t.Assembly == typeof(object).Assembly)
				return v;
			// The copy takes the value's runtime type, whereas Unity copies a plain [Serializable]
			// class as the field's declared type unless the field has [SerializeReference].
			object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, t, map, depth);
			return copy;
		}
	}
}
