// Stand-in for the MaterialDesignThemes package (not served here): only the members CalriTia uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public enum ColorZoneMode
{
    Standard,
    PrimaryMid,
}

/// <summary>A padded, coloured area around its Content; PrimaryMid uses a plain primary shade.</summary>
public class ColorZone : ContentControl
{
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
        nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone), new PropertyMetadata(ColorZoneMode.Standard));

    static ColorZone()
    {
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetBinding(ContentPresenter.ContentProperty, TemplateParts.FromParent(nameof(Content)));

        var border = new FrameworkElementFactory(typeof(Border), "Bd");
        border.SetBinding(Border.BackgroundProperty, TemplateParts.FromParent(nameof(Background)));
        border.SetBinding(Border.PaddingProperty, TemplateParts.FromParent(nameof(Padding)));
        border.AppendChild(content);

        var template = new ControlTemplate(typeof(ColorZone)) { VisualTree = border };
        // PrimaryMid paints one fixed, frozen light colour here; the library's ColorZone takes
        // that shade from the active theme instead.
        var primaryMid = new SolidColorBrush(Color.FromRgb(0xC5, 0xCA, 0xE9));
        primaryMid.Freeze();
        template.Triggers.Add(new Trigger
        {
            Property = ModeProperty,
            Value = ColorZoneMode.PrimaryMid,
            Setters = { new Setter(Border.BackgroundProperty, primaryMid, "Bd") },
        });

        DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        TemplateProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(template));
    }

    public ColorZoneMode Mode
    {
        get => (ColorZoneMode)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }
}
