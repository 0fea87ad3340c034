/*
 * Code-behind that only loads the XAML; its list box selection handler has an empty body.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElraTec.Views
{
    /// <summary>
    /// S2TEditView.xaml 的交互逻辑
    /// </summary>
    public partial class S2TEditView : UserControl
    {
        public S2TEditView()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
