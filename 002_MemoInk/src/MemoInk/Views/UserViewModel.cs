using MemoInk.Models;

namespace MemoInk.Views
{
    // One row of the topic permissions list: a user with a check box, or the row of Save / Cancel buttons
    public class UserViewModel
    {
        public bool IsUserItem { get; set; }
        public bool IsButtonsItem { get; set; }
        /// <summary>
        /// These are plain auto-properties, so they raise no change notifications to bound views.
        /// </summary>
        public bool IsSelected { get; set; }
        public string Username { get; set; }
        public UserModel User { get; set; }
    }
}
