using System.Windows.Controls;

namespace ElraTec.Views
{
    /// <summary>
    /// 转换完成提示，调用方把 CompleteViewModel 设为 DataContext
    /// </summary>
    public partial class CompleteView : UserControl
    {
        public CompleteView()
        {
            InitializeComponent();
        }
    }
}
