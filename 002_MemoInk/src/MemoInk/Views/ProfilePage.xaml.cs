/*
 * Shows the current user's items as a paged list of cards built in code. When the page appears, it
 * waits for the view model's loading task. Then LoadUserItems fetches all of the user's items,
 * stores the total, rebuilds the layout from the current page's slice or a placeholder, and
 * refreshes the Previous and Next buttons. Each card gets a folder icon chosen in rotation and
 * opens a detail page on tap if the stored username is allowed. Cards for items owned by the
 * stored user ID also get a delete mark. _currentPage and _totalItemsCount are shared by loading,
 * deletion and the button handlers.
 */
using MemoInk.Models;
using MemoInk.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YourNamespace;

namespace MemoInk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Records which icons have been handed out since the last reset; reloads do not clear it,
        /// so the rotation carries on across pages and refreshes.
        /// </summary>
        private HashSet<string> UsedImageSources = new HashSet<string>();
        private FirebaseHelper _firebaseHelper;

        // Pagination variables
        private int _currentPage = 1;
        /// <summary>
        /// Page size; 23 items make 3 pages holding 10, 10 and 3.
        /// </summary>
        private const int ItemsPerPage = 10;
        /// <summary>
        /// Set by each fetch and lowered by each deletion; both the Next handler and
        /// UpdateButtonStates derive the page count from it.
        /// </summary>
        private int _totalItemsCount = 0;

        // List of unique image sources
        private readonly List<string> AvailableImageSources = new List<string>
        {
            "img_folder_blue.png", "img_folder_red.png", "img_folder_green.png",
            "img_folder_orange.png", "img_folder_pink.png", "img_folder_lightgreen.png",
            "img_folder_purple.png", "img_folder_yellow.png"
        };

        public ProfilePage()
        {
            InitializeComponent(); // Initialize the page from XAML
            _firebaseHelper = new FirebaseHelper();

            // Set the binding context for the ViewModel
            BindingContext = new ProfileViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await Task.Delay(100); // Add a small delay
            // Loading waits until the view model's LoadingTask has finished, so CurrentUserId is
            // read after it; the cast throws if BindingContext is not a ProfileViewModel.
            await ((ProfileViewModel)BindingContext).LoadingTask;

            // Runs on every appearance, so returning from a detail page rebuilds the list while
            // keeping the current page number.
            await LoadUserItems(); // Load data again when the page becomes visible
        }

        // Method to load items and display the buttons
        private async Task LoadUserItems()
        {
            try
            {
                // Clearing first makes a reload replace the cards instead of appending to them.
                ProfileStackLayout.Children.Clear();

                // Get user items from Firebase
                if (BindingContext is ProfileViewModel viewModel)
                {
                    // Get all items for the current user
                    var allItems = await _firebaseHelper.GetItemsByUserIdAsync(viewModel.CurrentUserId);
                    // Every item of the user is fetched each time, and paging is done in memory on
                    // this result.
                    _totalItemsCount = allItems.Count();

                    // Calculate start index for current page
                    int startIndex = (_currentPage - 1) * ItemsPerPage;

                    // Get items for current page
                    var pageItems = allItems
                        .Skip(startIndex)
                        .Take(ItemsPerPage)
                        .ToList();

                    // The "No Topics" placeholder also appears when the item count has shrunk
                    // since _currentPage was set and the page now starts past the end.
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

                    // Update button states
                    UpdateButtonStates();
                }
            }
            catch (Exception)
            {
                // Any exception from fetching or building cards ends here; cards added before the
                // failure stay in the layout.
                await DisplayAlert("Error", "Failed to load items. Please try again.", "OK");
            }
        }

        // Get an unused image source
        private string GetUnusedImageSource()
        {
            // Returns the first icon, in list order, not yet handed out; with eight icons, the
            // ninth call resets the set and returns the first one again.
            foreach (var source in AvailableImageSources)
            {
                if (!UsedImageSources.Contains(source))
                {
                    UsedImageSources.Add(source); // Mark image source as used
                    return source;
                }
            }
            // If all images are used, reset and reuse
            UsedImageSources.Clear();
            var firstSource = AvailableImageSources.First();
            UsedImageSources.Add(firstSource); // Mark first image source as used
            return firstSource;
        }

        // Add item to StackLayout
        private void AddNewItemToLayout(ItemModel newItem)
        {
            // Get current user ID
            int currentUserId = Preferences.Get("UserID", -1);

            // Check if current user is the owner
            bool isOwner = newItem.UserId == currentUserId;

            // Create tap gesture for item
            var tapGesture = new TapGestureRecognizer();
            // The lambda captures newItem, so each card opens its own item.
            tapGesture.Tapped += (s, e) => NavigateToItemDetailPage(newItem);

            // Get unused image source
            string selectedImageSource = GetUnusedImageSource();

            var topicFrame = new Frame
            {
                HeightRequest = 46,
                BorderColor = Color.FromHex("#c9c9c9"),
                CornerRadius = 5,
                Padding = new Thickness(10, 10, 10, 9),
                Margin = new Thickness(0, 0, 0, -1),
                HasShadow = false,
                BackgroundColor = Color.FromHex("#ffffff"),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Frame
                        {
                            // A radius of 50 on a 46×46 frame with clipping draws the icon inside
                            // a circle.
                            CornerRadius = 50,
                            HeightRequest = 46,
                            WidthRequest = 46,
                            Padding = 0,
                            Margin = new Thickness(0),
                            BorderColor = Color.FromHex("#c9c9c9"),
                            BackgroundColor = Color.FromHex("#dfdfdf"),
                            IsClippedToBounds = true,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Content = new Image
                            {
                                Source = selectedImageSource,
                                Margin = new Thickness(6),
                                HeightRequest = 28,
                                WidthRequest = 28,
                                Aspect = Aspect.AspectFill,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            }
                        },
                        new StackLayout
                        {
                            Padding = new Thickness(10, 0),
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
                                    Margin = new Thickness(0, -4, 0, 0),
                                    TextColor = Color.FromHex("#565656"),
                                    FontSize = 14,
                                    LineBreakMode = LineBreakMode.NoWrap
                                }
                            }
                        }
                    }
                }
            };

            // Only owners get the delete mark. Ownership compares the item's UserId with the
            // "UserID" preference, which reads as -1 when unset.
            if (isOwner)
            {
                var existingContent = topicFrame.Content as StackLayout;

                // The original horizontal stack is wrapped in grids, and children sharing one grid
                // cell draw on top of each other, so the red mark overlays the top-right corner of
                // the card.
                var contentGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = { existingContent }
                };
                
                var deleteButton = new Label
                {
                    Text = "❌",
                    FontSize = 10,
                    TextColor = Color.Red,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                var overlayGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill
                };
                overlayGrid.Children.Add(contentGrid);
                overlayGrid.Children.Add(deleteButton);
                
                topicFrame.Content = overlayGrid;
                
                var deleteGesture = new TapGestureRecognizer();
                deleteGesture.Tapped += async (s, e) =>
                {
                    try
                    {
                        bool confirm = await DisplayAlert("Delete Topic",
                            "Are you sure you want to delete this topic and all its entries? This action cannot be undone.",
                            "Yes", "No");

                        // The remote delete runs before any UI change; if it throws, the catch
                        // shows an error and the card stays.
                        if (confirm)
                        {
                            // Delete the topic together with its entries
                            await _firebaseHelper.DeleteItemAndEntriesAsync(newItem.Id);

                            // Remove the UI element
                            ProfileStackLayout.Children.Remove(topicFrame);
                            // The count is adjusted locally instead of refetching, so the
                            // remaining cards do not reflow; the page simply shows one card fewer
                            // until the next reload.
                            _totalItemsCount--;
                            UpdateButtonStates();

                            // Show success message
                            await DisplayAlert("Success", "Topic and all associated entries have been deleted.", "OK");
                        }
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Error", "Failed to delete topic. Please try again.", "OK");
                    }
                };
                // The mark has its own recognizer; the card-wide tap recognizer is attached to the
                // enclosing frame below.
                deleteButton.GestureRecognizers.Add(deleteGesture);
            }
            
            topicFrame.GestureRecognizers.Add(tapGesture);
            ProfileStackLayout.Children.Add(topicFrame);
        }

        private void AddEmptyItemForNoTopics()
        {
            var topicFrame = new Frame
            {
                CornerRadius = 10,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(6, 10, 10, 10),
                Margin = new Thickness(0, 2),
                BorderColor = Color.FromHex("#c9c9c9"),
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

            ProfileStackLayout.Children.Add(topicFrame);
        }

        // Navigate to item detail page
        private async void NavigateToItemDetailPage(ItemModel item)
        {
            var currentUsername = Preferences.Get("Username", string.Empty);
            // AuthorizedUsernames is parsed as a JSON array of names; a null result from
            // deserialization becomes an empty list.
            var authorizedUsernames = JsonConvert.DeserializeObject<List<string>>(item.AuthorizedUsernames) ?? new List<string>();
            // An empty list admits everyone; otherwise the username stored in preferences must be
            // in it, e.g. ["user1"] admits only "user1".
            if (authorizedUsernames.Count == 0 || authorizedUsernames.Contains(currentUsername))
                await Navigation.PushAsync(new ItemDetailPage(item));
            else 
                await DisplayAlert("Access Denied", "You do not have access to this topic.", "OK");
        }
        
        // Previous button clicked
        private async void PreviousButton_Clicked(object sender, EventArgs e)
        {
            if (_currentPage > 1)
            {
                _currentPage--;
                await LoadUserItems();
            }
        }

        // Next button clicked
        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            // Ceiling counts a partial page as a page: 21 items give 2.1, so 3 pages; with 0 items
            // there are 0 pages, so the condition fails.
            int totalPages = (int)Math.Ceiling((double)_totalItemsCount / ItemsPerPage);
            if (_currentPage < totalPages)
            {
                _currentPage++;
                await LoadUserItems();
            }
        }

        // Update button states
        private void UpdateButtonStates()
        {
            // Same page count as in NextButton_Clicked; for example, 20 items on page 2 of 2
            // enable Previous and disable Next.
            int totalPages = (int)Math.Ceiling((double)_totalItemsCount / ItemsPerPage);
            PreviousButton.IsEnabled = _currentPage > 1;
            NextButton.IsEnabled = _currentPage < totalPages;
        }
    }
}
