/*
 * Builds a shell whose only starting item is the login page, and registers Home as a route.
 */
using MemoInk.Views;
using Xamarin.Forms;

namespace MemoInk
{
    public class AppShell : Shell
    {
        public AppShell()
        {
            Items.Add(new ShellContent { Route = "LoginPage", ContentTemplate = new DataTemplate(typeof(LoginPage)) });
            Routing.RegisterRoute("Home", typeof(Home));
        }
    }
}
