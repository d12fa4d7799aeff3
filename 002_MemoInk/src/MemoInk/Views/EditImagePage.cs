/*
 * Shows an entry's image fitted on a black page titled with the entry's title; the ImagePath
 * string becomes an ImageSource by Xamarin.Forms' implicit conversion, which treats an absolute
 * URI as a web image and anything else as a file.
 */
using MemoInk.Models;
using Xamarin.Forms;

namespace MemoInk.Views
{
    public class EditImagePage : ContentPage
    {
        public EditImagePage(EntryModel entry)
        {
            Title = entry.Title;
            BackgroundColor = Color.Black;
            Content = new Image
            {
                Source = entry.ImagePath,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}
