/*
 * Holds one language entry as plain settable properties with no logic of its own, so any rules
 * about valid values sit in the code that fills and reads it.
 */
using System.Windows;
using System.Xml.XPath;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ElraTec.Util;

namespace ElraTec.ViewModels
{
    public class Lang
    {
        /// <summary>
        /// 中文
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 拼音
        /// </summary>
        public string Pinyin { get; set; }
        /// <summary>
        /// 英文
        /// </summary>
        public string Code { get; set; }

        public bool Auto { get; set; }
        public string Group { get; set; }
   


    }
}
