/*
 * Named stopwatch timings: Start creates or restarts the watch for a key, End stops it, and
 * PrintResults lists each key with its elapsed milliseconds.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Exploder {

	public static class Profiler {

		static readonly Dictionary<string, Stopwatch> timeSegments = new Dictionary<string, Stopwatch>();

		public static void Start(string key) {
			Stopwatch watch = null;
			// Reset before Start means a key reports only its latest Start–End span, not a running
			// total.
			if ( timeSegments.TryGetValue(key, out watch) ) {
				watch.Reset();
				watch.Start();
			}
			else {
				watch = new Stopwatch();
				watch.Start();
				timeSegments.Add(key, watch);
			}
		}

		/// <summary>
		/// A key that was never started throws KeyNotFoundException here.
		/// </summary>
		public static void End(string key) {
			timeSegments[key].Stop();
		}

		public static string[] PrintResults() {
			var arr = new string[timeSegments.Count];
			int i = 0;
			foreach ( KeyValuePair<string, Stopwatch> item in timeSegments ) {
				arr[i++] = item.Key + " " + item.Value.ElapsedMilliseconds + " [ms]";
			}

			return arr;
		}
	}

}
