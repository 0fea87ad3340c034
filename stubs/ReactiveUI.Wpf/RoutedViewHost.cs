// Stand-in for ReactiveUI.Wpf (not served here): only what ElraTec uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI
{
    /// <summary>Shows the view of the Router's current view model, found through ViewLocator.</summary>
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(
            nameof(Router), typeof(RoutingState), typeof(RoutedViewHost),
            new PropertyMetadata(null, (d, e) => ((RoutedViewHost)d).Follow((RoutingState)e.NewValue)));

        private IDisposable _current;

        public RoutedViewHost()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private void Follow(RoutingState router)
        {
            _current?.Dispose();
            _current = router?.CurrentViewModel.Subscribe(Show);
        }

        private void Show(IRoutableViewModel viewModel)
        {
            if (viewModel == null)
            {
                Content = null;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel) ?? throw new Exception($"Couldn't find view for '{viewModel}'.");
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
