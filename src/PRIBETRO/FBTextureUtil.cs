/*
 * Texture helpers: a readability pass that walks a hierarchy's renderers, materials and textures,
 * a solid-colour fill for a Texture2D, and two ways to save a Texture2D as a PNG file. SaveTexture
 * copies pixels on the CPU, so its source must be CPU-readable. SaveTextureNonReadable copies
 * through a temporary render texture on the GPU instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

namespace PRIBETRO
{
	public class FBTextureUtil {
		public static void SetTexturesDefault1024(List<GameObject> list) {
			foreach (GameObject obj in list) {
				SetTexturesDefault1024(obj);
			}

		}
		public static void SetTexturesDefault1024(GameObject[] list) {
			foreach (GameObject obj in list) {
				SetTexturesDefault1024(obj);
			}

		}
		public static void SetTexturesDefault1024(GameObject obj) {
		}

		public static void SetupTextureUltraHigh(Texture texture) {
		}

		public static void SetupTextureHigh(Texture texture, int textureSize = 2048) {
		}

		public static void SetupTextureMedium(Texture texture, int textureSize = 1024) {
		}

		public static void SetupTextureLow(Texture texture, int textureSize = 256) {
		}

		public static void SetTexturesDefaultHigh(GameObject obj) {
		}

		/// <summary>
		/// Setting this to readable works on android for reading the pixels
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="bReadable"></param>
		public static void MakeTexturesReadable(GameObject obj, bool bReadable) {
			// Textures come from FBMaterialUtil.GetAllTextures for every shared material of every
			// Renderer on the objects from Util.GetAllChildren. Any exception is logged and stops
			// the rest of the pass.
			try {
				List<GameObject> list = Util.GetAllChildren(obj);
				// iterate our children
				// Gets a list of all the renderers
				foreach (GameObject go in list) {
					Renderer[] renderers = go.GetComponents<Renderer>();
					foreach (Renderer r in renderers) {
						// iterates the materials
						foreach (Material m in r.sharedMaterials) {
							List<Texture> textures = FBMaterialUtil.GetAllTextures(m);
							foreach (Texture tex in textures) {
								MakeTextureReadable(tex, bReadable);
							}
						}// end foreach
					}// end foreach
				}// end foreach
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		public static void MakeTextureReadable(Texture texture, bool bReadable) {
			try {
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		public static void SetTexturePixelColours(Texture2D texture, int width, int height, Color32 color) {
			try {
				// Sizes the array to width * height and passes it to SetPixels32 for the whole top
				// mip level. Apply(false, false) uploads without rebuilding mipmaps and keeps the
				// texture readable. Errors log only the stack trace.
				Color32[] cols = new Color32[width * height];
				for (int i = 0; i < cols.Length; i++) {
					cols[i] = color;
				}
				texture.SetPixels32(cols);
				texture.Apply(false, false);
			} catch (Exception ex) {
				Debug.LogError(ex.StackTrace);
			}
		}

		public static void SaveTexture(Texture2D savedTexture, string path) {
			// GetPixels needs a readable source. The ARGB32 copy, made without mipmaps, is encoded
			// to PNG and destroyed before writing, and WriteAllBytes replaces any existing file.
			Texture2D dupeTexture = new Texture2D(savedTexture.width, savedTexture.height, TextureFormat.ARGB32, false);
			dupeTexture.SetPixels(0, 0, savedTexture.width, savedTexture.height, savedTexture.GetPixels());
			dupeTexture.Apply();
			byte[] bytes = dupeTexture.EncodeToPNG();
			UnityEngine.Object.DestroyImmediate(dupeTexture);
			File.WriteAllBytes(path, bytes);
		}

		public static void SaveTextureNonReadable(Texture2D texture, string path) {
			RenderTexture renderTex = RenderTexture.GetTemporary(
				texture.width,
				texture.height,
				0,
				RenderTextureFormat.Default,
				RenderTextureReadWrite.Linear);

			// ReadPixels reads from RenderTexture.active, so the blit target must stay active
			// while reading. Afterwards the previous active target is restored and the temporary
			// texture is released, all before encoding.
			Graphics.Blit(texture, renderTex);
			RenderTexture previous = RenderTexture.active;
			RenderTexture.active = renderTex;
			Texture2D readableText = new Texture2D(texture.width, texture.height);
			readableText.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
			readableText.Apply();
			RenderTexture.active = previous;
			RenderTexture.ReleaseTemporary(renderTex);

			byte[] bytes = readableText.EncodeToPNG();
			UnityEngine.Object.DestroyImmediate(readableText);
			File.WriteAllBytes(path, bytes);
		}
	}
}
