// Stand-in for Xamarin.Forms' value types, styles and resources: kept as given, never applied.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Forms
{
    public readonly struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color FromHex(string hex)
        {
            var value = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            // Only six-digit RRGGBB and eight-digit AARRGGBB strings decode as in Xamarin.Forms; a
            // short form such as #FFF is read here as one number with zero alpha, and a non-hex
            // string throws instead of giving a default color.
            if (hex.TrimStart('#').Length == 6)
                value |= 0xFF000000;
            return new Color((value >> 16 & 0xFF) / 255.0, (value >> 8 & 0xFF) / 255.0, (value & 0xFF) / 255.0, (value >> 24) / 255.0);
        }

        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color SlateGray = FromHex("#708090");
        public static readonly Color DarkSlateGray = FromHex("#2F4F4F");
        public static readonly Color DarkOliveGreen = FromHex("#556B2F");
    }

    public readonly struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public readonly struct LayoutOptions
    {
        readonly string name;
        LayoutOptions(string name) => this.name = name;

        public static readonly LayoutOptions Start = new LayoutOptions(nameof(Start));
        public static readonly LayoutOptions Center = new LayoutOptions(nameof(Center));
        public static readonly LayoutOptions End = new LayoutOptions(nameof(End));
        public static readonly LayoutOptions Fill = new LayoutOptions(nameof(Fill));
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(nameof(StartAndExpand));
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(nameof(CenterAndExpand));
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(nameof(EndAndExpand));
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(nameof(FillAndExpand));
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public sealed class Keyboard
    {
        public static Keyboard Text { get; } = new Keyboard();
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType;
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public sealed class ResourceDictionary : Dictionary<string, object>
    {
        public void Add(Style implicitStyle) => Add(implicitStyle.TargetType.FullName, implicitStyle);
    }
}
