/*
 * Middle tree node for one sub-category, holding leaf nodes for its taras followed by a single add
 * placeholder. The constructor adds the existing taras first and then appends the placeholder.
 * AddTara inserts before the placeholder, so the placeholder stays last.
 */
using CalriTia.Domain.Taras;
using MaterialDesignThemes.Wpf;
using System.Collections.ObjectModel;
using System.Linq;

namespace CalriTia.ViewModels.Dictionary.TaraModels;

public partial class TaraSubCategoryModel : TaraBaseModel
{
    private TaraSubCategory taraType;
    public ObservableCollection<TaraModel> Taras { get; set; } = new ObservableCollection<TaraModel>();

    public TaraSubCategoryModel(TaraSubCategory item, TreePathId treePathId, int parentId)
    {
        taraType = item;
        Title = item?.Name;
        TreePathId = treePathId;
        Icon = PackIconKind.CurrencyUsd;
        ParentId = parentId;

        if (item?.Taras?.Count > 0)
        {
            for (var i = 0; i < item.Taras.Count; i++)
                AddTara(item.Taras[i]);
        }
        // The placeholder's TreeId ends in a bare "-", which GetTreeIds skips as an empty segment.
        Taras.Add(new TaraModel(null, new TreePathId { TreeId = TreePathId.TreeId + "-", TreePath = (TreePathId.TreePath??"") }, item.Id)
        {
            Icon = PackIconKind.PlusCircleOutline,
            IsAdd = true
        });
    }

    /// <summary>
    /// Counts the real taras, which is also the insert position just before the placeholder; with
    /// two taras plus the placeholder this is 2.
    /// </summary>
    public int TaraIndex => Taras.Count(x => !x.IsAdd);

    internal void AddTara(Tara tara, bool isSelect = false)
    {
        // The index is read before insertion, so with two existing taras the new node gets TreeId
        // "<id>-2" and lands at position 2.
        Taras.Insert(TaraIndex, new TaraModel(tara, new TreePathId { TreeId = $"{TreePathId.TreeId}-{TaraIndex}", TreePath = TreePathId.TreePath + " / " + tara.Name }, ParentId)
        {
            IsSelected = isSelect
        });
    }
}
