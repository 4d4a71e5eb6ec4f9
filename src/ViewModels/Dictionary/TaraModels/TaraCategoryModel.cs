/*
 * Top tree node for one category, with one child node per sub-category. Each child's TreeId
 * appends its index and its TreePath appends its name.
 */
using CalriTia.Domain.Taras;
using System.Collections.ObjectModel;

namespace CalriTia.ViewModels.Dictionary.TaraModels;

public class TaraCategoryModel : TaraBaseModel
{
    public ObservableCollection<TaraSubCategoryModel> TaraSubCategories { get; set; } = new ObservableCollection<TaraSubCategoryModel>();

    public TaraCategoryModel(TaraCategory item, TreePathId treePathId)
    {
        Title = item?.Name;
        TreePathId = treePathId;

        if (item?.TaraTypes?.Count > 0)
        {
            // For a category with TreeId "2" and path "Boxes", child 0 gets "2-0" and "Boxes /
            // <name>", and the child's own Id becomes its parentId.
            for(var i = 0; i < item.TaraTypes.Count; i++)
                TaraSubCategories.Add(new TaraSubCategoryModel(item.TaraTypes[i], new TreePathId {TreeId = $"{TreePathId.TreeId}-{i}", TreePath = TreePathId.TreePath + " / "+ item.TaraTypes[i].Name}, item.TaraTypes[i].Id));
        }
    }
}
