/*
 * Horizontal bar of five equal-width, transparent buttons for moving around the app. Home
 * navigates to the route the shell registers under "Home". The other four push a new page instance
 * onto this view's navigation stack. CreateButton couples each label to an async callback that
 * runs on every click.
 */
using MemoInk.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MemoInk.ContentViews
{
    public class BottomNavigationBar : ContentView
    {
        public BottomNavigationBar()
        {
            var bar = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            bar.Children.Add(CreateButton("Home", () => Shell.Current.GoToAsync("Home")));
            bar.Children.Add(CreateButton("New Topic", () => Navigation.PushAsync(new NewItemPage())));
            bar.Children.Add(CreateButton("Search", () => Navigation.PushAsync(new SearchUserPage())));
            bar.Children.Add(CreateButton("Profile", () => Navigation.PushAsync(new ProfilePage())));
            bar.Children.Add(CreateButton("Settings", () => Navigation.PushAsync(new SettingsPage())));
            Content = bar;
        }

        private Button CreateButton(string text, Func<Task> open)
        {
            var button = new Button
            {
                Text = text,
                FontSize = 12,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Each click calls open again, so tapping Profile twice builds and pushes two separate
            // ProfilePage instances.
            button.Clicked += async (s, e) => await open();
            return button;
        }
    }
}
