// Stand-in for Odin Serializer's Unity base classes (Sirenix.OdinInspector.SerializedMonoBehaviour / SerializedScriptableObject).
namespace Sirenix.OdinInspector
{
	// Odin adds its own serialization of fields Unity cannot store; here the plain Unity bases hold the values.
	public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
	{
	}

	public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject
	{
	}
}
