/*
 * A Text subclass that builds its own glyph mesh from a copy of its text in which each emoji in
 * four Unicode ranges is a single U+FFFD, so the generator reserves one glyph slot per emoji. It
 * relies on an EmojiSupport on the same object, which the emojiSupport property adds when missing.
 * That component supplies the replacement string and afterwards, as a mesh effect, rewrites the
 * emoji slots. Shortcode conversion for the text queries is cached separately here, in _prevText
 * and _formattetText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Elnonia.EmojiAssist
{
    [ExecuteInEditMode]
    public class TextWithEmojiSupport : Text
    {
        /// <summary>
        /// Shared by all instances; NewPopulate only logs when it is set.
        /// </summary>
        public static bool InputIsAppending = false;
        public static bool _verbose = false;
        private float _fontHeight;
        private float _fontWidth;
        public float ImageScale = 1f;

        /// <summary>
        /// Reading this adds an EmojiSupport when none exists, so even querying shortCodesEnabled
        /// can modify the GameObject.
        /// </summary>
        EmojiSupport emojiSupport
        {
            get
            {
                EmojiSupport tempme = this.gameObject.GetComponent<EmojiSupport>();
                if (tempme == null)
                {
                    tempme = this.gameObject.AddComponent<EmojiSupport>();
                }
                return tempme;
            }
        }
        public bool shortCodesEnabled
        {
            get
            {
                return this.emojiSupport.shortCodesEnabled;
            }
            set
            {
                this.emojiSupport.shortCodesEnabled = value;
            }
        }

        /// <summary>
        /// Four-vertex scratch buffer reused for every quad in the populate methods.
        /// </summary>
        UIVertex[] m_TempVerts = new UIVertex[4];

        string _prevText = string.Empty;
        string _formattetText = string.Empty;

        /// <summary>
        /// Same conversion cache as EmojiSupport.Text, applied to this.text: it recomputes only
        /// when the text changed or the cache is empty, and passes colon-free text through
        /// unchanged.
        /// </summary>
        string _text
        {
            get
            {
                string txt = this.text;
                if (shortCodesEnabled)
                {
                    if (System.String.IsNullOrEmpty(_prevText) || _prevText != txt)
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

        }


        public string TextEmojified
        {
            get
            {
                return _text;
            }
        }

        public string TextUnemojified
        {
            get
            {
                return _text.Unemojify();
            }
        }

        /// <summary>
        /// Counts code points of the converted text that fall in the four emoji ranges and returns
        /// that count; every other code point adds to numNormal. Example: two letters followed by
        /// 0x1F600 return 1 with numNormal 2.
        /// </summary>
        public int CountNumberOfEmojiAvail(out int numNormal)
        {
            int res = 0;
            numNormal = 0;
            foreach (int p in _text.AsCodePoints())
            {
                if (p >= 0x1f600 && p <= 0x1f64f)  // U+1F600 - U+1F64F emoticons
                {
                    res++;
                }
                else if (p >= 0x2700 && p <= 0x27bf)  // U+2700 - U+27BF Dingbats
                {
                    res++;

                }
                else if (p >= 0x1f680 && p <= 0x1f6c0)  // U+1F680 - U+1F6C0 Transport and map
                {
                    res++;
                }
                else if (p >= 0x1f300 && p <= 0x1f5ff)
                {
                    res++;
                }
                else
                {
                    numNormal += 1;
                }

            }
            return res;
        }

        /// <summary>
        /// Delegates to EmojiSupport, whose Text reads this same component, so the result follows
        /// this.text through EmojiSupport's own shortcode cache.
        /// </summary>
        string _textAsStringWithEmojisReplacedWithInvalidChar
        {
            get
            {
                return emojiSupport.TextAsStringWithEmojisReplacedWithInvalidChar;
            }
        }

        public string TextWithEmojisAsReplacementChars
        {
            get
            {
                return emojiSupport.TextWithEmojisAsReplacementChars;
            }
        }
        /// <summary>
        /// Drops the four emoji ranges from _text, using this component's cache instead of
        /// EmojiSupport's.
        /// </summary>
        public string TextAsStringWithOutEmojisInIT
        {
            get
            {
                string procstr = string.Empty;
                foreach (int p in _text.AsCodePoints())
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
        /// Replaces Text's own mesh generation; mesh effects, including EmojiSupport.ModifyMesh,
        /// run on the result afterwards.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            NewPopulate(toFill);
        }

        /// <summary>
        /// Reports what the generator last produced, which after NewPopulate is the replacement
        /// string, so each emoji counts once.
        /// </summary>
        public int GetCharCnt()
        {
            return this.cachedTextGenerator.characterCount;
        }
        public int GetCharCntVis()
        {
            return this.cachedTextGenerator.characterCount;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Lays out the replacement string with the component's generation settings, then copies
        /// the generator's vertices into toFill as quads scaled by 1 / pixelsPerUnit; for example,
        /// a pixelsPerUnit of 2 halves every position. The font-texture callback flag is raised for
        /// the duration and cleared at the end. Without a font, nothing is generated.
        /// </summary>
        void NewPopulate(VertexHelper toFill)
        {
            if (font == null)
                return;
            if (InputIsAppending)
            {
                Debug.Log("input is changing text ignore it ");
            }
            if(_verbose) Debug.Log("New populate");
            m_DisableFontTextureRebuiltCallback = true;
            Vector2 extents = rectTransform.rect.size;
            var settings = GetGenerationSettings(extents);
            cachedTextGenerator.Populate(_textAsStringWithEmojisReplacedWithInvalidChar, settings);

            Rect rect = rectTransform.rect;

            Vector2 textAnchorPivot = GetTextAnchorPivot(alignment);
            Vector2 zero = Vector2.zero;
            // Picks the rect corner the alignment anchors to. The difference after
            // PixelAdjustPoint is the snapping offset added to every vertex, and the second branch
            // below skips that addition when it is zero.
            zero.x = (textAnchorPivot.x == 1f) ? rect.xMax : rect.xMin;
            zero.y = (textAnchorPivot.y == 0f) ? rect.yMin : rect.yMax;
            Vector2 vector3 = PixelAdjustPoint(zero) - zero;
            IList<UIVertex> verts = cachedTextGenerator.verts;
            float unitsPerPixel = 1 / pixelsPerUnit;

            // The final four vertices, one quad, are not copied; when fewer than four exist, the
            // loops do not run.
            int vertexCount = verts.Count - 4;
            toFill.Clear();
            if (vector3 != Vector2.zero)
            {
                for (int i = 0; i < vertexCount; ++i)
                {
                    // i & 3 cycles through slots 0 to 3, and every fourth vertex completes a quad
                    // that is handed to toFill.
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    m_TempVerts[tempVertsIndex].position.x += vector3.x;
                    m_TempVerts[tempVertsIndex].position.y += vector3.y;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(m_TempVerts);
                }
            }
            else
            {
                for (int i = 0; i < vertexCount; ++i)
                {
                
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;

                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(m_TempVerts);
                }
            
            }
            m_DisableFontTextureRebuiltCallback = false;
        }

        void Update()
        {
        }

        /// <summary>
        /// Same steps as NewPopulate, but it lays out the converted _text directly, so emoji are
        /// not reduced to a single placeholder.
        /// </summary>
        void OrgPopulate(VertexHelper toFill)
        {

            if (font == null)
                return;

            m_DisableFontTextureRebuiltCallback = true;
            Vector2 extents = rectTransform.rect.size;
            var settings = GetGenerationSettings(extents);
            cachedTextGenerator.Populate(_text, settings);
            Rect rect = rectTransform.rect;
            Vector2 textAnchorPivot = GetTextAnchorPivot(alignment);
            Vector2 zero = Vector2.zero;
            zero.x = (textAnchorPivot.x == 1f) ? rect.xMax : rect.xMin;
            zero.y = (textAnchorPivot.y == 0f) ? rect.yMin : rect.yMax;
            Vector2 vector3 = PixelAdjustPoint(zero) - zero;
            IList<UIVertex> verts = cachedTextGenerator.verts;
            float unitsPerPixel = 1 / pixelsPerUnit;
            int vertexCount = verts.Count - 4;
            toFill.Clear();
            if (vector3 != Vector2.zero)
            {
                for (int i = 0; i < vertexCount; ++i)
                {
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    m_TempVerts[tempVertsIndex].position.x += vector3.x;
                    m_TempVerts[tempVertsIndex].position.y += vector3.y;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(m_TempVerts);
                }
            }
            else
            {
                for (int i = 0; i < vertexCount; ++i)
                {
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(m_TempVerts);
                }
            }
            m_DisableFontTextureRebuiltCallback = false;
        }

    }
}
