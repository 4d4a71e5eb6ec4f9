/*
 * State shared by every node of the tara tree: selection and expansion flags that raise change
 * notifications, plus title, icon, indentation, tree position and parent id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MaterialDesignThemes.Wpf;
using System.Windows;

namespace CalriTia.ViewModels.Dictionary.TaraModels;

public partial class TaraBaseModel : ObservableObject
{
    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool isExpanded;

    public string Title { get; set; }
    public bool IsAdd { get; set; }
    public TreePathId TreePathId { get; set; } = new ();
    public PackIconKind Icon { get; set; } = (PackIconKind)2993;
    public Thickness Margin { get; set; } = new (0,0,0,0);
    public int ParentId { get; set; }
}
