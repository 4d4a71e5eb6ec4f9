// Stand-in for the MaterialDesignThemes package (not served here): only the members CalriTia uses.
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf;

/// <summary>Helpers for the control templates the stand-in controls build in code.</summary>
internal static class TemplateParts
{
    /// <summary>A binding to a property of the templated parent.</summary>
    public static Binding FromParent(string path, BindingMode mode = BindingMode.OneWay, IValueConverter? converter = null) =>
        new(path) { RelativeSource = RelativeSource.TemplatedParent, Mode = mode, Converter = converter };
}
