// Stand-in for the FontAwesome5 package (not served here): only the members ElraTec calls.
using System.Windows;
using System.Windows.Media;

namespace FontAwesome5;

public enum EFontAwesomeIcon { None, Solid_Check, Solid_FileUpload, Solid_Film, Solid_List, Solid_Print, Solid_Video }

// Icons are art: this one draws nothing and takes a square of its Height (or Width).
public class ImageAwesome : FrameworkElement
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(EFontAwesomeIcon), typeof(ImageAwesome));
    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(ImageAwesome), new PropertyMetadata(Brushes.Black));
    public EFontAwesomeIcon Icon { get => (EFontAwesomeIcon)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

    protected override Size MeasureOverride(Size availableSize)
    {
        double side = double.IsNaN(Height) ? (double.IsNaN(Width) ? 0 : Width) : Height;
        return new Size(side, side);
    }
}

public class SvgAwesome : ImageAwesome { }
