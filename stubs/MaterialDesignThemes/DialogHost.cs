// Stand-in for the MaterialDesignThemes package (not served here): only the members ElraTec calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

public class DialogSession
{
    internal readonly TaskCompletionSource<object> Result = new TaskCompletionSource<object>();
    internal DialogHost Host;
    public void Close(object parameter = null) => Host.CloseSession(this, parameter);
}

// Shows one dialog at a time in a modal overlay above its own content.
public class DialogHost : ContentControl
{
    public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();
    public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));
    private static readonly List<DialogHost> LoadedHosts = new List<DialogHost>();
    private DialogSession _session;
    private IInputElement _focusBefore;

    static DialogHost() => DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));

    public DialogHost()
    {
        Loaded += (s, e) => { if (!LoadedHosts.Contains(this)) LoadedHosts.Add(this); };
        Unloaded += (s, e) => LoadedHosts.Remove(this);
        // CanExecute is false while closed, so the command bubbles on to an outer host.
        CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => _session?.Close(e.Parameter), (s, e) => e.CanExecute = _session != null));
    }

    public object Identifier { get => GetValue(IdentifierProperty); set => SetValue(IdentifierProperty, value); }

    public static Task<object> Show(object content) => Show(content, null);

    public static Task<object> Show(object content, object dialogIdentifier)
    {
        var host = Find(dialogIdentifier);
        if (host == null || host._session != null)
            return Task.FromException<object>(new InvalidOperationException($"No free DialogHost {dialogIdentifier}"));
        host._session = new DialogSession { Host = host };
        host._focusBefore = Keyboard.FocusedElement;
        host.SetOpen(content);
        return host._session.Result.Task;
    }

    public static void Close(object dialogIdentifier) =>
        (GetDialogSession(dialogIdentifier) ?? throw new InvalidOperationException($"No open DialogHost {dialogIdentifier}")).Close();

    public static DialogSession GetDialogSession(object dialogIdentifier) => Find(dialogIdentifier)?._session;

    // No identifier: the only loaded host. Hosts already cut from their window (Unloaded still to come) don't count.
    private static DialogHost Find(object id)
    {
        var hosts = LoadedHosts.Where(h => PresentationSource.FromVisual(h) != null && (id == null || Equals(h.Identifier, id))).ToList();
        return hosts.Count == 1 ? hosts[0] : null;
    }

    internal void CloseSession(DialogSession session, object parameter)
    {
        if (session != _session) return;
        _session = null;
        SetOpen(null);
        _focusBefore?.Focus();
        session.Result.TrySetResult(parameter);
    }

    private void SetOpen(object content)
    {
        ApplyTemplate();
        var dialog = (ContentControl)GetTemplateChild("PART_Dialog");
        dialog.Content = content;
        ((UIElement)GetTemplateChild("PART_Overlay")).Visibility = content != null ? Visibility.Visible : Visibility.Collapsed;
        ((UIElement)GetTemplateChild("PART_Root")).IsEnabled = content == null;
        // Keyboard focus goes into the dialog, where CloseDialogCommand.Execute(x, null) routes from.
        if (content != null) Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { if (dialog.Content == content) dialog.Focus(); }));
    }
}
