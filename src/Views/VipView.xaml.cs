/*
 * Code-behind for the Vip control, which builds its own VipViewModel at construction and exposes
 * it both as DataContext for XAML bindings and through ReactiveUI's IViewFor contract.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using ElraTec.ViewModels;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace ElraTec.Views
{
    /// <summary>
    /// VipView.xaml 的交互逻辑
    /// </summary>
    public partial class VipView : UserControl, IViewFor<VipViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(VipViewModel), typeof(VipView), new PropertyMetadata(default(VipViewModel)));

        public VipView()
        {
            InitializeComponent();
            // The view model must exist before DataContext is set, because otherwise DataContext
            // would get null; setting it here makes the XAML bindings resolve against this
            // instance instead of an inherited context.
            ViewModel = new VipViewModel();
            this.DataContext = ViewModel;

            this.WhenActivated(d => { });
        }

        public VipViewModel ViewModel
        {
            get => (VipViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// 赋值
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (VipViewModel)value;
        }


    }
}
