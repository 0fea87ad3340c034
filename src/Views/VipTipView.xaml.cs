using System.Windows;
using System.Windows.Controls;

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
        /// Plain control with no view model; anything shown comes from its XAML.
        /// </summary>
        public VipTipView()
        {
            InitializeComponent();
           
        }
    }
}
