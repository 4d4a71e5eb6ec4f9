using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Ui;

/// <summary>
/// One tab of a section menu; WindowMain shows it as a radio button while IsVisible.
/// </summary>
public class UiMenuItem
{
    public UiMenuItem(string name, string title, PackIconKind? icon, bool isVisible, bool isEnabled)
    {
        Name = name;
        Title = title;
        Icon = icon;
        IsVisible = isVisible;
        IsEnabled = isEnabled;
    }

    public string Name { get; }
    public string Title { get; }
    public PackIconKind? Icon { get; }
    public bool IsVisible { get; set; }
    public bool IsEnabled { get; }
    public bool IsChecked { get; set; }
}
