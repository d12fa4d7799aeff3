/*
 * Shows a list of users that can be searched and opened. On construction it fetches every user
 * through FirebaseHelper and shows a random set; each text change in UsernameEntry runs a
 * lowercased search, and clearing the text goes back to a random set. Tapping a user pushes that
 * user's profile page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MemoInk.Models;
using YourNamespace;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchUserPage : ContentPage
    {
        private FirebaseHelper _firebaseHelper;

        public SearchUserPage()
        {
            InitializeComponent();
            _firebaseHelper = new FirebaseHelper();
            // This call is not awaited, so the constructor returns before any users arrive, and
            // its failures show up as an alert.
            LoadRandomUsers();
        }

        private async void LoadRandomUsers()
        {
            try
            {
                var allUsers = await _firebaseHelper.GetUsersAsync();
                // Sorting by a fresh Guid per user shuffles the list; Take then gives at most 20
                // users, for example all 7 when only 7 exist.
                List<UserModel> randomUsers = allUsers
                    .OrderBy(x => Guid.NewGuid())
                    .Take(20)
                    .ToList();

                // The random list is skipped once something has been typed, so random results that
                // arrive late don't replace a search.
                if (string.IsNullOrWhiteSpace(UsernameEntry.Text))
                    UserListView.ItemsSource = randomUsers;
                UserListView.IsVisible = true;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Failed to load users. Please try again.", "OK");
            }
        }

        private async void OnUsernameEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var searchPhrase = ((Entry)sender)?.Text;
                if (!string.IsNullOrWhiteSpace(searchPhrase))
                {
                    var users = await _firebaseHelper.SearchUsersAsync(searchPhrase.ToLower());
                    // Results from an older, slower search are dropped if the entry text has
                    // changed since that search began.
                    if (searchPhrase == UsernameEntry.Text)
                        UserListView.ItemsSource = users;
                }
                else
                {
                    // If the search phrase is empty or null, show random users
                    LoadRandomUsers();
                }
                UserListView.IsVisible = true;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Failed to search users. Please try again.", "OK");
            }
        }

        private async void OnUserTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is UserModel user)
            {
                // Deselect the item
                ((ListView)sender).SelectedItem = null;

                // Navigate to the other user's profile page
                await Navigation.PushAsync(new OtherUserProfilePage(user));
            }
        }
    }
}
