/*
 * Checks the home page and topic creation from the signed-in user's side. Topics are seeded with
 * SaveTopic and listed through the Topics helper, then opened, deleted, paged and created through
 * the New Topic form. Tests assert on both the shown list and the database rows. Some check that
 * an action is refused with a specific alert message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemoInk.Models;
using MemoInk.Views;
using Newtonsoft.Json;
using Xunit;

namespace MemoInk.Tests
{
    public class TopicTests : AppTest
    {
        [Fact]
        public void HomeListsTopicsNewestFirstAndOpensThem()
        {
            SaveTopic("Older", 1, DateTime.Now.AddDays(-1));
            SaveTopic("Newer", 1, DateTime.Now);
            SignIn(NewName("home"));

            // Newer has the later CreatedAt and is listed first.
            Assert.Equal(new[] { "Newer", "Older" }, Topics);
            Use("tap: Older");
            Assert.Equal("Older", Assert.IsType<ItemDetailPage>(TopPage).Item.Text);
        }

        [Fact]
        public void DeletingOwnTopicDeletesItsEntries()
        {
            var user = SignIn(NewName("del"));
            SaveTopic("Mine", user.Id, DateTime.Now);
            // The other topic is owned by user id 1 and is one day older, so Mine is this user's
            // only topic.
            var other = SaveTopic("Other", 1, DateTime.Now.AddDays(-1));
            Database.SaveEntryAsync(new EntryModel { Id = 1, Title = "In mine", TopicName = "Mine" }).Wait();
            Database.SaveEntryAsync(new EntryModel { Id = 2, Title = "In other", TopicName = "Other" }).Wait();
            Use("Home");

            // Tapping the cross, confirming and acknowledging removes Mine and its entry but keeps
            // Other and its entry.
            Use("tap: ❌");
            Answer("Yes");
            Answer("OK", "Topic and all associated entries have been deleted.");
            Assert.Equal(new[] { "Other" }, Topics);
            Assert.Equal(new[] { "Other" }, Database.GetItemsAsync().Result.Select(i => i.Text));
            Assert.Equal(new[] { "In other" }, Database.GetEntriesAsync().Result.Select(e => e.Title));
            // Database.DeleteItemAsync takes the integer id, and afterwards no topics remain.
            Database.DeleteItemAsync(other.Id).Wait();
            Assert.Empty(Database.GetItemsAsync().Result);
        }

        [Fact]
        public void BottomBarReachesEachPage()
        {
            SignIn(NewName("bar"));
            // Maps each bottom-bar label to the page type that must be on top after using it. Home
            // comes last, so the loop ends back on the home page.
            var pages = new Dictionary<string, Type>
            {
                ["New Topic"] = typeof(NewItemPage),
                ["Search"] = typeof(SearchUserPage),
                ["Profile"] = typeof(ProfilePage),
                ["Settings"] = typeof(SettingsPage),
                ["Home"] = typeof(Home),
            };
            foreach (var page in pages)
            {
                Use("button: " + page.Key);
                Assert.IsType(page.Value, TopPage);
            }
            // Cancelling the New Topic form returns to Home.
            Use("New Topic");
            Use("Cancel");
            Assert.IsType<Home>(TopPage);
        }

        [Fact]
        public void CreatingTopicSavesTheUserCheckedByHand()
        {
            var other = NewName("bob");
            Register(other, "secret#123");
            var user = SignIn(NewName("alice"));
            Use("New Topic");

            Type("Title", "Plans");
            // The registered user is ticked by hand and becomes the only name in the saved JSON
            // list.
            Use("check box [ ] " + other);
            Use("Create");

            Assert.IsType<Home>(TopPage);
            Assert.Equal(new[] { "Plans" }, Topics);
            var item = Database.GetItemsAsync().Result.Single();
            // The new topic belongs to the signed-in user.
            Assert.Equal(user.Id, item.UserId);
            Assert.NotEqual(0, item.Id);
            Assert.Equal("Plans", Database.GetItemByIdAsync(item.Id).Result.Text);
            Assert.Equal(new[] { other }, JsonConvert.DeserializeObject<List<string>>(item.AuthorizedUsernames));
        }

        [Fact]
        public void NewTopicAndHomeRefusals()
        {
            SaveTopic("Plans", 1, DateTime.Now, "[\"someone\"]");
            SignIn(NewName("ref"));

            // Tapping a topic restricted to someone else brings up an access alert.
            Use("tap: Plans");
            Answer("OK", "You do not have access to this topic.");
            Use("New Topic");
            // "PLANS" clashes with the existing Plans, so the duplicate-name check ignores case.
            Type("Title", "PLANS");
            Use("Create");
            Answer("OK", "A topic with this name already exists. Please choose a different name.");
            // An empty title becomes "Topic [#" plus eight upper-case letters or digits, and that
            // topic is listed first on Home.
            Type("Title", "");
            Use("Create");
            Assert.Matches(@"^Topic \[#[0-9A-Z]{8}\]$", Topics[0]);
        }

        [Fact]
        public void HomePagesThirtyTopics()
        {
            // Thirty-one topics, each a minute older than the last with T0 newest, fill one page
            // of thirty and leave T30 alone on page two.
            for (var i = 0; i < 31; i++)
                SaveTopic("T" + i, 1, DateTime.Now.AddMinutes(-i));
            SignIn(NewName("page"));

            Assert.Equal(Enumerable.Range(0, 30).Select(i => "T" + i), Topics);
            Assert.False(Enabled("Previous"));
            Use("Next");
            Assert.Equal(new[] { "T30" }, Topics);
            Assert.False(Enabled("Next"));
            // Previous brings back the full first page of thirty.
            Use("Previous");
            Assert.Equal(30, Topics.Length);
        }
    }
}
