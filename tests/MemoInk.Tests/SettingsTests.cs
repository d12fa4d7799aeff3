/*
 * Covers the settings page and the profile view model: editing profile fields, changing the
 * password, replacing the profile image, logging out and deleting the account. Each change is read
 * back through Database by the Saved helper, which fetches a fresh copy by id, so assertions see
 * what was persisted. The view model tests build ProfileViewModel and call its methods inside
 * UiThread.Run. They swap its navigation and alert actions for delegates to record what it would
 * show. The last test checks MockDataStore directly, without any page.
 */
using System;
using System.IO;
using System.Linq;
using MemoInk.Models;
using MemoInk.Services;
using MemoInk.ViewModels;
using MemoInk.Views;
using Xamarin.Essentials;
using Xamarin.Forms.StandIn;
using Xunit;

namespace MemoInk.Tests
{
    public class SettingsTests : AppTest
    {
        static UserModel Saved(UserModel user) => Database.GetUserByIdAsync(user.Id).Result;

        /// <summary>
        /// Answers the two prompts in order, current password then new. Passing null for next stops
        /// after the first, for cases where the current password is rejected and no second prompt
        /// follows.
        /// </summary>
        static void ChangePassword(string current, string next)
        {
            Use("button: Password");
            Answer(current, "Enter your current password");
            if (next != null)
                Answer(next, "Enter your new password");
        }

        static string SetProfileImage(UserModel user)
        {
            var file = Path.GetTempFileName();
            // Writing the file's own path as its content makes each temp image differ from the
            // previous one.
            File.WriteAllText(file, file);
            Use("button: Settings");
            Use("tap: image");
            Answer(file);
            Answer("OK", "Profile updated successfully");
            // Returns the stored path read back from the database, so a caller can check that file
            // later with Stored.
            return Saved(user).ProfilePicturePath;
        }

        [Fact]
        public void FieldsTypedInSettingsAreSaved()
        {
            var user = SignIn(NewName("set"));
            Use("button: Settings");

            Type("Name", "Ann Lee");
            Type("Description", "Hello");
            // Name and Description are saved as they are typed, with no save button involved.
            Assert.Equal(("Ann Lee", "Hello"), (Saved(user).FullName, Saved(user).UserDescription));
            var fields = Shown.Controls;
            // Birthday and Gender are set by calling Use on their controls inside UiThread.Run,
            // taken from the list captured just before.
            UiThread.Run(() =>
            {
                fields.Single(c => c.Text.Contains("'Birthday'")).Use("1 May");
                fields.Single(c => c.Text.Contains("'Gender'")).Use("F");
            });
            Assert.Equal(("1 May", "F"), (Saved(user).Birthday, Saved(user).Gender));
            // Private and Public switch IsPrivate in both directions.
            Use("Private");
            Assert.True(Saved(user).IsPrivate);
            Use("Public");
            Assert.False(Saved(user).IsPrivate);
        }

        [Fact]
        public void ChangedPasswordIsNeededForTheNextLogin()
        {
            var user = SignIn(NewName("pwd"));
            Use("button: Settings");

            ChangePassword("secret#123", "better#456");
            Answer("OK", "Password changed successfully.");
            // Typing Location after the password change saves to Country, showing the page still
            // edits fields.
            Type("Location", "Oslo");
            Assert.Equal("Oslo", Saved(user).Country);
            // The stored password is a BCrypt hash, so it is checked with Verify rather than
            // compared as text.
            Assert.True(BCrypt.Net.BCrypt.Verify("better#456", Saved(user).Password));
            Use("LOGOUT");
            // Logging back in with the new password reaches Home.
            Login(user.Username, "better#456");
            Assert.IsType<Home>(TopPage);
        }

        [Fact]
        public void NewProfileImageReplacesTheOld()
        {
            var user = SignIn(NewName("img"));
            var first = SetProfileImage(user);
            var second = SetProfileImage(user);

            // The second image is stored and the first file is gone, so a new image deletes the
            // old one.
            Assert.NotNull(Stored(second));
            Assert.Null(Stored(first));
        }

        [Fact]
        public void LogoutClearsPreferences()
        {
            SignIn(NewName("out"));
            Use("button: Settings");
            Use("LOGOUT");

            // Logout leaves LoginPage as the only page on the stack and resets UserID and Username
            // to their defaults.
            Assert.IsType<LoginPage>(Assert.Single(TopPage.Navigation.NavigationStack));
            Assert.Equal(0, Preferences.Get("UserID", 0));
            Assert.Equal("", Preferences.Get("Username", ""));
        }

