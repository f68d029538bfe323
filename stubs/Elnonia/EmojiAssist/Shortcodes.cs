// Stand-in for the EmojiAssist library's shortcode table (Elnonia.EmojiAssist.Shortcodes), with a short list of common codes.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Elnonia.EmojiAssist
{
	public static class Shortcodes
	{
		private static readonly Dictionary<string, int> s_Codes = new Dictionary<string, int>
		{
			{ "smile", 0x1F604 },
			{ "smiley", 0x1F603 },
			{ "grinning", 0x1F600 },
			{ "grin", 0x1F601 },
			{ "joy", 0x1F602 },
			{ "laughing", 0x1F606 },
			{ "wink", 0x1F609 },
			{ "blush", 0x1F60A },
			{ "heart_eyes", 0x1F60D },
			{ "sunglasses", 0x1F60E },
			{ "thinking", 0x1F914 },
			{ "neutral_face", 0x1F610 },
			{ "unamused", 0x1F612 },
			{ "cry", 0x1F622 },
			{ "sob", 0x1F62D },
			{ "angry", 0x1F620 },
			{ "rage", 0x1F621 },
			{ "scream", 0x1F631 },
			{ "open_mouth", 0x1F62E },
			{ "slightly_smiling_face", 0x1F642 },
			{ "upside_down_face", 0x1F643 },
			{ "thumbsup", 0x1F44D },
			{ "+1", 0x1F44D },
			{ "thumbsdown", 0x1F44E },
			{ "-1", 0x1F44E },
			{ "clap", 0x1F44F },
			{ "wave", 0x1F44B },
			{ "ok_hand", 0x1F44C },
			{ "pray", 0x1F64F },
			{ "muscle", 0x1F4AA },
			{ "heart", 0x2764 },
			{ "broken_heart", 0x1F494 },
			{ "fire", 0x1F525 },
			{ "star", 0x2B50 },
			{ "tada", 0x1F389 },
			{ "trophy", 0x1F3C6 },
			{ "checkered_flag", 0x1F3C1 },
			{ "airplane", 0x2708 },
			{ "helicopter", 0x1F681 },
			{ "rocket", 0x1F680 },
			{ "car", 0x1F697 },
			{ "boom", 0x1F4A5 },
			{ "100", 0x1F4AF },
			{ "eyes", 0x1F440 },
			{ "poop", 0x1F4A9 },
		};

		private static readonly Regex s_Pattern = new Regex(@":([a-z0-9_+\-]+):", RegexOptions.Compiled);

		private static Dictionary<string, string> s_Names;

		// Replaces each known :code: by its emoji; unknown codes and other text stay as they are.
		public static string Emojify(string text)
		{
			return s_Pattern.Replace(text, match =>
			{
				int codePoint;
				return s_Codes.TryGetValue(match.Groups[1].Value, out codePoint) ? char.ConvertFromUtf32(codePoint) : match.Value;
			});
		}

		// Replaces each emoji of the table by its :code: (the first code listed for it); the inverse of Emojify.
		public static string Unemojify(this string text)
		{
			if (s_Names == null)
			{
				var names = new Dictionary<string, string>();
				foreach (KeyValuePair<string, int> code in s_Codes)
				{
					string emoji = char.ConvertFromUtf32(code.Value);
					if (!names.ContainsKey(emoji))
					{
						names.Add(emoji, ":" + code.Key + ":");
					}
				}
				s_Names = names;
			}
			var result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				int length = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1;
				string name;
				if (s_Names.TryGetValue(text.Substring(i, length), out name))
				{
					result.Append(name);
				}
				else
				{
					result.Append(text, i, length);
				}
				i += length - 1;
			}
			return result.ToString();
		}
	}
}
