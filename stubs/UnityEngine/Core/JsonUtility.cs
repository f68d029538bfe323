// Stand-in for Unity's UnityEngine.JsonUtility (engine not in this repository), handed on to Newtonsoft.Json with
// Unity's rules: public fields and [SerializeField] private fields (no properties, statics, readonly or
// [NonSerialized]), base class fields first, null strings/arrays/lists/classes written as empty values, Unity
// objects written as {"instanceID":n} (read back as the live object with that id), pretty print indented by four spaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			NullValueHandling = NullValueHandling.Include,
			DateParseHandling = DateParseHandling.None,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			JsonSerializer serializer = JsonSerializer.Create(s_Settings);
			StringWriter sw = new StringWriter();
			using (JsonTextWriter w = new JsonTextWriter(sw))
			{
				w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
				w.Indentation = 4;
				serializer.Serialize(w, obj);
			}
			return sw.ToString();
		}

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json))
				return default(T);
			try
			{
				// No type check is made here, whereas Unity refuses to create a MonoBehaviour or
				// ScriptableObject from JSON and requires FromJsonOverwrite for them.
				return JsonConvert.DeserializeObject<T>(json, s_Settings);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}
	}

	internal sealed class UnityContractResolver : DefaultContractResolver
	{
		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		static bool IsEngineBase(Type t)
		{
			return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
				|| t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsElementType(t.GetGenericArguments()[0]);
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.IsValueType && t.Assembly == s_EngineAssembly)
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		static bool IsElementType(Type t)
		{
			return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
		}

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
				return false;
			return IsSerializableType(f.FieldType);
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<Type> chain = new List<Type>();
			for (Type t = objectType; t != null && !IsEngineBase(t); t = t.BaseType)
				chain.Insert(0, t);
			List<MemberInfo> members = new List<MemberInfo>();
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerializedField(f))
						members.Add(f);
			return members;
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			JsonObjectContract c = base.CreateObjectContract(objectType);
			if (c.DefaultCreator == null && !objectType.IsValueType)
				c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
			return c;
		}

		protected override JsonContract CreateContract(Type objectType)
		{
			if (IsSerializableType(objectType) && !objectType.IsPrimitive && !objectType.IsEnum && objectType != typeof(string)
				&& !objectType.IsArray && !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)))
				return CreateObjectContract(objectType);
			return base.CreateContract(objectType);
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty p = base.CreateProperty(member, memberSerialization);
			FieldInfo f = (FieldInfo)member;
			p.PropertyName = f.Name;
			p.Readable = true;
			p.Writable = true;
			p.Ignored = false;
			Type ft = f.FieldType;
			if (typeof(Object).IsAssignableFrom(ft))
			{
				p.Converter = new InstanceIdConverter();
				p.ValueProvider = new NullObjectValueProvider(p.ValueProvider);
			}
			else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
				p.ItemConverter = new InstanceIdConverter();
			else if (ft.IsGenericType && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0]))
				p.ItemConverter = new InstanceIdConverter();
			else
				p.ValueProvider = new EmptyForNullValueProvider(p.ValueProvider, ft);
			return p;
		}

		// A null Unity object is written as {"instanceID":0}.
		sealed class NullObjectValueProvider : IValueProvider
		{
			internal static readonly object s_Null = new object();
			readonly IValueProvider m_Inner;

			public NullObjectValueProvider(IValueProvider inner)
			{
				m_Inner = inner;
			}

			public object GetValue(object target)
			{
				return m_Inner.GetValue(target) ?? s_Null;
			}

			public void SetValue(object target, object value)
			{
				m_Inner.SetValue(target, value as Object);
			}
		}

		// Unity never writes null for a string, array, list or serializable class: it writes an empty one.
		sealed class EmptyForNullValueProvider : IValueProvider
		{
			readonly IValueProvider m_Inner;
			readonly Type m_Type;

			public EmptyForNullValueProvider(IValueProvider inner, Type type)
			{
				m_Inner = inner;
				m_Type = type;
			}

			public object GetValue(object target)
			{
				object v = m_Inner.GetValue(target);
				if (v != null)
					return v;
				if (m_Type == typeof(string))
					return "";
				if (m_Type.IsArray)
					return Array.CreateInstance(m_Type.GetElementType(), 0);
				if (m_Type.IsGenericType)
					return Activator.CreateInstance(m_Type);
				if (!m_Type.IsValueType && !IsRecursive(m_Type, m_Type, new HashSet<Type>()))
					return Activator.CreateInstance(m_Type, true);
				return null;
			}

			public void SetValue(object target, object value)
			{
				m_Inner.SetValue(target, value);
			}

			static bool IsRecursive(Type root, Type t, HashSet<Type> seen)
			{
				if (!seen.Add(t))
					return false;
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						Type ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
						if (ft == root || (!ft.IsPrimitive && ft != typeof(string) && ft.IsClass && !ft.IsArray && IsRecursive(root, ft, seen)))
							return true;
					}
				return false;
			}
		}
	}

	// Unity objects inside JSON: {"instanceID":n}, read back as the live object with that id.
	internal sealed class InstanceIdConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(Object).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("instanceID");
			Object o = value as Object;
			writer.WriteValue(o != null ? o.GetInstanceID() : 0);
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType != JsonToken.StartObject)
			{
				reader.Skip();
				return null;
			}
			int id = 0;
			Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Load(reader);
			Newtonsoft.Json.Linq.JToken t = o["instanceID"];
			if (t != null && t.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
				id = (int)t;
			if (id == 0)
				return null;
			foreach (Object live in EngineState.LiveObjects())
				if (live.GetInstanceID() == id && objectType.IsInstanceOfType(live))
					return live;
			return null;
		}
	}
}
