using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ElraTec.ViewModels;

namespace ElraTec.Views
{
    /// <summary>
    /// AboutView.xaml 的交互逻辑
    /// </summary>
    public partial class AboutView : UserControl, IViewFor<AboutViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(AboutViewModel), typeof(AboutView));

        public AboutView()
        {
            InitializeComponent();
            ViewModel = new AboutViewModel();
            DataContext = ViewModel;
        }

        public AboutViewModel ViewModel
        {
            get => (AboutViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AboutViewModel)value;
        }
    }
}
