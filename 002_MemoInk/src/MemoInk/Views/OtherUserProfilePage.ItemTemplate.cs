/*
 * Builds in code the data template for folder rows on the other-user profile page: each item
 * becomes a tappable rounded card with a folder icon beside its title and creation date. A tap
 * runs the page view model's ItemTappedCommand with the tapped item as its parameter, and colors
 * come from FindResource.
 */
using MemoInk.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MemoInk.Views
{
    public partial class OtherUserProfilePage : ContentPage
    {
        private DataTemplate CreateFolderItemTemplate()
        {
            // The factory runs once per realized row, so each row gets its own gesture recognizer
            // and views.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Setting source to the page makes the path resolve against the page's
                // BindingContext; without it, the path would be looked up on the row's item.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemTappedCommand", source: this));
                // The "." path passes the row's item itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var titleLabel = new Label
                {
                    TextColor = (Color)FindResource("PrimaryTextColor"),
                    FontSize = 18,
                    Margin = new Thickness(0, 0, 0, -4),
                    LineBreakMode = LineBreakMode.NoWrap
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Text"));

                var dateLabel = new Label
                {
                    TextColor = (Color)FindResource("SecondaryTextColor"),
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // The general "g" format gives short date plus short time in the current culture.
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "Created on: {0:g}"));

                var textStack = new StackLayout
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                textStack.Children.Add(titleLabel);
                textStack.Children.Add(dateLabel);
                Grid.SetColumn(textStack, 1);

                var folderIcon = new Image
                {
                    Source = "icon_folder.png",
                    WidthRequest = 32,
                    HeightRequest = 32,
                    Margin = new Thickness(6, 0, 0, 0)
                };
                Grid.SetColumn(folderIcon, 0);

                var grid = new Grid();
                // The icon column sizes to the image, and the star column gives the text all
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(folderIcon);
                grid.Children.Add(textStack);

                var innerFrame = new Frame
                {
                    CornerRadius = 10,
                    Padding = new Thickness(9),
                    BackgroundColor = (Color)FindResource("FrameBackgroundColor"),
                    HasShadow = false,
                    Content = grid
                };

                // The transparent outer frame's 10-unit bottom padding spaces the cards apart.
                var outerFrame = new Frame
                {
                    Padding = new Thickness(0, 0, 0, 10),
                    Margin = new Thickness(0, -2, 0, 2),
                    BackgroundColor = Color.Transparent,
                    HasShadow = false,
                    CornerRadius = 5,
                    Content = innerFrame
                };
                // The tap is on the outer frame, so taps on its padding also fire the command.
                outerFrame.GestureRecognizers.Add(tapGesture);

                return outerFrame;
            });
        }

        private object FindResource(string key)
        {
            // Page resources are checked first, so they override application-level entries with
            // the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
