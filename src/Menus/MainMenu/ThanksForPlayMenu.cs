/*
 * Declares a menu with no members; all its behavior comes from SimpleMenu.
 */
namespace Menus.MainMenu
{
    public class ThanksForPlayMenu : SimpleMenu<ThanksForPlayMenu>
    {
    }
}
