/*
 * Keeps one scene-wide component that packs emoji textures, keyed by a code point string, into a
 * shared render texture atlas and hands out each emoji's UV rectangle within it. Callers go
 * through the static Instance, GetUVs or SetNeedsEmoji; each addition or texture change updates
 * three parallel lists and recomputes every UV at once. Drawing is deferred: changes set a dirty
 * flag, and Update, OnEnable or Rebuild redraws all textures in list order onto a grid of equal
 * cells. The material exposes the atlas to a shader as _EmojiTex. In the editor outside play mode,
 * a rebuild is also queued every 30 frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elnonia.EmojiAssist
{
    [ExecuteInEditMode]
    public class EmojiFontCache : MonoBehaviour
    {
        /// <summary>
        /// Size used for both layout and drawing; it falls back to 512 by 512 until a render
        /// texture exists, so it matches the size of the temporary texture that Awake and Render
        /// then request.
        /// </summary>
        Vector2 renderTextureDimensions
        {
            get
            {
                if (renderTexture != null) return new Vector2(renderTexture.width, renderTexture.height);
                return new Vector2(512, 512);
            }
        }
        /// <summary>
        /// Takes effect on the next Update, which clears the flag and calls Rebuild.
        /// </summary>
        public static void QueueRebuild() => Instance.doRebuild = true;
        [SerializeField, HideInInspector]
        private bool verbose = false;
        [SerializeField, HideInInspector]
        bool dirty = true;
        [SerializeField]
        RenderTexture renderTexture;
        /// <summary>
        /// textureImages, textureKeys and textureUVs are parallel, so the entry at index i in each
        /// belongs to the same emoji and must be added, replaced and cleared together.
        /// </summary>
        [SerializeField, HideInInspector]
        List<Texture2D> textureImages;
        [SerializeField, HideInInspector]
        List<string> textureKeys;
        [SerializeField, HideInInspector]
        List<Vector4> textureUVs;
        /// <summary>
        /// Written by Render from the atlas size and read by UpdateUVs to turn pixel cell sizes
        /// into 0..1 UV fractions.
        /// </summary>
        [SerializeField, HideInInspector]
        float vpWidth, vpHeight;
        [SerializeField, HideInInspector]
        Vector2 offset = Vector2.zero;
        [SerializeField, HideInInspector]
        float drawWidth = 1.0f, drawHeight = 1.0f;

        /// <summary>
        /// Number of cells along each side of the atlas, so a 512-pixel texture gets 64-pixel
        /// cells, 8 per row.
        /// </summary>
        const float resolution = 8.0f;

        [SerializeField]
        private Shader emojiFontShader;
        [SerializeField]
        public Material fontMat;
        public static Material Material { get { return Instance.fontMat; } }
        private bool doRebuild = false;

        private static EmojiFontCache _instance;
        /// <summary>
        /// Finds an existing component in the scene, or else creates a new GameObject and adds one;
        /// AddComponent runs Awake, which also assigns _instance.
        /// </summary>
        public static EmojiFontCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<EmojiFontCache>();
                    if (_instance == null)
                    {
                        var cam = Camera.main;
                        GameObject go = null;
                        if (go == null)
                        {
                            go = new GameObject("EmojiFontCache");
                        }

                        _instance = go.AddComponent<EmojiFontCache>();
                        if (Application.isPlaying)
                            DontDestroyOnLoad(_instance);
                    }
                }
                return _instance;
            }
        }

        void Awake()
        {
            // A second component destroys its own GameObject, leaving the first as the shared
            // instance.
            if (_instance != null && _instance != this)
            {
                Debug.LogError($"Cannot have more than one EmojiFontCache instance.");
                GameObject.DestroyImmediate(gameObject);
            }
            else
            {
                _instance = this;
                if (renderTexture == null)
                {
                    renderTexture = RenderTexture.GetTemporary((int)renderTextureDimensions.x, (int)renderTextureDimensions.y, 16);
                }
                dirty = true;
                if (fontMat == null)
                    fontMat = new Material(emojiFontShader);
                // Binds the atlas to the material's _EmojiTex slot.
                fontMat.SetTexture("_EmojiTex", renderTexture);
                if (Application.isPlaying)
                    DontDestroyOnLoad(_instance);

                // The lists start empty on each Awake, so any serialized entries are dropped and
                // must be requested again.
                textureImages.Clear();
                textureKeys.Clear();
                textureUVs.Clear();
            }
        }

        /// <summary>
        /// Unlike _GetUVs, this marks the atlas dirty even when the same texture is passed again
        /// for an existing key.
        /// </summary>
        public void SetNeedsEmoji(string codePoint, Texture2D texture)
        {
            if (!textureKeys.Contains(codePoint))
            {
                dirty = true;
                textureKeys.Add(codePoint);
                textureImages.Add(texture);
                textureUVs.Add(new Vector4(0, 0, 1.0f, 1.0f));
                UpdateUVs();
            }
            else
            {
                var i = textureKeys.IndexOf(codePoint);
                textureImages[i] = texture;
                dirty = true;
                UpdateUVs();
            }
        }

        public static Vector4 GetUVs(string codePoint, Texture2D emoji_tex) => Instance._GetUVs(codePoint, emoji_tex);

        public Vector4 _GetUVs(string codePoint, Texture2D emoji_tex)
        {
            // Activating the object and enabling the component ensure that Update and OnEnable run
            // to draw the atlas; enabling a disabled component renders at once.
            gameObject.SetActive(true);
            enabled = true;

            if (!textureKeys.Contains(codePoint))
            {
                dirty = true;
                textureKeys.Add(codePoint);
                textureImages.Add(emoji_tex);
                textureUVs.Add(new Vector4(0, 0, 1.0f, 1.0f));
                UpdateUVs();
                // A new key's placeholder UV has already been replaced by UpdateUVs, so the last
                // entry holds its real cell.
                return textureUVs[textureUVs.Count - 1];
            }
            else
            {
                var i = textureKeys.IndexOf(codePoint);
                // When the same texture is requested again, the cached UV is returned without a
                // redraw.
                if (textureImages[i] != emoji_tex)
                {
                    dirty = true;
                    textureImages[i] = emoji_tex;
                    textureUVs[i] = new Vector4(0, 0, 1.0f, 1.0f);
                    UpdateUVs();
                }
                return textureUVs[i];
            }
        }

        /// <summary>
        /// Only empties the lists; dirty is not set, so the atlas keeps its old pixels until
        /// something triggers a render.
        /// </summary>
        public static void Clear()
        {
            Instance.textureImages.Clear();
            Instance.textureKeys.Clear();
            Instance.textureUVs.Clear();
        }

        public static void SetDirty() { Instance.dirty = true; }
        /// <summary>
        /// Render draws at once; toggling enabled runs OnEnable, which draws again, and dirty is
        /// left true so the next Update draws once more.
        /// </summary>
        public static void Rebuild() { Instance.dirty = true; Instance.Render(); Instance.enabled = false; Instance.enabled = true; Instance.dirty = true; }

        public Texture Texture
        {
            get { return renderTexture; }
        }

        int cnt;

        /// <summary>
        /// Counts frames only in edit mode, so a rebuild is queued on frames 0, 30, 60 and so on.
        /// </summary>
        void Update()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                if (cnt++ % 30 == 0)
                {
                    doRebuild = true;
                }
            }
            if (doRebuild)
            {
                doRebuild = false;
                Rebuild();
            }
            if (dirty)
            {
                // Re-enabling calls OnEnable, which renders and sets dirty again, so CheckRender
                // then renders a second time and leaves dirty false.
                enabled = false;
                enabled = true;
                CheckRender();
            }
        }
        void OnPostRender()
        {
            if (dirty)
            {
                CheckRender();
            }
        }

        void OnEnable()
        {
            Render();
            dirty = true;
        }

        void CheckRender()
        {
            if (dirty)
            {
                Render();
            }
        }

        void Render()
        {
            // Cleared first, so changes made while drawing do not mark the atlas dirty.
            dirty = false;

            // save current render target
            RenderTexture oldRt = RenderTexture.active;
            if (renderTexture == null)
            {
                renderTexture = RenderTexture.GetTemporary((int)renderTextureDimensions.x, (int)renderTextureDimensions.y, 16);
            }
            // render to our target
            RenderTexture.active = renderTexture;

            // Clearing to transparent removes cells of entries that are no longer in the list.
            GL.Clear(true, true, Color.clear);
            // LoadPixelMatrix maps drawing coordinates to pixels with the origin at the top left,
            // so each Rect below is in atlas pixels.
            GL.PushMatrix();
            vpWidth = renderTextureDimensions.x;
            vpHeight = renderTextureDimensions.y;

            // setup viewport
            GL.LoadPixelMatrix(0, vpWidth, vpHeight, 0);

            // draw a series of quads
            float h = 0, lineY = 0;
            float lineHeight = 0;
            int i = 0;
            foreach (var tex in textureImages)
            {
                // lineY is the horizontal offset within the current row and h is the row's top;
                // with a 512 atlas, index 10 lands at column 2, row 1, drawn at (128, 64, 64, 64).
                drawWidth = renderTextureDimensions.x / resolution;
                drawHeight = renderTextureDimensions.y / resolution;
                if (lineY + drawWidth > renderTextureDimensions.x)
                {
                    lineY = 0;
                    h += lineHeight;
                    lineHeight = 0;
                }

                if (lineHeight < drawHeight)
                {
                    lineHeight = drawHeight;
                }
                // A null texture is skipped, but its cell is still reserved so later indexes keep
                // matching their UVs.
                if (tex != null)
                {
                    UnityEngine.Graphics.DrawTexture(new Rect(lineY, h, drawWidth, drawHeight), tex);
                }
                lineY += drawWidth;
                i++;
            }

            GL.PopMatrix();
            GL.End();

            // Restores the previous render target so later rendering is not redirected into the
            // atlas.
            RenderTexture.active = oldRt;
        }

        /// <summary>
        /// Follows the same cell layout as Render, so entry i gets column i mod 8 and row i div 8,
        /// with both counted from zero.
        /// </summary>
        void UpdateUVs()
        {
            float lineHeight = 0, lineYStart = 0, lineY = 0;
            int cnt = 0;
            float x = 0, row = 0;
            foreach (var tex in textureImages)
            {
                drawWidth = renderTextureDimensions.x / resolution;
                drawHeight = renderTextureDimensions.y / resolution;
                if (lineYStart + drawWidth > renderTextureDimensions.x)
                {
                    lineYStart = 0;
                    lineY += lineHeight;
                    x = 0;
                    row++;
                    lineHeight = 0;
                }
                if (lineHeight < drawHeight)
                {
                    lineHeight = drawHeight;
                }
                Vector4 uvs = new Vector4(lineYStart / vpWidth, lineY / vpHeight, (lineYStart + drawWidth) / vpWidth, (lineY + drawHeight) / vpHeight);
                float tpW = drawWidth / vpWidth;
                float tpH = drawHeight / vpHeight;
                // Only this value is stored; with vpWidth 512, tpW is 0.125, so index 9 (column 1,
                // row 1) gets (0.125, 0.125, 0.25, 0.25) as xMin, yMin, xMax, yMax.
                uvs = new Vector4(tpW * x, tpH * row, tpW * x + tpW, tpH * row + tpH);
                textureUVs[cnt] = uvs;
                lineYStart += drawWidth;
                cnt++;
                x++;
            }
        }
    }
}
