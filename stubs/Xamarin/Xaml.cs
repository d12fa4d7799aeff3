// Stand-in for Xamarin.Forms.Xaml: builds a page's element tree from its .xaml (an embedded resource) at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Loads a page's element tree at run time from an embedded .xaml resource. LoadFromXaml scans
    /// the assembly for the resource whose x:Class matches the calling type and passes its root to
    /// XamlLoader.Fill. Fill walks the XML and creates child elements by reflection. Attributes
    /// become properties, attached properties, bindings, event handlers or x:Name entries, and
    /// child elements go into the content property, a list or a resource dictionary.
    /// </summary>
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var assembly = callingType.Assembly;
            foreach (var resource in assembly.GetManifestResourceNames().Where(name => name.EndsWith(".xaml")))
            {
                var root = XDocument.Load(assembly.GetManifestResourceStream(resource)).Root;
                if ((string)root.Attribute(XamlLoader.X + "Class") == callingType.FullName)
                {
                    new XamlLoader((VisualElement)(object)view, assembly).Fill(view, root);
                    return view;
                }
            }
            throw new InvalidOperationException("No XAML resource has x:Class " + callingType.FullName);
        }
    }

    sealed class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";
        static readonly XNamespace Compatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        readonly VisualElement root;
        readonly Assembly assembly;

        public XamlLoader(VisualElement root, Assembly assembly)
        {
            this.root = root;
            this.assembly = assembly;
        }

        object Create(XElement element)
        {
            var type = TypeOf(element.Name);
            if (type == typeof(DataTemplate))
            {
                var content = element.Elements().Single();
                return new DataTemplate(() => Create(content));
            }
            if (type == typeof(Style))
                return CreateStyle(element);
            var instance = Activator.CreateInstance(type);
            Fill(instance, element);
            return instance;
        }

        public void Fill(object instance, XElement element)
        {
            var ignored = ((string)element.Document.Root.Attribute(Compatibility + "Ignorable") ?? "").Split(' ').Where(p => p != "").Select(p => element.GetNamespaceOfPrefix(p));
            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name;
                if (attribute.IsNamespaceDeclaration || name.Namespace == Compatibility || ignored.Contains(name.Namespace) || name == X + "Class" || name == X + "Key")
                    continue;
                if (name == X + "Name")
                    root.NameScope[attribute.Value] = instance;
                else
                    SetMember(instance, name, attribute.Value);
            }

            var contentProperty = instance.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            foreach (var child in element.Elements())
            {
                var local = child.Name.LocalName;
                if (local.Contains("."))
                    FillProperty(instance, local.Substring(local.IndexOf('.') + 1), child.Elements());
                else
                    FillProperty(instance, contentProperty, new[] { child });
            }
        }

        void SetMember(object instance, XName name, string text)
        {
            var local = name.LocalName;
            if (local.Contains("."))
            {
                var parts = local.Split('.');
                var owner = TypeOf(name.Namespace == XNamespace.None ? Forms + parts[0] : name.Namespace + parts[0]);
                var setter = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                setter.Invoke(null, new[] { instance, ConvertTo(text, setter.GetParameters()[1].ParameterType) });
                return;
            }

            var value = text.StartsWith("{") ? Markup(text) : text;
            if (value is Binding binding)
            {
                ((BindableObject)instance).SetBinding(local, binding);
                return;
            }
            var property = FindProperty(instance.GetType(), local);
            if (property != null)
            {
                property.SetValue(instance, ConvertTo(value, property.PropertyType));
                return;
            }
            var handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var ev = instance.GetType().GetEvent(local) ?? throw new InvalidOperationException($"{instance.GetType().Name} has no property or event {local}");
            ev.AddEventHandler(instance, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
        }

        void FillProperty(object instance, string name, IEnumerable<XElement> children)
        {
            var property = FindProperty(instance.GetType(), name);
            var current = property.GetValue(instance);
            foreach (var child in children)
            {
                if (current is ResourceDictionary resources)
                {
                    if (child.Name == Forms + nameof(ResourceDictionary))
                    {
                        FillProperty(instance, name, child.Elements());
                        continue;
                    }
                    var key = (string)child.Attribute(X + "Key");
                    var style = Create(child);
                    if (key == null)
                        resources.Add((Style)style);
                    else
                        resources.Add(key, style);
                }
                else if (current is IList list && !(current is IEnumerable<char>))
                    list.Add(Create(child));
                else
                    property.SetValue(instance, Create(child));
            }
        }

        Style CreateStyle(XElement element)
        {
            var target = TypeOf(Forms + (string)element.Attribute("TargetType"));
            var style = new Style(target);
            foreach (var setter in element.Elements())
            {
                var name = (string)setter.Attribute("Property");
                style.Setters.Add(new Setter
                {
                    Property = new BindableProperty(name),
                    Value = ConvertTo((string)setter.Attribute("Value"), FindProperty(target, name).PropertyType)
                });
            }
            return style;
        }

        // {StaticResource key}, {x:Reference name}, {Binding path, Mode=…, Source=…, FallbackValue=…, StringFormat=…}
        object Markup(string text)
        {
            text = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            var space = text.IndexOf(' ');
            var kind = space < 0 ? text : text.Substring(0, space);
            var args = space < 0 ? new List<string>() : SplitArguments(text.Substring(space + 1));
            // StaticResource looks only in the page root's Resources and then in
            // Application.Current.Resources, whereas Xamarin.Forms also searches the resources of
            // each enclosing parent element.
            if (kind == "StaticResource")
                return root.Resources.TryGetValue(args[0], out var resource) ? resource : Application.Current.Resources[args[0]];
            if (kind == "x:Reference")
                return root.NameScope[args[0]];
            // Only StaticResource, x:Reference and Binding are handled here, and any other markup
            // extension throws NotSupportedException, whereas Xamarin.Forms also supports
            // extensions such as DynamicResource and x:Static.
            if (kind != "Binding")
                throw new NotSupportedException(kind);

            var binding = new Binding();
            foreach (var arg in args)
            {
                var equals = arg.IndexOf('=');
                var key = equals < 0 || arg.StartsWith("{") ? "Path" : arg.Substring(0, equals).Trim();
                var value = equals < 0 ? arg : arg.Substring(equals + 1).Trim();
                if (key == "Source")
                    binding.Source = Markup(value);
                else
                {
                    var property = typeof(Binding).GetProperty(key);
                    property.SetValue(binding, ConvertTo(value.Trim('\''), property.PropertyType));
                }
            }
            return binding;
        }

        static List<string> SplitArguments(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i <= text.Length; i++)
            {
                var c = i < text.Length ? text[i] : ',';
                if (c == '\'') quoted = !quoted;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ',' && depth == 0 && !quoted)
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            return parts;
        }

        Type TypeOf(XName name)
        {
            var ns = name.NamespaceName;
            if (name.Namespace == Forms)
                return typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName, true);
            if (!ns.StartsWith("clr-namespace:"))
                throw new NotSupportedException(ns);
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            var owner = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : assembly;
            return owner.GetType(parts[0] + "." + name.LocalName, true);
        }

        // The most derived public property of that name (a page may hide an inherited one with `new`).
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        /// <summary>
        /// Conversion is hard-coded for a few target types, with Convert.ChangeType as the
        /// fallback, whereas Xamarin.Forms uses the TypeConverter named by an attribute on the
        /// property or its type.
        /// </summary>
        internal static object ConvertTo(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (!(value is string text))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(double) && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), text), null);
            if (type == typeof(Color))
                return text.StartsWith("#") ? Color.FromHex(text) : typeof(Color).GetField(text).GetValue(null);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text).GetValue(null);
            if (type == typeof(ImageSource))
                return Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? ImageSource.FromUri(uri) : ImageSource.FromFile(text);
            if (type == typeof(GridLength))
                return text == "Auto" ? GridLength.Auto : text.EndsWith("*") ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star) : new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                rows.AddRange(text.Split(',').Select(part => new RowDefinition { Height = (GridLength)ConvertTo(part.Trim(), typeof(GridLength)) }));
                return rows;
            }
            if (type == typeof(Thickness))
            {
                var n = text.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
