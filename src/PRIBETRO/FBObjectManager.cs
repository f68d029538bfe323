using System.Collections.Generic;
using UnityEngine;

namespace PRIBETRO
{
	/// <summary>
	/// Keeps track of objects that update every interval
	/// </summary>
	public class FBObjectManager : MonoBehaviour
	{
		[SerializeField]
		private List<FBBehaviour> m_Objects = new List<FBBehaviour>();

		private static FBObjectManager _instance;

		/// <summary>
		/// Starting at zero makes all three tiers fire on the first frame.
		/// </summary>
		[SerializeField]
		private float m_NextUpdateInterval = 0;
		[SerializeField]
		private float m_NextUpdateIntervalX2 = 0;// used for things that update slower since they are a little less important
		[SerializeField]
		private float m_NextUpdateIntervalX3 = 0; // used for things much less important and don't need to be updated as much
		[SerializeField]
		private float m_UpdateInterval = (1.0f / 30.0f);

		public List<FBBehaviour> objects {
			get {
				return m_Objects;
			}
			set {
				m_Objects = value;
			}
		}

		/// <summary>
		/// Looks up the scene object on first use or after it was destroyed; null when none exists.
		/// </summary>
		public static FBObjectManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType(typeof(FBObjectManager)) as FBObjectManager;
				}
				return _instance;
			}
		}

		void Start () {
		}

		/// <summary>
		/// For objects that need a interval update you can use this
		/// The interval updates once every UpdateInterval
		/// </summary>
		void Update () {
			// fires off every interval
			if (m_NextUpdateInterval < Time.time) {
				// Callbacks must not call AddObject or RemoveObject, since changing m_Objects
				// during foreach throws.
				foreach (FBBehaviour obj in m_Objects) {
					obj.IntervalUpdate(m_UpdateInterval);
				}
				// The next deadline is taken from the current time, so a late frame delays later
				// ticks instead of firing catch-up ticks. Each tier runs at most once per frame.
				m_NextUpdateInterval = Time.time + m_UpdateInterval;
			}
			if (m_NextUpdateIntervalX2 < Time.time) {
				foreach (FBBehaviour obj in m_Objects) {
					// All tiers receive m_UpdateInterval, not their own period. Example: at 1/30
					// the X2 tier runs about every 0.067 s and X3 every 0.1 s.
					obj.IntervalUpdateX2(m_UpdateInterval);
				}
				m_NextUpdateIntervalX2 = Time.time + m_UpdateInterval * 2.0f;
			}
			if (m_NextUpdateIntervalX3 < Time.time) {
				foreach (FBBehaviour obj in m_Objects) {
					obj.IntervalUpdateX3(m_UpdateInterval);
				}
				m_NextUpdateIntervalX3 = Time.time + m_UpdateInterval * 3.0f;
			}
		}

		public void AddObject(FBBehaviour obj) {
			objects.Add(obj);
		}
		public void RemoveObject(FBBehaviour obj) {
			// Removes only the first occurrence if an object was added twice.
			objects.Remove(obj);
		}
	}
}
