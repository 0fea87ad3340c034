// Stand-in for Pinyin4net.Format: the pinyin output format options.
namespace Pinyin4net.Format
{
    public enum HanyuPinyinCaseType { LOWERCASE }
    public enum HanyuPinyinVCharType { WITH_U_UNICODE }
    public enum HanyuPinyinToneType { WITH_TONE_NUMBER }

    public class HanyuPinyinOutputFormat
    {
        public HanyuPinyinCaseType CaseType { get; set; }
        public HanyuPinyinVCharType VCharType { get; set; }
        public HanyuPinyinToneType ToneType { get; set; }
    }
}
