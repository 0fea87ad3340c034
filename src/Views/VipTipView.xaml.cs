using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ElraTec.ViewModels;

using System.Windows.Interop;

using System.Windows.Threading;

namespace ElraTec.Views
{
    /// <summary>
    /// VipTipView.xaml 的交互逻辑
    /// </summary>
    public partial class VipTipView : UserControl
    {

        /// <summary>
        /// Plain control with no view model of its own; the caller sets a VipTipViewModel as
        /// DataContext.
        /// </summary>
        public VipTipView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => ShowMsg((e.NewValue as VipTipViewModel)?.Msg);
        }

        /// <summary>
        /// 提示信息中 &lt;red&gt;…&lt;/red&gt; 标出的部分显示为红色
        /// </summary>
        private void ShowMsg(string text)
        {
            msg.Inlines.Clear();
            var parts = (text ?? string.Empty).Split(new[] { "<red>", "</red>" }, System.StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                var run = new Run(parts[i]);
                if (i % 2 == 1)
                {
                    run.Foreground = Brushes.Red;
                }

                msg.Inlines.Add(run);
            }
        }
    }
}
