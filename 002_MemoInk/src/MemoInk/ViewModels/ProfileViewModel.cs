/*
 * Backs a profile screen: it reads the signed-in user's id from Preferences, loads that user and
 * their items through FirebaseHelper, shows the items ten at a time in UserItems, and writes
 * profile edits back. Loading starts in the constructor and is exposed as LoadingTask so callers
 * can await it. Edits reach the store by several routes: the save and image commands, the
 * authorized-username add and remove methods, and PropertyChanged handlers on the current user.
 * The _isSaving and _changedWhileSaving flags let those handlers fold changes that arrive during a
 * save into repeated passes of one save loop.
 */
using MemoInk.Models;
using MemoInk.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using YourNamespace;

namespace MemoInk.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        UserModel _currentUser;
        FirebaseHelper _firebaseHelper;
        /// <summary>
        /// Page size shared by the Skip/Take in LoadCurrentPage and the page-count formula in
        /// CanGoToNextPage.
        /// </summary>
        private const int ItemsPerPage = 10;
        /// <summary>
        /// Null until a load method runs; LoadCurrentPage and the paging checks read it.
        /// </summary>
        private List<ItemModel> _allItems;
        /// <summary>
        /// True while SaveChangesAsync is running; the PropertyChanged handlers check it before
        /// starting another save.
        /// </summary>
        private bool _isSaving;
        /// <summary>
        /// Set when the user changes during a save so that the save loop makes another pass.
        /// </summary>
        private bool _changedWhileSaving;
        public string CurrentUsername => CurrentUser?.Username ?? string.Empty;
        public int CurrentUserId => CurrentUser?.Id ?? 0;

        /// <summary>
        /// Both delegates are assigned by the view; when they are unset, the null-conditional
        /// invocations do nothing.
        /// </summary>
        public Action<ItemModel> NavigateToDetailPageAction { get; set; }
        public Action<string, string, string> DisplayAlertAction { get; set; }
        public ICommand ChangePasswordCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand SetProfileImageCommand { get; private set; }
        public ICommand LoadUserCommand { get; }
        public Task LoadingTask { get; }
        public bool IsUsernameValid { get; set; }
        public Color UsernameTextColor { get; set; }

        public UserModel CurrentUser
        {
            get => _currentUser;
            // The handler moves from the old user to the new one, so edits on a replaced user no
            // longer trigger saves; assigning the same reference skips everything and avoids
            // subscribing twice.
            set
            {
                if (_currentUser != value)
                {
                    // Unsubscribe from previous user's property changes
                    if (_currentUser != null)
                    {
                        _currentUser.PropertyChanged -= CurrentUser_PropertyChanged;
                    }

                    _currentUser = value;

                    // Subscribe to new user's property changes
                    if (_currentUser != null)
                    {
                        _currentUser.PropertyChanged += CurrentUser_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(CurrentUser));
                }
            }
        }


        //Two Boolean Values is necesssary for the RadioButton of Profile Page.

        //Boolean Value for Public Selected
        public bool IsPublicSelected
        {
            // Reads IsPrivate inverted; with no user loaded, both this and IsPrivateSelected
            // report false.
            get => _currentUser != null && !_currentUser.IsPrivate;
            set
            {
                // Returns when the value already matches, so re-setting from the radio button
                // raises nothing; example: IsPrivate true and value true gives true == false, so
                // IsPrivate becomes false and both properties are raised.
                if (_currentUser == null || _currentUser.IsPrivate == !value) return;
                _currentUser.IsPrivate = !value;
                OnPropertyChanged(nameof(IsPublicSelected));
                OnPropertyChanged(nameof(IsPrivateSelected));
            }
        }
        //Boolean Value for Private Selected
        public bool IsPrivateSelected
        {
            get => _currentUser != null && _currentUser.IsPrivate;
            set
            {
                // Same guard as IsPublicSelected without the inversion; both properties are raised
                // because one stored flag drives both of them.
                if (_currentUser == null || _currentUser.IsPrivate == value) return;
                _currentUser.IsPrivate = value;
                OnPropertyChanged(nameof(IsPrivateSelected));
                OnPropertyChanged(nameof(IsPublicSelected));
            }
        }

        private ObservableCollection<string> _authorizedUsernamesList = new ObservableCollection<string>();

        /// <summary>
        /// Holds only the items of the current page, and LoadCurrentPage rebuilds it.
        /// </summary>
        public ObservableCollection<ItemModel> UserItems { get; } = new ObservableCollection<ItemModel>();
        /// <summary>
        /// One-based page number; page 1 covers items 0 to 9 of _allItems.
        /// </summary>
        int _currentPage = 1;
        public ProfileViewModel()
        {
            LoadAuthorizedUsernamesList();
            _firebaseHelper = new FirebaseHelper();
            // Started without being awaited: the constructor carries on once the first await
            // inside yields, and callers await LoadingTask to know the user and items are in
            // place.
            LoadingTask = LoadUserDataAndItems();

            //Creating Command's for each button (Not Private or Public as this is binded by Boolean Value)
            SaveCommand = new Command(async () => await SaveChanges());
            SetProfileImageCommand = new Command(async () => await SetProfileImage());
            ChangePasswordCommand = new Command(async () => await ShowChangePasswordPrompt());
            LoadUserCommand = new Command(async () => await LoadUserItems());

            //Setting Boolean Value of Public and Private (Depending where the IsPrivate value sits in the database) inversely.
            if (CurrentUser != null)
            {
                IsPublicSelected = !CurrentUser.IsPrivate;
                IsPrivateSelected = CurrentUser.IsPrivate;
            }


            //SetupUserPropertyChangeTracking will track any property that has changed. Due to the design, any change will be done instantly however (Except profile image due to backend needs)
            SetupUserPropertyChangeTracking();
        }

        public ObservableCollection<string> AuthorizedUsernamesList
        {
            get => _authorizedUsernamesList;
            set => SetProperty(ref _authorizedUsernamesList, value);
        }

        //It loads the authorized users for the UI
        public void LoadAuthorizedUsernamesList()
        {
            // Turns the user's JSON text into a list and refills the same collection instance, so
            // bindings held on AuthorizedUsernamesList see the new contents.
            if (CurrentUser != null)
            {
                List<string> usernames = JsonConvert.DeserializeObject<List<string>>(CurrentUser.AuthorizedUsernamesJson);
                AuthorizedUsernamesList.Clear();
                foreach (var username in usernames)
                {
                    AuthorizedUsernamesList.Add(username);
                }
            }
        }

        //Displaying two prompts, one for them to enter their old password, then another to enter a new password.
        async Task ShowChangePasswordPrompt()
        {
            // DisplayPromptAsync returns null on Cancel, so cancelling and blank input both end in
            // the error alert below; typed input is capped at 20 characters.
            string currentPassword = await Application.Current.MainPage.DisplayPromptAsync(
                "Password Change",
                "Enter your current password",
                "OK",
                "Cancel",
                "Current Password",
                maxLength: 20,
                keyboard: Keyboard.Text);

            // The entered text is checked against the stored CurrentUser.Password by
            // FirebaseHelper.PasswordMatches before any second prompt appears.
            if (string.IsNullOrWhiteSpace(currentPassword) || !FirebaseHelper.PasswordMatches(currentPassword, CurrentUser.Password))
            {
                await Application.Current.MainPage.DisplayAlert("Error", "The current password you entered is incorrect.", "OK");
                return;
            }

            string newPassword = await Application.Current.MainPage.DisplayPromptAsync(
                "Password Change",
                "Enter your new password",
                "OK",
                "Cancel",
                "New Password",
                maxLength: 20,
                keyboard: Keyboard.Text);

            // Needs at least 8 characters and at least one character that is neither a letter nor
            // a digit; with the 20-character cap, valid lengths run from 8 to 20. Example:
            // "abcdefgh" fails, "abcdefg!" passes, and a space counts as a symbol.
            if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 8 || !newPassword.Any(ch => !char.IsLetterOrDigit(ch)))
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Password must be at least 8 characters long and contain at least one symbol.", "OK");
                return;
            }

            // The plain new password goes to the helper, and its bool result picks the alert.
            bool passwordChanged = await _firebaseHelper.UpdateUserPasswordAsync(CurrentUser.Id, newPassword);

            if (passwordChanged)
            {
                // Keeps the in-memory user in step with the change, holding a BCrypt hash rather
                // than the plain text.
                CurrentUser.Password = BCrypt.Net.BCrypt.HashPassword(newPassword);
                await Application.Current.MainPage.DisplayAlert("Success", "Password changed successfully.", "OK");
            }
            else
                await Application.Current.MainPage.DisplayAlert("Error", "There was a problem changing the password.", "OK");
        }

        //Adding an Authorized User to their profile
        public async Task<bool> AddAuthorizedUsername(string usernameToAdd)
        {
            // The exact, case-sensitive string comparison rejects duplicates, which keeps the list
            // free of repeats.
            if (AuthorizedUsernamesList.Contains(usernameToAdd))
                return false;

            AuthorizedUsernamesList.Add(usernameToAdd);
            // The JSON text is rebuilt from the whole collection, and the full user record is then
            // written, not only this field.
            CurrentUser.AuthorizedUsernamesJson = JsonConvert.SerializeObject(AuthorizedUsernamesList);

            await _firebaseHelper.UpdateUserAsync(CurrentUser);

            OnPropertyChanged(nameof(AuthorizedUsernamesList));
            return true;
        }

        //Removing an authorized Users from the profile.
        public async Task<bool> RemoveAuthorizedUsername(string usernameToRemove)
        {
            // Remove takes out only the first match, which is enough because AddAuthorizedUsername
            // never adds a duplicate.
            if (AuthorizedUsernamesList.Contains(usernameToRemove))
            {
                AuthorizedUsernamesList.Remove(usernameToRemove);
                CurrentUser.AuthorizedUsernamesJson = JsonConvert.SerializeObject(AuthorizedUsernamesList);

                await _firebaseHelper.UpdateUserAsync(CurrentUser);

                OnPropertyChanged(nameof(AuthorizedUsernamesList));
                return true;
            }

            return false;
        }

        //Loads the current user items. This method was used to avoid a bug. (Where reloading a page would cause issues).
        public async Task LoadUserItems()
        {
            // The page number is left as it is, while LoadOtherUserItems resets it to 1.
            if (CurrentUser != null)
            {
                var items = await _firebaseHelper.GetItemsByUserIdAsync(CurrentUser.Id);
                _allItems = items;
                await LoadCurrentPage();
            }
        }

        //Load another user's items by their ID
        public async Task LoadOtherUserItems(int ID)
        {
            // The guard checks the signed-in user, but the items come from the given ID; they
            // replace _allItems, so later paging walks the other user's list from page 1.
            if (CurrentUser != null)
            {
                var items = await _firebaseHelper.GetItemsByUserIdAsync(ID);
                _allItems = items;
                _currentPage = 1;
                await LoadCurrentPage();
            }
        }

        //Method is used to load the current page of the user's items.
        public async Task LoadCurrentPage()
        {
            // _allItems must already be loaded, since Skip on a null source throws. Example: page
            // 3 skips 20 and takes 10, giving items 21 to 30; a page past the end comes out empty.
            // Nothing is awaited, so the method finishes synchronously.
            UserItems.Clear();

            var pageItems = _allItems
                .Skip((_currentPage - 1) * ItemsPerPage)
                .Take(ItemsPerPage)
                .ToList();

            foreach (var item in pageItems)
            {
                UserItems.Add(item);
            }
        }

        //Pages, Back and Next
        public bool CanGoToPreviousPage => _currentPage > 1;
        /// <summary>
        /// The page count is (Count - 1) / 10 + 1 in integer division: 25 items give 3 pages and 20
        /// give 2. With 0 items, -1 / 10 truncates to 0, giving 1 page, so Next stays off.
        /// </summary>
        public bool CanGoToNextPage => _allItems != null && _currentPage < ((_allItems.Count - 1) / ItemsPerPage + 1);

        /// <summary>
        /// Each move checks its Can property first, so the page number never leaves the range 1 to
        /// the page count.
        /// </summary>
        public async Task GoToNextPage()
        {
            if (CanGoToNextPage)
            {
                _currentPage++;
                await LoadCurrentPage();
            }
        }

        public async Task GoToPreviousPage()
        {
            if (CanGoToPreviousPage)
            {
                _currentPage--;
                await LoadCurrentPage();
            }
        }

        //Return the ID of the current user
        public int ReturnId()
        {
            // Reads the stored "UserID" preference directly, with 0 when none is stored, rather
            // than reading CurrentUser.
            int currentUserId = Preferences.Get("UserID", 0);
            return currentUserId;
        }

        public void NavigateToItemDetailPage(ItemModel item)
        {
            //When clicking a item page, the item will first get Authorized users (as this is secure) and check if the user is part of it.
            string username = Preferences.Get("Username", string.Empty);
            // A null result from deserializing becomes an empty list, which denies access. Entry
            // depends only on the stored username appearing in the item's own list, compared
            // case-sensitively.
            List<string> authorizedUsernames = JsonConvert.DeserializeObject<List<string>>(item.AuthorizedUsernames) ?? new List<string>();

            if (authorizedUsernames.Contains(username))
                NavigateToDetailPageAction?.Invoke(item);
            else
                DisplayAlertAction?.Invoke("Access Denied", "You do not have access to this topic.", "OK");
        }

        private async Task SetProfileImage()
        {
            try
            {
                // PickPhotoAsync returns null when the user backs out of the picker, and then
                // nothing changes.
                var result = await MediaPicker.PickPhotoAsync();
                if (result != null)
                {
                    string imageUrl;
                    // The using block disposes the photo stream as soon as the upload call has
                    // finished with it.
                    using (var stream = await result.OpenReadAsync())
                        imageUrl = await _firebaseHelper.UpdateProfileImageAsync(CurrentUser, stream);

                    // A null or empty URL leaves the user unchanged and shows nothing.
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        CurrentUser.ProfilePicturePath = imageUrl;
                        OnPropertyChanged(nameof(CurrentUser));

                        // Manually save changes to ensure the new picture is stored
                        await _firebaseHelper.UpdateUserAsync(CurrentUser);
                        // SaveChanges writes the user again, shows its own alert and pops the
                        // page.
                        await SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from picking, reading or uploading ends here, and its message is
                // shown to the user.
                System.Diagnostics.Debug.WriteLine("Error in SetProfileImage: " + ex.Message);
                await Application.Current.MainPage.DisplayAlert("Error", "Failed to set the profile image: " + ex.Message, "OK");
            }
        }

        //Loads the user, then their items
        private async Task LoadUserDataAndItems()
        {
            try
            {
                // The user is loaded first because LoadUserItems uses CurrentUser.Id. Failures are
                // caught and shown, so LoadingTask completes instead of faulting.
                await LoadUserData();
                await LoadUserItems();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Failed to load the profile: " + ex.Message, "OK");
            }
        }

        public async Task LoadUserData()
        {
            int userId = Preferences.Get("UserID", 0);
            // An id of 0 means none is stored, so the fetch is skipped and the placeholder user
            // below is used.
            if (userId != 0)
            {
                CurrentUser = await _firebaseHelper.GetUserByIdAsync(userId);
                OnPropertyChanged(nameof(CurrentUser));
                LoadAuthorizedUsernamesList();
            }
            //Edge Case (Not Necessary, but if someone does not fill in completely, the default value is None).
            if (CurrentUser == null)
            {
                // The "None" values give the bindings text to show when no user could be loaded.
                CurrentUser = new UserModel
                {
                    Username = "None",
                    FullName = "None",
                    Email = "None",
                    ProfilePicturePath = "None",
                    Birthday = "None",
                    Country = "None",
                    Gender = "None",
                    UserDescription = "None",
                    Discord = "None",
                    Website = "None"
                };
            }
            // The radio properties are raised by hand because their getters read _currentUser,
            // which the CurrentUser setter does not announce under their names.
            OnPropertyChanged(nameof(CurrentUser));
            OnPropertyChanged(nameof(IsPublicSelected));
            OnPropertyChanged(nameof(IsPrivateSelected));

        }

        //Save changes in the profile UI
        private async Task<bool> SaveChanges()
        {
            // Writes the whole user. On success it pops the current navigation page after the
            // alert, so the page must have been pushed, and the bool reports the outcome.
            var success = await _firebaseHelper.UpdateUserAsync(CurrentUser);
            if (success)
            {
                await Application.Current.MainPage.DisplayAlert("Success", "Profile updated successfully", "OK");
                await Application.Current.MainPage.Navigation.PopAsync();
                return true;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "There was an error updating the profile", "OK");
                return false;
            }
        }

        /// <summary>
        /// Attaches a handler only if CurrentUser is already set when the constructor reaches this
        /// point. The handler is an anonymous lambda, separate from CurrentUser_PropertyChanged,
        /// and it never sets _changedWhileSaving.
        /// </summary>
        private void SetupUserPropertyChangeTracking()
        {
            if (CurrentUser != null)
            {
                CurrentUser.PropertyChanged += async (s, e) =>
                {
                    if (!_isSaving)
                    {
                        await SaveChangesAsync();
                    }
                };
            }
        }

        /// <summary>
        /// async void is used because the event needs a void handler; SaveChangesAsync catches its
        /// own errors. A change that arrives during a save only sets the flag, so one loop picks it
        /// up.
        /// </summary>
        private async void CurrentUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_isSaving)
            {
                await SaveChangesAsync();
            }
            else
            {
                _changedWhileSaving = true;
            }
        }

        /// <summary>
        /// Each pass clears the flag and then writes the whole user, and any change during that
        /// await sets the flag for another pass. Example: edit A starts a save, and edits B and C
        /// arrive during it, so a single extra pass stores both.
        /// </summary>
        private async Task SaveChangesAsync()
        {
            // Guards against a second, overlapping loop and against having no user to save.
            if (_isSaving || CurrentUser == null) return;

            try
            {
                _isSaving = true;
                do
                {
                    _changedWhileSaving = false;
                    await _firebaseHelper.UpdateUserAsync(CurrentUser);
                }
                while (_changedWhileSaving);
            }
            catch (Exception ex)
            {
                // On failure the error is shown and CurrentUser is raised so the bindings re-read
                // the in-memory values; the loop does not run again.
                await Application.Current.MainPage.DisplayAlert("Error", "Failed to save changes: " + ex.Message, "OK");

                // Refresh the bindings if save fails
                if (_currentUser != null)
                {
                    OnPropertyChanged(nameof(CurrentUser));
                }
            }
            finally
            {
                // The flag is cleared even after an exception, so later edits can still start a
                // save.
                _isSaving = false;
            }
        }
    }
}
