/*
 * Logs how long the block took when disposed, so wrapping code in using reports its elapsed
 * milliseconds.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace NorvoLor.LAM
{
	internal class Timer : System.IDisposable
	{
		readonly string m_Text;
		System.Diagnostics.Stopwatch m_Stopwatch;
		public Timer(string text)
		{
			m_Text = text;
			m_Stopwatch = System.Diagnostics.Stopwatch.StartNew();
		}
		public void Dispose()
		{
			m_Stopwatch.Stop();
			// Reports elapsed milliseconds together with the label passed in.
			Debug.Log(string.Format("Profiled {0}: {1:0.00}ms", m_Text, m_Stopwatch.ElapsedMilliseconds));
		}
	}
}
