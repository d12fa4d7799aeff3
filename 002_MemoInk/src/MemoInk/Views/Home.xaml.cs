/*
 * Shows a paged list of topics, newest first, and lets the user open a topic or delete one they
 * own. Each load fetches every item through FirebaseHelper, sorts and slices it by page, and then
 * builds one card per item on the main thread. The paging buttons depend on `_currentPage` and
 * `_totalItemsCount`, and those two are kept up to date by loading, paging and deleting. While the
 * page is visible, it reloads whenever `ItemDetailPage` sends "UpdateTopic".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MemoInk.Models;
using System.Threading.Tasks;
using YourNamespace;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        private FirebaseHelper _firebaseHelper;
        /// <summary>
        /// One-based page number, so page 1 covers items 0 to 29 of the sorted list.
        /// </summary>
        private int _currentPage = 1;
        private const int ItemsPerPage = 30;
        /// <summary>
        /// Count of all fetched items, not just the ones on the current page; the Next button and
        /// delete both use it.
        /// </summary>
        private int _totalItemsCount;
        /// <summary>
        /// Icons already handed out in the current cycle. The set is not cleared between loads, so
        /// an item's colour depends on how many cards were built before it.
        /// </summary>
        private HashSet<string> UsedImageSources = new HashSet<string>();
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

        public Home()
        {
            InitializeComponent();
            _firebaseHelper = new FirebaseHelper();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribe to the topic update
            MessagingCenter.Subscribe<ItemDetailPage, ItemModel>(this, "UpdateTopic", async (sender, updatedItem) =>
            {
                // The updated item is not used; the current page is simply fetched and redrawn
                // again.
                await LoadAllItems();  // Refresh topics
            });

            
            await LoadAllItems();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ItemDetailPage, ItemModel>(this, "UpdateTopic");
        }

        private async Task LoadAllItems()
        {
            try
            {
                // Existing cards are cleared before fetching, so a failed fetch leaves the list
                // empty rather than stale.
                ItemsStackLayout.Children.Clear();
                var allItems = await _firebaseHelper.GetItemsAsync();

                if (allItems != null)
                {
                    _totalItemsCount = allItems.Count();
                    // Example: page 2 gives startIndex 30, so after the newest-first sort the
                    // cards show the 31st to 60th items.
                    int startIndex = (_currentPage - 1) * ItemsPerPage;
                    var items = allItems.OrderByDescending(item => item.Date).Skip(startIndex).Take(ItemsPerPage).ToList();

                    foreach (var item in items)
                    {
                        // Cards are built one at a time on the main thread, because the code may
                        // resume off it after the awaited fetch.
                        await Device.InvokeOnMainThreadAsync(() => AddNewItemToLayout(item));
                    }

                    // Only runs when the fetch returns a non-null result, so a null result leaves
                    // the buttons in their previous state.
                    UpdateLatestPaginationButtons();
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Failed to load items. Please try again.", "OK");
            }
        }

        private void UpdateLatestPaginationButtons()
        {
            PreviousButton.IsEnabled = _currentPage > 1;
            // Example with 65 items: page 2 enables Next since 65 > 60, and page 3 disables it
            // since 65 > 90 is false.
            NextButton.IsEnabled = _totalItemsCount > _currentPage * ItemsPerPage;
        }

        private async void PreviousButton_Clicked(object sender, EventArgs e)
        {
            if (_currentPage > 1)
            {
                _currentPage--;
                await LoadAllItems();
            }
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            // This repeats the button's enable rule, so a tap cannot move past the last page even
            // if the button state is stale.
            if (_totalItemsCount > _currentPage * ItemsPerPage)
            {
                _currentPage++;
                await LoadAllItems();
            }
        }

        /// <summary>
        /// Hands out the eight icons in list order. Once all eight are used, the set is reset and
        /// blue starts a new cycle, so the ninth card gets blue again.
        /// </summary>
        private string GetUnusedImageSource()
        {
            foreach (var source in AvailableImageSources)
            {
                if (!UsedImageSources.Contains(source))
                {
                    UsedImageSources.Add(source);
                    return source; // Return the first unused image source
                }
            }

            // If all images are used, reset the set to allow reuse
            UsedImageSources.Clear();
            var firstOrDefaultSource = AvailableImageSources.First(); // Safeguard fallback
            UsedImageSources.Add(firstOrDefaultSource);
            return firstOrDefaultSource;
        }

        private void AddNewItemToLayout(ItemModel newItem)
        {
            // If no "UserID" is stored, the value is -1, so only an item whose UserId is -1 would
            // count as the user's own.
            int loggedInUserId = Preferences.Get("UserID", -1);
            bool isUserTopic = newItem.UserId == loggedInUserId;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The item is captured here, so each card opens its own topic when tapped.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                NavigateToItemDetailPage(newItem);
            };
            // The icon is chosen for every card, owned or not, so it moves the shared cycle
            // forward.
            string imageSource = GetUnusedImageSource();

            // Create a frame and image container
            var userFrame = new Frame
            {
                CornerRadius = 5,
                HeightRequest = 46,
                Padding = new Thickness(10, 10, 10, 9),
                Margin = new Thickness(0, 0, 0, -1),
                BorderColor = Color.FromHex("#c9c9c9"),
                HasShadow = false,
                BackgroundColor = Color.FromHex("#ffffff")
            };

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
        {
            new Frame
            {
                CornerRadius = 50,
                HeightRequest = 46,
                WidthRequest = 46,
                BackgroundColor = Color.FromHex("#dfdfdf"),
                BorderColor = Color.FromHex("#c9c9c9"),
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Content = new Image
                {
                    Source = imageSource,
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(6),
                    HeightRequest = 28,
                    WidthRequest = 28,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
            },
            new StackLayout
            {
                Padding = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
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
            }
        }
            };

            // This holds for cards the user does not own; for owned cards it is replaced below.
            userFrame.Content = stackLayout;

            // Add delete button if the topic belongs to the logged-in user
            if (isUserTopic)
            {
                // Both children go into the grid's single default cell, so the delete mark sits on
                // top of the card content in the top-right corner.
                var mainGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill
                };

                var deleteLabel = new Label
                {
                    Text = "❌",
                    FontSize = 10,
                    TextColor = Color.Red,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = { stackLayout }
                };

                userFrame.Content = mainGrid;

                mainGrid.Children.Add(grid); // Full layout
                mainGrid.Children.Add(deleteLabel); // Topright x
                

                var deleteTapGestureRecognizer = new TapGestureRecognizer();
                // The frame and container are captured so that a confirmed delete removes only
                // this card, without a full reload.
                deleteTapGestureRecognizer.Tapped += async (s, e) => await DeleteItem(newItem, userFrame, ItemsStackLayout);
                deleteLabel.GestureRecognizers.Add(deleteTapGestureRecognizer);
            }

            userFrame.GestureRecognizers.Add(tapGestureRecognizer);
            ItemsStackLayout.Children.Add(userFrame);
        }


        private async void NavigateToItemDetailPage(ItemModel item)
        {
            try
            {
                string currentUsername = Preferences.Get("Username", string.Empty);
                // If the JSON gives null, an empty list is used, and an empty list means the topic
                // is open to everyone.
                var authorizedUsernames = JsonConvert.DeserializeObject<List<string>>(item.AuthorizedUsernames) ?? new List<string>();

                // The check compares the stored "Username" against the list; if no name is stored,
                // the empty string is what gets compared.
                if (authorizedUsernames.Count == 0 || authorizedUsernames.Contains(currentUsername))
                {
                    var itemDetailPage = new ItemDetailPage(item);
                    await Navigation.PushAsync(itemDetailPage);
                }
                else
                {
                    await DisplayAlert("Access Denied", "You do not have access to this topic.", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Navigation failed. Please try again.", "OK");
            }
        }

        private async Task DeleteItem(ItemModel item, Frame frame, StackLayout container)
        {
            try
            {
                bool confirm = await DisplayAlert(
                    "Delete Topic",
                    "Are you sure you want to delete this topic and all its entries? This action cannot be undone.",
                    "Yes",
                    "No");

                if (confirm)
                {
                    // The card is removed and counted down only after this awaited call finishes;
                    // if it throws, the list is unchanged and the error alert is shown instead.
                    await _firebaseHelper.DeleteItemAndEntriesAsync(item.Id);
                    container.Children.Remove(frame);
                    // The page is not refetched, so the current page shows one fewer card, while
                    // the count keeps the Next button right. Example: 61 items on page 2 drops to
                    // 60, and Next turns off.
                    _totalItemsCount--;
                    UpdateLatestPaginationButtons();
                    await DisplayAlert("Success", "Topic and all associated entries have been deleted.", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Failed to delete topic. Please try again.", "OK");
            }
        }
    }
}
