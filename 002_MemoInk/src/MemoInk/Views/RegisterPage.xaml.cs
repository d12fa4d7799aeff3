/*
 * Registers a new account from the page's username and password entries. It checks that the
 * username is not already taken through _firebaseHelper and that the password is strong enough. It
 * then picks a random numeric ID that no stored user has and saves the user with a BCrypt-hashed
 * password. Finally it opens LoginPage, and any exception along the way shows one generic failure
 * alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MemoInk.Models;
using YourNamespace;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used for both lookups and the final save.
        /// </summary>
        private FirebaseHelper _firebaseHelper;

        public RegisterPage()
        {
            InitializeComponent();
            _firebaseHelper = new FirebaseHelper();
        }

        private async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The null-conditional reads give null when an entry is missing, and the
                // IsNullOrWhiteSpace checks below catch that.
                string username = usernameEntry?.Text;
                string password = passwordEntry?.Text;
                
                if (string.IsNullOrWhiteSpace(username))
                {
                    await DisplayAlert("Error", "Username cannot be empty", "OK");
                    return;
                }

                // The username is checked before the password, so a taken name is reported even
                // when the password is also weak.
                UserModel existingUser = await _firebaseHelper.GetUserByUsernameAsync(username);

                if (existingUser != null)
                {
                    await DisplayAlert("Error", "Username already exists", "OK");
                    return;
                }

            
                // A symbol is any character that is not a letter or digit: "abcdefg1" fails, while
                // "abcdefg!" and "abc defg" pass.
                if (string.IsNullOrWhiteSpace(password) || password.Length < 8 || !password.Any(ch => !char.IsLetterOrDigit(ch)))
                {
                    await DisplayAlert("Error", "Password must be at least 8 characters long and contain at least one symbol", "OK");
                    return;
                }

                // Generate and check if the generated ID already exists
                int generatedId = await GenerateUniqueId();

                var user = new UserModel
                {
                    Id = generatedId,
                    Username = username,
                    Password = BCrypt.Net.BCrypt.HashPassword(password),
                };

                await _firebaseHelper.UpdateUserAsync(user);

                await DisplayAlert("Success", "User registered successfully", "OK");
                await Navigation.PushAsync(new LoginPage());
            
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Registration failed. Please try again.", "OK");
            }
        }

        // Function to generate a unique ID
        private async Task<int> GenerateUniqueId()
        {
            Random random = new Random();
            int newId;
            bool isUnique;

            // Loop until a unique ID is generated
            do
            {
                // The upper bound is exclusive, so IDs run from 1 to int.MaxValue - 1 and 0 is
                // never produced.
                newId = random.Next(1, int.MaxValue);
                // Each candidate costs one lookup, and the loop repeats only when an existing user
                // already holds that ID.
                UserModel userInFirebase = await _firebaseHelper.GetUserByIdAsync(newId);

                // If the user is null, the ID is unique
                isUnique = userInFirebase == null;
            }
            while (!isUnique);

            return newId;
        }

        private async void BackToLoginButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }
       
    }
}
