/*
 * Code-behind for the settings screen. It binds a profile view model and reloads the user's data
 * and authorized usernames each time the page appears. It also handles back navigation, logout,
 * account deletion and removal of an authorized username. Logout and deletion both clear the
 * stored "UserID" and "Username" preferences and then route to the login page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MemoInk.ViewModels;
using YourNamespace;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private ProfileViewModel _viewModel;
        private FirebaseHelper _firebaseHelper;

        public SettingsPage()
        {
            InitializeComponent();
            _firebaseHelper = new FirebaseHelper();
            _viewModel = new ProfileViewModel();
            BindingContext = _viewModel;
            // Tapping the profile image runs the view model's SetProfileImageCommand. The
            // recognizer is attached here in code.
            profileImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = _viewModel.SetProfileImageCommand
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // User data is awaited first. The authorized-username list load that follows is not
            // awaited.
            await _viewModel.LoadUserData();
            _viewModel.LoadAuthorizedUsernamesList();
        }

        private void OnBackArrowTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            Preferences.Remove("UserID");
            Preferences.Remove("Username");

            await Shell.Current.GoToAsync("//LoginPage");
        }

        private async void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            // Display a confirmation alert
            bool confirm = await DisplayAlert("⚠️ Warning", "Are you sure you want to delete your account?\n\nThis will permanently delete:\n• Your account\n• All your topics\n• All entries you've created", "Yes, Delete Everything", "Cancel");

            // If the user confirms, proceed with deletion
            if (confirm)
            {
                // The username comes from the view model, which LoadUserData fills in OnAppearing.
                // A null or empty value skips deletion and shows "User not found."
                string username = _viewModel.CurrentUsername;
                if (!string.IsNullOrEmpty(username))
                {
                    try
                    {
                        await _firebaseHelper.DeleteUserAndAllDataAsync(username);
                        // Preferences are cleared only after the remote delete returns. If it
                        // throws, the catch shows the error and the user stays signed in.
                        Preferences.Remove("UserID");
                        Preferences.Remove("Username");
                        await DisplayAlert("Account Deleted", "Your account and all associated data have been permanently deleted.", "OK");
                        await Shell.Current.GoToAsync("//LoginPage");

                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Error", "There was a problem deleting your account. " + ex.Message, "OK");
                    }

                }
                else
                {
                    await DisplayAlert("Error", "User not found.", "OK");
                }
            }
        }

        private async void OnRemoveAuthorizedUsernameClicked(object sender, EventArgs e)
        {
            // Each remove button carries its username in CommandParameter. A sender that is not a
            // Button, or a parameter that is not a string, is ignored.
            if (sender is Button button && button.CommandParameter is string usernameToRemove)
            {
                bool result = await _viewModel.RemoveAuthorizedUsername(usernameToRemove);
                if (result)
                    DisplayAlert("Success", "Username removed.", "OK");
                else
                    DisplayAlert("Error", "Failed to remove username.", "OK");
            }
        }


        private async Task OnHomeTappedAsync(object sender, EventArgs args)
        {
            // "Home" has no leading slashes, so Shell resolves it as a relative route.
            await Shell.Current.GoToAsync("Home");
        }
    }
}
