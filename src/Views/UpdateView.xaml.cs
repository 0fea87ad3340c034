/*
 * Code-behind for an update control that keeps its UpdateViewModel in a dependency property, so
 * ReactiveUI's IViewFor contract and XAML bindings share one stored value.
 */
using System.Windows;
using System.Windows.Controls;
using ElraTec.ViewModels;
using ReactiveUI;
using Notification.Wpf;
using System.Text.Json;

namespace ElraTec.Views
{
    /// <summary>
    /// UpdateView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateView : UserControl,IViewFor<UpdateViewModel>
    {

        /// <summary>
        /// This is the backing store for ViewModel, and it stays null until something assigns it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
           nameof(ViewModel), typeof(UpdateViewModel), typeof(UpdateView), new PropertyMetadata(default(UpdateViewModel)));

        public UpdateView()
        {
            InitializeComponent();
        }

        public UpdateViewModel ViewModel
        {
            get { return (UpdateViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// 赋值
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // The untyped setter casts, so assigning anything other than an UpdateViewModel or
            // null throws InvalidCastException.
            set { ViewModel = (UpdateViewModel)value; }
        }
        
    }
}
