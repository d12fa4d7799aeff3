/*
 * Runs the sign-in screen: it reads the username and password entries, rejects blank input, then
 * asks the Firebase helper to log in. On success it stores the user's ID and name in Preferences
 * and pushes the Home page; otherwise it shows an alert. A tapped label opens registration.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials; // For Preferences
using MemoInk.Models;
using YourNamespace;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused for every login attempt.
        /// </summary>
        FirebaseHelper _firebaseHelper;

        public LoginPage()
        {
            InitializeComponent();

            _firebaseHelper = new FirebaseHelper();
        }

        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            try
            {
                string enteredUsername = usernameEntry?.Text; // Using the null conditional operator in C#
                string enteredPassword = passwordEntry?.Text;

                // Whitespace-only input such as "  " counts as empty, so no login call is made.
                if (string.IsNullOrWhiteSpace(enteredUsername) || string.IsNullOrWhiteSpace(enteredPassword))
                {
                    await DisplayAlert("Error", "Username and password cannot be empty", "OK");
                    return;
                }

                UserModel user = await _firebaseHelper.LoginAsync(enteredUsername, enteredPassword);

                // A null user means the credentials did not match, while thrown errors go to the
                // catch.
                if (user != null)
                {
                    // Save UserID and Username to Preferences
                    Preferences.Set("UserID", user.Id);
                    Preferences.Set("Username", user.Username);

                    // Navigate to Home Page
                    await Navigation.PushAsync(new Home());
                }
                else
                {
                    await DisplayAlert("Error", "Invalid username or password", "OK");
                }
            }
            catch (Exception)
            {
                // Any exception from login, Preferences or navigation ends here with one generic
                // message.
                await DisplayAlert("Error", "Login failed. Please try again.", "OK");
            }
        }

        private async void OnRegisterLabelTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterPage());
        }
    }
}
