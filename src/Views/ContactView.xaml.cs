using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ElraTec.ViewModels;

namespace ElraTec.Views
{
    /// <summary>
    /// ContactView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactView : UserControl, IViewFor<ContactViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ContactViewModel), typeof(ContactView));

        public ContactView()
        {
            InitializeComponent();
            ViewModel = new ContactViewModel();
            DataContext = ViewModel;
        }

        public ContactViewModel ViewModel
        {
            get => (ContactViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ContactViewModel)value;
        }
    }
}
