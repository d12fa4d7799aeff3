/*
 * Builds parts of this page's UI in code. One method loads the page's XAML and copies the named
 * layout and the two paging buttons into fields. Another builds a tappable card for one item,
 * whose labels and tap command are filled in through bindings rather than set directly. A helper
 * reads resource values from the page's dictionary first and the application's second.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MemoInk.Views
{
    public partial class ProfilePage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // Builds the visual tree from the page's XAML; the FindByName lookups below search
            // that tree, so they must run after this call.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::MemoInk.Views.ProfilePage));
            ProfileStackLayout = this.FindByName<StackLayout>("ProfileStackLayout");
            PreviousButton = this.FindByName<Button>("PreviousButton");
            NextButton = this.FindByName<Button>("NextButton");
        }

        private object LoadItemTemplate()
        {
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command is found by walking up to the enclosing ContentPage and reading
            // ItemTappedCommand from that page's binding context, so the card needs the page's
            // view model, not only the item it shows.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.ItemTappedCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
            // The path "." passes the card's own binding context, the item, as the command
            // parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var grid = new Grid();
            // The Auto column shrinks to the 32-unit icon plus its margin, and the Star column
            // takes all remaining width for the text.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var folderImage = new Image
            {
                Source = "icon_folder.png",
                WidthRequest = 32,
                HeightRequest = 32,
                Margin = new Thickness(6, 0, 0, 0)
            };
            Grid.SetColumn(folderImage, 0);
            grid.Children.Add(folderImage);

            var textStack = new StackLayout
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(textStack, 1);

            var titleLabel = new Label
            {
                TextColor = (Color)FindStaticResource("PrimaryTextColor"),
                FontSize = 18,
                Margin = new Thickness(0, 0, 0, -4),
                LineBreakMode = LineBreakMode.NoWrap
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Text"));
            textStack.Children.Add(titleLabel);

            var dateLabel = new Label
            {
                TextColor = (Color)FindStaticResource("SecondaryTextColor"),
                FontSize = 14,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // Format "g" gives the short date plus short time of the current culture.
            dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "Created on: {0:g}"));
            textStack.Children.Add(dateLabel);

            grid.Children.Add(textStack);

            var innerFrame = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(9),
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = grid
            };

            // The transparent outer frame's 10-unit bottom padding leaves a gap below each white
            // card, and the -2/2 margin shifts the card up by two units.
            var outerFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 10),
                Margin = new Thickness(0, -2, 0, 2),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                CornerRadius = 5,
                Content = innerFrame
            };
            // The recognizer sits on the outer frame, so taps on the gap below the card also fire
            // it.
            outerFrame.GestureRecognizers.Add(tapGesture);

            return outerFrame;
        }

        /// <summary>
        /// Page resources are searched before application resources, so a page entry hides an app
        /// entry with the same key; null is returned when neither has the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
