/*
 * Starts the app with the navigation shell as its root page.
 */
using Xamarin.Forms;

namespace MemoInk
{
    public class App : Application
    {
        public App()
        {
            MainPage = new AppShell();
        }
    }
}
