/*
 * Pairs a dash-separated index path that locates a tree node with a readable slash-separated name
 * path.
 */
using System.Collections.Generic;

namespace CalriTia.ViewModels.Dictionary.TaraModels;

public class TreePathId
{
    internal List<int> GetTreeIds()
    {
        var ids = new List<int>();
        // "2-0-" splits into "2", "0" and an empty piece, which is skipped.
        foreach(var item in TreeId.Split('-'))
        {
            if(item?.Length > 0)
                ids.Add(Utils.ToInt(item));
        }
        return ids;
    }
    public string TreeId { get; set; } = string.Empty;
    public string TreePath { get; set; } = string.Empty;
}
