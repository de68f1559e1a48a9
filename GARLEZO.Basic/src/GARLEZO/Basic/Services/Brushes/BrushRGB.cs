/*
 * XAML markup extension that turns its four byte channel properties into a new SolidColorBrush
 * each time the XAML loader asks for its value.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace GARLEZO.Basic.Services.Brushes;

public class BrushRGB : MarkupExtension
{
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }
    public byte A { get; set; }

    /// <summary>
    /// Leaves A at 0, so a brush set only through R, G and B comes out fully transparent.
    /// </summary>
    public BrushRGB()
    {
    }
    
    public BrushRGB(byte r, byte g, byte b)
    {
        R = r;
        G = g;
        B = b;
        A = 255;
    }

    public BrushRGB(byte r, byte g, byte b, byte a)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return new SolidColorBrush(new Color { R = R, G = G, B = B, A = A });
    }
}
