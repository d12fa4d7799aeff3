/*
 * Plain data record for one posted entry: its item and poster ids, text fields, image path,
 * timestamps, a JSON-text list of authorized usernames and a string-keyed dictionary of likes.
 */
using System;
using System.Collections.Generic;

namespace MemoInk.Models
{
    public class EntryModel
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public int UserId { get; set; }  // Store who posted it
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        public string TopicName { get; set; }
        public DateTime Date { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Counts every dictionary entry, whatever its bool value, and gives 0 when Likes has been
        /// set to null.
        /// </summary>
        public int LikeCount => Likes?.Count ?? 0; // Count from dictionary

        /// <summary>
        /// Defaults to the JSON text of an empty array, so deserializing a fresh entry's value
        /// yields an empty list.
        /// </summary>
        public string AuthorizedUsernames { get; set; }= "[]";
        public string Author { get; set; }

        // Tracks likes by other users' IDs
        public Dictionary<string, bool> Likes { get; set; } = new Dictionary<string, bool>();

        public EntryModel()
        {
            // CreatedAt takes the local clock time at construction, while Date keeps its default
            // until it is assigned.
            CreatedAt = DateTime.Now;
            Likes = new Dictionary<string, bool>();
        }
    }
}
