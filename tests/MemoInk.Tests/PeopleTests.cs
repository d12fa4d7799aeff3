/*
 * Exercises the profile, search and other-user profile pages. Users and topics are written
 * straight to Database by SaveUser and SaveTopic, and a signed-in user then moves between pages
 * with the bottom-bar buttons. Topic names are read off the shown controls. OpenProfileOf chains
 * three steps (search, type a username, tap its result), so it works from any page with a Search
 * button. The tests cover own-profile paging and deletion, partial search that ignores case, and
 * the private, empty and restricted branches of another user's profile.
 */
using System;
using System.Linq;
using MemoInk.Models;
using MemoInk.Views;
using Xunit;

namespace MemoInk.Tests
{
    public class PeopleTests : AppTest
    {
        /// <summary>
        /// Keeps controls whose text starts with "tap: T", cuts each at " | " and drops the
        /// five-character "tap: " prefix. For example, "tap: T3 | …" yields "T3", so only topic
        /// names starting with T are listed.
        /// </summary>
        static string[] ProfileTopics => Shown.Controls.Select(c => c.Text).Where(t => t.StartsWith("tap: T")).Select(t => t.Split(" | ")[0].Substring(5)).ToArray();

        static UserModel SaveUser(string username, bool isPrivate = false)
        {
            // The random id falls between 1 and int.MaxValue minus one. FullName is "Full " plus
            // the username, which a later test looks for on the profile.
            var user = new UserModel { Id = new Random().Next(1, int.MaxValue), Username = username, Password = "secret#123", FullName = "Full " + username, IsPrivate = isPrivate };
            Database.UpdateUserAsync(user).Wait();
            return user;
        }

        static void OpenProfileOf(string username)
        {
            Use("button: Search");
            Type("Enter Username", username);
            Use("item: " + username);
        }

        [Fact]
        public void OwnProfileListsOwnTopicsAndDeletesOne()
        {
            var user = SignIn(NewName("me"));
            for (var i = 0; i < 11; i++)
                SaveTopic("T" + i, user.Id, DateTime.Now);
            // A topic owned by user id 1 must not appear among this user's topics.
            SaveTopic("Theirs", 1, DateTime.Now);
            Use("button: Profile");

            Assert.Contains(user.Username, Shown.ToString().Split(Environment.NewLine));
            // The profile shows ten topics per page, so T10 moves to page two.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "T" + i), ProfileTopics);
            Use("Next");
            Assert.Equal(new[] { "T10" }, ProfileTopics);
            // Deleting the only topic on page two empties the list and removes the row from
            // Database.
            Use("tap: ❌");
            Answer("Yes");
            Answer("OK", "Topic and all associated entries have been deleted.");
            Assert.Empty(ProfileTopics);
            Assert.DoesNotContain(Database.GetItemsAsync().Result, item => item.Text == "T10");
        }

        [Fact]
        public void SearchFindsUserByPartOfNameAndOpensProfile()
        {
            var wanted = SaveUser(NewName("Findme"));
            SaveUser(NewName("other"));
            SignIn(NewName("me"));
            Use("button: Search");

            // Three users are listed before typing, matching the two saved here plus the signed-in
            // one.
            Assert.Equal(3, Shown.Controls.Count(c => c.Text.StartsWith("item: ")));
            // Upper-case input still finds the mixed-case name, so matching ignores case and
            // accepts part of the name.
            Type("Enter Username", "FINDME");
            Assert.Equal(new[] { "item: " + wanted.Username + " | Go ➔" }, Shown.Controls.Select(c => c.Text).Where(t => t.StartsWith("item: ")));
            Type("Enter Username", "");
            Assert.Equal(3, Shown.Controls.Count(c => c.Text.StartsWith("item: ")));
            Type("Enter Username", "findme");
            Use("item: " + wanted.Username);
            // The opened page is bound to the chosen UserModel, checked by its Id.
            Assert.Equal(wanted.Id, ((UserModel)Assert.IsType<OtherUserProfilePage>(TopPage).BindingContext).Id);
            Assert.Contains("Full " + wanted.Username, Shown.ToString());
        }

        [Fact]
        public void AnotherUsersProfileListsTheirTopics()
        {
            var other = SaveUser(NewName("other"));
            SaveTopic("T open", other.Id, DateTime.Now);
            // This topic passes an empty string as its fourth argument and still opens like the
            // one saved without it.
            SaveTopic("T too", other.Id, DateTime.Now, "");
            SignIn(NewName("me"));
            OpenProfileOf(other.Username);

            Assert.Equal(new[] { "T open", "T too" }, ProfileTopics);
            Use("tap: T open");
            Assert.Equal("T open", Assert.IsType<ItemDetailPage>(TopPage).Item.Text);
            OpenProfileOf(other.Username);
            Use("tap: T too");
            Assert.Equal("T too", Assert.IsType<ItemDetailPage>(TopPage).Item.Text);
        }

        [Fact]
        public void AnotherUsersProfileBranches()
        {
            var hidden = SaveUser(NewName("hidden"), isPrivate: true);
            SaveTopic("T hidden", hidden.Id, DateTime.Now);
            var empty = SaveUser(NewName("empty"));
            var sharer = SaveUser(NewName("sharer"));
            SaveTopic("T shared", sharer.Id, DateTime.Now, "[\"someone\"]");
            SignIn(NewName("me"));

            OpenProfileOf(hidden.Username);
            // A private user's profile shows "Private Content" and lists none of that user's
            // topics.
            Assert.Contains("Private Content", Shown.ToString());
            Assert.Empty(ProfileTopics);
            OpenProfileOf(empty.Username);
            Assert.Contains("No Topics", Shown.ToString());
            OpenProfileOf(sharer.Username);
            Use("tap: T shared");
            // A topic whose list names only someone else is refused with an alert, and the profile
            // page stays on top.
            Answer("OK", "You do not have access to this topic.");
            Assert.IsType<OtherUserProfilePage>(TopPage);
        }
    }
}
