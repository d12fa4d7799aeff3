/*
 * Builds the profile page's whole visual tree in code: resources and styles, a header with picture
 * and description, bordered rows bound to CurrentUser fields, a list bound to UserItems, two
 * paging buttons and a bottom navigation bar. InitializeComponent calls the two static helpers for
 * section headers and info rows, which share the static colors below.
 */
using MemoInk.ContentViews;
using Xamarin.Forms;

namespace MemoInk.Views
{
    public partial class ProfilePage : ContentPage
    {
        private StackLayout ProfileStackLayout;
        private Button PreviousButton;
        private Button NextButton;

        /// <summary>
        /// These are static so the static helpers can read them without a page instance.
        /// </summary>
        private static readonly Color BorderColor = Color.FromHex("#C9C9C9");
        private static readonly Color HeaderColor = Color.FromHex("#3559A1");
        private static readonly Color SeparatorColor = Color.FromHex("#B4B4B4");

        private void InitializeComponent()
        {
            var frameBackgroundColor = Color.FromHex("#FFFFFF");
            var primaryTextColor = Color.FromHex("#145C7D");
            var secondaryTextColor = Color.FromHex("#708090");

            var buttonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontSizeProperty, Value = 16d },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 5 },
                    new Setter { Property = Button.FontFamilyProperty, Value = "Arial" },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(10, 5, 10, 5) }
                }
            };

            var profileLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5) }
                }
            };

            var resources = new ResourceDictionary();
            resources.Add("FrameBackgroundColor", frameBackgroundColor);
            resources.Add("PrimaryTextColor", primaryTextColor);
            resources.Add("SecondaryTextColor", secondaryTextColor);
            resources.Add(new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.SlateGray },
                    new Setter { Property = Entry.FontFamilyProperty, Value = "Courier New" },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
                }
            });
            resources.Add(new Style(typeof(Editor))
            {
                Setters =
                {
                    new Setter { Property = Editor.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Editor.PlaceholderColorProperty, Value = Color.SlateGray },
                    new Setter { Property = Editor.FontFamilyProperty, Value = "Courier New" },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
                }
            });
            resources.Add(new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 5f },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(10, 2) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 2, 0, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            });
            resources.Add("ButtonStyle", buttonStyle);
            resources.Add("ProfileLabelStyle", profileLabelStyle);
            resources.Add(new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5) }
                }
            });

            Title = "Profile";
            Shell.SetNavBarIsVisible(this, true);
            BackgroundColor = Color.FromHex("#DFDFDF");
            Resources = resources;

            var profileImage = new Image { Aspect = Aspect.AspectFill };
            profileImage.SetBinding(Image.SourceProperty, new Binding("CurrentUser.ProfilePicturePath") { FallbackValue = "MemoInk_Logo.png" });

            var pictureFrame = new Frame
            {
                WidthRequest = 100,
                HeightRequest = 100,
                Padding = new Thickness(5),
                BorderColor = BorderColor,
                BackgroundColor = frameBackgroundColor,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Content = new Frame
                {
                    WidthRequest = 94,
                    HeightRequest = 94,
                    BackgroundColor = frameBackgroundColor,
                    Padding = new Thickness(0),
                    CornerRadius = 3,
                    Margin = new Thickness(0, 0, 0, -1),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = profileImage
                }
            };
            Grid.SetColumn(pictureFrame, 0);

            var descriptionLabel = new Label { Style = profileLabelStyle };
            descriptionLabel.SetBinding(Label.TextProperty, "CurrentUser.UserDescription");

            var descriptionFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(3, 2, 0, 0),
                Padding = new Thickness(10, 6, 10, 6),
                BorderColor = BorderColor,
                Content = descriptionLabel
            };
            Grid.SetColumn(descriptionFrame, 1);

            var headerGrid = new Grid
            {
                ColumnSpacing = 5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            headerGrid.Children.Add(pictureFrame);
            headerGrid.Children.Add(descriptionFrame);

            var itemsView = new CollectionView();
            itemsView.SetBinding(ItemsView.ItemsSourceProperty, "UserItems");

            ProfileStackLayout = new StackLayout { Spacing = 9 };
            ProfileStackLayout.Children.Add(itemsView);

            PreviousButton = new Button
            {
                Text = "Previous",
                Style = buttonStyle,
                BackgroundColor = HeaderColor,
                HeightRequest = 40,
                IsEnabled = true,
                Margin = new Thickness(0, 0, 2, 0)
            };
            PreviousButton.Clicked += PreviousButton_Clicked;
            Grid.SetColumn(PreviousButton, 0);

            NextButton = new Button
            {
                Text = "Next",
                Style = buttonStyle,
                BackgroundColor = HeaderColor,
                HeightRequest = 40,
                IsEnabled = true,
                Margin = new Thickness(2, 0, 0, 0)
            };
            NextButton.Clicked += NextButton_Clicked;
            Grid.SetColumn(NextButton, 1);

            var pagingGrid = new Grid
            {
                Margin = new Thickness(0, 2, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            pagingGrid.Children.Add(PreviousButton);
            pagingGrid.Children.Add(NextButton);

            var contentLayout = new StackLayout { Spacing = 8 };
            contentLayout.Children.Add(headerGrid);
            contentLayout.Children.Add(CreateSectionHeader("Personal Information", 2));
            contentLayout.Children.Add(CreateInfoRow("Username", "CurrentUser.Username", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateInfoRow("Name", "CurrentUser.FullName", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateInfoRow("Country", "CurrentUser.Country", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateInfoRow("Gender", "CurrentUser.Gender", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateSectionHeader("Contact Options", 2));
            contentLayout.Children.Add(CreateInfoRow("Email", "CurrentUser.Email", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateInfoRow("Website", "CurrentUser.Website", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateInfoRow("Discord", "CurrentUser.Discord", primaryTextColor, profileLabelStyle));
            contentLayout.Children.Add(CreateSectionHeader("Published Topics", 3));
            contentLayout.Children.Add(ProfileStackLayout);
            contentLayout.Children.Add(pagingGrid);

            var scrollView = new ScrollView
            {
                Padding = new Thickness(15),
                Content = contentLayout
            };
            Grid.SetRow(scrollView, 0);

            var navigationBar = new BottomNavigationBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(navigationBar, 1);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            rootGrid.Children.Add(scrollView);
            rootGrid.Children.Add(navigationBar);

            Content = rootGrid;
        }

        private static StackLayout CreateSectionHeader(string text, double bottomMargin)
        {
            // The bottom margin is the only spacing the caller controls; "Published Topics" passes
            // 3, the other headers 2.
            var section = new StackLayout { Margin = new Thickness(0, 0, 0, bottomMargin) };
            section.Children.Add(new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = HeaderColor,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(0)
            });
            // A frame one unit high serves as the separator line, and its -8 top margin pulls it
            // up under the label.
            section.Children.Add(new Frame
            {
                BackgroundColor = SeparatorColor,
                HeightRequest = 1,
                Margin = new Thickness(4, -8, 10, 7),
                Padding = new Thickness(0)
            });
            return section;
        }

        /// <summary>
        /// The title gets a fixed width of 100, so the value labels line up across rows.
        /// </summary>
        private static Frame CreateInfoRow(string title, string bindingPath, Color titleColor, Style labelStyle)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };

            row.Children.Add(new Label
            {
                Text = title,
                FontAttributes = FontAttributes.Bold,
                TextColor = titleColor,
                VerticalOptions = LayoutOptions.Center,
                Style = labelStyle,
                WidthRequest = 100
            });

            var valueLabel = new Label { Style = labelStyle };
            // The path is resolved against the binding context the row inherits from the page.
            valueLabel.SetBinding(Label.TextProperty, bindingPath);
            row.Children.Add(valueLabel);

            return new Frame
            {
                Padding = new Thickness(10, 7, 10, 8),
                Margin = new Thickness(0),
                BorderColor = BorderColor,
                Content = row
            };
        }
    }
}
