/*
 * Has no logic of its own: it logs its creation and disposal through the app's Warn call, shows
 * the persons menu and lets every menu click proceed.
 */
using CalriTia.Presentation.Ui;

namespace CalriTia.Presentation.Views;

public partial class ViewPersonDocs : IView
{
    private readonly App app = App.Instance;

    public ViewPersonDocs()
    {
        app.Warn("ViewPersonDocs()");
        InitializeComponent();
    }

    public void Dispose()
    {
        app.Warn("~ViewPersonDocs()");
    }

    public IMenu GetMenu() => new CalriTia.Presentation.Menu.MenuPersons();

    public void OnMenuItemClick(UiMenuItem menuItem)
    {
    }

    public bool BeforeMenuItemClick() => true;
}
