// Stand-in for the MaterialDesignThemes package (not served here): only the members CalriTia uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public enum PopupBoxPlacementMode
{
    /// <summary>Below the toggle button, right edges aligned.</summary>
    BottomAndAlignRightEdges,
}

/// <summary>A toggle button that shows Content in a popup while IsPopupOpen.</summary>
public class PopupBox : ContentControl
{
    public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
        nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register(
        nameof(StaysOpen), typeof(bool), typeof(PopupBox), new PropertyMetadata(false));

    public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.Register(
        nameof(PlacementMode), typeof(PopupBoxPlacementMode), typeof(PopupBox),
        new PropertyMetadata(PopupBoxPlacementMode.BottomAndAlignRightEdges));

    private const string ToggleName = "PART_Toggle";

    static PopupBox()
    {
        var toggle = new FrameworkElementFactory(typeof(ToggleButton), ToggleName);
        // The toggle always shows this fixed character; the library's PopupBox draws its own icon
        // and lets ToggleContent replace it.
        toggle.SetValue(ContentProperty, "\u22EE");
        toggle.SetValue(FontSizeProperty, 18.0);
        toggle.SetValue(PaddingProperty, new Thickness(8, 0, 8, 0));
        toggle.SetValue(BackgroundProperty, Brushes.Transparent);
        toggle.SetValue(BorderThicknessProperty, new Thickness(0));
        toggle.SetBinding(ToggleButton.IsCheckedProperty, TemplateParts.FromParent(nameof(IsPopupOpen), BindingMode.TwoWay));

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetBinding(ContentPresenter.ContentProperty, TemplateParts.FromParent(nameof(Content)));

        var card = new FrameworkElementFactory(typeof(Border));
        card.SetValue(Border.BackgroundProperty, Brushes.White);
        card.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
        card.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        card.SetValue(Border.PaddingProperty, new Thickness(4));
        card.AppendChild(content);

        var popup = new FrameworkElementFactory(typeof(Popup));
        popup.SetBinding(Popup.IsOpenProperty, TemplateParts.FromParent(nameof(IsPopupOpen), BindingMode.TwoWay));
        popup.SetBinding(Popup.StaysOpenProperty, TemplateParts.FromParent(nameof(StaysOpen)));
        popup.SetValue(Popup.PlacementProperty, System.Windows.Controls.Primitives.PlacementMode.Custom);
        // PlacementMode is never read: the popup always sits below the toggle with right edges
        // aligned, while the library's PopupBox places it by the chosen mode.
        popup.SetValue(Popup.CustomPopupPlacementCallbackProperty, new CustomPopupPlacementCallback(PlaceBelowRightAligned));
        popup.AppendChild(card);

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(toggle);
        root.AppendChild(popup);

        DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
        TemplateProperty.OverrideMetadata(typeof(PopupBox),
            new FrameworkPropertyMetadata(new ControlTemplate(typeof(PopupBox)) { VisualTree = root }));
    }

    public PopupBox()
    {
        // A click on a button inside the popup closes it, unless StaysOpen.
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
    }

    public bool IsPopupOpen
    {
        get => (bool)GetValue(IsPopupOpenProperty);
        set => SetValue(IsPopupOpenProperty, value);
    }

    public bool StaysOpen
    {
        get => (bool)GetValue(StaysOpenProperty);
        set => SetValue(StaysOpenProperty, value);
    }

    public PopupBoxPlacementMode PlacementMode
    {
        get => (PopupBoxPlacementMode)GetValue(PlacementModeProperty);
        set => SetValue(PlacementModeProperty, value);
    }

    private void OnButtonClick(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is FrameworkElement { Name: ToggleName }) return;
        if (!StaysOpen) IsPopupOpen = false;
    }

    private static CustomPopupPlacement[] PlaceBelowRightAligned(Size popupSize, Size targetSize, Point offset) =>
        [new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height), PopupPrimaryAxis.Horizontal)];
}
