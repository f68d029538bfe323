/*
 * Static helpers for the Exploder code: editor-only assert and logging calls, plus operations on a
 * GameObject and its children that first check the object exists, such as finding a centre point,
 * toggling renderers, colliders and active state, and checking whether an object may be exploded.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Exploder {
	public static class ExploderUtils {

		/// <summary>
		/// Because of Conditional, calls to this method and the next two are removed at compile
		/// time unless the symbol UNITY_EDITOR_ is defined.
		/// </summary>
		[Conditional("UNITY_EDITOR_")]
		public static void Assert(bool condition, string message) {
			if ( condition == false ) {
				Debug.LogError("Assert! " + message);
				Debug.Break();
			}
		}

		[Conditional("UNITY_EDITOR_")]
		public static void Warning(bool condition, string message) {
			if ( condition == false ) {
				Debug.LogWarning("Warning! " + message);
			}
		}

		[Conditional("UNITY_EDITOR_")]
		public static void Log(string message) {
			Debug.Log(message);
		}


		/// <summary>
		/// Averages the bounds centres of the MeshRenderers on obj and its children without
		/// weighting by size, so centres (0,0,0) and (2,0,0) give (1,0,0). With no MeshRenderer it
		/// falls back to a SkinnedMeshRenderer's bounds centre, then to the transform position.
		/// </summary>
		public static Vector3 GetCentroid(GameObject obj) {
			var renderers = obj.GetComponentsInChildren<MeshRenderer>();
			var centroid = Vector3.zero;
			if ( renderers == null || renderers.Length == 0 ) {
				var skinnedRenderer = obj.GetComponentInChildren<SkinnedMeshRenderer>();
				if ( skinnedRenderer ) {
					return skinnedRenderer.bounds.center;
				}

				return obj.transform.position;
			}

			foreach ( var renderer in renderers ) {
				centroid += renderer.bounds.center;
			}

			return centroid / renderers.Length;
		}

		public static void SetVisible(GameObject obj, bool status) {
			if ( obj ) {
				var renderers = obj.GetComponentsInChildren<MeshRenderer>();
				foreach ( var renderer in renderers ) {
					renderer.enabled = status;
				}
			}
		}

		public static void ClearLog() {
		}

		public static bool IsActive(GameObject obj) {
			return obj && obj.activeSelf;
		}

		public static void SetActive(GameObject obj, bool status) {
			if ( obj ) {
				obj.SetActive(status);
			}
		}

		/// <summary>
		/// Children are handled before obj itself, depth first.
		/// </summary>
		public static void SetActiveRecursively(GameObject obj, bool status) {
			if ( obj ) {
				int n = obj.transform.childCount;
				for ( int i = 0; i < n; i++ ) {
					SetActiveRecursively(obj.transform.GetChild(i).gameObject, status);
				}
				obj.SetActive(status);
			}
		}

		public static void EnableCollider(GameObject obj, bool status) {
			if ( obj ) {
				var colliders = obj.GetComponentsInChildren<Collider>();
				foreach ( var collider in colliders ) {
					collider.enabled = status;
				}
			}
		}

		/// <summary>
		/// True when obj has an Explodable component or carries the ExploderObject.Tag tag.
		/// </summary>
		public static bool IsExplodable(GameObject obj) {
			bool result = (obj.GetComponent<Explodable>() != null);
			if ( !result ) {
				result = obj.CompareTag(ExploderObject.Tag);
			}

			return result;
		}
	}

}
