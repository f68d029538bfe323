// Stand-in for Unity's editor API UnityEditor.Events.UnityEventTools (engine not in this repository): the start
// uses it as the editor does, to join a scene's or prefab's control to its handler so that copies keep the call.
using UnityEngine.Events;

namespace UnityEditor.Events
{
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
		{
			unityEvent.m_PersistentCalls.Add(call);
		}

		public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
		{
			unityEvent.m_PersistentCalls.Add(call);
		}

		// A call that takes none of the event's arguments.
		public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
		{
			unityEvent.m_PersistentCalls.Add(call);
		}
	}
}
