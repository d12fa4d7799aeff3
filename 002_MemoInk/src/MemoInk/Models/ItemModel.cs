/*
 * Plain data record for a user's item, with its text, date and a JSON-text array of authorized
 * usernames that starts empty.
 */
using System;

namespace MemoInk.Models
{
    public class ItemModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string AuthorizedUsernames { get; set; } = "[]";
    }
}
