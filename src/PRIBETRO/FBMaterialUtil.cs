/*
 * Walks GameObject hierarchies to gather shared materials and textures and to switch shader
 * keywords on those materials. The GameObject overloads visit each Renderer on an object and pass
 * every shared material to the matching Material overload. With cascade set, they then recurse
 * into the children returned by Util.GetChildren. Because sharedMaterials are used, keyword
 * changes reach every renderer that uses the same material asset. Some Material overloads enable a
 * keyword only when the matching texture property holds a texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIBETRO
{
	public class FBMaterialUtil : MonoBehaviour {
		/// <summary>
		/// Works depth-first: this object's materials come first, then each child's. The list can
		/// hold duplicates and null slots, as sharedMaterials returns them.
		/// </summary>
		public static List<Material> GetAlMaterials(GameObject go) {
			List<Material> list = new List<Material>();
			Renderer[] renderers = go.GetComponents<Renderer>();
			foreach (Renderer rend in renderers) {
				list.AddRange(rend.sharedMaterials);
			}
			List<GameObject> children = Util.GetChildren(go);
			foreach (GameObject child in children) {
				list.AddRange(GetAlMaterials(child));
			}
			return list;
		}

		/// <summary>
		/// Unlike GetAlMaterials, this reads only the first Renderer via GetComponent and walks
		/// transform children; textures come from GetAllTextures for each material.
		/// </summary>
		public static List<Texture> GetTextures(GameObject obj, bool recursive) {
			List<Texture> textures = new List<Texture>();
			Renderer renderer = obj.GetComponent<Renderer>();
			if (renderer) {
				foreach (Material material in renderer.sharedMaterials) {
					textures.AddRange(GetAllTextures(material));
				}
			}
			if (recursive) {
				foreach (Transform transform in obj.transform) {
					textures.AddRange(GetTextures(transform.gameObject, recursive));
				}
			}
			return textures;
		}

		// Function to setup a shader for diffuse metallic materials
		// based on the textures assigned
		public static bool SetupShaderFeaturesDiffuseMetallic(GameObject obj, bool cascade = true) {
			// A null or destroyed object is skipped. The result is false on every path, so callers
			// learn nothing from it.
			if (obj) {
				Renderer[] renderers = obj.GetComponents<Renderer>();
				foreach (Renderer rend in renderers) {
					// Iterate the materials
					foreach (Material mat in rend.sharedMaterials) {
						SetupShaderFeaturesDiffuseMetallic(mat);
					}
				}
				if (cascade) {
					List<GameObject> children = Util.GetChildren(obj);
					foreach (GameObject child in children) {
						SetupShaderFeaturesDiffuseMetallic(child, cascade);
					}
				}
			}
			return false;
		}

		public static bool SetupShaderFeaturesDiffuse(GameObject obj, bool cascade = true) {
			// Each recursive call has its own try, so an exception in one child's subtree is
			// logged there and the parent goes on to the next child.
			try {
				if (obj) {
					Renderer[] renderers = obj.GetComponents<Renderer>();
					foreach (Renderer rend in renderers) {
						// Iterate the materials
						foreach (Material mat in rend.sharedMaterials) {
							SetupShaderFeaturesDiffuse(mat);
						}
					}
					if (cascade) {
						List<GameObject> children = Util.GetChildren(obj);
						foreach (GameObject child in children) {
							SetupShaderFeaturesDiffuse(child, cascade);
						}
					}
				}
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
			return false;
		}

		public static bool SetupShaderFeatures(GameObject obj, bool cascade = true) {
			if (obj) {
				Renderer[] renderers = obj.GetComponents<Renderer>();
				foreach (Renderer rend in renderers) {
					// Iterate the materials
					foreach (Material mat in rend.sharedMaterials) {
						// Null material slots are skipped here, so the Material overload's error
						// log is not reached.
						if (mat) {
							SetupShaderFeatures(mat);
						}
					}
				}
				if (cascade) {
					List<GameObject> children = Util.GetChildren(obj);
					foreach (GameObject child in children) {
						SetupShaderFeatures(child, cascade);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Clears four keywords, then turns _METALLICGLOSSMAP back on when _MetallicGlossMap holds
		/// a texture. Since that keyword was just disabled, the IsKeywordEnabled test passes
		/// whenever the texture exists. Returns true for any non-null material.
		/// </summary>
		public static bool SetupShaderFeaturesDiffuseMetallic(Material mat) {
			if (mat) {
				bool b = true;
				mat.DisableKeyword("_NORMALMAP");
				mat.DisableKeyword("_METALLICGLOSSMAP");
				mat.DisableKeyword("_EMISSION");
				mat.DisableKeyword("_PARALLAXMAP");
				if (mat.HasProperty("_MetallicGlossMap")) {
					Texture texture = mat.GetTexture("_MetallicGlossMap");
					if (texture && !mat.IsKeywordEnabled("_METALLICGLOSSMAP")) {
						mat.EnableKeyword("_METALLICGLOSSMAP");
						b = true;
					}
				}
				return b;
			}
			return false;
		}

		/// <summary>
		/// Clears the same four keywords without looking at any texture, and returns true for any
		/// non-null material.
		/// </summary>
		public static bool SetupShaderFeaturesDiffuse(Material mat) {
			if (mat) {
				mat.DisableKeyword("_NORMALMAP");
				mat.DisableKeyword("_METALLICGLOSSMAP");
				mat.DisableKeyword("_EMISSION");
				mat.DisableKeyword("_PARALLAXMAP");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only enables keywords and never disables them. Returns true only if it switched on at
		/// least one keyword that was off. HasProperty guards shaders that lack a property: a
		/// shader with no _BumpMap leaves _NORMALMAP untouched.
		/// </summary>
		public static bool SetupShaderFeatures(Material mat) {
			if (!mat) {
				Debug.LogError("Material null");
				return false;
			}

			bool keywordEnabled = false;
			if (mat.HasProperty("_BumpMap")) {
				Texture texture = mat.GetTexture("_BumpMap");
				if (texture && !mat.IsKeywordEnabled("_NORMALMAP")) {
					mat.EnableKeyword("_NORMALMAP");
					keywordEnabled = true;
				}
			}
			if (mat.HasProperty("_MetallicGlossMap")) {
				Texture texture = mat.GetTexture("_MetallicGlossMap");
				if (texture && !mat.IsKeywordEnabled("_METALLICGLOSSMAP")) {
					mat.EnableKeyword("_METALLICGLOSSMAP");
					keywordEnabled = true;
				}
			}
			return keywordEnabled;
		}

		public static List<Texture> GetAllTextures(Material mat) {
			return new List<Texture>();
		}

		public static void GenerateDummyMaterials() {
		}

		/// <summary>
		/// This undoes the DIRECTIONAL part of DisableCommonShaderFeatures and
		/// SetupCommonShaderFeatures, so call it after them.
		/// </summary>
		public static void EnableDirectionalShaderFeatures(Material mat) {
			mat.EnableKeyword("DIRECTIONAL");
		}

		/// <summary>
		/// Disables all features that are custom in the inspector.
		/// </summary>
		/// <param name="mat">Mat.</param>
		public static void DisableCommonShaderFeatures(Material mat) {
			// A null mat throws before any keyword changes. The keyword list matches the one in
			// SetupCommonShaderFeatures.
			mat.DisableKeyword("DIRECTIONAL");
			mat.DisableKeyword("_NORMALMAP");
			mat.DisableKeyword("_METALLICGLOSSMAP");
			mat.DisableKeyword("_SPECGLOSSMAP");
			mat.DisableKeyword("_PARALLAXMAP");
			mat.DisableKeyword("_ALPHATEST_ON");
			mat.DisableKeyword("_ALPHABLEND_ON");
			mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			mat.DisableKeyword("_EMISSION");
			mat.DisableKeyword("_DETAIL_MULX2");
			mat.DisableKeyword("_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A");
			mat.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
			mat.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
			mat.DisableKeyword("LIGHTMAP_ON");
			mat.DisableKeyword("DIRLIGHTMAP_COMBINED");
			mat.DisableKeyword("DIRLIGHTMAP_SEPARATE");
			mat.DisableKeyword("DYNAMICLIGHTMAP_ON");
			mat.DisableKeyword("UNITY_HDR_ON");
			mat.DisableKeyword("_SPECGLOSSMAP");
			mat.DisableKeyword("LIGHTMAP_SHADOW_MIXING");
			mat.DisableKeyword("SHADOWS_SHADOWMASK");
		}

		/// <summary>
		/// Setups the shader features.
		/// </summary>
		/// <param name="mat">Mat.</param>
		public static void SetupCommonShaderFeatures(Material mat) {
			// Differs from DisableCommonShaderFeatures only by skipping materials with no shader;
			// a null mat still throws here when shader is read.
			Shader shader = mat.shader;
			if (shader) {
				// turn off directional
				mat.DisableKeyword("DIRECTIONAL");
				// turn off normal map
				mat.DisableKeyword("_NORMALMAP");
				// turn off metallic gloss map
				mat.DisableKeyword("_METALLICGLOSSMAP");
				mat.DisableKeyword("_SPECGLOSSMAP");
				mat.DisableKeyword("_PARALLAXMAP");
				mat.DisableKeyword("_ALPHATEST_ON");
				mat.DisableKeyword("_ALPHABLEND_ON");
				mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				mat.DisableKeyword("_EMISSION");
				mat.DisableKeyword("_DETAIL_MULX2");
				mat.DisableKeyword("_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A");
				mat.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
				mat.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
				mat.DisableKeyword("LIGHTMAP_ON");
				mat.DisableKeyword("DIRLIGHTMAP_COMBINED");
				mat.DisableKeyword("DIRLIGHTMAP_SEPARATE");
				mat.DisableKeyword("DYNAMICLIGHTMAP_ON");
				mat.DisableKeyword("UNITY_HDR_ON");
				mat.DisableKeyword("_SPECGLOSSMAP");
				mat.DisableKeyword("LIGHTMAP_SHADOW_MIXING");
				mat.DisableKeyword("SHADOWS_SHADOWMASK");
			}
		}
	}
}
