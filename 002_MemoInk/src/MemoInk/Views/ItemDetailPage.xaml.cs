/*
 * Shows the entries of one topic item and lets the user add entries with an optional image, like
 * or delete entries, and choose which users are authorized for the topic. Entries come from the
 * Firebase helper, are sorted newest first, and each is turned into a Frame card held in allItems.
 * DisplayCurrentPage puts one ten-card slice of allItems into ImagesGrid, chosen by currentPage,
 * and the refresh and delete paths call it after changing the list. User permissions are held as
 * IsSelected flags on the UserModel objects in Users, with originalAuthorizedUsers kept as the
 * last saved selection for Cancel to restore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Firebase.Storage;
using Application = Xamarin.Forms.Application;

using System.Diagnostics;
using Newtonsoft.Json;
using System.Collections;
using Firebase.Database;
using Firebase.Database.Query;
using MemoInk.Models;


namespace MemoInk.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailPage : ContentPage
    {
        /// <summary>
        /// Data and storage calls go through this helper; the like handler and GetEntryKeyAsync
        /// also use its FirebaseClient directly.
        /// </summary>
        private YourNamespace.FirebaseHelper _firebaseHelper;
        /// <summary>
        /// Topic shown by this page: its Text selects which entries load and becomes TopicName on
        /// new entries, and its AuthorizedUsernames holds a JSON list of usernames.
        /// </summary>
        private ItemModel _item;
        /// <summary>
        /// Set through IsOwner so that bindings on IsOwner and InputTransparent are notified.
        /// </summary>
        private bool _isOwner;
        /// <summary>
        /// Page size for the entry grid; with 23 cards there are 3 pages, and page 3 shows cards 20
        /// to 22.
        /// </summary>
        const int ItemsPerPage = 10;
        private CancellationTokenSource saveCts;
        /// <summary>
        /// Mirrors entryControlsStackLayout.IsVisible; every place that changes one of them also
        /// changes the other.
        /// </summary>
        private bool _controlsVisible = true;
        /// <summary>
        /// Placeholder text shown until SelectImage sets a picked file name.
        /// </summary>
        private string _selectedImageName = "File Name";
        /// <summary>
        /// One-based page number into allItems.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Every entry card for the topic, newest first; only the current page's slice is a child
        /// of ImagesGrid at any time.
        /// </summary>
        private List<Frame> allItems = new List<Frame>();
        /// <summary>
        /// Local path of the picked image; when null or empty, AddItem stores the entry with no
        /// image. AddItem clears it after a save.
        /// </summary>
        private string selectedImagePath;
        /// <summary>
        /// Users that are not private, with IsSelected reflecting the topic's authorized list; the
        /// settings panel reads and writes these flags.
        /// </summary>
        private ObservableCollection<UserModel> Users { get; set; } = new ObservableCollection<UserModel>();
        private ObservableCollection<UserModel> FilteredUsers { get; set; } = new ObservableCollection<UserModel>();
        /// <summary>
        /// Copy of the authorized usernames as last loaded or saved; Cancel restores the checkboxes
        /// from it.
        /// </summary>
        private List<string> originalAuthorizedUsers;
        /// <summary>
        /// Captured when the page is built and used as Date for every entry added while this page
        /// instance exists.
        /// </summary>
        private DateTime _currentDateTime;
        /// <summary>
        /// One static client shared by all page instances for downloading images in OnImageTapped.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        public ItemModel Item { get => _item; }

        /// <summary>
        /// A new Command wrapping AddItem is created on each read of this property.
        /// </summary>
        public ICommand AddCommand { get => new Command(AddItem); }

        public ICommand SelectImageCommand { get => new Command(SelectImage); }

        /// <summary>
        /// Hides the base property and is the inverse of IsOwner, so a non-owner's bound views
        /// ignore input.
        /// </summary>
        public new bool InputTransparent { get => !IsOwner; }

        /// <summary>
        /// Setup order matters: IsOwner and _item are set before BindingContext so the first
        /// binding pass sees them, and the form starts hidden.
        /// </summary>
        public ItemDetailPage(ItemModel item)
        {
            InitializeComponent();
            _firebaseHelper = new YourNamespace.FirebaseHelper();
            // Ownership compares the item's UserId with the stored "UserID" preference, which
            // falls back to -1 when none is stored.
            IsOwner = item.UserId == Preferences.Get("UserID", -1);
            _item = item;

            // XAML bindings resolve against the page's own properties such as AddCommand,
            // SelectImageCommand and SelectedImageName.
            BindingContext = this;

            entryControlsStackLayout.IsVisible = false;
            _controlsVisible = false;

            // allItems is still empty here, so this only sets the buttons: total pages is
            // Ceiling(0 / 10) = 0, so both Previous and Next start disabled and dimmed.
            DisplayCurrentPage();

            // Initialize users collection
            Users = new ObservableCollection<UserModel>();
            // FilteredUsers is reset here alongside Users.
            FilteredUsers = new ObservableCollection<UserModel>();
            // LoadUsers is async void, so the constructor continues without waiting; its failures
            // surface only through its own alert.
            LoadUsers();

            _currentDateTime = DateTime.Now;
            // "g" gives the general short date and short time pattern of the current culture.
            dateTimeLabel.Text = _currentDateTime.ToString("g");


        }

        /// <summary>
        /// Shows or hides the new-entry form and keeps _controlsVisible in step with it.
        /// </summary>
        private void OnAddNewEntryTapped(object sender, EventArgs e)
        {
            entryControlsStackLayout.IsVisible = !_controlsVisible;
            _controlsVisible = !_controlsVisible;
        }

        /// <summary>
        /// Lets the user pick an image and keeps only the first file returned; picking itself does
        /// not upload anything, AddItem does that.
        /// </summary>
        private async void SelectImage()
        {
            try
            {
                // Maps each platform to the filter form it expects: uniform type identifiers on
                // iOS and macOS, a MIME pattern on Android, extensions on UWP.
                var customFileType = new FilePickerFileType(
                     new Dictionary<DevicePlatform, IEnumerable<string>>
                     {
                                            { DevicePlatform.iOS, new[] { "public.image" } },
                                            { DevicePlatform.Android, new[] { "image/*" } },
                                            { DevicePlatform.UWP, new[] { ".jpg", ".png" } },
                                            { DevicePlatform.Tizen, new[] { "*/*" } },
                                            { DevicePlatform.macOS, new[] { "public.image" } },
                     });

                PickOptions options = new PickOptions()
                {
                    PickerTitle = "Please select an image",
                    FileTypes = customFileType,
                };
                // The multi-select picker is used but only the first result is kept; a cancelled
                // pick returns null and leaves selectedImagePath unchanged.
                var result = await FilePicker.PickMultipleAsync(options);
                if (result?.Count() > 0)
                {
                    var image = result.FirstOrDefault();
                    if (image != null)
                        selectedImagePath = image.FullPath;
                }

                // Runs even after a cancelled pick, so the label shows the previously picked file;
                // if nothing was ever picked, Path.GetFileName(null) gives null.
                string filename = Path.GetFileName(selectedImagePath);
                SelectedImageName = filename;
            }
            catch (Exception)
            {
                // Any picker or permission exception ends in this alert, and selectedImagePath
                // keeps its previous value.
                await DisplayAlert("Error", "Failed to select image. Please try again.", "OK");
            }


        }

        /// <summary>
        /// Rebuilds the grid from scratch for the current page: each card in the slice gets its own
        /// auto-height row, and the pagination buttons are re-evaluated.
        /// </summary>
        private void DisplayCurrentPage()
        {
            ImagesGrid.Children.Clear();
            ImagesGrid.RowDefinitions.Clear(); // Clear existing rows to prevent duplication

            // With currentPage 3 and 23 cards, startIndex is 20 and endIndex is Math.Min(30, 23) =
            // 23, so three cards show.
            int startIndex = (currentPage - 1) * ItemsPerPage;
            int endIndex = Math.Min(startIndex + ItemsPerPage, allItems.Count);

            for (int i = startIndex; i < endIndex; i++)
            {
                ImagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Rows are numbered within the page (0 to 9), not by the card's index in allItems.
                Grid.SetRow(allItems[i], ImagesGrid.RowDefinitions.Count - 1);
                ImagesGrid.Children.Add(allItems[i]);
            }

            // Update pagination controls
            previousButton.IsEnabled = currentPage > 1;
            // Next is enabled only below the last page; 23 cards give Ceiling(2.3) = 3 pages.
            nextButton.IsEnabled = currentPage < Math.Ceiling((double)allItems.Count / ItemsPerPage);

            // Both buttons stay visible at all times; a disabled button is drawn at half opacity
            // instead of being hidden.
            previousButton.IsVisible = true;
            nextButton.IsVisible = true;

            previousButton.Opacity = previousButton.IsEnabled ? 1 : 0.5;
            nextButton.Opacity = nextButton.IsEnabled ? 1 : 0.5;

        }

        /// <summary>
        /// The guard keeps currentPage at 1 or above even if the event fires while the button is
        /// disabled.
        /// </summary>
        private void OnPreviousClicked(object sender, EventArgs e)
        {
            if (currentPage > 1)
            {
                currentPage--;
                DisplayCurrentPage();
            }
        }

        /// <summary>
        /// Raising InputTransparent as well keeps the derived property in step with ownership
        /// changes.
        /// </summary>
        public bool IsOwner
        {
            get => _isOwner;
            set
            {
                _isOwner = value;
                OnPropertyChanged("IsOwner");
                OnPropertyChanged("InputTransparent");
            }
        }

        /// <summary>
        /// Recomputes the page count from allItems each time, since deletions can shrink it.
        /// </summary>
        private void OnNextClicked(object sender, EventArgs e)
        {
            int totalPages = (int)Math.Ceiling((double)allItems.Count / ItemsPerPage);

            if (currentPage < totalPages)
            {
                currentPage++;
                DisplayCurrentPage();
            }
        }

        /// <summary>
        /// Runs each time the page appears, including on return from a pushed page, so the form is
        /// hidden again and entries are fetched again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    entryControlsStackLayout.IsVisible = false;
                    _controlsVisible = false;
                });

                await RefreshAndSortEntries();
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Failed to load page content. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Replaces allItems with fresh cards built from the database. When the helper returns
        /// null, the method ends after clearing allItems and does not redraw the grid.
        /// </summary>
        private async Task RefreshAndSortEntries()
        {
            try
            {
                // Clear UI items on main thread
                await Device.InvokeOnMainThreadAsync(() => allItems.Clear());

                // Entries are matched to the topic by the item's Text.
                var entries = await _firebaseHelper.GetEntriesForTopicAsync(_item.Text);
                // Sorting by CreatedAt descending puts the newest entry first, so it lands on page
                // 1.
                if (entries != null)
                {
                    // Sort entries by date
                    var sortedEntries = entries.OrderByDescending(entry => entry.CreatedAt).ToList();

                    // Process new entries
                    foreach (var entry in sortedEntries)
                    {
                        // Create UI item on main thread
                        var itemFrame = CreateItemFrameFromEntry(entry);
                        // Cards are added one at a time in sorted order, so allItems keeps the
                        // newest-first order.
                        await Device.InvokeOnMainThreadAsync(() => allItems.Add(itemFrame));
                    }

                    // Update UI on main thread
                    await Device.InvokeOnMainThreadAsync(() => DisplayCurrentPage());
                }
            }
            catch (Exception)
            {
                // Cards added before the failure stay in allItems but are not shown until the next
                // redraw.
                await DisplayAlert("Error", "Failed to refresh entries. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Bound file-name label; raises change notification so the UI updates after a pick.
        /// </summary>
        public string SelectedImageName
        {
            get => _selectedImageName;
            set
            {
                _selectedImageName = value;
                OnPropertyChanged("SelectedImageName");
            }
        }

        /// <summary>
        /// Builds one entry card: an optional tappable image, then title, description, a separator
        /// and a footer with date, like count and a delete link. The like and delete handlers
        /// capture this entry and this frame, so they act on this card only.
        /// </summary>
        private Frame CreateItemFrameFromEntry(EntryModel entry)
        {
            var itemFrame = new Frame
            {
                Padding = new Thickness(13, 11, 13, 8),
                Margin = new Thickness(0, 3, 0, 0),
                HasShadow = false,
                BorderColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#ffffff"),
                CornerRadius = 5
            };

            var itemStack = new StackLayout();

            // Title


            var titleLabel = new Label
            {
                Text = entry.Title,
                TextColor = Color.FromHex("#2e355c"),
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 4, 0, -5),
                MinimumWidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                IsEnabled = false
            };

            // Description
            var descriptionLabel = new Label
            {
                Text = entry.Description,
                TextColor = Color.Black,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                IsEnabled = false
            };

            // Add the necessary code for the word wrap after hyphens
            if (!string.IsNullOrEmpty(entry.Description))
            {
                var formattedString = new FormattedString();

                // Split on a single space keeps empty strings for repeated spaces, and each still
                // gets its own span.
                var words = entry.Description.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    formattedString.Spans.Add(new Span { Text = words[i] });

                    if (i < words.Length - 1)
                    {
                        formattedString.Spans.Add(new Span { Text = "\u00AD " });
                    }
                }

                // Setting FormattedText makes the label draw these spans instead of the plain Text
                // set above.
                descriptionLabel.FormattedText = formattedString;
            }

            // Image if exists
            if (!string.IsNullOrEmpty(entry.ImagePath))
            {
                // AspectFill crops the picture to fill the fixed-height frame instead of
                // letterboxing it.
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent
                };

                // The source is set from a background task that switches back to the main thread,
                // so building the card does not wait for it. new Uri requires ImagePath to be an
                // absolute URI.
                Task.Run(async () =>
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        image.Source = ImageSource.FromUri(new Uri(entry.ImagePath));
                    });
                });

                // The outer frame's padding and background draw a thin colored border around the
                // inner 128-high frame, and clipping keeps the image within the rounded corners.
                var imageFrame = new Frame
                {
                    CornerRadius = 5,
                    Padding = new Thickness(2, 1, 2, 2),
                    HasShadow = false,
                    IsClippedToBounds = true,
                    HeightRequest = 132,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    IsVisible = !string.IsNullOrEmpty(entry.ImagePath),
                    BackgroundColor = Color.FromHex("#7695b7"),
                    Content = new Frame
                    {
                        Content = image,
                        CornerRadius = 5,

                        Margin = new Thickness(0, 1, 0, 0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HasShadow = false,
                        HeightRequest = 128,
                        IsVisible = !string.IsNullOrEmpty(entry.ImagePath),
                        IsClippedToBounds = true
                    }
                };

                // Add tap gesture recognizer
                var tapGestureRecognizer = new TapGestureRecognizer();
                // Tapping the image opens it in a fullscreen modal page.
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    await ShowFullscreenImage(entry.ImagePath);
                };
                // The recognizer is attached to the inner frame (imageFrame.Content), the one that
                // holds the image.
                imageFrame.Content.GestureRecognizers.Add(tapGestureRecognizer);

                // Add image above the title
                itemStack.Children.Add(imageFrame);
            }

            // Children stack in insertion order, so the image, when present, sits above the title
            // and description.
            itemStack.Children.Add(titleLabel);
            itemStack.Children.Add(descriptionLabel);


            // Footer separator


            BoxView footerSeparator = new BoxView
            {
                HeightRequest = 1,
                Color = Color.FromHex("#e0e0e0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 2, 0, 0),
            };
            itemStack.Children.Add(footerSeparator);




            // Likes are keyed by the string form of this id; -1 is the fallback when no id is
            // stored.
            int userId = Preferences.Get("UserID", -1); // Get the current user's ID 
            // A null Likes dictionary counts as not liked.
            bool isUserLiked = entry.Likes != null && entry.Likes.ContainsKey(userId.ToString());



            // Left side - Date and Likes
            var leftStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 2 };
            // Date shown as month abbreviation, day, year and 24-hour time from CreatedAt.
            var dateLabel = new Label
            {
                Text = entry.CreatedAt.ToString("MMM dd, yyyy HH:mm"),
                TextColor = Color.FromHex("#666666"),
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center
            };

            var dot = new Label
            {
                Text = "•",
                TextColor = Color.FromHex("#666666"),
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
            };

            // Create likes label
            var likesLabel = new Label
            {
                Text = $"{entry.LikeCount} Likes",
                TextColor = isUserLiked ? Color.FromHex("#4CAF50") : Color.FromHex("#666666"),
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center
            };

            // Add tap gesture to likes label
            var likeTapGesture = new TapGestureRecognizer();
            // Toggles the current user's like on the in-memory entry, updates the label first,
            // then writes the whole entry back under its database key.
            likeTapGesture.Tapped += async (s, e) =>
            {
                try
                {
                    // Entries loaded without any likes may have a null dictionary, so one is
                    // created before toggling.
                    if (entry.Likes == null)
                        entry.Likes = new Dictionary<string, bool>();

                    string userIdString = userId.ToString();

                    // Toggle like
                    if (entry.Likes.ContainsKey(userIdString))
                    {
                        entry.Likes.Remove(userIdString);
                        likesLabel.TextColor = Color.FromHex("#666666");
                    }
                    else
                    {
                        // Adding or removing the user's key is the toggle; the value itself is
                        // always true.
                        entry.Likes[userIdString] = true;
                        likesLabel.TextColor = Color.FromHex("#4CAF50");
                    }

                    // Update UI immediately for better responsiveness
                    likesLabel.Text = $"{entry.LikeCount} Likes";

                    // Update Firebase
                    string entryKey = await GetEntryKeyAsync(entry.Id);
                    // If no stored entry has this Id, the local change and label stay updated but
                    // nothing is written.
                    if (entryKey != null)
                    {
                        // PutAsync replaces the whole stored node with this entry object, likes
                        // included.
                        await _firebaseHelper.FirebaseClient
                            .Child("Entries")
                            .Child(entryKey)
                            .PutAsync(entry);
                    }
                }
                catch (Exception ex)
                {
                    // The label already shows the toggled state, and the alert does not undo it.
                    Debug.WriteLine($"Error updating likes: {ex.Message}");
                    await DisplayAlert("Error", "Failed to update likes. Please try again.", "OK");
                }
            };
            likesLabel.GestureRecognizers.Add(likeTapGesture);
            // Delete link shown in each card's footer.
            var deleteLabel = new Label
            {
                Text = "Delete Post",
                TextColor = Color.Red,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center
            };

            // Add tap gesture to delete label
            var deleteTapGesture = new TapGestureRecognizer();
            // Asks for confirmation, deletes the stored image (only for paths containing
            // "firebase"), then the entry record, and finally removes the card and redraws.
            deleteTapGesture.Tapped += async (s, e) =>
            {
                try
                {
                    bool answer = await DisplayAlert("Delete Entry",
                        "Are you sure you want to delete this entry?",
                        "Yes", "No");

                    if (answer)
                    {
                        // First, delete the image if it exists
                        if (!string.IsNullOrEmpty(entry.ImagePath) && entry.ImagePath.Contains("firebase"))
                        {
                            // The image is deleted before the record; if the record delete then
                            // fails, the entry still points at the removed image.
                            await _firebaseHelper.DeleteImageFromStorage(entry.ImagePath);
                        }

                        // Delete the entry from database
                        await _firebaseHelper.DeleteEntryAsync(entry.Id);
                        // Removes this exact card object from allItems, found by reference.
                        allItems.Remove(itemFrame);
                        // Steps back a page when the current one is now empty; with 21 cards on
                        // page 3, deleting one leaves 20, and (3 - 1) * 10 = 20 >= 20, so page 2
                        // is shown.
                        if (currentPage > 1 && (currentPage - 1) * ItemsPerPage >= allItems.Count)
                            currentPage--;
                        DisplayCurrentPage();
                    }
                }
                catch (Exception ex)
                {
                    // A failure in either delete call leaves the card in place.
                    await DisplayAlert("Error", "Failed to delete entry. Please try again.", "OK");
                    Debug.WriteLine($"Error deleting entry: {ex.Message}");
                }
            };
            deleteLabel.GestureRecognizers.Add(deleteTapGesture);


            // Add date to left stack
            leftStack.Children.Add(dateLabel);

            // Add dot and likes
            leftStack.Children.Add(dot);
            // Footer order is date, dot, likes, second dot, delete.
            leftStack.Children.Add(likesLabel);

            var secondDot = new Label
            {
                Text = "•",
                TextColor = Color.FromHex("#666666"),
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
            };

            // Add second dot
            leftStack.Children.Add(secondDot);

            // Add delete
            leftStack.Children.Add(deleteLabel);

            // Create a main grid for footer content
            var mainFooterGrid = new Grid
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
            };

            // Add left stack to the grid
            mainFooterGrid.Children.Add(leftStack);


            // Add the grid to the item stack
            itemStack.Children.Add(mainFooterGrid);
            // The card is fully built before being returned; callers only add it to allItems.
            itemFrame.Content = itemStack;

            // Returned frame is the same object the delete handler removes from allItems.
            return itemFrame;
        }

        /// <summary>
        /// Handler for a Frame whose Content is an Image bound to an EntryModel; it makes sure the
        /// image is a local file, then opens EditImagePage for the entry.
        /// </summary>
        private async void OnImageTapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            var image = frame?.Content as Image;
            var entry = image.BindingContext as EntryModel;

            if (string.IsNullOrEmpty(entry.ImagePath)) return;

            // If the image is from Firebase URL, download it first
            if (entry.ImagePath.StartsWith("http"))
            {
                // Remote images (paths starting with "http") are downloaded fully into memory
                // first.
                var imageBytes = await httpClient.GetByteArrayAsync(entry.ImagePath);

                // Each download gets a new file name from a GUID in "N" format (no dashes) with a
                // .png extension, whatever the real image format is.
                var localImagePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    $"{Guid.NewGuid():N}.png");

                File.WriteAllBytes(localImagePath, imageBytes);
                // The entry now points at the local copy, so a later tap on the same entry skips
                // the download because the path no longer starts with "http".
                entry.ImagePath = localImagePath;
            }

            var fullImagePage = new ContentPage
            {
                Content = new Image
                {
                    Source = ImageSource.FromFile(entry.ImagePath),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                },
                BackgroundColor = Color.Black
            };

            // Add close button
            var closeButton = new ToolbarItem
            {
                Text = "Close",
                Command = new Command(async () =>
                {
                    if (Navigation.ModalStack.Contains(this))
                        await Shell.Current.GoToAsync("Home");
                    else
                        await Shell.Current.GoToAsync("Home");

                })
            };
            fullImagePage.ToolbarItems.Add(closeButton);

            // Open edit page
            await Navigation.PushAsync(new EditImagePage(entry));
        }
        /// <summary>
        /// Creates an entry from the form, saves it, clears and hides the form, reloads the list
        /// and scrolls to the top.
        /// </summary>
        private async void AddItem()
        {
            try
            {
                // Initializer expressions run in order: the unique Id is awaited first, then the
                // image upload, whose returned value is stored as ImagePath.
                var entry = new EntryModel
                {
                    Title = string.IsNullOrEmpty(entryName.Text) ? "Untitled Entry" : entryName.Text,
                    Id = await GenerateUniqueEntryId(),
                    Description = entryDescription.Text ?? string.Empty,
                    ImagePath = string.IsNullOrEmpty(selectedImagePath)
                        ? null
                        : await _firebaseHelper.UploadImage(selectedImagePath),
                    Date = _currentDateTime,
                    TopicName = _item.Text,

                    Author = Preferences.Get("Username", string.Empty),
                    CreatedAt = DateTime.Now
                };

                // Save to Firebase
                await _firebaseHelper.SaveEntryAsync(entry);

                // Clear the form
                entryName.Text = string.Empty;
                // The form is cleared only after the save succeeded.
                entryDescription.Text = string.Empty;
                // Clearing the path means the next entry has no image unless a new one is picked.
                selectedImagePath = null;

                // Hide the entry form
                entryControlsStackLayout.IsVisible = false;
                // Hides the form and keeps the visibility flag in step.
                _controlsVisible = false;

                // Refresh the entries on the UI thread
                await RefreshAndSortEntries();
                // RefreshAndSortEntries already redraws when entries load; this redraws the grid
                // again.
                DisplayCurrentPage();

                // Scroll to top in main thread
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // Scrolling only happens when the page content is a Grid with a ScrollView as
                    // a direct child; ScrollToAsync is started but not awaited.
                    if (Content is Grid grid)
                    {
                        var scrollView = grid.Children.FirstOrDefault(x => x is ScrollView) as ScrollView;
                        scrollView?.ScrollToAsync(0, 0, true);
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error adding entry: {ex.Message}");

                // The alert is skipped when an entry matching the name field's text already
                // exists, so a failure after the save does not report an error.
                if (!await _firebaseHelper.EntryExistsAsync(entryName.Text))
                {
                    await DisplayAlert("Error", "Failed to add entry. Please try again.", "OK");
                }
            }
        }
        /// <summary>
        /// Draws random ids until the database has no entry with that id; each attempt costs one
        /// lookup.
        /// </summary>
        private async Task<int> GenerateUniqueEntryId()
        {
            var random = new Random();
            int newId;
            bool isUnique;

            do
            {
                // Random.Next excludes the upper bound, so ids range from 1 to int.MaxValue - 1.
                newId = random.Next(1, int.MaxValue); // Large range to avoid collisions
                var entryInFirebase = await _firebaseHelper.GetEntryByIdAsync(newId); // Check in Firebase
                // A null lookup result is taken to mean the id is free.
                isUnique = entryInFirebase == null; // ID is unique if no match is found
            } while (!isUnique);

            return newId;
        }

        /// <summary>
        /// Shows an image URI in a black modal page; tapping the image or the Close button pops the
        /// modal.
        /// </summary>
        private async Task ShowFullscreenImage(string imagePath)
        {
            try
            {
                var fullscreenPage = new ContentPage
                {
                    BackgroundColor = Color.Black
                };

                // Load the image fully for fullscreen
                var fullscreenImage = new Image
                {
                    Source = ImageSource.FromUri(new Uri(imagePath)),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var closeButton = new Button
                {
                    Text = "Close",
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 30, 20, 0)
                };

                // Both close paths pop the modal stack, which matches the PushModalAsync below.
                closeButton.Clicked += async (s, e) => await Navigation.PopModalAsync();

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += async (s, e) => await Navigation.PopModalAsync();
                fullscreenImage.GestureRecognizers.Add(tapGesture);

                var grid = new Grid();
                // Both children share the grid's single cell; the button is added last, so it is
                // drawn on top of the image in the top-right corner.
                grid.Children.Add(fullscreenImage);
                grid.Children.Add(closeButton);

                fullscreenPage.Content = grid;
                // Pushed modally so the fullscreen view covers the page's navigation UI.
                await Navigation.PushModalAsync(fullscreenPage);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error showing fullscreen image: {ex.Message}");
                // Errors such as a non-absolute image path end here.
                await this.DisplayAlert("Error", "Failed to display image", "OK");
            }
        }

        /// <summary>
        /// Loads all users, drops private ones, marks those listed in the topic's
        /// AuthorizedUsernames, and shows the list unfiltered.
        /// </summary>
        private async void LoadUsers()
        {
            try
            {
                var users = await _firebaseHelper.GetUsersAsync();
                // AuthorizedUsernames is a JSON array of usernames; a JSON null deserializes to
                // null and becomes an empty list.
                var authorizedUsers = JsonConvert.DeserializeObject<List<string>>(_item.AuthorizedUsernames) ?? new List<string>();
                // A separate copy is kept as the saved state for Cancel.
                originalAuthorizedUsers = new List<string>(authorizedUsers);

                Users.Clear();
                // Private users are never listed, so saving permissions can only authorize public
                // users.
                foreach (var user in users.Where(u => !u.IsPrivate))
                {
                    // Usernames are matched exactly and case-sensitively against the authorized
                    // list.
                    user.IsSelected = authorizedUsers.Contains(user.Username);
                    Users.Add(user);
                }

                // An empty search shows every loaded user.
                UpdateUsersList("");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error loading users: {ex.Message}");
                await this.DisplayAlert("Error", "Failed to load users", "OK");
            }
        }

        /// <summary>
        /// Rebuilds the list items for a search string: a case-insensitive substring match on
        /// Username, one view model per match, then one trailing buttons row. Searching "an"
        /// matches both "Dana" and "ANNA".
        /// </summary>
        private void UpdateUsersList(string searchText)
        {
            var itemViewModels = new List<UserViewModel>();

            // Blank or whitespace-only text counts as no filter.
            var userItems = string.IsNullOrWhiteSpace(searchText)
                ? Users
                : Users.Where(u => u.Username.ToLower().Contains(searchText.ToLower()));

            foreach (var user in userItems)
            {
                // Each view model keeps a reference to its UserModel in User, alongside a copy of
                // its IsSelected flag.
                itemViewModels.Add(new UserViewModel
                {
                    IsUserItem = true,
                    IsButtonsItem = false,
                    IsSelected = user.IsSelected,
                    Username = user.Username,
                    User = user
                });
            }

            // The buttons row is appended even when nothing matches, so it is always the last
            // item.
            itemViewModels.Add(new UserViewModel
            {
                IsUserItem = false,
                IsButtonsItem = true,
                IsSelected = false,
                Username = ""
            });

            // A new list is assigned on every call instead of editing the previous one.
            usersListView.ItemsSource = itemViewModels;
        }


        private void OnEditSettingsClicked(object sender, EventArgs e)
        {
            // Toggles the settings panel without touching the checkbox state.
            topicSettingsPanel.IsVisible = !topicSettingsPanel.IsVisible;
        }

        /// <summary>
        /// Saves the selected users as the topic's authorized list, updates the stored item, then
        /// notifies subscribers with "UpdateTopic".
        /// </summary>
        private async void OnSaveSettingsClicked(object sender, EventArgs e)
        {
            try
            {
                // Reads from Users, not the filtered list, so users hidden by the current search
                // keep their selection.
                var selectedUsers = Users
                    .Where(user => user.IsSelected)
                    .Select(user => user.Username)
                    .ToList();

                // _item is changed before the database update, so after a failed update it still
                // holds the new list in memory.
                _item.AuthorizedUsernames = JsonConvert.SerializeObject(selectedUsers);
                await _firebaseHelper.UpdateItemAsync(_item);
                // The new selection becomes the state Cancel restores from now on.
                originalAuthorizedUsers = selectedUsers;
                topicSettingsPanel.IsVisible = false;
                // Sends the updated item through MessagingCenter so other pages subscribed to
                // "UpdateTopic" can refresh.
                MessagingCenter.Send(this, "UpdateTopic", _item);

                await DisplayAlert("Success", "User permissions updated successfully", "OK");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error updating permissions: {ex.Message}");
                await DisplayAlert("Error", "Failed to save changes", "OK");
            }
        }

        /// <summary>
        /// Downloads every child of "Entries" and returns the database key of the first whose
        /// stored Id matches, or null when none does; the cost grows with the total number of
        /// entries.
        /// </summary>
        private async Task<string> GetEntryKeyAsync(int entryId)
        {
            var entries = await _firebaseHelper.FirebaseClient
                .Child("Entries")
                .OnceAsync<EntryModel>();

            return entries.FirstOrDefault(e => e.Object.Id == entryId)?.Key;
        }

        private void OnCancelSettingsClicked(object sender, EventArgs e)
        {
            // Resets each user's flag to match the last saved selection before the panel closes.
            var originalUsers = originalAuthorizedUsers;
            foreach (var user in Users)
            {
                user.IsSelected = originalUsers.Contains(user.Username);
            }

            // The list view is not rebuilt here.
            topicSettingsPanel.IsVisible = false;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke and reads the entry's current text to rebuild the list.
            UpdateUsersList(searchUsersEntry.Text);
        }

    }
}
