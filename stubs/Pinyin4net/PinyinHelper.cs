// Stand-in for Pinyin4net's PinyinHelper: all readings of a Chinese character, from an embedded table.
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        /// <summary>All readings of ch (lowercase, ü, tone number); none for a Chinese character the table lacks; null if ch is not Chinese.</summary>
        public static string[] ToHanyuPinyinStringArray(char ch, HanyuPinyinOutputFormat format) =>
            Table.TryGetValue(ch, out var readings) ? readings.Select(r => r.Replace('v', 'ü')).ToArray()
            : ch is >= '\u3400' and <= '\u9FFF' ? new string[0] : null;
    }
}
