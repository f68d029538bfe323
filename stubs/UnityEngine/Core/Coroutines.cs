// Stand-in for Unity's coroutine scheduler and yield instructions (engine not in this repository).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		internal Action m_OnActivate;
		bool m_AllowSceneActivation = true;
		Action<AsyncOperation> m_Completed;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_Progress; }
		}

		public bool allowSceneActivation
		{
			get { return m_AllowSceneActivation; }
			set { m_AllowSceneActivation = value; }
		}

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_IsDone)
					value(this);
				else
					m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		// Called once per frame by the frame loop until done: finishes on the first frame it may.
		internal virtual void Tick()
		{
			if (m_IsDone)
				return;
			if (m_OnActivate != null && !m_AllowSceneActivation)
			{
				m_Progress = 0.9f;
				return;
			}
			Finish();
		}

		internal void Finish()
		{
			if (m_IsDone)
				return;
			if (m_OnActivate != null)
				m_OnActivate();
			// Progress goes straight to 1 in a single tick with no values between, where Unity
			// raises it gradually as the load proceeds.
			m_Progress = 1f;
			m_IsDone = true;
			Coroutines.s_Operations.Remove(this);
			if (m_Completed != null)
				m_Completed(this);
		}

		internal void Queue()
		{
			Coroutines.s_Operations.Add(this);
		}
	}

	internal enum WaitPhase
	{
		Update,
		Fixed,
		EndOfFrame
	}

	internal sealed class CoroutineState
	{
		public MonoBehaviour owner;
		public Stack<IEnumerator> stack = new Stack<IEnumerator>();
		public Coroutine handle = new Coroutine();
		public object wait;
		public WaitPhase phase;
		public int yieldFrame;
		public float resumeTime;

		public bool Ready(WaitPhase p)
		{
			if (p != phase)
				return false;
			if (wait is Coroutine)
				return ((Coroutine)wait).m_Done;
			if (wait is AsyncOperation)
				return ((AsyncOperation)wait).isDone;
			if (wait is WaitForSeconds)
				return Time.frameCount > yieldFrame && Time.time >= resumeTime;
			if (p == WaitPhase.Update)
				return Time.frameCount > yieldFrame;
			return true;
		}
	}

	internal sealed class InvokeState
	{
		public MonoBehaviour owner;
		public string method;
		public float time;
	}

	internal static class Coroutines
	{
		static List<CoroutineState> s_Running = new List<CoroutineState>();
		static List<InvokeState> s_Invokes = new List<InvokeState>();
		internal static List<AsyncOperation> s_Operations = new List<AsyncOperation>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			CoroutineState s = new CoroutineState { owner = owner };
			s.stack.Push(routine);
			s_Running.Add(s);
			Run(s);
			return s.handle;
		}

		static void Run(CoroutineState s)
		{
			while (s.stack.Count > 0)
			{
				IEnumerator e = s.stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
					Finish(s);
					return;
				}
				if (s.handle.m_Done)
					return;
				if (!more)
				{
					s.stack.Pop();
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator)
				{
					s.stack.Push((IEnumerator)y);
					continue;
				}
				s.wait = y;
				s.yieldFrame = Time.frameCount;
				s.phase = y is WaitForEndOfFrame ? WaitPhase.EndOfFrame : y is WaitForFixedUpdate ? WaitPhase.Fixed : WaitPhase.Update;
				if (y is WaitForSeconds)
					s.resumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
				if (y is Coroutine && ((Coroutine)y).m_Done)
					continue;
				return;
			}
			Finish(s);
		}

		static void Finish(CoroutineState s)
		{
			s.handle.m_Done = true;
			s_Running.Remove(s);
			foreach (CoroutineState w in s_Running.ToArray())
				if (w.wait == s.handle && !w.handle.m_Done)
				{
					w.wait = null;
					Run(w);
				}
		}

		internal static void Stop(Coroutine handle)
		{
			StopWhere(s => s.handle == handle);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			StopWhere(s => s.owner == (object)owner);
		}

		static void StopWhere(Predicate<CoroutineState> match)
		{
			foreach (CoroutineState s in s_Running.ToArray())
				if (match(s))
				{
					s.handle.m_Done = true;
					s_Running.Remove(s);
				}
		}

		internal static void Resume(WaitPhase phase)
		{
			foreach (CoroutineState s in s_Running.ToArray())
				if (!s.handle.m_Done && s.Ready(phase))
					Run(s);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			s_Invokes.Add(new InvokeState { owner = owner, method = method, time = Time.time + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner)
		{
			s_Invokes.RemoveAll(i => i.owner == (object)owner);
		}

		internal static void RunInvokes()
		{
			foreach (InvokeState i in s_Invokes.ToArray())
			{
				if (i.time > Time.time)
					continue;
				s_Invokes.Remove(i);
				if (i.owner.m_Destroyed)
					continue;
				MethodInfo m = Messages.FindMethod(i.owner.GetType(), i.method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
					continue;
				}
				try
				{
					m.Invoke(i.owner, null);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

		internal static void TickOperations()
		{
			foreach (AsyncOperation op in s_Operations.ToArray())
				op.Tick();
		}

		internal static void Clear()
		{
			s_Running.Clear();
			s_Invokes.Clear();
			s_Operations.Clear();
		}
	}
}
