// Stand-in for the EmojiAssist library's EmojiResources (kept in src, not under stubs/, because it calls CustomEmojiPack).
using UnityEngine;

namespace Elnonia.EmojiAssist
{
    public static class EmojiResources
    {
        /// <summary>
        /// The texture of one emoji, from the images under Resources/Emoji, named by the code point and the
        /// skin tone modifier or FE0F that follows it (a desktop player has no system emoji font to read).
        /// </summary>
        public static Texture2D RenderGlyph(string ch, int codepoint, int modifier, int variationSelector)
        {
            string text = char.ConvertFromUtf32(codepoint);
            if (modifier != 0)
            {
                text += char.ConvertFromUtf32(modifier);
            }
            else if (variationSelector != 0)
            {
                text += char.ConvertFromUtf32(variationSelector);
            }
            return CustomEmojiPack.GetGlyphForChar(text, null);
        }
    }
}
