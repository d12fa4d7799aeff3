// Stand-in for the phone's screen: reads the page on top as text, with the numbered controls a user can use.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;

namespace Host
{
    public sealed class Control
    {
        internal Control(string text, Action<string> use)
        {
            Text = text;
            Use = use;
        }

        public string Text { get; }

        // Clicks, taps or toggles the control; an entry or an editor takes the text.
        public Action<string> Use { get; }
    }

    public sealed class Screen
    {
        readonly List<string> lines = new List<string>();
        readonly HashSet<Label> named = new HashSet<Label>();

        Screen()
        {
            Page = TopPage;
            lines.Add("== " + (Page.Title ?? Page.GetType().Name) + " ==");
            foreach (var item in Page.ToolbarItems.Where(item => !string.IsNullOrEmpty(item.Text)))
                Add("toolbar: " + item.Text.Trim(), _ => item.Activate());
            foreach (var child in Page.LogicalChildren)
                Walk(child, false);
            foreach (var question in Question.Pending)
                lines.Add($"{question.Kind.ToUpper()}: {question.Title}{(question.Message == null ? "" : " - " + question.Message)}{(question.Buttons.Length == 0 ? "" : " [" + string.Join(" / ", question.Buttons) + "]")}");
        }

        public Page Page { get; }
        public List<Control> Controls { get; } = new List<Control>();
        public static Page TopPage
        {
            get
            {
                var navigation = Application.Current.MainPage.Navigation;
                return navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last();
            }
        }

        public static Screen Read() => UiThread.Run(() => new Screen());

        // The phone's back button.
        public static void Back()
        {
            // Pops straight away, unlike the Xamarin.Forms back button, which first calls the
            // page's OnBackButtonPressed and lets the page cancel.
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
                navigation.PopModalAsync();
            else
                navigation.PopAsync();
        }

        public override string ToString() => string.Join(Environment.NewLine, lines);

        void Add(string text, Action<string> use)
        {
            Controls.Add(new Control(text, use));
            lines.Add($"[{Controls.Count}] {text}");
        }

        void Walk(Element element, bool inTappable)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case ViewCell cell when cell.Parent is ListView list:
                    var index = list.LogicalChildren.OfType<ViewCell>().ToList().IndexOf(cell);
                    Add("item: " + Summary(cell), _ => list.NotifyRowTapped(index));
                    return;
                case Button button:
                    Add("button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"), _ => { if (button.IsEnabled) button.SendClicked(); });
                    return;
                case InputView input:
                    Add($"{(input is Editor ? "editor" : "entry")} '{input.Placeholder}': {input.Text}", text => input.Text = text);
                    return;
                case CheckBox check:
                    Add($"check box [{(check.IsChecked ? "x" : " ")}] {Neighbour(check)}", _ => check.IsChecked = !check.IsChecked);
                    return;
                case RadioButton radio:
                    Add($"radio button ({(radio.IsChecked ? "o" : " ")}) {Neighbour(radio)}", _ => radio.IsChecked = true);
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    Add("tap: " + Summary(view), _ =>
                    {
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                            tap.SendTapped(view);
                    });
                    inTappable = true;
                    break;
                case Label label when !inTappable && !named.Contains(label) && Text(label) != "":
                    lines.Add(Text(label));
                    break;
            }
            foreach (var child in element.LogicalChildren.Where(child => !(child is GestureRecognizer)))
                Walk(child, inTappable);
        }

        // The visible texts inside an element (not inside the tappable elements within it), or its images when it has no text.
        static string Summary(Element element)
        {
            var visible = Descendants(element, element).ToList();
            var texts = visible.OfType<Label>().Select(Text).Where(text => text != "").ToList();
            return texts.Count > 0 ? string.Join(" | ", texts) : string.Join(" | ", visible.OfType<Image>().Select(image => "image " + image.Source));
        }

        static IEnumerable<Element> Descendants(Element element, Element top)
        {
            if (element is VisualElement visual && !visual.IsVisible || element != top && element is View view && view.GestureRecognizers.Count > 0)
                yield break;
            yield return element;
            foreach (var child in element.LogicalChildren)
                foreach (var descendant in Descendants(child, top))
                    yield return descendant;
        }

        // The label beside a check box or a radio button.
        string Neighbour(View view)
        {
            var label = (view.Parent as Layout<View>)?.Children.OfType<Label>().FirstOrDefault();
            if (label == null)
                return "";
            named.Add(label);
            return Text(label);
        }

        static string Text(Label label)
            => (label.FormattedText == null ? label.Text ?? "" : string.Concat(label.FormattedText.Spans.Select(span => span.Text))).Replace("\u00AD", "");
    }
}
