/*
 * Contract for a view that supplies its menu and handles menu item clicks.
 */
#pragma warning disable CS4014

namespace CalriTia.Presentation.Ui;

public interface IView
{
    IMenu GetMenu();
    void OnMenuItemClick(UiMenuItem menuItem);
    bool BeforeMenuItemClick();
}
