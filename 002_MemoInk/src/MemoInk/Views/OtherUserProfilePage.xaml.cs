/*
 * Shows another user's items as a paged list of tappable cards, or a single placeholder card when
 * the user is private or the current page has no items. OnAppearing and the Previous and Next
 * handlers all go through LoadUserItems. It clears the layout, fetches the items for the user held
 * in BindingContext, keeps one page of them using _currentPage and ItemsPerPage, builds a card per
 * item and then refreshes the button states. Tapping a card opens the detail page only if the
 * stored username passes the item's authorized-username list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MemoInk.Models;
using Xamarin.Forms;
using MemoInk.ViewModels;
using Xamarin.Forms.Xaml;
using YourNamespace;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherUserProfilePage : ContentPage
    {
        private readonly FirebaseHelper _firebaseHelper = new FirebaseHelper();
        private readonly ProfileViewModel _profileViewModel;
        /// <summary>
        /// Icons handed out since the last reset. The set is not cleared when a page reloads, so
        /// the icon rotation carries on across reloads and page changes.
        /// </summary>
        private HashSet<string> UsedImageSources = new HashSet<string>();
        private const int ItemsPerPage = 10;
        /// <summary>
        /// One-based page index. Page 3 starts at item (3 - 1) * 10 = 20.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Item count from the latest successful fetch. It stays 0 until the first load succeeds,
        /// which makes Next a no-op until then.
        /// </summary>
        private int _totalItemsCount;
        public ProfileViewModel SelectedUser { get; set; }

        private readonly List<string> AvailableImageSources = new List<string>
        {
            "img_folder_blue.png",
            "img_folder_red.png",
            "img_folder_green.png",
            "img_folder_orange.png",
            "img_folder_pink.png",
            "img_folder_lightgreen.png",
            "img_folder_purple.png",
            "img_folder_yellow.png"
        };

        public OtherUserProfilePage(UserModel navigatedUser)
        {
            InitializeComponent();
            _profileViewModel = new ProfileViewModel();
            // LoadUserItems reads the user back by casting BindingContext to UserModel. Any other
            // BindingContext leaves the list cleared and empty.
            BindingContext = navigatedUser;
            SelectedUser = _profileViewModel;
        }

        private async void PreviousButton_Clicked(object sender, EventArgs e)
        {
            // Stops at page 1, so the start index in LoadUserItems never goes negative.
            if (_currentPage > 1)
            {
                _currentPage--;
                await LoadUserItems();
            }
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            // Rounds up so a partial last page counts. For example, 23 items give ceil(2.3) = 3
            // pages; with 0 items totalPages is 0 and the click does nothing.
            var totalPages = (int)Math.Ceiling((double)_totalItemsCount / ItemsPerPage);
            if (_currentPage < totalPages)
            {
                _currentPage++;
                await LoadUserItems();
            }
        }

        private void UpdateButtonStates()
        {
            // Uses the same page count as NextButton_Clicked, so a disabled button matches a click
            // that would do nothing. With exactly 20 items, page 2 is last and Next is disabled.
            var totalPages = (int)Math.Ceiling((double)_totalItemsCount / ItemsPerPage);
            PreviousButton.IsEnabled = _currentPage > 1;
            NextButton.IsEnabled = _currentPage < totalPages;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing also runs when returning from ItemDetailPage, so the current page is
            // fetched again each time.
            await Task.Delay(100);
            await LoadUserItems();
        }

        private async Task LoadUserItems()
        {
            try
            {
                // Clearing first stops cards from the previous page piling up under the new ones.
                ProfileStackLayout.Children.Clear();
                var navigatedUser = BindingContext as UserModel;
                if (navigatedUser != null)
                {
                    // This early return skips UpdateButtonStates, so the buttons and
                    // _totalItemsCount keep whatever values they had before.
                    if (navigatedUser.IsPrivate)
                    {
                        AddEmptyItemForPrivate();
                        return;
                    }

                    // Every item of the user is fetched on each load and paging happens in memory
                    // afterwards.
                    var allItems = await _firebaseHelper.GetItemsByUserIdAsync(navigatedUser.Id);
                    _totalItemsCount = allItems.Count();

                    // With page 2, startIndex is 10 and Skip/Take yield items 10 to 19, or fewer
                    // on the last page.
                    var startIndex = (_currentPage - 1) * ItemsPerPage;
                    var pageItems = allItems.Skip(startIndex).Take(ItemsPerPage).ToList();

                    // Covers both a user with no items and a page index past the end of the list.
                    if (!pageItems.Any())
                    {
                        AddEmptyItemForNoTopics();
                    }
                    else
                    {
                        foreach (var item in pageItems)
                        {
                            AddNewItemToLayout(item);
                        }
                    }

                    UpdateButtonStates();
                }
            }
            catch (Exception)
            {
                // Any exception from fetching or card building ends here. The layout may already
                // be cleared or partly filled by then.
                await DisplayAlert("Error", "Failed to load items. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Returns the first icon, in list order, that is not yet in UsedImageSources and marks it
        /// used. Once all eight are used, the set is reset and the first icon is handed out again.
        /// For example, ten calls give blue through yellow, then blue and red.
        /// </summary>
        private string GetUnusedImageSource()
        {
            foreach (var imageSource in AvailableImageSources)
            {
                if (!UsedImageSources.Contains(imageSource))
                {
                    UsedImageSources.Add(imageSource);
                    return imageSource;
                }
            }

            // If all images have been used, reset the HashSet and pick the first image
            UsedImageSources.Clear();
            var firstImageSource = AvailableImageSources.First();
            UsedImageSources.Add(firstImageSource);
            return firstImageSource;
        }

        private void AddNewItemToLayout(ItemModel newItem)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The lambda captures this call's newItem, so each card opens its own item.
            tapGestureRecognizer.Tapped += (s, e) => NavigateToItemDetailPage(newItem);
            // Each call advances the shared icon rotation, so a card's icon depends on how many
            // cards were built before it.
            string source = GetUnusedImageSource();

            // The outer card carries the tap recognizer, so a tap on the icon or the labels counts
            // as a tap on the card.
            var outerFrame = new Frame
            {
                CornerRadius = 5,
                HeightRequest = 46,
                Padding = new Thickness(10, 10, 10, 9),
                Margin = new Thickness(0, 0),
                HasShadow = false,
                BorderColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#ffffff")
            };

            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            // Add image frame to stackLayout
            stackLayout.Children.Add(new Frame
            {
                CornerRadius = 50,
                HeightRequest = 46,
                WidthRequest = 46,
                BorderColor = Color.FromHex("#c9c9c9"),
                Padding = 0,
                Margin = 0,
                BackgroundColor = Color.FromHex("#dfdfdf"),
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new Image
                {
                    Source = source,
                    Aspect = Aspect.AspectFill,
                    Margin = 6,
                    HeightRequest = 28,
                    WidthRequest = 28,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            });

            // Add text StackLayout to stackLayout
            stackLayout.Children.Add(new StackLayout
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
                Children =
        {
            new Label
            {
                // With NoWrap, long titles stay on one line so the text fits the card's 46-unit
                // height.
                Text = newItem.Text,
                TextColor = Color.FromHex("#2e355c"),
                Margin = new Thickness(0, -3, 0, 0),
                FontSize = 18,
                LineBreakMode = LineBreakMode.NoWrap
            },
            new Label
            {
                Text = $"Created on: {newItem.Date:g}",
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(0, -4, 0, 0),
                FontSize = 14,
                LineBreakMode = LineBreakMode.NoWrap
            }
        }
            });

            outerFrame.Content = stackLayout;
            outerFrame.GestureRecognizers.Add(tapGestureRecognizer);

            // Cards are appended in the order the items come back from the fetch.
            ProfileStackLayout.Children.Add(outerFrame);
        }
        /// <summary>
        /// Placeholder shown in place of every item when the navigated user is private.
        /// </summary>
        private void AddEmptyItemForPrivate()
        {
            var emptyFrame = new Frame
            {
                CornerRadius = 5,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 5),
                BorderColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#ffffff"),
                Content = new Label
                {
                    Text = "Private Content",
                    TextColor = Color.FromHex("#2e355c"),
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            };

            // This is the only child, because LoadUserItems cleared the layout just before.
            ProfileStackLayout.Children.Add(emptyFrame);
        }
        /// <summary>
        /// Placeholder shown when the current page has no items.
        /// </summary>
        private void AddEmptyItemForNoTopics()
        {
            var emptyFrame = new Frame
            {
                CornerRadius = 5,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10),
                BorderColor = Color.FromHex("#c9c9c9"),
                Margin = new Thickness(0, 0, 0, 5),
                BackgroundColor = Color.FromHex("#ffffff"),
                Content = new Label
                {
                    Text = "No Topics",
                    TextColor = Color.FromHex("#2e355c"),
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            };

            // As with the private placeholder, this is the only child on the layout.
            ProfileStackLayout.Children.Add(emptyFrame);
        }

        private async void NavigateToItemDetailPage(ItemModel item)
        {
            // Falls back to an empty string when no username has been stored.
            string currentUsername = Preferences.Get("Username", string.Empty);

            // AuthorizedUsernames is parsed as a JSON array of names. A JSON null becomes an empty
            // list through the ?? fallback.
            var authorizedUsernames = JsonConvert.DeserializeObject<List<string>>(item.AuthorizedUsernames) ?? new List<string>();
            // An empty list opens the item to everyone. Otherwise List.Contains needs an exact,
            // case-sensitive match with the stored username.
            if (authorizedUsernames.Count == 0 || authorizedUsernames.Contains(currentUsername))
                await Navigation.PushAsync(new ItemDetailPage(item));
            else
                await DisplayAlert("Access Denied", "You do not have access to this topic.", "OK");
        }
    }
}
