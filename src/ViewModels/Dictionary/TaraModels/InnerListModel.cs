/*
 * View model for one row in a list of included taras: either an existing TaraInclude with name,
 * count and delete controls, or an add row that only shows the add control. All four Visibility
 * properties derive from IsAdd, and setting IsAdd raises change notifications for each of them so
 * bindings refresh. Guid gives every instance its own identity, even add rows whose Id is 0.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Visibility = System.Windows.Visibility;

using CalriTia.Domain.Taras;

namespace CalriTia.ViewModels.Dictionary.TaraModels;

public partial class InnerListModel : ObservableObject
{
    private TaraInclude taraInclude;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NameVisibility))]
    [NotifyPropertyChangedFor(nameof(CountVisibility))]
    [NotifyPropertyChangedFor(nameof(DeleteVisibility))]
    [NotifyPropertyChangedFor(nameof(AddVisibility))]
    private bool isAdd;

    [ObservableProperty] 
    private string count;

    [ObservableProperty] 
    private IdNameModel selectedTara;

    [ObservableProperty]
    private CollectionView includedList;




    public Visibility NameVisibility => IsAdd ? Visibility.Hidden : Visibility.Visible;
    public Visibility CountVisibility => IsAdd ? Visibility.Hidden : Visibility.Visible;
    public Visibility DeleteVisibility => IsAdd ? Visibility.Hidden : Visibility.Visible;
    public Visibility AddVisibility => IsAdd ? Visibility.Visible : Visibility.Hidden;



    /// <summary>
    /// 0 for rows built without an include, such as add rows.
    /// </summary>
    public int Id => taraInclude?.Id ?? 0;
    public Guid Guid { get; private set; }


    public InnerListModel()
    {
        Guid = Guid.NewGuid();
    }

    public InnerListModel(TaraInclude include) : this()
    {
        taraInclude = include;
        Count = include.Count.ToString();
    }

    /// <summary>
    /// Copies the items into a new list, so the view wraps that copy rather than the caller's list,
    /// and replacing IncludedList raises its change notification. The selection is reassigned only
    /// when the Ids differ, so an unchanged pick raises no extra notification, and two nulls also
    /// count as equal.
    /// </summary>
    internal void UpdateTaraForSelect(List<IdNameModel> data, IdNameModel selectedItem)
    {
        IList<IdNameModel> result = new List<IdNameModel>();
        foreach (var item in data)
            result.Add(item);
        IncludedList = new CollectionView(result);

        if(SelectedTara?.Id != selectedItem?.Id)
            SelectedTara = selectedItem;
    }
}
