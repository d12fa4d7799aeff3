/*
 * Drives a topic's detail page through the AppTest helpers: it adds, likes, deletes and pages
 * entries and edits who may see the topic. Each test then checks both the controls on screen and
 * what Database holds. Every test first opens a topic of its own with OpenOwnTopic, which makes
 * the entry toolbar and topic settings reachable. The static Entries and AddEntry helpers read and
 * fill the page currently shown, so each assertion depends on the actions performed before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MemoInk.Models;
using MemoInk.Views;
using Newtonsoft.Json;
using Xunit;

namespace MemoInk.Tests
{
    public class EntryTests : AppTest
    {
        /// <summary>
        /// Splits the text of the shown page into lines and keeps those beginning with "Entry ",
        /// giving entry titles in display order. A title without that prefix would be left out,
        /// which is why these tests give their entries titles starting with "Entry ".
        /// </summary>
        static string[] Entries => Shown.ToString().Split(Environment.NewLine).Where(line => line.StartsWith("Entry ")).ToArray();

        /// <summary>
        /// Fills the add-entry form in order: toolbar button, Title, Description, then SAVE. The
        /// description defaults to empty, so a one-argument call leaves it blank.
        /// </summary>
        static void AddEntry(string title, string description = "")
        {
            Use("toolbar: Add ENTRY +");
            Type("Title", title);
            Type("Description", description);
            Use("SAVE");
        }

        [Fact]
        public void AddingAnEntrySavesItAtTheTop()
        {
            var user = OpenOwnTopic("Diary");
            AddEntry("Entry one");
            AddEntry("Entry two", "Some words");

            // Entry two was added second yet is listed first, so new entries go to the top.
            Assert.Equal(new[] { "Entry two", "Entry one" }, Entries);
            // No control showing the 'Title' field remains, meaning the form closed after saving.
            Assert.DoesNotContain(Shown.Controls, c => c.Text.Contains("'Title'"));
            var entry = Database.GetEntriesForTopicAsync("Diary").Result.Single(e => e.Title == "Entry two");
            // Author holds the username, not the id, of the user OpenOwnTopic returned.
            Assert.Equal(("Some words", user.Username), (entry.Description, entry.Author));
            // A nonzero Id that also finds the row by lookup shows the entry was given a usable
            // key.
            Assert.NotEqual(0, entry.Id);
            Assert.Equal("Entry two", Database.GetEntryByIdAsync(entry.Id).Result.Title);
        }

        [Fact]
        public void AddingAnEntryWithAnImageUploadsIt()
        {
            OpenOwnTopic("Photos");
            var file = Path.GetTempFileName();
            // Three known bytes let the uploaded copy be compared exactly once it is stored.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            Use("toolbar: Add ENTRY +");
            Type("Title", "Entry pic");
            Use("IMAGE");
            Answer(file);
            Use("SAVE");

            var entry = Database.GetEntriesForTopicAsync("Photos").Result.Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, Stored(entry.ImagePath));
            // Tapping the image and then closing what it opened must return to ItemDetailPage.
            Use("tap: image");
            Use("Close");
            Assert.IsType<ItemDetailPage>(TopPage);
        }

        [Fact]
        public void LikingTogglesTheUsersLike()
        {
            var user = OpenOwnTopic("Liked");
            AddEntry("Entry liked");

            // The like control's label carries the count, so it is found as "0 Likes" before the
            // toggle and "1 Likes" after.
            Use("tap: 0 Likes");
            Assert.Contains(Shown.Controls, c => c.Text == "tap: 1 Likes");
            // Likes is keyed by the user's Id as a string, with true marking a like.
            Assert.True(Database.GetEntriesAsync().Result.Single().Likes[user.Id.ToString()]);
            Use("tap: 1 Likes");
            // Unliking removes the key rather than storing false, so the dictionary ends empty.
            Assert.Empty(Database.GetEntriesAsync().Result.Single().Likes);
        }

        [Fact]
        public void DeletingAnEntryDeletesItsImage()
        {
            OpenOwnTopic("Gone");
            // The temp file stays empty; only whether a stored copy exists matters here.
            var file = Path.GetTempFileName();
            Use("toolbar: Add ENTRY +");
            Use("IMAGE");
            Answer(file);
            Use("SAVE");
            var imagePath = Database.GetEntriesAsync().Result.Single().ImagePath;

            Use("Delete Post");
            // Deleting asks for confirmation, and answering Yes to that exact prompt carries it
            // out.
            Answer("Yes", "Are you sure you want to delete this entry?");
            Assert.Empty(Database.GetEntriesAsync().Result);
            // Stored returning null shows the entry's image file was removed along with the entry.
            Assert.Null(Stored(imagePath));
            Assert.Empty(Entries);
        }

        [Fact]
        public void SavingPermissionsSharesTheTopic()
        {
            var other = NewName("friend");
            Register(other, "secret#123");
            OpenOwnTopic("Shared");

            Use("Edit Topic Settings");
            Use("check box [ ] " + other);
            Use("button: Save");
            Answer("OK", "User permissions updated successfully");
            // No check boxes remain after confirming, so the settings view closed.
            Assert.DoesNotContain(Shown.Controls, c => c.Text.StartsWith("check box"));
            var item = Database.GetItemsAsync().Result.Single();
            // AuthorizedUsernames is a JSON array string, and it holds only the ticked user.
            Assert.Equal(new[] { other }, JsonConvert.DeserializeObject<List<string>>(item.AuthorizedUsernames));
        }

        [Fact]
        public void PermissionTicksOutliveSearchAndCancel()
        {
            var ann = NewName("ann");
            var ben = NewName("ben");
            Register(ann, "secret#123");
            Register(ben, "secret#123");
            OpenOwnTopic("Kept");
            // Reads the single topic's saved usernames as an array, so the comparisons depend on
            // order.
            static string[] Saved() => JsonConvert.DeserializeObject<string[]>(Database.GetItemsAsync().Result.Single().AuthorizedUsernames);

            Use("Edit Topic Settings");
            Use("check box [ ] " + ann);
            // Searching for ben hides ann, whose tick must survive being filtered out of view.
            Use("'Search users...'", ben);
            Use("check box [ ] " + ben);
            Use("button: Save");
            Answer("OK", "User permissions updated successfully");
            Assert.Equal(new[] { ann, ben }, Saved());
            Use("Edit Topic Settings");
            // Unticking ben and then cancelling must throw the change away.
            Use("check box [x] " + ben);
            Use("button: Cancel");
            Use("Edit Topic Settings");
            // Clearing the search shows every user again, and ben is still ticked because the
            // cancelled edit was not kept.
            Use("'Search users...'", "");
            Assert.Contains(Shown.Controls, c => c.Text == "check box [x] " + ben);
            Use("button: Save");
            Answer("OK", "User permissions updated successfully");
            Assert.Equal(new[] { ann, ben }, Saved());
        }

        [Fact]
        public void EntriesArePagedByTen()
        {
            // Eleven entries are saved straight to the database, each one minute older than the
            // last, so Entry 0 is newest and Entry 10 oldest. Ids start at 1 to stay nonzero.
            for (var i = 0; i < 11; i++)
                Database.SaveEntryAsync(new EntryModel { Id = i + 1, Title = "Entry " + i, TopicName = "Long", CreatedAt = DateTime.Now.AddMinutes(-i) }).Wait();
            OpenOwnTopic("Long");

            // Page one shows ten entries, Entry 0 through Entry 9, and Previous is disabled there.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "Entry " + i), Entries);
            Assert.False(Enabled("Previous"));
            Use("Next");
            // The eleventh entry alone fills page two, where Next is disabled.
            Assert.Equal(new[] { "Entry 10" }, Entries);
            Assert.False(Enabled("Next"));
        }

        [Fact]
        public void AnEntryWithoutTitleIsUntitled()
        {
            OpenOwnTopic("Untitled");
            // An entry saved with an empty title is stored as "Untitled Entry".
            AddEntry("");
            Assert.Equal("Untitled Entry", Database.GetEntriesAsync().Result.Single().Title);
        }
    }
}
