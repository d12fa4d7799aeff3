// Stand-in for Xamarin.Forms' bindable objects, bindings and element tree: values, bindings and events are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class BindableProperty
    {
        internal BindableProperty(string propertyName) => PropertyName = propertyName;
        public string PropertyName { get; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        /// <summary>
        /// The converter and converterParameter arguments are dropped in this stub, so a value goes
        /// through unconverted apart from StringFormat; Xamarin.Forms keeps them as Converter and
        /// ConverterParameter and applies them.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            StringFormat = stringFormat;
            Source = source;
        }
        public string Path { get; set; }
        public object Source { get; set; }
    }

    public sealed class RelativeBindingSource
    {
        /// <summary>
        /// Only the ancestor type is kept in this stub: the mode and ancestorLevel are ignored, so
        /// the nearest ancestor of that type is used; Xamarin.Forms honours both.
        /// </summary>
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1) => AncestorType = ancestorType;
        public Type AncestorType { get; }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path) => self.SetBinding(targetProperty, new Binding(path));
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, BindingExpression> bindings = new Dictionary<string, BindingExpression>();
        object context;
        internal bool HasOwnContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => HasOwnContext ? context : InheritedContext;
            set { context = value; HasOwnContext = true; ContextChanged(); }
        }

        internal virtual object InheritedContext => null;

        internal virtual void ContextChanged()
        {
            OnPropertyChanged(nameof(BindingContext));
            foreach (var binding in bindings.Values.ToList())
                binding.Apply();
        }

        /// <summary>
        /// A BindingBase that is not a Binding throws InvalidCastException in this stub, whereas
        /// Xamarin.Forms accepts any BindingBase.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBinding(targetProperty.PropertyName, (Binding)binding);

        internal void SetBinding(string name, Binding binding)
        {
            var expression = new BindingExpression(this, name, binding);
            bindings[name] = expression;
            expression.Apply();
        }

        private protected T Get<T>(T defaultValue = default, [CallerMemberName] string name = null) => values.TryGetValue(name, out var value) ? (T)value : defaultValue;
        private protected void Set(object value, [CallerMemberName] string name = null) => SetValueCore(name, value);

        internal void SetValueCore(string name, object value)
        {
            var known = values.TryGetValue(name, out var old);
            if (known && Equals(old, value))
                return;
            values[name] = value;
            OnValueChanged(name, old, value);
            OnPropertyChanged(name);
            if (bindings.TryGetValue(name, out var binding))
                binding.PushBack(value);
        }

        internal virtual void OnValueChanged(string name, object oldValue, object newValue) { }
        internal virtual bool IsTwoWayByDefault(string name) => false;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // One binding on one target property: follows INotifyPropertyChanged at every step of its path.
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly string name;
        readonly Binding binding;
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> watched = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object leaf;
        PropertyInfo leafProperty;
        bool updating;

        public BindingExpression(BindableObject target, string name, Binding binding)
        {
            this.target = target;
            this.name = name;
            this.binding = binding;
        }

        public void Apply()
        {
            foreach (var (source, handler) in watched)
                source.PropertyChanged -= handler;
            watched.Clear();
            leafProperty = null;

            var current = binding.Source is RelativeBindingSource relative ? FindAncestor(relative.AncestorType) : binding.Source ?? target.BindingContext;
            var found = current != null;
            var parts = string.IsNullOrEmpty(binding.Path) || binding.Path == "." ? new string[0] : binding.Path.Split('.');
            for (var i = 0; found && i < parts.Length; i++)
            {
                var part = parts[i];
                if (current is INotifyPropertyChanged observable)
                {
                    PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part) Apply(); };
                    observable.PropertyChanged += handler;
                    watched.Add((observable, handler));
                }
                var property = XamlLoader.FindProperty(current.GetType(), part);
                found = property != null;
                if (!found)
                    break;
                leaf = current;
                leafProperty = property;
                current = property.GetValue(current);
                found = current != null || i == parts.Length - 1;
            }

            if (!found && binding.FallbackValue == null)
                return;
            var value = !found ? binding.FallbackValue : binding.StringFormat != null ? string.Format(binding.StringFormat, current) : current;
            var targetProperty = XamlLoader.FindProperty(target.GetType(), name);
            updating = true;
            try { targetProperty.SetValue(target, XamlLoader.ConvertTo(value, targetProperty.PropertyType)); }
            finally { updating = false; }
        }

        public void PushBack(object value)
        {
            var twoWay = binding.Mode == BindingMode.TwoWay || (binding.Mode == BindingMode.Default && target.IsTwoWayByDefault(name));
            if (updating || !twoWay || leafProperty?.SetMethod == null || !leafProperty.SetMethod.IsPublic)
                return;
            leafProperty.SetValue(leaf, XamlLoader.ConvertTo(value, leafProperty.PropertyType));
        }

        object FindAncestor(Type type)
        {
            for (var element = (target as Element)?.Parent; element != null; element = element.Parent)
                if (type.IsInstanceOfType(element))
                    return element;
            return null;
        }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        Dictionary<string, object> nameScope;

        public Element Parent
        {
            get => parent;
            set
            {
                parent = value;
                if (value != null)
                    ContextChanged();
            }
        }

        // The children in the tree, in order (the host and the tests walk it).
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal Dictionary<string, object> NameScope => nameScope ?? (nameScope = new Dictionary<string, object>());
        internal override object InheritedContext => parent?.BindingContext;

        internal override void ContextChanged()
        {
            base.ContextChanged();
            foreach (var child in LogicalChildren.ToList())
                if (!child.HasOwnContext)
                    child.ContextChanged();
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.NameScope.TryGetValue(name, out var value) ? (T)value : default;
    }

    // Children of an element: adding one makes the owner its parent.
    sealed class ElementCollection<T> : Collection<T>
    {
        readonly Element owner;
        public ElementCollection(Element owner) => this.owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element element)
                element.Parent = owner;
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is Element element)
                element.Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var element in this.OfType<Element>())
                element.Parent = null;
            base.ClearItems();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }
}
