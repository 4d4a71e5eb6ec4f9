// Stand-in for the MaterialDesignThemes package (not served here): only the members CalriTia uses.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

/// <summary>Icon names CalriTia uses. Other icons are reached by numeric casts.</summary>
public enum PackIconKind
{
    Account,
    AccountMultiple,
    ArrowLeft,
    BookOpenVariant,
    BoxMultiple,
    Cellphone,
    ChartBar,
    CheckboxMarkedCircleOutline,
    ClipboardList,
    Close,
    Cog,
    ContentSave,
    CurrencyUsd,
    Delete,
    Email,
    FileDocument,
    FormTextbox,
    Grid,
    IconGroup,
    LeafOutline,
    MapMarkerPath,
    NoteEditOutline,
    PlusBoxOutline,
    PlusCircle,
    PlusCircleOutline,
    PlusThick,
    Qrcode,
    RotateLeft,
    RotateRight,
    StoreOutline,
}

/// <summary>A blank control that only keeps its Kind; no glyph is drawn.</summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

    static PackIcon()
    {
        // Keep the usual icon footprint so icon-only buttons are not collapsed to nothing.
        WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
