// Stand-in for ReactiveUI.Wpf (not served here): only what ElraTec uses.
// ReactiveUI runs Register while any ReactiveObject is first made, also in tests without WPF, so
// nothing here may load a WPF type until a WPF object is really handled: types are checked by name.
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Splat;

namespace ReactiveUI.Wpf
{
    /// <summary>Registers the WPF services; ReactiveUI finds this class by its name.</summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
            if (!ModeDetector.InUnitTestRunner())
            {
                RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherScheduler.Current);
            }
        }

        internal static bool Is(Type type, string fullName)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == fullName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

namespace ReactiveUI
{
    /// <summary>A FrameworkElement view is active from Loaded until Unloaded.</summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => Wpf.Registrations.Is(view, "System.Windows.FrameworkElement") ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var fe = (FrameworkElement)view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => fe.Loaded += h, h => fe.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => fe.Unloaded += h, h => fe.Unloaded -= h).Select(_ => false);
            return loaded.Merge(unloaded).StartWith(fe.IsLoaded).DistinctUntilChanged();
        }
    }

    /// <summary>Observes a property backed by a static <c>NameProperty</c> DependencyProperty.</summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
            !beforeChanged && Wpf.Registrations.Is(type, "System.Windows.DependencyObject")
            && Field(type, propertyName)?.FieldType.FullName == "System.Windows.DependencyProperty" ? 4 : 0;

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var descriptor = DependencyPropertyDescriptor.FromProperty((DependencyProperty)Field(type, propertyName).GetValue(null), type);
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        private static FieldInfo Field(Type type, string propertyName) =>
            type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
    }

    /// <summary>Binds a bool to a Visibility: true Visible, false Collapsed.</summary>
    public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(bool) && toType.FullName == "System.Windows.Visibility" ? 10 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is true ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }
    }
}
