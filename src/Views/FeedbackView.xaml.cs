/*
 * Code-behind for the feedback control, exposing a typed ViewModel dependency property for
 * ReactiveUI. The constructor sets DataContext to a fresh FeedbackViewModel, which is separate
 * from the ViewModel property. That property stays at its default until something assigns it.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using ElraTec.ViewModels;

namespace ElraTec.Views
{
    /// <summary>
    /// FeedbackView.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackView : UserControl, IViewFor<FeedbackViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(FeedbackViewModel), typeof(FeedbackView));

        /// <summary>
        /// InitializeComponent must run first so the XAML elements exist before the data context is
        /// set.
        /// </summary>
        public FeedbackView()
        {
            InitializeComponent();
            DataContext = new FeedbackViewModel();
        }

        public FeedbackViewModel ViewModel
        {
            get => (FeedbackViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Untyped IViewFor bridge that ReactiveUI uses; the setter casts, so assigning a value of
        /// another type throws.
        /// </summary>
        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FeedbackViewModel)value;
        }
    }
}
