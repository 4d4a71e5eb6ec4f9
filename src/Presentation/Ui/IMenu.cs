namespace CalriTia.Presentation.Ui;

/// <summary>
/// The menu of a section: its tabs, which of them shows and which is checked. Despite the name it
/// is an abstract class, since every menu builds MenuItems in its constructor.
/// </summary>
public abstract class IMenu
{
    protected readonly App app = App.Instance;

    public List<UiMenuItem> MenuItems { get; protected set; } = new List<UiMenuItem>();

    /// <summary>
    /// Every enabled item of the section is shown; a disabled one shows only where its view
    /// turns it on.
    /// </summary>
    public virtual void OnAttach(IView? view)
    {
        foreach (var item in MenuItems.Where(o => o.IsEnabled))
        {
            item.IsVisible = true;
        }
    }

    /// <summary>
    /// True when the menu handled the click itself; otherwise the view gets it.
    /// </summary>
    public virtual bool OnMenuItemClick(UiMenuItem menuItem)
    {
        return false;
    }

    public UiMenuItem FindMenuItem(string name)
    {
        return MenuItems.First(o => o.Name.Equals(name));
    }

    /// <summary>
    /// Checks this item and unchecks the others.
    /// </summary>
    public void SelectMenuItem(UiMenuItem menuItem)
    {
        foreach (var item in MenuItems)
        {
            item.IsChecked = item == menuItem;
        }
    }
}
