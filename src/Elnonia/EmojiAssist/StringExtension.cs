/*
 * Lazily yields the Unicode code points of a string, joining each surrogate pair into one value.
 */
using System.Collections.Generic;

namespace Elnonia.EmojiAssist
{
    public static class StringExtension
    {
        public static IEnumerable<int> AsCodePoints(this string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                // Throws for an unpaired surrogate.
                int utf32 = char.ConvertToUtf32(s, i);

                yield return utf32;
                if (char.IsHighSurrogate(s, i))
                    i++; // surrogate pair ... need to skip the next part
            }
        }
    }
}
