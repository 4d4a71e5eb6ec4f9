// Stand-in for the MaterialDesignThemes package (not served here): only the members CalriTia uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Shows Content, with LeftDrawerContent laid over its left side while IsLeftDrawerOpen; a click beside it closes it.</summary>
public class DrawerHost : ContentControl
{
    public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(
        nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(
        nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

    static DrawerHost()
    {
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetBinding(ContentPresenter.ContentProperty, TemplateParts.FromParent(nameof(Content)));

        var drawerContent = new FrameworkElementFactory(typeof(ContentPresenter));
        drawerContent.SetBinding(ContentPresenter.ContentProperty, TemplateParts.FromParent(nameof(LeftDrawerContent)));

        var drawer = new FrameworkElementFactory(typeof(Border));
        drawer.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
        // The drawer's white background and grey edge are fixed here, where the library's
        // DrawerHost takes its colours from the theme.
        drawer.SetValue(Border.BackgroundProperty, Brushes.White);
        drawer.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
        drawer.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
        // The drawer only shows or hides through Visibility; the library's DrawerHost slides it in
        // and out with an animation.
        drawer.SetBinding(VisibilityProperty,
            TemplateParts.FromParent(nameof(IsLeftDrawerOpen), converter: new BooleanToVisibilityConverter()));
        drawer.AppendChild(drawerContent);

        // A click beside the open drawer closes it; the two-way binding hands that on.
        var overlay = new FrameworkElementFactory(typeof(Border));
        overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0)));
        overlay.SetBinding(VisibilityProperty,
            TemplateParts.FromParent(nameof(IsLeftDrawerOpen), converter: new BooleanToVisibilityConverter()));
        overlay.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((sender, _) =>
            ((FrameworkElement)sender).TemplatedParent?.SetCurrentValue(IsLeftDrawerOpenProperty, false)));

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(content);
        root.AppendChild(overlay);
        root.AppendChild(drawer);

        // Our own style key keeps ContentControl's theme template from replacing this one.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        TemplateProperty.OverrideMetadata(typeof(DrawerHost),
            new FrameworkPropertyMetadata(new ControlTemplate(typeof(DrawerHost)) { VisualTree = root }));
    }

    public bool IsLeftDrawerOpen
    {
        get => (bool)GetValue(IsLeftDrawerOpenProperty);
        set => SetValue(IsLeftDrawerOpenProperty, value);
    }

    public object? LeftDrawerContent
    {
        get => GetValue(LeftDrawerContentProperty);
        set => SetValue(LeftDrawerContentProperty, value);
    }
}
