// Stand-in for the MaterialDesignThemes package (not served here): only the members ElraTec calls.
using System.Windows;
using System.Windows.Controls;
using static System.Windows.DependencyProperty;

namespace MaterialDesignThemes.Wpf;

public enum PackIconKind { Close, Play, Pause, Check, Undo }

// Icons are art: this one shows one plain text glyph for its Kind.
public class PackIcon : Control
{
    static PackIcon() => DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
    public static readonly DependencyProperty KindProperty = Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));
    public PackIconKind Kind { get => (PackIconKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }
}

// A toggle showing ToggleContent; Content shows in a popup while IsPopupOpen.
public class PopupBox : ContentControl
{
    public static readonly DependencyProperty ToggleContentProperty = Register(nameof(ToggleContent), typeof(object), typeof(PopupBox));
    public static readonly DependencyProperty IsPopupOpenProperty = Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    public static readonly DependencyProperty StaysOpenProperty = Register(nameof(StaysOpen), typeof(bool), typeof(PopupBox));
    static PopupBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
    public object ToggleContent { get => GetValue(ToggleContentProperty); set => SetValue(ToggleContentProperty, value); }
    public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
    public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }
}

// Draws Badge at the top-right corner of the content; hidden when null or "".
public class Badged : ContentControl
{
    public static readonly DependencyProperty BadgeProperty = Register(nameof(Badge), typeof(object), typeof(Badged));
    static Badged() => DefaultStyleKeyProperty.OverrideMetadata(typeof(Badged), new FrameworkPropertyMetadata(typeof(Badged)));
    public object Badge { get => GetValue(BadgeProperty); set => SetValue(BadgeProperty, value); }
}
