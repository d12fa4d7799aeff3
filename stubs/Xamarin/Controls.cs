// Stand-in for Xamarin.Forms' views, layouts and controls: properties and events are kept (styles, colours and fonts too, never applied).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum StackOrientation { Vertical, Horizontal }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum SelectionMode { None, Single, Multiple }
    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default, None }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public class NavigableElement : Element
    {
        public INavigation Navigation => NavigationImpl.Current;
        public Style Style { get => Get<Style>(); set => Set(value); }
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty BackgroundColorProperty = new BindableProperty(nameof(BackgroundColor));
        public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public bool InputTransparent { get => Get<bool>(); set => Set(value); }
        public double Opacity { get => Get(1d); set => Set(value); }
        public double HeightRequest { get => Get(-1d); set => Set(value); }
        public double WidthRequest { get => Get(-1d); set => Set(value); }
        public double MinimumWidthRequest { get => Get(-1d); set => Set(value); }
        public ResourceDictionary Resources
        {
            get { var resources = Get<ResourceDictionary>(); if (resources == null) Set(resources = new ResourceDictionary()); return resources; }
            set => Set(value);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = new BindableProperty(nameof(Margin));
        public View() => GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
        public override IEnumerable<Element> LogicalChildren => GestureRecognizers.OfType<Element>();
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = new BindableProperty(nameof(Padding));
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public bool IsClippedToBounds { get => Get<bool>(); set => Set(value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() => Children = new ElementCollection<T>(this);
        public IList<T> Children { get; }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
        public double Spacing { get => Get(6d); set => Set(value); }
    }

    public class Grid : Layout<View>
    {
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double ColumnSpacing { get => Get(6d); set => Set(value); }
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValueCore("Grid.Row", value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValueCore("Grid.Column", value);
    }

    public sealed class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public sealed class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public View Content { get => Get<View>(); set { Set(value); if (value != null) value.Parent = this; } }
        public override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Append(Content);
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = new BindableProperty(nameof(CornerRadius));
        public static readonly BindableProperty HasShadowProperty = new BindableProperty(nameof(HasShadow));
        public float CornerRadius { get => Get(-1f); set => Set(value); }
        public bool HasShadow { get => Get(true); set => Set(value); }
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public View Content { get => Get<View>(); set { Set(value); if (value != null) value.Parent = this; } }
        public override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Append(Content);
        /// <summary>
        /// Returns a completed task and scrolls nothing, unlike Xamarin.Forms, which moves the view
        /// to x and y.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = new BindableProperty(nameof(Text));
        public static readonly BindableProperty TextColorProperty = new BindableProperty(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = new BindableProperty(nameof(FontSize));
        public string Text { get => Get<string>(); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    }

    public sealed class Span { public string Text { get; set; } }
    public sealed class FormattedString { public IList<Span> Spans { get; } = new List<Span>(); }

    public sealed class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both arguments are dropped, so no OldTextValue or NewTextValue is exposed, unlike
        /// Xamarin.Forms' TextChangedEventArgs.
        /// </summary>
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextColorProperty = new BindableProperty(nameof(TextColor));
        public static readonly BindableProperty PlaceholderColorProperty = new BindableProperty(nameof(PlaceholderColor));
        public static readonly BindableProperty FontFamilyProperty = new BindableProperty(nameof(FontFamily));
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Color PlaceholderColor { get => Get<Color>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public int MaxLength { get => Get(int.MaxValue); set => Set(value); }
        internal override bool IsTwoWayByDefault(string name) => name == nameof(Text);
        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name == nameof(Text))
                TextChanged?.Invoke(this, new TextChangedEventArgs((string)oldValue, (string)newValue));
        }
    }

    public class Entry : InputView
    {
        public bool IsPassword { get => Get<bool>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    }

    public class Editor : InputView { }

    public class Button : View
    {
        public static readonly BindableProperty TextColorProperty = new BindableProperty(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = new BindableProperty(nameof(FontSize));
        public static readonly BindableProperty FontFamilyProperty = new BindableProperty(nameof(FontFamily));
        public static readonly BindableProperty CornerRadiusProperty = new BindableProperty(nameof(CornerRadius));
        public static readonly BindableProperty PaddingProperty = new BindableProperty(nameof(Padding));
        public event EventHandler Clicked;
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }

        /// <summary>
        /// Raises Clicked before running Command and ignores IsEnabled, whereas Xamarin.Forms runs
        /// Command first and does nothing while the button is disabled.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command?.Execute(CommandParameter);
        }
    }

    public class CheckBox : View
    {
        public bool IsChecked { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get<Color>(); set => Set(value); }
        internal override bool IsTwoWayByDefault(string name) => name == nameof(IsChecked);
    }

    public class RadioButton : View
    {
        public bool IsChecked { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// GroupName is only stored here: checking one button leaves others in the same group
        /// checked, while Xamarin.Forms unchecks them.
        /// </summary>
        public string GroupName { get => Get<string>(); set => Set(value); }
        public object Value { get => Get<object>(); set => Set(value); }
        internal override bool IsTwoWayByDefault(string name) => name == nameof(IsChecked);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = new BindableProperty(nameof(Source));
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        /// <summary>
        /// Every string becomes a file source, even an http address, whereas Xamarin.Forms turns an
        /// absolute non-file URI string into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => Uri?.ToString();
    }

    public class DatePicker : View
    {
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
    }

    // Realizes one template instance per item so that they can be read and tapped.
    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = new BindableProperty(nameof(ItemsSource));
        readonly List<Element> realized = new List<Element>();
        INotifyCollectionChanged observed;

        public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(realized);

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name == nameof(ItemsSource))
            {
                if (observed != null)
                    observed.CollectionChanged -= OnCollectionChanged;
                observed = newValue as INotifyCollectionChanged;
                if (observed != null)
                    observed.CollectionChanged += OnCollectionChanged;
            }
            if (name == nameof(ItemsSource) || name == nameof(ItemTemplate))
                Realize();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Realize();

        void Realize()
        {
            foreach (var element in realized)
                element.Parent = null;
            realized.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var element = (Element)ItemTemplate.CreateContent();
                element.BindingContext = item;
                element.Parent = this;
                realized.Add(element);
            }
        }
    }

    public class CollectionView : ItemsView
    {
        public IItemsLayout ItemsLayout { get => Get<IItemsLayout>(); set => Set(value); }
        public SelectionMode SelectionMode { get => Get<SelectionMode>(); set => Set(value); }
    }

    public interface IItemsLayout { }

    public class LinearItemsLayout : IItemsLayout
    {
        public ItemsLayoutOrientation Orientation { get; set; }
        public double ItemSpacing { get; set; }
    }

    public sealed class ItemTappedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the item is kept and group and index are dropped, unlike Xamarin.Forms, which also
        /// exposes Group and ItemIndex.
        /// </summary>
        public ItemTappedEventArgs(object group, object item, int itemIndex) => Item = item;
        public object Item { get; }
    }

    public class ListView : ItemsView
    {
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public bool HasUnevenRows { get => Get<bool>(); set => Set(value); }
        public ListViewSelectionMode SelectionMode { get => Get(ListViewSelectionMode.Single); set => Set(value); }
        public SeparatorVisibility SeparatorVisibility { get => Get<SeparatorVisibility>(); set => Set(value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => Get<ScrollBarVisibility>(); set => Set(value); }
        public ListViewCachingStrategy CachingStrategy { get => Get<ListViewCachingStrategy>(); set => Set(value); }

        /// <summary>
        /// Only raises ItemTapped for the item at index and ignores cell, whereas Xamarin.Forms'
        /// NotifyRowTapped also sets SelectedItem when selection is enabled.
        /// </summary>
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            var item = ItemsSource.Cast<object>().ElementAt(index);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }
    }

    public abstract class Cell : Element { }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        public View View { get => Get<View>(); set { Set(value); if (value != null) value.Parent = this; } }
        public override IEnumerable<Element> LogicalChildren => View == null ? Enumerable.Empty<Element>() : new Element[] { View };
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TappedEventArgs : EventArgs
    {
        /// <summary>
        /// The parameter is dropped, so handlers get no Parameter, unlike Xamarin.Forms'
        /// TappedEventArgs.
        /// </summary>
        public TappedEventArgs(object parameter) { }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = new BindableProperty(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = new BindableProperty(nameof(CommandParameter));
        public event EventHandler Tapped;
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public int NumberOfTapsRequired { get => Get(1); set => Set(value); }

        /// <summary>
        /// Executes Command without asking CanExecute, which Xamarin.Forms checks first;
        /// NumberOfTapsRequired has no effect here.
        /// </summary>
        public void SendTapped(View sender)
        {
            Command?.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class MenuItem : Element
    {
        public event EventHandler Clicked;
        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }

        public void Activate()
        {
            // With no CommandParameter in this stub the command always gets null, whereas
            // Xamarin.Forms' MenuItem passes its CommandParameter.
            Command?.Execute(null);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public int Priority { get => Get<int>(); set => Set(value); }
        public ToolbarItemOrder Order { get => Get<ToolbarItemOrder>(); set => Set(value); }
    }

    public sealed class Command : ICommand
    {
        readonly Action execute;
        public Command(Action execute) => this.execute = execute;
        /// <summary>
        /// Only the Action form exists here: CanExecute is always true and CanExecuteChanged keeps
        /// no handlers. Xamarin.Forms' Command also accepts a canExecute function and raises
        /// CanExecuteChanged from ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute();
    }

    public class DataTemplate : Internals.IDataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        public DataTemplate(Type type) => LoadTemplate = () => Activator.CreateInstance(type);
        Func<object> LoadTemplate { get; set; }
        Func<object> Internals.IDataTemplate.LoadTemplate { get => LoadTemplate; set => LoadTemplate = value; }
        public object CreateContent() => LoadTemplate();
    }
}

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValueCore("Page.UseSafeArea", value);
    }
}
