using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Net.Sockets;
using Host;
using MemoInk;
using MemoInk.Models;
using Xamarin.Forms.StandIn;
using Xunit;
using YourNamespace;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MemoInk.Tests
{
    // Each test starts the app as the user would, against the stand-in server, and uses the screen's controls by their text.
    public abstract class AppTest : IDisposable
    {
        static readonly string Server;

        static AppTest()
        {
            // Port 0 makes the system choose a free port; the probe is stopped so the server can
            // bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            FirebaseServer.Server.Start(port);
            Server = "http://127.0.0.1:" + port;
            // FirebaseClient.BuildUrl swaps the scheme and host of the app's base URL for this
            // value, keeping its path.
            Environment.SetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST", "127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("FIREBASE_STORAGE_EMULATOR_HOST", "127.0.0.1:" + port);
        }

        protected AppTest()
        {
            Question.Pending.Clear();
            UiThread.Errors.Clear();
            // A DELETE on the root ".json" path is routed to the database handler and clears
            // everything earlier tests saved.
            new HttpClient().DeleteAsync(Server + "/.json").Wait();
            // Creates the app on the UI thread and returns only once it has settled, so the first
            // page is ready to read.
            UiThread.Run(() => new App());
        }

        protected static FirebaseHelper Database { get; } = new FirebaseHelper();
        protected static Screen Shown => Screen.Read();
        protected static Xamarin.Forms.Page TopPage => Screen.TopPage;
        protected static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        protected static void Use(string text, string input = "")
        {
            var screen = Shown;
            // Takes the first control whose text contains the search text, so when several match,
            // screen order decides; a miss fails the test and prints the screen.
            var control = screen.Controls.FirstOrDefault(c => c.Text.Contains(text)) ?? throw new Xunit.Sdk.XunitException($"No control '{text}' on:\n{screen}");
            UiThread.Run(() => control.Use(input));
        }

        /// <summary>
        /// The placeholder is quoted as the screen shows it, e.g. Type("Username", "bob") matches
        /// "entry 'Username': " and types "bob".
        /// </summary>
        protected static void Type(string placeholder, string text) => Use($"'{placeholder}'", text);

        // Answers the alert, prompt or picker on screen, after checking its message.
        protected static void Answer(string answer, string message = null)
        {
            // Only the first pending question is answered; when a message is given it must match
            // exactly.
            var question = Question.Pending.FirstOrDefault() ?? throw new Xunit.Sdk.XunitException($"No question on:\n{Shown}");
            if (message != null)
                Assert.Equal(message, question.Message);
            UiThread.Run(() => question.Answer(answer));
        }

        protected static void Register(string username, string password)
        {
            Use("Create an Account");
            Type("Username", username);
            Type("Password", password);
            Use("Create Account");
            Answer("OK", "User registered successfully");
        }

        protected static void Login(string username, string password)
        {
            Type("Username", username);
            Type("Password", password);
            Use("Login");
        }

        // Logs in a new user, as the user would.
        protected static UserModel SignIn(string username)
        {
            Register(username, "secret#123");
            Login(username, "secret#123");
            return Database.GetUserByUsernameAsync(username).Result;
        }

        protected static ItemModel SaveTopic(string text, int userId, DateTime date, string authorizedUsernames = "[]")
        {
            // Random.Next excludes its upper bound, so the id falls between 1 and int.MaxValue -
            // 1, which makes clashes between topics unlikely.
            var item = new ItemModel { Id = new Random().Next(1, int.MaxValue), UserId = userId, Text = text, Date = date, AuthorizedUsernames = authorizedUsernames };
            Database.SaveItemAsync(item).Wait();
            return item;
        }

        // Signs in a new user and opens a topic of theirs.
        protected static UserModel OpenOwnTopic(string text)
        {
            var user = SignIn(NewName("own"));
            SaveTopic(text, user.Id, DateTime.Now);
            // Goes to Home through its button, then taps the topic by its text.
            Use("button: Home");
            Use("tap: " + text);
            return user;
        }

        // What the stand-in storage holds at a download URL, or null.
        protected static byte[] Stored(string downloadUrl)
        {
            // Only the path and query of the download URL are kept and sent to the local server,
            // whatever host the URL names.
            var response = new HttpClient().GetAsync(Server + new Uri(downloadUrl).PathAndQuery).Result;
            return response.IsSuccessStatusCode ? response.Content.ReadAsByteArrayAsync().Result : null;
        }

        /// <summary>
        /// A topic row reads like "tap: Groceries | Created on ...": the name is taken from after
        /// the five-character "tap: " up to the first " | ", which gives "Groceries".
        /// </summary>
        protected static string[] Topics => Shown.Controls.Select(c => c.Text).Where(t => t.StartsWith("tap: ") && t.Contains("Created on")).Select(t => t.Substring(5, t.IndexOf(" | ") - 5)).ToArray();

        /// <summary>
        /// Single fails unless exactly one button's text starts with the name.
        /// </summary>
        protected static bool Enabled(string button) => !Shown.Controls.Single(c => c.Text.StartsWith("button: " + button)).Text.EndsWith("(disabled)");

        /// <summary>
        /// Runs after each test; any exception left in Errors fails it.
        /// </summary>
        public void Dispose() => Assert.Empty(UiThread.Errors);
    }
}
