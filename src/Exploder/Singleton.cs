/*
 * Lazily found singleton for a MonoBehaviour type T. Instance returns the scene's existing T, or
 * creates one on a GameObject kept across scene loads. Once any instance has been destroyed, it
 * returns null.
 */
using UnityEngine;

namespace Exploder {

	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
		private static T instance;
		private static bool isQuitting = false;

		public static T Instance {
			get {
				if ( isQuitting ) {
					return null;
				}

				// With several T in the scene it logs a warning and keeps whichever one
				// FindObjectOfType returned.
				if ( instance == null ) {
					instance = (T)FindObjectOfType(typeof(T));
					if ( FindObjectsOfType(typeof(T)).Length > 1 ) {
						Debug.LogWarning("More than 1 singleton opened!");
						return instance;
					}

					if ( instance == null ) {
						var singletonObject = new GameObject("ExploderCore");
						instance = singletonObject.AddComponent<T>();
						DontDestroyOnLoad(singletonObject);
					}
				}
				return instance;
			}
		}

		public virtual void OnDestroy() {
			isQuitting = true;
		}
	}

}
