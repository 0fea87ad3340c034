// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): only the members ElraTec calls.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using static System.Windows.DependencyProperty;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors;

// Freezables held as property values, so bindings on actions reach the host's DataContext.
public static class Interaction
{
    private static readonly DependencyProperty TriggersProperty = RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
        if (triggers == null) obj.SetValue(TriggersProperty, triggers = new TriggerCollection(obj));
        return triggers;
    }
}

public class TriggerCollection : FreezableCollection<EventTrigger>
{
    internal TriggerCollection(DependencyObject host) => ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
    {
        foreach (EventTrigger t in e.NewItems ?? Array.Empty<EventTrigger>()) t.Attach(host);
    };
}

// Runs its actions when the host's CLR event named EventName fires.
[ContentProperty(nameof(Actions))]
public class EventTrigger : Freezable
{
    private static readonly DependencyPropertyKey ActionsKey = RegisterReadOnly(nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), null);
    private string _eventName;
    private object _host;
    private Delegate _handler;

    public EventTrigger() => SetValue(ActionsKey, new FreezableCollection<InvokeCommandAction>());
    public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsKey.DependencyProperty);

    public string EventName
    {
        get => _eventName;
        set { var host = _host; Attach(null); _eventName = value; Attach(host); }
    }

    internal void Attach(object host)
    {
        if (_handler != null) _host.GetType().GetEvent(_eventName).RemoveEventHandler(_host, _handler);
        _handler = null;
        _host = host;
        if (host == null || _eventName == null) return;
        var ev = host.GetType().GetEvent(_eventName) ?? throw new ArgumentException($"No event {_eventName} on {host}");
        // OnEvent(object, EventArgs) binds to any standard event type by contravariance.
        _handler = Delegate.CreateDelegate(ev.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
        ev.AddEventHandler(host, _handler);
    }

    private void OnEvent(object sender, EventArgs e)
    {
        foreach (var action in Actions) action.Invoke(e);
    }

    protected override Freezable CreateInstanceCore() => new EventTrigger();
}

public class InvokeCommandAction : Freezable
{
    public static readonly DependencyProperty CommandProperty = Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));
    public static readonly DependencyProperty CommandParameterProperty = Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));
    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public bool PassEventArgsToCommand { get; set; }

    internal void Invoke(object eventArgs)
    {
        var parameter = CommandParameter ?? (PassEventArgsToCommand ? eventArgs : null);
        if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
    }

    protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
}
