/*
 * Leaf node of the tara tree wrapping one Tara, or null for an add placeholder. It is indented 16
 * units, Id falls back to 0, and Level returns ParentId.
 */
using CalriTia.Domain.Taras;
using MaterialDesignThemes.Wpf;
using System.Windows;

namespace CalriTia.ViewModels.Dictionary.TaraModels;

public partial class TaraModel : TaraBaseModel
{
    private Tara tara;
    public Tara TaraSource => tara;

    public TaraModel(Tara tara, TreePathId treePathId, int parentId)
    {
        this.tara = tara;
        Title = tara?.Name;
        TreePathId = treePathId;
        Icon = PackIconKind.CheckboxMarkedCircleOutline;
        Margin = new Thickness(16, 0, 0, 0);
        ParentId = parentId;
    }

    public int Id => tara?.Id ?? 0;
    public int Level => ParentId;
}
