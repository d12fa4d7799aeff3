/*
 * Reads, writes and deletes the Users, Items and Entries collections of a Firebase Realtime
 * Database, and uploads and removes images in Firebase Storage. One FirebaseClient, built in the
 * constructor, serves every database call, while each storage call builds its own FirebaseStorage.
 * Lookups by numeric Id download the whole collection, match on the deserialized object and then
 * use the returned push key to put or delete; lookups by Username, TopicName, UserId or Title use
 * server-side OrderBy/EqualTo queries. An entry belongs to an item when its TopicName equals the
 * item's Text, and the cascade deletes remove entries before items and items before the user.
 */
using Firebase.Database;
using Firebase.Database.Query;
using Firebase.Storage;
using MemoInk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace YourNamespace
{
    public class FirebaseHelper
    {
        /// <summary>
        /// Created once in the constructor and reused by every database method; the FirebaseClient
        /// property exposes this same instance.
        /// </summary>
        private readonly FirebaseClient firebaseClient;
        private const string FirebaseStorageBucket = "YOUR_STORAGE_BUCKET";
        private const string DatabaseUrl = "https://notes-project-db.example/";

        public FirebaseClient FirebaseClient => firebaseClient;
        public FirebaseHelper()
        {
            firebaseClient = new FirebaseClient(DatabaseUrl);
        }

        public async Task<string> UploadImage(string imagePath)
        {
            try
            {
                // A new Guid for each call gives each upload its own object name, so uploads never
                // overwrite each other; the .png suffix is added whatever the file's content.
                string storagePath = $"images/{Guid.NewGuid()}.png";
                // The return await sits inside the using block, so the file stream stays open
                // until the upload has finished. Returning the task without awaiting it would
                // dispose the stream while the upload still reads from it.
                using (var stream = File.OpenRead(imagePath))
                {
                    var task = new FirebaseStorage(FirebaseStorageBucket)
                        .Child(storagePath)
                        .PutAsync(stream);

                    // Awaiting the storage task yields the uploaded object's download URL as a
                    // string, which is passed straight back to the caller.
                    return await task;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error uploading image: {ex.Message}");
                // After logging, the bare throw rethrows the same exception with its stack trace
                // intact.
                throw;
            }
        }

        public async Task<UserModel> GetUserByUsernameAsync(string username)
        {
            var users = await firebaseClient
                .Child("Users")
                .OrderBy("Username")
                .EqualTo(username)
                .OnceAsync<UserModel>();

            // If several users share a username, only the first one returned is used; when none
            // match, the result is null.
            return users.FirstOrDefault()?.Object;
        }

        /// <summary>
        /// Users are keyed by their numeric Id as a string, unlike Items and Entries, which sit
        /// under push keys. PutAsync replaces the whole node with the given model. Any exception
        /// gives false instead of propagating.
        /// </summary>
        public async Task<bool> UpdateUserAsync(UserModel user)
        {
            try
            {
                await firebaseClient
                    .Child("Users")
                    .Child(user.Id.ToString())
                    .PutAsync(user);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the node directly at Users/{userId}, which depends on the Id-as-key layout that
        /// UpdateUserAsync writes.
        /// </summary>
        public async Task<UserModel> GetUserByIdAsync(int userId)
        {
            var user = await firebaseClient
                .Child("Users")
                .Child(userId.ToString())
                .OnceSingleAsync<UserModel>();
            return user;
        }

        /// <summary>
        /// Items are stored under push keys, so the whole collection is downloaded and scanned for
        /// the Id. Only the first match is deleted, and nothing happens when there is no match.
        /// </summary>
        public async Task DeleteItemAsync(int id)
        {
            var items = await firebaseClient
                .Child("Items")
                .OnceAsync<ItemModel>();

            var itemToDelete = items.FirstOrDefault(i => i.Object.Id == id);
            if (itemToDelete != null)
            {
                await firebaseClient
                            .Child("Items")
                            .Child(itemToDelete.Key)
                            .DeleteAsync();
            }
        }

        public async Task<List<ItemModel>> GetItemsAsync()
        {
            var items = await firebaseClient
                .Child("Items")
                .OnceAsync<ItemModel>();

            // Items come back in the order the database returns them; no sorting is applied.
            return items.Select(item => item.Object).ToList();
        }

        /// <summary>
        /// The username filter runs on the server and the password check runs locally. The result
        /// is the first user with that username whose stored password passes PasswordMatches, or
        /// null.
        /// </summary>
        public async Task<UserModel> LoginAsync(string username, string password)
        {
            var users = await firebaseClient
                .Child("Users")
                .OrderBy("Username")
                .EqualTo(username)
                .OnceAsync<UserModel>();

            return users.Select(user => user.Object)
                       .FirstOrDefault(u => PasswordMatches(password, u.Password));
        }

        // Passwords are stored as BCrypt hashes; one stored in plain text before that still matches itself
        public static bool PasswordMatches(string password, string storedPassword)
        {
            // A stored value such as "$2a$…" goes to BCrypt.Verify, which re-hashes the input with
            // the salt embedded in the stored hash. Any other value, including null, is compared
            // with ==.
            return storedPassword != null && storedPassword.StartsWith("$2")
                ? BCrypt.Net.BCrypt.Verify(password, storedPassword)
                : password == storedPassword;
        }

        /// <summary>
        /// Removes only the first user with this username and leaves that user's Items and Entries
        /// untouched; DeleteUserAndAllDataAsync performs the cascading delete.
        /// </summary>
        public async Task DeleteUserAsync(string username)
        {
            var users = await firebaseClient
                .Child("Users")
                .OrderBy("Username")
                .EqualTo(username)
                .OnceAsync<UserModel>();

            var userToDelete = users.FirstOrDefault();
            if (userToDelete != null)
            {
                await firebaseClient
                    .Child("Users")
                    .Child(userToDelete.Key)
                    .DeleteAsync();
            }
        }

        /// <summary>
        /// PostAsync creates a new push key for each call. The returned string is that Firebase
        /// key, not EntryModel.Id. Errors are logged and rethrown.
        /// </summary>
        public async Task<string> SaveEntryAsync(EntryModel entry)
        {
            try
            {
                var result = await firebaseClient
                    .Child("Entries")
                    .PostAsync(entry);

                return result.Key;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error saving entry: {ex.Message}");
                throw;
            }
        }

        public async Task<List<EntryModel>> GetEntriesForTopicAsync(string topicName)
        {
            try
            {
                var entries = await firebaseClient
                    .Child("Entries")
                    .OrderBy("TopicName")
                    .EqualTo(topicName)
                    .OnceAsync<EntryModel>();

                // The null-conditionals and ?? ensure an empty list is returned rather than null.
                // The catch also returns an empty list, so callers get the same result for a
                // failure as for a topic with no entries.
                return entries?.Select(entry => entry.Object)?.ToList() ?? new List<EntryModel>();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error fetching entries: {ex.Message}");
                return new List<EntryModel>();
            }
        }

        public async Task<EntryModel> GetEntryByIdAsync(int entryId)
        {
            var entries = await firebaseClient
                .Child("Entries")
                .OnceAsync<EntryModel>();

            // Full scan of Entries; the first entry whose Id matches wins, and null is returned
            // when none does.
            return entries.FirstOrDefault(e => e.Object.Id == entryId)?.Object;
        }


        /// <summary>
        /// Loads the user by Id, replaces Password with a BCrypt hash that has a fresh salt, and
        /// writes back the whole record through UpdateUserAsync. Returns false when the user is
        /// missing or any step throws.
        /// </summary>
        public async Task<bool> UpdateUserPasswordAsync(int userId, string newPassword)
        {
            try
            {
                var user = await GetUserByIdAsync(userId);
                if (user != null)
                {
                    // The hash begins with "$2", so later logins take the BCrypt.Verify branch of
                    // PasswordMatches.
                    user.Password = BCrypt.Net.BCrypt.HashPassword(newPassword);
                    return await UpdateUserAsync(user);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public async Task<ItemModel> GetItemByIdAsync(int itemId)
        {
            var items = await firebaseClient
                .Child("Items")
                .OnceAsync<ItemModel>();

            return items.FirstOrDefault(i => i.Object.Id == itemId)?.Object;
        }

        public async Task<List<EntryModel>> GetEntriesAsync()
        {
            var entries = await firebaseClient
                .Child("Entries")
                .OnceAsync<EntryModel>();

            // Sorted newest first by CreatedAt after the whole collection has been downloaded.
            return entries.Select(entry => entry.Object)
                          .OrderByDescending(e => e.CreatedAt)
                          .ToList();
        }

        public async Task<List<UserModel>> GetUsersAsync()
        {
            var users = await firebaseClient
                .Child("Users")
                .OnceAsync<UserModel>();

            return users.Select(user => user.Object).ToList();
        }

        /// <summary>
        /// This overload takes the Firebase push key and deletes it directly. The int overload
        /// below first turns an entry Id into its key.
        /// </summary>
        public async Task DeleteEntryAsync(string id)
        {
            await firebaseClient
                .Child("Entries")
                .Child(id)
                .DeleteAsync();
        }

        public async Task<List<ItemModel>> GetItemsByUserIdAsync(int userId)
        {
            try
            {
                var items = await firebaseClient
                    .Child("Items")
                    .OrderBy("UserId")
                    .EqualTo(userId)
                    .OnceAsync<ItemModel>();

                // Server-side filter on UserId; the catch returns an empty list on any error.
                return items?.Select(item => item.Object)?.ToList() ?? new List<ItemModel>();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error fetching items: {ex.Message}");
                return new List<ItemModel>();
            }
        }

        /// <summary>
        /// AuthorizedUsernamesJson must hold a JSON array of strings. For example, ["x"] plus "y"
        /// is saved as ["x","y"]. Returns false when the user is missing or the name is already
        /// listed; otherwise it returns UpdateUserAsync's result. Exceptions from the lookup
        /// propagate.
        /// </summary>
        public async Task<bool> AddUsernameToListAsync(string username, int userId)
        {
            // Fetch the existing user by userId
            var user = await this.GetUserByIdAsync(userId);

            if (user != null)
            {
                // Deserialize the current JSON list to a List<string>
                var currentList = JsonConvert.DeserializeObject<List<string>>(user.AuthorizedUsernamesJson);

                // Add the new username if it's not already in the list
                if (!currentList.Contains(username))
                {
                    currentList.Add(username);

                    // Serialize the updated list back to JSON
                    user.AuthorizedUsernamesJson = JsonConvert.SerializeObject(currentList);

                    // Update the existing user in Firebase
                    return await UpdateUserAsync(user);
                }
            }

            return false;
        }

        /// <summary>
        /// True whenever GetUserByUsernameAsync finds any user with that exact username.
        /// </summary>
        public async Task<bool> CheckIfUserExists(string username)
        {
            // Fetch the existing user by username
            var user = await this.GetUserByUsernameAsync(username);

            if (user != null)
            {
                return true;
            }

            return false;
        }

        public async Task<List<UserModel>> SearchUsersAsync(string searchPhrase)
        {
            var users = await firebaseClient
                .Child("Users")
                .OnceAsync<UserModel>();

            // Case-insensitive substring match, done locally after downloading every user. For
            // example, "EM" matches "emma", and an empty phrase matches every user.
            return users.Select(user => user.Object)
                       .Where(u => u.Username.ToLower().Contains(searchPhrase.ToLower()))
                       .ToList();
        }

        /// <summary>
        /// No error handling, and the stream is neither opened nor disposed here, so the caller
        /// owns it. The caller also picks the storage path, and an existing object at that path is
        /// overwritten.
        /// </summary>
        public async Task<string> UploadImageProfile(Stream imageStream, string storagePath)
        {
            var task = new FirebaseStorage(FirebaseStorageBucket)
                .Child(storagePath)
                .PutAsync(imageStream);

            return await task;
        }

        /// <summary>
        /// Works like SaveEntryAsync: the returned string is the new push key, and errors are
        /// logged and rethrown.
        /// </summary>
        public async Task<string> SaveItemAsync(ItemModel item)
        {
            try
            {
                var result = await firebaseClient
                    .Child("Items")
                    .PostAsync(item);

                return result.Key;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error saving item: {ex.Message}");
                throw;
            }
        }

        public async Task DeleteEntryAsync(int entryId)
        {
            try
            {
                // A null key means no entry has this Id, so nothing is deleted and no error is
                // raised.
                string entryKey = await GetEntryKeyByIdAsync(entryId);
                if (entryKey != null)
                {
                    await firebaseClient
                        .Child("Entries")
                        .Child(entryKey)
                        .DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error deleting entry: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Finds the entry's push key by scanning for a matching Id, then replaces that whole node
        /// with the given model. A missing Id raises an exception, which the catch logs and
        /// rethrows.
        /// </summary>
        public async Task UpdateEntryInFirebase(EntryModel entry)
        {
            try
            {
                var entries = await firebaseClient
                    .Child("Entries")
                    .OnceAsync<EntryModel>();

                var entryToUpdate = entries.FirstOrDefault(e => e.Object.Id == entry.Id);

                if (entryToUpdate != null)
                {
                    await firebaseClient
                        .Child("Entries")
                        .Child(entryToUpdate.Key)
                        .PutAsync(entry);
                }
                else
                {
                    throw new Exception($"Entry with ID {entry.Id} not found");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error updating entry: {ex.Message}");
                throw;
            }
        }

        public async Task<bool> EntryExistsAsync(string title)
        {
            try
            {
                var entries = await firebaseClient
                    .Child("Entries")
                    .OrderBy("Title")
                    .EqualTo(title)
                    .OnceAsync<EntryModel>();

                // Exact, case-sensitive Title match on the server. Errors return false, which
                // reads the same as "not found".
                return entries.Any();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error checking if entry exists: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Same scan-then-put pattern as UpdateEntryInFirebase: the whole item node is replaced,
        /// and an unknown Id throws after being logged.
        /// </summary>
        public async Task UpdateItemAsync(ItemModel item)
        {
            try
            {
                Debug.WriteLine($"Updating item with AuthorizedUsernames: {item.AuthorizedUsernames}");

                var allItems = await firebaseClient
                    .Child("Items")
                    .OnceAsync<ItemModel>();

                var itemToUpdate = allItems.FirstOrDefault(i => i.Object.Id == item.Id);

                if (itemToUpdate != null)
                {
                    await firebaseClient
                        .Child("Items")
                        .Child(itemToUpdate.Key)
                        .PutAsync(item);
                }
                else
                {
                    throw new Exception($"Item with ID {item.Id} not found");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error updating item: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Both collections are downloaded before the item is looked up. Entries are deleted one at
        /// a time before the item itself, so a failure partway through leaves the item in place and
        /// the call can be repeated.
        /// </summary>
        public async Task DeleteItemAndEntriesAsync(int itemId)
        {
            try
            {
                var allEntries = await firebaseClient
                    .Child("Entries")
                    .OnceAsync<EntryModel>();

                var allItems = await firebaseClient
                    .Child("Items")
                    .OnceAsync<ItemModel>();

                var itemToDelete = allItems.FirstOrDefault(i => i.Object.Id == itemId);

                if (itemToDelete != null)
                {
                    // Links are made by text: an entry belongs to the item when its TopicName
                    // equals the item's Text.
                    var entriesToDelete = allEntries.Where(e => e.Object.TopicName == itemToDelete.Object.Text).ToList();

                    foreach (var entry in entriesToDelete)
                    {
                        await firebaseClient
                            .Child("Entries")
                            .Child(entry.Key)
                            .DeleteAsync();
                    }

                    await firebaseClient
                        .Child("Items")
                        .Child(itemToDelete.Key)
                        .DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error deleting item and entries: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Acts only on the first user with this username. The order is: profile image, the entries
        /// of each of the user's items, the items, and last the user node.
        /// </summary>
        public async Task DeleteUserAndAllDataAsync(string username)
        {
            try
            {
                var users = await firebaseClient
                    .Child("Users")
                    .OrderBy("Username")
                    .EqualTo(username)
                    .OnceAsync<UserModel>();

                var userToDelete = users.FirstOrDefault();
                if (userToDelete != null)
                {
                    // Delete profile image from Firebase Storage if it exists
                    if (!string.IsNullOrEmpty(userToDelete.Object.ProfilePicturePath) &&
                        userToDelete.Object.ProfilePicturePath.Contains("firebase"))
                    {
                        await DeleteImageFromStorage(userToDelete.Object.ProfilePicturePath);
                        Debug.WriteLine("Profile image deleted during account deletion");
                    }

                    // Server-side filter on the user's numeric Id, the same query
                    // GetItemsByUserIdAsync uses.
                    var items = await firebaseClient
                        .Child("Items")
                        .OrderBy("UserId")
                        .EqualTo(userToDelete.Object.Id)
                        .OnceAsync<ItemModel>();

                    var allEntries = await firebaseClient
                        .Child("Entries")
                        .OnceAsync<EntryModel>();

                    foreach (var item in items)
                    {
                        // The Where runs against the already downloaded allEntries list, so no
                        // further reads happen inside the loop.
                        var relatedEntries = allEntries.Where(e => e.Object.TopicName == item.Object.Text);
                        foreach (var entry in relatedEntries)
                        {
                            await firebaseClient
                                .Child("Entries")
                                .Child(entry.Key)
                                .DeleteAsync();
                        }
                    }

                    foreach (var item in items)
                    {
                        await firebaseClient
                            .Child("Items")
                            .Child(item.Key)
                            .DeleteAsync();
                    }

                    await firebaseClient
                        .Child("Users")
                        .Child(userToDelete.Key)
                        .DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error deleting user and associated data: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so callers carry on even when the image could not be
        /// removed.
        /// </summary>
        public async Task DeleteImageFromStorage(string imageUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(imageUrl) || !imageUrl.Contains("firebase"))
                    return;

                var storage = new FirebaseStorage(FirebaseStorageBucket);
                var uri = new Uri(imageUrl);

                // For a download URL with path "/v0/b/bucket/o/profile_images%2F5_9.jpg", the
                // index of "o" is 4, so startIndex is 5. Joining and unescaping gives
                // "profile_images/5_9.jpg". AbsolutePath leaves out the query string, and %2F
                // stays escaped until UnescapeDataString.
                var pathSegments = uri.AbsolutePath.Split('/');
                var startIndex = Array.IndexOf(pathSegments, "o") + 1;
                // IndexOf returns -1 when there is no "o" segment, which makes startIndex 0; an
                // "o" in the last segment makes it equal to Length. In both cases no delete is
                // attempted.
                if (startIndex > 0 && startIndex < pathSegments.Length)
                {
                    string storagePath = Uri.UnescapeDataString(
                        string.Join("/", pathSegments.Skip(startIndex))
                    );

                    await storage.Child(storagePath).DeleteAsync();
                    Debug.WriteLine($"Successfully deleted image: {storagePath}");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error deleting image from storage: {ex.Message}");
            }
        }

        /// <summary>
        /// The old Firebase-hosted image is deleted before the new one is uploaded. The new path
        /// combines the user Id with UtcNow ticks, so each upload gets a fresh name. The returned
        /// URL is not written to the user record here.
        /// </summary>
        public async Task<string> UpdateProfileImageAsync(UserModel user, Stream imageStream)
        {
            try
            {
                if (!string.IsNullOrEmpty(user.ProfilePicturePath) &&
                    user.ProfilePicturePath.Contains("firebase"))
                {
                    await DeleteImageFromStorage(user.ProfilePicturePath);
                    Debug.WriteLine("Old profile image deleted successfully");
                }

                string firebaseStoragePath = $"profile_images/{user.Id}_{DateTime.UtcNow.Ticks}.jpg";
                string imageUrl = await UploadImageProfile(imageStream, firebaseStoragePath);
                Debug.WriteLine($"New profile image uploaded successfully: {imageUrl}");

                return imageUrl;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error updating profile image: {ex.Message}");
                throw;
            }
        }

        private async Task<string> GetEntryKeyByIdAsync(int entryId)
        {
            var entries = await firebaseClient
                .Child("Entries")
                .OnceAsync<EntryModel>();

            // Returns the push key of the first entry whose Id matches, or null when none does.
            return entries.FirstOrDefault(e => e.Object.Id == entryId)?.Key;
        }
    }
}
