using MemoInk.ContentViews;
using Xamarin.Forms;

namespace MemoInk.Views
{
    public partial class OtherUserProfilePage : ContentPage
    {
        private StackLayout ProfileStackLayout;
        private Button PreviousButton;
        private Button NextButton;

        // Loads the template of a published topic
        private sealed class ItemTemplateLoader
        {
            public object[] parentValues;
            public OtherUserProfilePage root;

            public object LoadDataTemplate()
            {
                return root.CreateFolderItemTemplate().CreateContent();
            }
        }

        private void InitializeComponent()
        {
            var frameBackgroundColor = Color.White;
            var primaryTextColor = new Color(0.0784313753247261, 0.3607843220233917, 0.4901960790157318, 1);
            var secondaryTextColor = Color.SlateGray;
            var borderColor = new Color(0.7882353067398071, 0.7882353067398071, 0.7882353067398071, 1);
            var headerColor = new Color(0.2078431397676468, 0.3490196168422699, 0.6313725709915161, 1);
            var separatorColor = new Color(0.7058823704719543, 0.7058823704719543, 0.7058823704719543, 1);

            var entryStyle = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.SlateGray },
                    new Setter { Property = Entry.FontFamilyProperty, Value = "Courier New" },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = frameBackgroundColor }
                }
            };

            var editorStyle = new Style(typeof(Editor))
            {
                Setters =
                {
                    new Setter { Property = Editor.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Editor.PlaceholderColorProperty, Value = Color.SlateGray },
                    new Setter { Property = Editor.FontFamilyProperty, Value = "Courier New" },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = frameBackgroundColor }
                }
            };

            var frameStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 5f },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(10, 0) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 4, 0, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = frameBackgroundColor },
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            };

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

            var labelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5) }
                }
            };

            Resources = new ResourceDictionary();
            Resources.Add("FrameBackgroundColor", frameBackgroundColor);
            Resources.Add("PrimaryTextColor", primaryTextColor);
            Resources.Add("SecondaryTextColor", secondaryTextColor);
            Resources.Add(entryStyle);
            Resources.Add(editorStyle);
            Resources.Add(frameStyle);
            Resources.Add("ButtonStyle", buttonStyle);
            Resources.Add("ProfileLabelStyle", profileLabelStyle);
            Resources.Add(labelStyle);

            Title = "User Profile";
            Shell.SetNavBarIsVisible(this, true);
            BackgroundColor = new Color(0.8745098114013672, 0.8745098114013672, 0.8745098114013672, 1);

            StackLayout CreateSectionHeader(string title, double bottomMargin)
            {
                return new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, bottomMargin),
                    Children =
                    {
                        new Label
                        {
                            Text = title,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            TextColor = headerColor,
                            FontSize = 22,
                            FontAttributes = FontAttributes.Bold,
                            Padding = new Thickness(0)
                        },
                        new Frame
                        {
                            BackgroundColor = separatorColor,
                            HeightRequest = 1,
                            Margin = new Thickness(4, -8, 10, 7),
                            Padding = new Thickness(0)
                        }
                    }
                };
            }

            Frame CreateInfoRow(string caption, string bindingPath)
            {
                var captionLabel = new Label
                {
                    Text = caption,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = primaryTextColor,
                    VerticalOptions = LayoutOptions.Center,
                    Style = profileLabelStyle,
                    WidthRequest = 100
                };
                var valueLabel = new Label { Style = profileLabelStyle };
                valueLabel.SetBinding(Label.TextProperty, bindingPath);

                return new Frame
                {
                    Padding = new Thickness(10, 7, 10, 8),
                    Margin = new Thickness(0),
                    BorderColor = borderColor,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 5,
                        Children = { captionLabel, valueLabel }
                    }
                };
            }

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var scrollView = new ScrollView { Padding = new Thickness(15) };
            Grid.SetRow(scrollView, 0);

            var contentStack = new StackLayout { Spacing = 8 };

            // Profile picture and description
            var profileImage = new Image { Aspect = Aspect.AspectFill };
            profileImage.SetBinding(Image.SourceProperty, new Binding("ProfilePicturePath") { FallbackValue = "MemoInk_Logo.png" });

            var pictureFrame = new Frame
            {
                BorderColor = borderColor,
                WidthRequest = 100,
                HeightRequest = 100,
                Padding = new Thickness(5),
                BackgroundColor = frameBackgroundColor,
                CornerRadius = 5f,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Content = new Frame
                {
                    WidthRequest = 94,
                    HeightRequest = 94,
                    BackgroundColor = frameBackgroundColor,
                    Padding = new Thickness(0),
                    CornerRadius = 3f,
                    Margin = new Thickness(0, 0, 0, -1),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = profileImage
                }
            };
            Grid.SetColumn(pictureFrame, 0);

            var descriptionLabel = new Label { Style = profileLabelStyle };
            descriptionLabel.SetBinding(Label.TextProperty, "UserDescription");

            var descriptionFrame = new Frame
            {
                BorderColor = borderColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(3, 4, 0, 0),
                Padding = new Thickness(10, 6, 10, 6),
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
                },
                Children = { pictureFrame, descriptionFrame }
            };
            contentStack.Children.Add(headerGrid);

            contentStack.Children.Add(CreateSectionHeader("Personal Information", 2));
            contentStack.Children.Add(CreateInfoRow("Username:", "Username"));
            contentStack.Children.Add(CreateInfoRow("Name:", "FullName"));
            contentStack.Children.Add(CreateInfoRow("Country:", "Country"));
            contentStack.Children.Add(CreateInfoRow("Gender:", "Gender"));

            contentStack.Children.Add(CreateSectionHeader("Contact Options", 2));
            contentStack.Children.Add(CreateInfoRow("Email:", "Email"));
            contentStack.Children.Add(CreateInfoRow("Website:", "Website"));
            contentStack.Children.Add(CreateInfoRow("Discord:", "Discord"));

            contentStack.Children.Add(CreateSectionHeader("Published Topics", 3));

            // Published topics
            ProfileStackLayout = new StackLayout { Spacing = 9 };

            var topicsView = new CollectionView();
            topicsView.SetBinding(ItemsView.ItemsSourceProperty, "UserItems");

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new ItemTemplateLoader();
            itemTemplateLoader.parentValues = new object[]
            {
                itemTemplate, topicsView, ProfileStackLayout, contentStack, scrollView, rootGrid, this
            };
            itemTemplateLoader.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            topicsView.ItemTemplate = itemTemplate;

            ProfileStackLayout.Children.Add(topicsView);
            contentStack.Children.Add(ProfileStackLayout);

            // Paging buttons
            PreviousButton = new Button
            {
                Text = "Previous",
                Style = buttonStyle,
                BackgroundColor = headerColor,
                HeightRequest = 40,
                IsEnabled = true,
                Margin = new Thickness(0, 0, 2, 0)
            };
            Grid.SetColumn(PreviousButton, 0);
            PreviousButton.Clicked += PreviousButton_Clicked;

            NextButton = new Button
            {
                Text = "Next",
                Style = buttonStyle,
                BackgroundColor = headerColor,
                HeightRequest = 40,
                IsEnabled = true,
                Margin = new Thickness(2, 0, 0, 0)
            };
            Grid.SetColumn(NextButton, 1);
            NextButton.Clicked += NextButton_Clicked;

            var pagingGrid = new Grid
            {
                Margin = new Thickness(0, 2, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children = { PreviousButton, NextButton }
            };
            contentStack.Children.Add(pagingGrid);

            scrollView.Content = contentStack;
            rootGrid.Children.Add(scrollView);

            var bottomNavigationBar = new BottomNavigationBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(bottomNavigationBar, 1);
            rootGrid.Children.Add(bottomNavigationBar);

            Content = rootGrid;
        }
    }
}
