/*
 * Adds emoji rendering to a UI Text by rewriting its mesh. It converts colon shortcodes through
 * Shortcodes.Emojify and caches the result, and for a plain Text it writes that result back into
 * the component every frame. During mesh modification, each code point of the converted text is
 * matched in order to one six-vertex quad. Emoji quads get zero alpha, uv1 coordinates from
 * EmojiResources.RenderGlyph and EmojiFontCache.GetUVs, and a square shape, while skin tone
 * modifiers and FE0F collapse to zero width and pull later glyphs left. When a
 * TextWithEmojiSupport is present it builds the mesh itself, and this component only
 * post-processes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

namespace Elnonia.EmojiAssist
{
    [ExecuteInEditMode]
    [AddComponentMenu("UI/Emoji/EmojiSupport", 14)]
    [RequireComponent(typeof(UnityEngine.UI.Text))]
    public class EmojiSupport : BaseMeshEffect
    {

        [SerializeField]
        private bool _verbose = false;
        public bool shortCodesEnabled = true;
        /// <summary>
        /// Raw text seen at the last conversion; comparing against it lets Text and Update skip
        /// Shortcodes.Emojify when nothing changed. It is serialized but hidden, so the cache is
        /// stored with the component.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private string _prevText = string.Empty;
        /// <summary>
        /// Cached output for _prevText: the text unchanged when it has no colon, otherwise the
        /// Emojify result.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private string _formattetText = string.Empty;

        protected EmojiSupport()
        {
        }

        /// <summary>
        /// True only for a plain Text. A TextWithEmojiSupport is also a Text, so it is checked
        /// first and excluded, which keeps Update from writing converted text into a component that
        /// runs its own conversion.
        /// </summary>
        bool siblingIsText
        {
            get
            {
                if (GetComponent<TextWithEmojiSupport>() != null) return false;
                UnityEngine.UI.Text text = GetComponent<UnityEngine.UI.Text>();
                if (text != null) { return true; } else return false;
            }
        }
        public bool TextComponentIsNativeImpl
        {
            get
            {
                return siblingIsText;
            }
        }
        /// <summary>
        /// Prefers the TextWithEmojiSupport on this object and otherwise falls back to the plain
        /// Text; RequireComponent guarantees that some Text exists.
        /// </summary>
        public UnityEngine.UI.Text textComponent
        {
            get
            {
                if (GetComponent<TextWithEmojiSupport>() != null)
                {
                    return (UnityEngine.UI.Text)GetComponent<TextWithEmojiSupport>();
                }
                else
                {
                    return GetComponent<UnityEngine.UI.Text>();
                }
            }
        }

        /// <summary>
        /// Gives the text the shared emoji font material when it has none. At play time it also
        /// attaches InputFieldEmojiSupport to a parent InputField that renders through this Text.
        /// The isPlaying check matters because InputFieldEmojiSupport destroys itself when added in
        /// edit mode.
        /// </summary>
        void OnEnable()
        {

            UnityEngine.UI.Text targetGraphic = this.textComponent;
            if (targetGraphic.material == null)
            {
                Debug.Log("setting font material");
                targetGraphic.material = EmojiFontCache.Instance.fontMat;
            }
            if (Application.isPlaying)
            {
                if (this.transform.parent != null)
                {
                    if (this.transform.parent.GetComponent<UnityEngine.UI.InputField>() != null)
                    {
                        var temp = this.transform.parent.GetComponent<UnityEngine.UI.InputField>();
                        // Only when this Text is the field's own text component, and only once:
                        // the null check stops a second copy being added on each enable.
                        if (temp.textComponent == this.GetComponent<UnityEngine.UI.Text>() && temp.GetComponent<InputFieldEmojiSupport>() == null)
                        {
                            temp.gameObject.AddComponent<InputFieldEmojiSupport>();
                        }
                    }
                }
            }
        }
        void OnDestroy()
        {
            // Removes the material that OnEnable and Update assign to the Text.
            GetComponent<UnityEngine.UI.Text>().material = null;
        }

        /// <summary>
        /// Returns the component's text with shortcodes converted when enabled, otherwise the raw
        /// text. Conversion runs only when the raw text differs from _prevText or _prevText is
        /// empty, and text without a colon passes through untouched. For example, reading it twice
        /// with "hi :x" calls Emojify once and then returns the cached string. The setter writes
        /// the raw value, so the next read converts it.
        /// </summary>
        public string Text
        {
            get
            {
                string txt = GetComponent<UnityEngine.UI.Text>().text;
                if (shortCodesEnabled)
                {
                    if (String.IsNullOrEmpty(_prevText) || _prevText != txt)
                    {
                        _prevText = txt;

                        
                        //if without any known emojis or : then dont process
                        if (!txt.Contains(":"))
                        { 
                            _formattetText = txt;
                        }
                        else
                        {
                        _formattetText = Shortcodes.Emojify(txt);
                        }


                    }
                    return _formattetText;
                }
                else
                {
                    return txt;
                }
            }
            set
            {
                this.textComponent.text = value;
            }
        }
        #region EFFECT stuff

        /// <summary>
        /// Runs every frame, including in the editor. It first forces the shared emoji material
        /// onto the text. Then, for a plain Text only, it converts shortcodes and writes the result
        /// back, so the generated mesh contains the actual emoji code points that ProcessTextVerts
        /// looks for.
        /// </summary>
        void Update()
        {


            UnityEngine.UI.Text targetGraphic = this.textComponent;
            Material mat = EmojiFontCache.Instance.fontMat;
            if (targetGraphic.material != mat)
            {
                targetGraphic.material = mat;
            }

            if (shortCodesEnabled)
            {
                if (siblingIsText)
                {
                    string txt = targetGraphic.text;
                    if (String.IsNullOrEmpty(_prevText) || _prevText != txt)
                    {
                        _prevText = txt;
                        //if without any known emojis or : then dont process
                        if (!txt.Contains(":"))
                        {
                            _formattetText = txt;
                        }
                        else
                        {
                            _formattetText = Shortcodes.Emojify(txt);
                        }
                    }

                    // Written on every frame, whether or not the cache was refreshed above.
                    this.textComponent.text = _formattetText;
                }
            }
            // Fallback for a material that is still null: the static EmojiFontCache.Material is
            // used instead.
            if (targetGraphic.material == null) { targetGraphic.material = EmojiFontCache.Material; }
        }
        /// <summary>
        /// Forces a full rebuild of the text graphic by toggling the GameObject off around the
        /// dirty calls. The original activeSelf is then restored, so an object that was inactive
        /// stays inactive.
        /// </summary>
        public void SetDirty()
        {
            bool old = gameObject.activeSelf;
            gameObject.SetActive(false);
            graphic.SetVerticesDirty();
            graphic.SetAllDirty();
            gameObject.SetActive(old);
        }


        /// <summary>
        /// Copies Text code point by code point, putting a single U+FFFD in place of anything in
        /// the emoticon, dingbat, transport and 0x1F300–0x1F5FF ranges. U+FFFD is one UTF-16 unit,
        /// so 0x1F600, stored as a surrogate pair, becomes one char. TextWithEmojiSupport feeds
        /// this string to its text generator so that each emoji takes one glyph slot.
        /// </summary>
        public string TextAsStringWithEmojisReplacedWithInvalidChar
        {
            get
            {
                string procstr = String.Empty;
                foreach (int p in Text.AsCodePoints())
                {
                    if (p >= 0x1f600 && p <= 0x1f64f)  // U+1F600 - U+1F64F emoticons
                    {
                        procstr += char.ConvertFromUtf32(0xFFFD);
                    }
                    else if (p >= 0x2700 && p <= 0x27bf)  // U+2700 - U+27BF Dingbats
                    {
                        procstr += char.ConvertFromUtf32(0xFFFD);

                    }
                    else if (p >= 0x1f680 && p <= 0x1f6c0)  // U+1F680 - U+1F6C0 Transport and map
                    {
                        procstr += char.ConvertFromUtf32(0xFFFD);
                    }
                    else if (p >= 0x1f300 && p <= 0x1f5ff)
                    {
                        procstr += char.ConvertFromUtf32(0xFFFD);
                    }
                    else
                    {

                        string txt = char.ConvertFromUtf32(p);
                        int lene = procstr.Length;
                        procstr += txt;
                        // Logs when a kept code point needed a surrogate pair, meaning one above
                        // 0xFFFF outside the four ranges, such as 0x1F900; both halves are still
                        // appended.
                        if (procstr.Length > lene + 1)
                        {
                            Debug.LogError("Warning the string increasd more than one character");
                        }
                    }

                }
                return procstr;

            }
        }

        public string TextEmojified
        {
            get
            {
                return Text;
            }
        }

        public string TextUnemojified
        {
            get
            {
                return Text.Unemojify();
            }
        }

        /// <summary>
        /// Skin tone modifiers, 0x1F3FB through 0x1F3FF inclusive.
        /// </summary>
        public static bool IsEmojiModifier(int codePoint)
        {
            return codePoint >= 0x1f3fb && codePoint <= 0x1f3ff;
        }
        /// <summary>
        /// Only U+FE0F counts; any other variation selector is treated as an ordinary code point.
        /// </summary>
        public static bool IsVariationSelector(int codePoint)
        {
            return codePoint == 0xfe0f;
        }
        /// <summary>
        /// Inclusive on both ends.
        /// </summary>
        static bool InR(int val, int min, int max)
        {
            return (val >= min) && (val <= max);
        }

        /// <summary>
        /// Returns true for any code point in 0x1D000–0x1F9FF and for the 0x2700–0x27BF dingbat
        /// block, whose empty branch falls through to the final return true. It is also true for
        /// the listed BMP symbols and false for everything else. For example, 0x2764 is true
        /// through the dingbat block, 0x00A9 through the list, and 0x0041 is false. Skin tone
        /// modifiers fall in the first range, which is why ProcessTextVerts clears the emoji flag
        /// for them.
        /// </summary>
        public static bool IsEmojiChar(int codePoint)
        {

            if (InR(codePoint, 0x1d000, 0x1f9ff))
            {
                return true;
            }
            else if (codePoint == 0x1F915)
            {
                return true;
            }
            else if (codePoint >= 0x1F600 && codePoint <= 0x1F64F)
            {
            }  // U+1F600 - U+1F64F emoticons
            else if (codePoint >= 0x2700 && codePoint <= 0x27BF)
            { } // U+2700 - U+27BF Dingbats
            else if (codePoint >= 0x1f680 && codePoint <= 0x1F6C0)
            { } // U+1F680 - U+1F6C0 Transport and map
            else if (codePoint >= 0x1F300 && codePoint <= 0x1f5ff)
            { }
            else

  if (codePoint == 0x00A9 || codePoint == 0x00AE || codePoint == 0x203C || codePoint == 0x2049 || codePoint == 0x2122 || codePoint == 0x2139 || InR(codePoint, 0x2194, 0x2199)
                || InR(codePoint, 0x21A9, 0x21AA) || InR(codePoint, 0x231A, 0x231B) || InR(codePoint, 0x23E9, 0x23F3) || InR(codePoint, 0x23F8, 0x23FA) || codePoint == 0x2328 || codePoint == 0x23CF
                || InR(codePoint, 0x25AA, 0x25AB) || InR(codePoint, 0x25FB, 0x25FE) || codePoint == 0x25B6 || codePoint == 0x25C0 || InR(codePoint, 0x2600, 0x2604) || InR(codePoint, 0x2614, 0x2615)
                || InR(codePoint, 0x2622, 0x2623) || InR(codePoint, 0x262E, 0x262F) || InR(codePoint, 0x2638, 0x263A) || InR(codePoint, 0x2648, 0x2653) || InR(codePoint, 0x2665, 0x2666) || InR(codePoint, 0x2692, 0x2694)
                || InR(codePoint, 0x2696, 0x2697) || InR(codePoint, 0x269B, 0x269C) || InR(codePoint, 0x26A0, 0x26A1) || InR(codePoint, 0x26AA, 0x26AB) || InR(codePoint, 0x26B0, 0x26B1) || InR(codePoint, 0x26BD, 0x26BE)
                || InR(codePoint, 0x26C4, 0x26C5) || InR(codePoint, 0x26CE, 0x26CF) || InR(codePoint, 0x26D3, 0x26D4) || InR(codePoint, 0x26E9, 0x26EA) || InR(codePoint, 0x26F0, 0x26F5) || InR(codePoint, 0x26F7, 0x26FA)
                || codePoint == 0x260E || codePoint == 0x2611 || codePoint == 0x2618 || codePoint == 0x261D || codePoint == 0x2620 || codePoint == 0x2626 || codePoint == 0x262A || codePoint == 0x2660 || codePoint == 0x2663
                || codePoint == 0x2668 || codePoint == 0x267B || codePoint == 0x267F || codePoint == 0x2699 || codePoint == 0x26C8 || codePoint == 0x26D1 || codePoint == 0x26FD
                || InR(codePoint, 0x2708, 0x270D) || InR(codePoint, 0x2733, 0x2734) || InR(codePoint, 0x2753, 0x2755) || InR(codePoint, 0x2763, 0x2764) || InR(codePoint, 0x2795, 0x2797)
                || codePoint == 0x2702 || codePoint == 0x2705 || codePoint == 0x270F || codePoint == 0x2712 || codePoint == 0x2714 || codePoint == 0x2716 || codePoint == 0x271D || codePoint == 0x2721 || codePoint == 0x2728
                || codePoint == 0x2744 || codePoint == 0x2747 || codePoint == 0x274C || codePoint == 0x274E || codePoint == 0x2757 || codePoint == 0x27A1 || codePoint == 0x27B0 || codePoint == 0x27BF
                || codePoint == 0x3030 || codePoint == 0x303D || codePoint == 0x3297 || codePoint == 0x3299
                || InR(codePoint, 0x2934, 0x2935) || InR(codePoint, 0x2B05, 0x2B07) || InR(codePoint, 0x2B1B, 0x2B1C) || codePoint == 0x2B50 || codePoint == 0x2B55)
            {
            }
            else
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Same walk as TextAsStringWithEmojisReplacedWithInvalidChar, but code points in the four
        /// ranges are dropped instead of replaced.
        /// </summary>
        public string TextAsStringWithOutEmojisInIT
        {
            get
            {
                string procstr = String.Empty;
                foreach (int p in Text.AsCodePoints())
                {
                    if (p >= 0x1f600 && p <= 0x1f64f)  // U+1F600 - U+1F64F emoticons
                    {
                        // remove it
                    }
                    else if (p >= 0x2700 && p <= 0x27bf)  // U+2700 - U+27BF Dingbats
                    {
                        // remove it

                    }
                    else if (p >= 0x1f680 && p <= 0x1f6c0)  // U+1F680 - U+1F6C0 Transport and map
                    {
                        // remove it
                    }
                    else if (p >= 0x1f300 && p <= 0x1f5ff)
                    {
                        // remove it
                    }
                    else
                    {

                        string txt = char.ConvertFromUtf32(p);
                        int lene = procstr.Length;
                        procstr += txt;
                        if (procstr.Length > lene + 1)
                        {
                            Debug.LogError("Warning the string increasd more than one character");
                        }
                    }

                }
                return procstr;

            }
        }

        /// <summary>
        /// Produces the same output as TextAsStringWithEmojisReplacedWithInvalidChar, with the four
        /// ranges tested in one condition.
        /// </summary>
        public string TextWithEmojisAsReplacementChars
        {
            get
            {
                string procstr = String.Empty;
                foreach (int p in Text.AsCodePoints())
                {
                    if ((p >= 0x1f600 && p <= 0x1f64f)  // U+1F600 - U+1F64F emoticons

                        || (p >= 0x2700 && p <= 0x27bf)  // U+2700 - U+27BF Dingbats

                        || (p >= 0x1f680 && p <= 0x1f6c0)  // U+1F680 - U+1F6C0 Transport and map

                        || (p >= 0x1f300 && p <= 0x1f5ff))  // min and max

                    {
                        procstr += char.ConvertFromUtf32(0xFFFD);

                    }
                    else
                    {

                        string txt = char.ConvertFromUtf32(p);
                        int lene = procstr.Length;
                        procstr += txt;
                        if (procstr.Length > lene + 1)
                        {
                            Debug.LogError("Warning the string increasd more than one character");
                        }
                    }

                }
                return procstr;

            }
        }

        /// <summary>
        /// Walks the triangle stream six vertices, one character quad, at a time and pairs each
        /// quad with the next code point of Text through idx. A quad is skipped without advancing
        /// idx when there is no text, when the generator has no more characters than idx, or when
        /// the code points run out. lastOffsetX holds the total leftward shift from collapsed
        /// modifiers, so every later quad moves by the sum of the earlier modifier widths.
        /// </summary>
        void ProcessTextVerts(VertexHelper vh, ref List<UIVertex> verts)
        {
            int idx = 0;
            float lastOffsetX = 0;
            int[] cpoints = Text.AsCodePoints().ToArray();

            // The bound verts.Count - 5 keeps i + 5 inside the list; a trailing group of fewer
            // than six vertices is left unchanged.
            for (int i = 0; i < verts.Count - 5; i += 6)
            {               // foreach character has 6 UIVertexes
                if (cpoints == null || cpoints.Length == 0)
                    continue;
                Color32 color32;
                color32 = verts[i].color;

                IList<UICharInfo> charInfos = textComponent.cachedTextGenerator.characters;

                if (charInfos.Count <= idx)
                    continue;

                // Vertices 0 and 2 are opposite corners of the quad, so dims holds its absolute
                // width and height.
                Vector3 topLeft = verts[i].position;
                Vector3 botRight = verts[i + 2].position;
                Vector3 dims = (botRight - topLeft);
                dims.x = Mathf.Abs(dims.x);
                dims.y = Mathf.Abs(dims.y);
                if (idx >= cpoints.Length)
                    continue;
                int codepoint = cpoints[idx];
                int pmod = 0; // skin tone modifier
                // A skin tone modifier or FE0F directly after this code point is passed to
                // RenderGlyph along with it; the modifier's own quad is collapsed on the next
                // iteration.
                if (idx + 1 < cpoints.Length && EmojiSupport.IsEmojiModifier(cpoints[idx + 1]))
                {
                    pmod = cpoints[idx + 1];//skintone modifier if rights next to char
                }
                int pfe0f = 0; // variation selector FE0F
                if (idx + 1 < cpoints.Length && EmojiSupport.IsVariationSelector(cpoints[idx + 1]))
                {
                    pfe0f = cpoints[idx + 1];
                }

                string txt = char.ConvertFromUtf32(codepoint);

                bool currentCharIsEmoji = EmojiSupport.IsEmojiChar(codepoint);
                bool currentCharIsModifier = false;
                // Modifiers lie inside IsEmojiChar's first range, so the emoji flag is cleared
                // here to keep them from being rendered as separate images.
                if (EmojiSupport.IsEmojiModifier(codepoint) || EmojiSupport.IsVariationSelector(codepoint))
                {
                    currentCharIsModifier = true; //but this modifier will be applied on the last char 
                    currentCharIsEmoji = false;
                }
                float extraXOffset = 0; // offset for emoji modifier

                // Default uv1 for each quad vertex in the order tl, tr, br, br, bl, tl; both
                // branches below replace it.
                Vector2[] mCustomUV1 = new Vector2[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, 1f) };
                float width = Mathf.Max(topLeft.x, botRight.x) - Mathf.Min(topLeft.x, botRight.x);
                float height = Mathf.Max(topLeft.y, botRight.y) - Mathf.Min(topLeft.y, botRight.y);
                var textSize = new Vector2(width, height);
                float useDimsX = textSize.x;
                Vector2[] posChanges = null;
                if (currentCharIsEmoji)
                {
                    // Emoji quads get zero vertex alpha, and the emoji itself is addressed through
                    // uv1.
                    color32.a = 0;
                
                    Texture2D texx = EmojiResources.RenderGlyph(txt, codepoint, pmod, pfe0f);
                    Vector4 uvs = EmojiFontCache.GetUVs(txt, texx);
                    // V is flipped as 1 - v, so uvs.y feeds the top vertices and uvs.w the bottom
                    // ones, in the same vertex order as the default table.
                    mCustomUV1 = new Vector2[] { // uvs are 0->1 
                        new Vector2(uvs.x, 1- uvs.y), //1 tl
                        new Vector2(uvs.z, 1- uvs.y),// tr // z = max, w = min
                        new Vector2(uvs.z, 1- uvs.w), //  br

                        new Vector2(uvs.z, 1- uvs.w), //  br
                        new Vector2(uvs.x, 1- uvs.w), // bl
                        new Vector2(uvs.x, 1- uvs.y) //  tl

                    };
                    // For a quad taller than it is wide, half the excess height is taken from the
                    // top and half from the bottom, which makes it square; x never changes.
                    // Example: a 10 by 14 quad gives scaleSize.y = 2, so the top moves down 2 and
                    // the bottom up 2, leaving 10 by 10. A quad wider than it is tall is left as
                    // is.
                    Vector2 scaleSize = Vector2.zero;
                        if (dims.y > dims.x)
                        {
                                     scaleSize.y = (dims.y - dims.x);
                        }
                    scaleSize /= 2;
                    posChanges = new Vector2[] { new Vector2(scaleSize.x*-1, scaleSize.y*-1), new Vector2( scaleSize.x, scaleSize.y * -1f), new Vector2(scaleSize.x, scaleSize.y), new Vector2(scaleSize.x, scaleSize.y), new Vector2(scaleSize.x *-1, scaleSize.y), new Vector2(scaleSize.x * -1, scaleSize.y * -1)  };

                }
                else
                {
                    // A modifier or FE0F quad gets zero alpha and a negative offset equal to its
                    // own width.
                    if (currentCharIsModifier)
                    {
                        extraXOffset = -useDimsX;
                        color32.a = 0;
                    }
                    // Non-emoji quads get a uv1 of zero at every vertex.
                    mCustomUV1 = //uv map for shader 0 to 1 
                                 new Vector2[] { new Vector2(0, 0f),
                                new Vector2(0, 0f),
                                new Vector2(0, 0f),
                                new Vector2(0, 0f),
                                new Vector2(0, 0f),
                                new Vector2(0, 0f)
                                };
                }

                for (int j = 0; j < 6; ++j)
                { // 6 verts for each character
                    UIVertex vert = verts[i + j];
                    vert.uv1 = mCustomUV1[j];
                    vert.color = color32;
                    vert.position.x += lastOffsetX;
                    // Vertices 1, 2 and 3 are the right-hand corners. Moving them left by the
                    // width collapses a modifier quad to zero width while its left edge stays in
                    // place.
                    if (j == 1 || j == 2 || j == 3)
                    {
                        vert.position.x += extraXOffset; // as we jump to the next character give offset
                    }

                    if (posChanges != null)
                    {
                        vert.position.x += posChanges[j].x;
                        vert.position.y += posChanges[j].y;
                    }
                    verts[i + j] = vert;
                }
                // Example: a modifier 8 units wide makes every later quad in this pass shift 8
                // units left, closing the gap it would otherwise leave.
                lastOffsetX += extraXOffset;

                idx++; // current emoji.
            }
        }

        /// <summary>
        /// Call this to execute the fixup process.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            // Does nothing while the effect is inactive, leaving the mesh as the Text produced it.
            if (!IsActive())
            {
                return;
            }
            // The triangle stream gives six vertices per quad, which is the layout
            // ProcessTextVerts indexes. The helper is then cleared and refilled from the edited
            // list.
            List<UIVertex> verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            ProcessTextVerts(vh, ref verts);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);

        }
        #endregion // EFFECT
    }
}
