using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Firebase.Database;
using Firebase.Database.Query;
using System.Collections.Generic;
using MemoInk.Models;
using System.Collections.ObjectModel;
using YourNamespace;
using System.Threading.Tasks;
using Firebase.Storage;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Input;
using Xamarin.Essentials;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewItemPage : ContentPage
    {
        private string _text;
        private FirebaseHelper _firebaseHelper;
        private string selectedImagePath;
        private double _userListHeight;
        private string _searchText;
        private DateTime _currentDateTime;

        public DateTime MaximumDate { get; private set; }
        public ICommand CancelCommand { get; }

        // Holds all public users loaded from the database.
        public ObservableCollection<UserModel> Users { get; set; } = new ObservableCollection<UserModel>();

        // commands for the select/deselect buttons of the user list.
        public ICommand SelectAllUsersCommand { get; private set; }
        public ICommand CheckAllCommand { get; private set; }
        public ICommand UncheckAllCommand { get; private set; }

        // main page contents.
        public string Text
        {
            get => _text;
            set { if (_text == value) return; _text = value; OnPropertyChanged(); }
        }
        public double UserListHeight
        {
            get => _userListHeight;
            set { _userListHeight = value; OnPropertyChanged(); }
        }
        public string SearchText
        {
            get => _searchText;
            set { _searchText = value; OnPropertyChanged(); FilterUsers(); }
        }

        public NewItemPage()
        {
            InitializeComponent();

            // Initialize commands
            SelectAllUsersCommand = new Command(SelectAllUsers);
            CheckAllCommand = new Command(CheckAllUsers);
            UncheckAllCommand = new Command(UncheckAllUsers);

            _firebaseHelper = new FirebaseHelper();
            // LoadUsers is async void and isn't awaited, so the constructor returns before any
            // users arrive. The list fills in when the fetch completes and FilterUsers runs.
            LoadUsers();
            // Captured once when the page is built. This is the Date stored on the item, not the
            // moment Save is tapped.
            _currentDateTime = DateTime.Now;
            dateTimeLabel.Text = _currentDateTime.ToString("g");
            BindingContext = this; // Bind to the page to use data binding
        }

        // command functions
        private void SelectAllUsers()
        {
            // If every user is already selected, all are cleared; otherwise all are selected. With
            // no users, All returns true and the loop does nothing.
            bool allSelected = Users.All(u => u.IsSelected); // Check if all users are selected
            foreach (var user in Users)
                user.IsSelected = !allSelected; // Toggle all users' selection

            // Force UI update
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing and re-adding the same items raises collection notifications, so bound
                // views re-read each item's IsSelected.
                var updatedCollection = new ObservableCollection<UserModel>(Users);
                Users.Clear();
                foreach (var item in updatedCollection)
                {
                    Users.Add(item);
                }
            });

        }
        private void FilterUsers() // This method uses Linq Query to filter the users based on the current search text.
        {
            // Rows are anonymous objects, not UserModel: one selection row per matching user, then
            // one trailing row flagged IsButtonsItem. IsSelected is copied when a row is built, so
            // any selection change needs this list rebuilt.
            List<object> items = new List<object>();

            // A blank search shows everyone. Otherwise this is a case-insensitive substring match
            // on Username, e.g. "an" matches "Brand".
            var filteredUsers = string.IsNullOrWhiteSpace(SearchText) ? Users : Users.Where(u => u.Username.ToLower().Contains(SearchText.ToLower()));

            foreach (var user in filteredUsers)
            {
                items.Add(new { IsSelectionItem = true, IsButtonsItem = false, IsSelected = user.IsSelected, Username = user.Username, User = user });
            }

            items.Add(new { IsSelectionItem = false, IsButtonsItem = true, IsSelected = false, Username = string.Empty });
            usersListView.ItemsSource = items;
        }
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            FilterUsers();
        }
        private void CheckAllUsers()
        {
            foreach (var user in Users)
                user.IsSelected = true;

            FilterUsers(); // Update filtered list
        }
        private void UncheckAllUsers()
        {
            foreach (var user in Users)
                user.IsSelected = false;

            FilterUsers(); // Update filtered list
        }
        private async void LoadUsers()
        {
            var users = await _firebaseHelper.GetUsersAsync();
            // Private accounts never enter Users, so they can't be selected for sharing.
            var filteredUsers = users.Where(u => !u.IsPrivate).ToList(); // Filter out private accounts

            foreach (var user in filteredUsers)
                Users.Add(user); // Add filtered users to the collection

            FilterUsers(); // Apply initial search filter (empty)
        }

        private async void SaveItem(object sender, EventArgs e)
        {
            await SaveItemAsync();
        }
        private async Task SaveItemAsync()
        {
            ItemModel newItem = null;
            try
            {
                var existingItems = await _firebaseHelper.GetItemsAsync(); // Re-fetch the latest items from Firebase to avoid conflicts

                // Names are compared ignoring case, so "Notes" blocks "notes". This runs before
                // the blank-name fallback below, so the raw Text is what gets compared.
                if (existingItems.Any(item => item.Text.Equals(Text, StringComparison.OrdinalIgnoreCase))) // Check if an item with the same name already exists
                {
                    await DisplayAlert("Error", "A topic with this name already exists. Please choose a different name.", "OK");
                    return; // Exit the save operation
                }

                string CurrentUsername = Preferences.Get("Username", string.Empty);
                int CurrentUserId = Preferences.Get("UserID", 0);
                UserModel CurrentUser = await _firebaseHelper.GetUserByIdAsync(CurrentUserId);

                // Serialized below as a JSON array such as ["a","b"]. With nothing selected it
                // becomes [], which the profile page treats as open to every user.
                List<string> authorizedUsernames = Users.Where(u => u.IsSelected).Select(u => u.Username).ToList(); // Get selected usernames & add to shared list

                Random randomNumber = new Random(); // Generate a random topic ID if the name entered is empty
                const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                // Eight characters drawn from 36 symbols, used only when Text is blank, giving a
                // name like "Topic [#4K9Z0QAB]".
                var randomId = new string(Enumerable.Repeat(chars, 8).Select(s => s[randomNumber.Next(s.Length)]).ToArray());

                newItem = new ItemModel
                {
                    UserId = CurrentUserId, // Set UserId of the creator
                    Id = await GenerateUniqueItemId(),
                    Text = string.IsNullOrWhiteSpace(Text) ? "Topic [#" + randomId + "]" : Text,
                    Date = _currentDateTime, // Ensure the current date is set
                    AuthorizedUsernames = JsonConvert.SerializeObject(authorizedUsernames) // Store usernames as a JSON string
                };

                var result = await _firebaseHelper.SaveItemAsync(newItem); // Attempt to save the item to Firebase
                // Only a non-empty result counts as saved. Otherwise the form is left as it is and
                // no message is shown.
                if (!string.IsNullOrEmpty(result))
                {
                    Text = string.Empty; // Clear inputs and navigate back
                    selectedImagePath = null;
                    _currentDateTime = DateTime.Now;

                    foreach (var user in Users)
                    {
                        user.IsSelected = false;
                    }
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving item: {ex.Message}");

                // True only when the failure came before newItem was assigned, including during ID
                // generation. Failures after that are only logged.
                if (newItem == null) // Notify the user about the error
                {
                    await DisplayAlert("Error", "Failed to save item. Please try again.", "OK");
                }
            }
        }
        private async Task<int> GenerateUniqueItemId()
        {
            Random random = new Random(); // Keep generating a new ID until it's unique
            int newId;
            bool isUnique;
            do
            {
                // The range is 1 to int.MaxValue - 1, so 0 is never issued. Each attempt is a
                // database lookup, repeated until no item has that ID.
                newId = random.Next(1, int.MaxValue); // Generate a new random ID
                ItemModel itemInFirebase = await _firebaseHelper.GetItemByIdAsync(newId); // Check if an item with this ID already exists in Firebase Database
                isUnique = (itemInFirebase == null);
            } while (!isUnique); // Loop will stop only when the ID is unique
            return newId; // Return the unique ID
        }
        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PopAsync(); // Pops the current page to take the user back
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribe to navigate and clear the form after a new item is added
            MessagingCenter.Subscribe<NewItemPage>(this, "NewItemAdded", async (sender) =>
            {
                await Navigation.PopAsync();
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<NewItemPage>(this, "NewItemAdded"); // Clean up the subscription
        }
    }
}
