/*
 * Checks account handling through the login and register pages as a user would: the start page,
 * registration storing a BCrypt hash, login writing the username and id to Preferences, the alerts
 * that refuse bad input, and login for a user whose password is stored as plain text.
 */
using MemoInk.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MemoInk.Tests
{
    public class AccountTests : AppTest
    {
        [Fact]
        public void StartShowsLoginPage()
        {
            Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.IsType<LoginPage>(TopPage);
        }

        [Fact]
        public void RegisteringSavesTheUserAndReturnsToLogin()
        {
            var name = NewName("reg");
            Register(name, "secret#123");

            Assert.IsType<LoginPage>(TopPage);
            var user = Database.GetUserByUsernameAsync(name).Result;
            // The stored password must differ from what was typed and still verify against it as a
            // BCrypt hash.
            Assert.NotEqual("secret#123", user.Password);
            Assert.True(BCrypt.Net.BCrypt.Verify("secret#123", user.Password));
            Assert.Equal(user.Id, Database.GetUserByIdAsync(user.Id).Result.Id);
        }

        [Fact]
        public void LoggingInSetsPreferencesAndOpensHome()
        {
            var name = NewName("log");
            Register(name, "secret#123");
            Login(name, "secret#123");

            Assert.IsType<Home>(TopPage);
            Assert.Equal(name, Preferences.Get("Username", ""));
            Assert.Equal(Database.GetUserByUsernameAsync(name).Result.Id, Preferences.Get("UserID", 0));
        }

        [Fact]
        public void RegisterRefusesEmptyTakenAndWeak()
        {
            var name = NewName("taken");
            Register(name, "secret#123");
            // Register ends on the login page, so the register page is opened again for the
            // refusals.
            Use("Create an Account");

            // Both fields are still empty here, and the username check is the one that answers.
            Use("Create Account");
            Answer("OK", "Username cannot be empty");
            Type("Username", name);
            Type("Password", "secret#123");
            Use("Create Account");
            Answer("OK", "Username already exists");
            Type("Username", NewName("weak"));
            // "short#1" has a symbol but only 7 characters, "longbutnosymbol1" is long enough but
            // has no symbol; each gets the same refusal and the page stays open.
            foreach (var weak in new[] { "short#1", "longbutnosymbol1" })
            {
                Type("Password", weak);
                Use("Create Account");
                Answer("OK", "Password must be at least 8 characters long and contain at least one symbol");
            }
            Assert.IsType<RegisterPage>(TopPage);
        }

        [Fact]
        public void LoginRefusesEmptyFieldAndWrongPassword()
        {
            var name = NewName("wrong");
            Register(name, "secret#123");

            // Only the username is typed, so the password is empty.
            Type("Username", name);
            Use("Login");
            Answer("OK", "Username and password cannot be empty");
            // A password differing only in its last character must be refused.
            Login(name, "secret#124");
            Answer("OK", "Invalid username or password");
            Assert.IsType<LoginPage>(TopPage);
        }

        [Fact]
        public void UserSavedInPlainTextStillLogsIn()
        {
            var name = NewName("plain");
            // Writes the user straight to the database with an unhashed password, skipping
            // registration; the wrong password is still refused and the right one opens Home.
            Database.UpdateUserAsync(new Models.UserModel { Id = 7, Username = name, Password = "secret#123" }).Wait();

            Login(name, "secret#124");
            Answer("OK", "Invalid username or password");
            Login(name, "secret#123");
            Assert.IsType<Home>(TopPage);
        }
    }
}
