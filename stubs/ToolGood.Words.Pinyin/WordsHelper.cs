// Stand-in for ToolGood.Words.Pinyin's WordsHelper (HasChinese only).
using System.Linq;

namespace ToolGood.Words.Pinyin
{
    public static class WordsHelper
    {
        /// <summary>True if the text holds a CJK ideograph (unified, extensions or compatibility).</summary>
        public static bool HasChinese(string content) => content != null && content.EnumerateRunes()
            .Any(r => r.Value is >= 0x3400 and <= 0x4DBF or >= 0x4E00 and <= 0x9FFF or >= 0xF900 and <= 0xFAFF or >= 0x20000 and <= 0x3FFFF);
    }
}
