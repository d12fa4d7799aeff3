/*
 * Bindable user record for data binding. Every property setter goes through SetProperty, which
 * stores the value and raises PropertyChanged with that property's name. The event fires only when
 * the new value differs from the stored one, so bound views refresh without redundant
 * notifications. The record holds account, profile and privacy fields, plus a selection flag for
 * user lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MemoInk.Models
{
    public class UserModel : INotifyPropertyChanged
    {
        private int _id;
        private string _username;
        private string _password;
        private string _fullName;
        private string _email;
        private string _profilePicturePath;
        private string _birthday;
        private string _country;
        private string _gender;
        private string _userDescription;
        private string _discord;
        private string _website;
        private bool _isPrivate;
        /// <summary>
        /// Starts as the text of an empty JSON array instead of null, so parsing it for a new user
        /// yields an empty array rather than failing on null.
        /// </summary>
        private string _authorizedUsernamesJson = "[]";
        private bool _isSelected;

        public int Id { get => _id; set => SetProperty(ref _id, value); }
        public string Username { get => _username; set => SetProperty(ref _username, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public string FullName { get => _fullName; set => SetProperty(ref _fullName, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string ProfilePicturePath { get => _profilePicturePath; set => SetProperty(ref _profilePicturePath, value); }
        public string Birthday { get => _birthday; set => SetProperty(ref _birthday, value); }
        public string Country { get => _country; set => SetProperty(ref _country, value); }
        public string Gender { get => _gender; set => SetProperty(ref _gender, value); }
        public string UserDescription { get => _userDescription; set => SetProperty(ref _userDescription, value); }
        public string Discord { get => _discord; set => SetProperty(ref _discord, value); }
        public string Website { get => _website; set => SetProperty(ref _website, value); }
        public bool IsPrivate { get => _isPrivate; set => SetProperty(ref _isPrivate, value); }
        public string AuthorizedUsernamesJson { get => _authorizedUsernamesJson; set => SetProperty(ref _authorizedUsernamesJson, value); }

        // Whether the user is checked in a list of users (New Topic, topic permissions)
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name; setting Email, for
        /// example, raises the event with "Email". Callers must pass their backing field by ref so
        /// it can be overwritten.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so strings compare ordinally and null equals null.
            // Setting Username to its current value therefore ends here without an event.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
