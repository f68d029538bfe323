// Stand-in for the LAM terrain library's BatchUpdateJob (NorvoLor.LAM), the time-sliced rebuild of one foliage patch's batched meshes.
using System.Diagnostics;
using UnityEngine;

namespace NorvoLor.LAM
{
	// Rebuilds the batched foliage meshes of one patch of its owner's terrain, a slice per frame within a time
	// budget. The mesh building is rendering and is not done here, so each job finishes in its first step.
	public class BatchUpdateJob
	{
		private readonly MonoBehaviour m_Owner;
		private int m_PatchIndex = -1;
		private long m_TypeMask;

		public BatchUpdateJob(MonoBehaviour owner)
		{
			m_Owner = owner;
			JobComplete = true;
		}

		public bool JobComplete { get; private set; }

		// Begins rebuilding the foliage types in typeMask (bit per type) of one patch, dropping any unfinished job.
		public void Start(int patchIndex, long typeMask)
		{
			m_PatchIndex = patchIndex;
			m_TypeMask = typeMask;
			JobComplete = false;
		}

		// Works on the job for at most msBudget milliseconds; returns the milliseconds used.
		public float Update(float msBudget)
		{
			var watch = Stopwatch.StartNew();
			if (!JobComplete)
			{
				m_TypeMask = 0;
				JobComplete = true;
			}
			return (float)watch.Elapsed.TotalMilliseconds;
		}

		public void CancelJob()
		{
			m_PatchIndex = -1;
			m_TypeMask = 0;
			JobComplete = true;
		}
	}
}