        [Fact]
        public void DeletingTheAccountDeletesItsData()
        {
            // A second account with its own topic shows that deletion touches only the leaving
            // user's data.
            var other = SignIn(NewName("stay"));
            SaveTopic("Kept", other.Id, DateTime.Now);
            Use("button: Settings");
            Use("LOGOUT");
            var user = SignIn(NewName("leave"));
            SaveTopic("Gone", user.Id, DateTime.Now);
            // The entry is tied to the Gone topic by TopicName, so deleting the account must
            // remove it along with the topic.
            Database.SaveEntryAsync(new EntryModel { Id = 1, Title = "Entry gone", TopicName = "Gone" }).Wait();
            var image = SetProfileImage(user);

            Use("button: Settings");
            Use("Delete Account");
            Answer("Yes, Delete Everything");
            Answer("OK", "Your account and all associated data have been permanently deleted.");
            Assert.IsType<LoginPage>(TopPage);
            Assert.Null(Saved(user));
            // Only the staying user's topic remains.
            Assert.Equal(new[] { "Kept" }, Database.GetItemsAsync().Result.Select(i => i.Text));
            Assert.Empty(Database.GetEntriesAsync().Result);
            Assert.Null(Stored(image));
        }

        [Fact]
        public void SettingsRefuseWrongCurrentAndWeakNewPassword()
        {
            var user = SignIn(NewName("bad"));
            Use("button: Settings");

            // A wrong current password ends with an alert and no prompt for a new one, hence null.
            ChangePassword("secret#124", null);
            Answer("OK", "The current password you entered is incorrect.");
            ChangePassword("secret#123", "weak#1");
            // "weak#1" has a symbol but only six characters, so it fails the eight-character rule.
            Answer("OK", "Password must be at least 8 characters long and contain at least one symbol.");
            // After both refusals the original password still verifies.
            Assert.True(BCrypt.Net.BCrypt.Verify("secret#123", Saved(user).Password));
        }

        [Fact]
        public void ViewModelKeepsAuthorizedUsernamesInStep()
        {
            var user = SignIn(NewName("vm"));
            var viewModel = UiThread.Run(() => new ProfileViewModel());

            // AddAuthorizedUsername returns true the first time and false for a duplicate, leaving
            // one name in the saved JSON.
            Assert.True(UiThread.Run(() => viewModel.AddAuthorizedUsername("friend")).Result);
            Assert.False(UiThread.Run(() => viewModel.AddAuthorizedUsername("friend")).Result);
            Assert.Equal("[\"friend\"]", Saved(user).AuthorizedUsernamesJson);
            // Removing an unknown name returns false. Removing a present one returns true, saves
            // "[]" and empties AuthorizedUsernamesList.
            Assert.False(UiThread.Run(() => viewModel.RemoveAuthorizedUsername("stranger")).Result);
            Assert.True(UiThread.Run(() => viewModel.RemoveAuthorizedUsername("friend")).Result);
            Assert.Equal("[]", Saved(user).AuthorizedUsernamesJson);
            Assert.Empty(viewModel.AuthorizedUsernamesList);
        }

        [Fact]
        public void ViewModelPagesItemsAndChecksAccess()
        {
            var user = SignIn(NewName("vmp"));
            for (var i = 0; i < 11; i++)
                SaveTopic("T" + i, user.Id, DateTime.Now, i == 0 ? "[\"" + user.Username + "\"]" : "[]");
            var viewModel = UiThread.Run(() => new ProfileViewModel());
            // The constructor already fills a page of ten, and LoadUserItems keeps it at ten.
            Assert.Equal(10, viewModel.UserItems.Count);
            UiThread.Run(() => viewModel.LoadUserItems());

            Assert.Equal(10, viewModel.UserItems.Count);
            UiThread.Run(() => viewModel.GoToNextPage());
            Assert.Equal(new[] { "T10" }, viewModel.UserItems.Select(i => i.Text));
            // With a single item on page two, there is no further page.
            Assert.False(viewModel.CanGoToNextPage);
            UiThread.Run(() => viewModel.GoToPreviousPage());
            Assert.Equal("T0", viewModel.UserItems[0].Text);

            ItemModel opened = null;
            string denied = null;
            // Both actions are replaced with delegates that record what would be opened or
            // alerted.
            viewModel.NavigateToDetailPageAction = item => opened = item;
            viewModel.DisplayAlertAction = (title, message, cancel) => denied = title;
            viewModel.NavigateToItemDetailPage(viewModel.UserItems[1]);
            // The second item's list has no usernames, so the view model alerts "Access Denied"
            // and does not navigate.
            Assert.Equal(("Access Denied", null), (denied, opened));
            viewModel.NavigateToItemDetailPage(viewModel.UserItems[0]);
            // T0 names the user, so it opens.
            Assert.Equal("T0", opened.Text);
        }

        [Fact]
        public void MockDataStoreDeletesTheItem()
        {
            var store = new MockDataStore();
            store.AddItemAsync(new ItemModel { Id = 1, Text = "one" }).Wait();
            store.AddItemAsync(new ItemModel { Id = 2, Text = "two" }).Wait();
            store.UpdateItemAsync(new ItemModel { Id = 2, Text = "deux" }).Wait();

            // DeleteItemAsync takes the id as a string. Item 2's text was replaced by the update,
            // so only "deux" remains.
            Assert.True(store.DeleteItemAsync("1").Result);
            Assert.Equal(new[] { "deux" }, store.GetItemsAsync().Result.Select(i => i.Text));
        }
    }
}
