// Stand-in for Unity's UnityEngine.Events (engine not in this repository).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		internal List<Delegate> m_Listeners = new List<Delegate>();

		// The calls set in the editor (saved with the scene or prefab, so copies of it keep them), called first.
		[NonSerialized]
		internal List<Delegate> m_PersistentCalls = new List<Delegate>();

		internal void Add(Delegate d)
		{
			m_Listeners.Add(d);
		}

		internal Delegate[] Snapshot()
		{
			List<Delegate> calls = new List<Delegate>(m_PersistentCalls);
			calls.AddRange(m_Listeners);
			return calls.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }

		public void Invoke()
		{
			foreach (Delegate d in Snapshot())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Snapshot())
				if (d is UnityAction<T0>)
					((UnityAction<T0>)d)(arg0);
				else
					((UnityAction)d)();
		}
	}
}
