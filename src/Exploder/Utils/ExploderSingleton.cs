/*
 * Keeps a static reference to an ExploderObject; each ExploderSingleton stores the ExploderObject
 * on its own GameObject in Awake, so the last one awakened is the one kept.
 */
using Exploder.Utils;

namespace Exploder.Utils {

	using UnityEngine;

	public class ExploderSingleton : MonoBehaviour {

		#region Static members

		public static ExploderObject m_ExploderInstance;

		public static ExploderObject ExploderInstance {
			get {
				return m_ExploderInstance;
			}

			set {
				if (!m_ExploderInstance) {
					m_ExploderInstance = GameObject.FindObjectOfType<ExploderObject>();
				}

				m_ExploderInstance = value;
			}
		}

		#endregion

		private void Awake() {
			ExploderInstance = gameObject.GetComponent<ExploderObject>();
		}
	}

}
