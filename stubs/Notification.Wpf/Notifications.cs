// Stand-in for the Notification.Wpf package (not served here): only the members ElraTec calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Notification.Wpf.Controls;
using Notification.Wpf.Core;

namespace Notification.Wpf
{
    public enum NotificationType { Success, Error }

    public class NotificationContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
        public NotificationTextTrimType TrimType { get; set; }
        public int RowsCount { get; set; }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public bool CloseOnClick { get; set; }
        public object Icon { get; set; }
    }

    // Shows toasts, on the UI thread, in the loaded NotificationArea named areaName.
    public class NotificationManager
    {
        public void Show(NotificationContent content, string areaName = "", int? width = null, int? cornerRadius = null) => Add(areaName, content.CloseOnClick, () =>
        {
            var trim = content.TrimType == NotificationTextTrimType.Trim && content.RowsCount > 0;
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            if (!string.IsNullOrEmpty(content.Title)) text.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold });
            text.Children.Add(new TextBlock
            {
                Text = content.Message, TextWrapping = TextWrapping.Wrap, TextTrimming = trim ? TextTrimming.CharacterEllipsis : TextTrimming.None,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight, LineHeight = 18, MaxHeight = trim ? 18 * content.RowsCount : double.PositiveInfinity,
            });
            var row = new DockPanel();
            if (content.Icon != null) row.Children.Add(new ContentPresenter { Content = content.Icon, Margin = new Thickness(0, 0, 10, 0) });
            row.Children.Add(text);
            var toast = new Border
            {
                Child = row, Width = width ?? 350, Padding = new Thickness(12), CornerRadius = new CornerRadius(cornerRadius ?? 4),
                Background = content.Background ?? (Brush)new BrushConverter().ConvertFrom(new[] { "#4CAF50", "#F44336" }[(int)content.Type]),
            };
            TextElement.SetForeground(toast, content.Foreground ?? Brushes.White);
            return toast;
        });

        public void Show(object content, string areaName = "") =>
            Add(areaName, false, () => new Border { Child = content as UIElement ?? new TextBlock { Text = $"{content}" } });

        private static void Add(string areaName, bool closeOnClick, Func<Border> build)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher?.CheckAccess() == false) { dispatcher.InvokeAsync(() => Add(areaName, closeOnClick, build)); return; }
            var area = NotificationArea.Find(areaName);
            if (area == null) return;
            var toast = build();
            toast.Margin = new Thickness(5);
            area.Items.Add(toast);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            void Remove() { timer.Stop(); area.Items.Remove(toast); }
            timer.Tick += (s, e) => Remove();
            if (closeOnClick) toast.MouseLeftButtonUp += (s, e) => Remove();
            timer.Start();
        }
    }
}

namespace Notification.Wpf.Core
{
    public enum NotificationTextTrimType { NoTrim, Trim }
}

namespace Notification.Wpf.Controls
{
    // Toasts stack vertically in it; found by Name while loaded.
    public class NotificationArea : ItemsControl
    {
        private static readonly List<NotificationArea> LoadedAreas = new List<NotificationArea>();

        public NotificationArea()
        {
            Loaded += (s, e) => { if (!LoadedAreas.Contains(this)) LoadedAreas.Add(this); };
            Unloaded += (s, e) => LoadedAreas.Remove(this);
        }

        internal static NotificationArea Find(string name) => LoadedAreas.FirstOrDefault(a => a.Name == name);
    }
}
