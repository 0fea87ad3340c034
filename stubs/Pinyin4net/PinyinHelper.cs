// Stand-in for Pinyin4net's PinyinHelper: all readings of a Chinese character, from an embedded table.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Pinyin4net.Format;

namespace Pinyin4net
{
    public static class PinyinHelper
    {
        // pinyin.txt: 3755 GB2312 level-1 chars with Unihan kXHC1983 readings (else kHanyuPinyin/kMandarin), tone number (5 neutral), ü as v; "zhong1中忠…4中重…".
        private static readonly Dictionary<char, List<string>> Table = new();

        static PinyinHelper()
        {
            using var reader = new StreamReader(typeof(PinyinHelper).Assembly.GetManifestResourceStream("Pinyin4net.pinyin.txt"));
            for (string line, reading = null; (line = reader.ReadLine()) != null;)
            {
                int i = line.IndexOfAny("12345".ToCharArray());
                foreach (char c in line[i..])
                {
                    if (char.IsDigit(c)) reading = line[..i] + c;
                    else if (Table.TryGetValue(c, out var list)) list.Add(reading);
                    else Table[c] = new List<string> { reading };
                }
            }
        }

        /// <summary>All readings of ch in the given format; none for a Chinese character the table lacks; null if ch is not Chinese.</summary>
        public static string[] ToHanyuPinyinStringArray(char ch, HanyuPinyinOutputFormat format) =>
            Table.TryGetValue(ch, out var readings) ? readings.Select(r => Format(r, format ?? new())).Distinct().ToArray()
            : ch is >= '\u3400' and <= '\u9FFF' ? new string[0] : null;

        private static string Format(string reading, HanyuPinyinOutputFormat f)
        {
            string s = reading[..^1];
            int tone = reading[^1] - '0';
            bool mark = f.ToneType == HanyuPinyinToneType.WITH_TONE_MARK;
            s = s.Replace("v", mark || f.VCharType == HanyuPinyinVCharType.WITH_U_UNICODE ? "ü" : f.VCharType == HanyuPinyinVCharType.WITH_V ? "v" : "u:");
            if (mark && tone < 5)
            {
                // On a, else e, else the o of "ou", else the last vowel (m, n in syllables without one).
                int k = new[] { s.IndexOf('a'), s.IndexOf('e'), s.IndexOf("ou"), s.LastIndexOfAny("iouü".ToCharArray()), s.IndexOfAny("mn".ToCharArray()) }.First(x => x >= 0);
                s = s.Insert(k + 1, "\u0304\u0301\u030C\u0300"[tone - 1].ToString()).Normalize(NormalizationForm.FormC);
            }
            if (f.ToneType == HanyuPinyinToneType.WITH_TONE_NUMBER) s += tone;
            return f.CaseType == HanyuPinyinCaseType.UPPERCASE ? s.ToUpperInvariant() : s;
        }
    }
}
