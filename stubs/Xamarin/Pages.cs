// Stand-in for Xamarin.Forms' application, pages, Shell navigation, MessagingCenter and Device: one page stack and one modal stack, run on the UI thread stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        Page mainPage;
        public Application() => Current = this;
        public static Application Current { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage = value;
                NavigationImpl.Current = new NavigationImpl();
                NavigationImpl.Current.Change(stack => stack.Add(value is Shell shell ? shell.Items[0].Content.Page : value));
            }
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    // The one navigation that every page shares; pushing and popping raise OnDisappearing / OnAppearing.
    sealed class NavigationImpl : INavigation
    {
        internal static NavigationImpl Current = new NavigationImpl();
        readonly List<Page> stack = new List<Page>();
        readonly List<Page> modal = new List<Page>();

        public IReadOnlyList<Page> ModalStack => modal;
        public IReadOnlyList<Page> NavigationStack => stack;
        internal Page Top => modal.Count > 0 ? modal[modal.Count - 1] : stack.LastOrDefault();

        public Task PushAsync(Page page) => Change(s => s.Add(page));
        public Task PushModalAsync(Page page) => Change(s => modal.Add(page));
        public Task<Page> PopAsync() => Pop(stack, 1);
        public Task<Page> PopModalAsync() => Pop(modal, 0);

        Task<Page> Pop(List<Page> pages, int keep)
        {
            var page = pages.Count > keep ? pages[pages.Count - 1] : null;
            if (page != null)
                Change(s => pages.Remove(page));
            return Task.FromResult(page);
        }

        internal Task Change(Action<List<Page>> change)
        {
            var before = Top;
            change(stack);
            if (Top != before)
            {
                before?.SendDisappearing();
                Top?.SendAppearing();
            }
            return Task.CompletedTask;
        }

        internal Task Reset(Page root) => Change(s =>
        {
            modal.Clear();
            s.Clear();
            s.Add(root);
        });
    }

    public class Page : VisualElement
    {
        public Page() => ToolbarItems = new ElementCollection<ToolbarItem>(this);
        public string Title { get => Get<string>(); set => Set(value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        public Task DisplayAlert(string title, string message, string cancel) => Question.Ask<bool>("Alert", title, message, new[] { cancel }, answer => false);
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Question.Ask("Alert", title, message, new[] { accept, cancel }, answer => answer == accept);

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
            => Question.Ask("Prompt", title, message, new[] { accept, cancel }, answer => string.IsNullOrEmpty(answer) ? null : answer);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content { get => Get<View>(); set { Set(value); if (value != null) value.Parent = this; } }
        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }

    public class Shell : Page
    {
        public static Shell Current => Application.Current?.MainPage as Shell;
        public IList<ShellItem> Items { get; } = new List<ShellItem>();

        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValueCore("Shell.NavBarIsVisible", value);

        public Task GoToAsync(ShellNavigationState state)
        {
            var route = state.Location.OriginalString;
            // The whole location string is the lookup key in this stub, so a query string is not
            // split off or passed to the page as it is in Xamarin.Forms Shell.
            if (route.StartsWith("//"))
                return NavigationImpl.Current.Reset(Items.First(item => item.Content.Route == route.Substring(2)).Content.Page);
            return Navigation.PushAsync((Page)Activator.CreateInstance(Routing.Routes[route]));
        }
    }

    public class ShellItem
    {
        internal ShellContent Content;
        public static implicit operator ShellItem(ShellContent shellContent) => new ShellItem { Content = shellContent };
    }

    public class ShellContent
    {
        Page page;
        public string Route { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        internal Page Page => page ?? (page = (Page)ContentTemplate.CreateContent());
    }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location) => Location = new Uri(location, UriKind.RelativeOrAbsolute);
        public Uri Location { get; }
        public static implicit operator ShellNavigationState(string location) => new ShellNavigationState(location);
    }

    public static class Routing
    {
        internal static readonly Dictionary<string, Type> Routes = new Dictionary<string, Type>();
        public static void RegisterRoute(string route, Type type) => Routes[route] = type;
    }

    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action) => UiThread.Enqueue(action);

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<object>();
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(null);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
            => size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 12 : size == NamedSize.Medium ? 17 : size == NamedSize.Large ? 22 : 14;
    }

    public static class MessagingCenter
    {
        static readonly List<(object Subscriber, string Message, Type Sender, Type Args, Delegate Callback)> subscriptions = new List<(object, string, Type, Type, Delegate)>();

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => subscriptions.Add((subscriber, message, typeof(TSender), typeof(TArgs), callback));

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => subscriptions.Add((subscriber, message, typeof(TSender), null, callback));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            foreach (var s in subscriptions.Where(s => s.Message == message && s.Sender == typeof(TSender) && s.Args == typeof(TArgs)).ToList())
                ((Action<TSender, TArgs>)s.Callback)(sender, args);
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
            => subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == sender && s.Args == args);
    }
}
