/*
 * Each Glyph change replaces the icon with a white MaterialIcons font image of that glyph through
 * the property-changed callback.
 */
namespace TelviRia.Views.Controls;

/// <summary>Toolbar item whose icon is a glyph of the MaterialIcons font.</summary>
public class ToolbarItemIcon : ToolbarItem
{
    public static readonly BindableProperty GlyphProperty =
        BindableProperty.Create(nameof(Glyph), typeof(string), typeof(ToolbarItemIcon), propertyChanged: (b, _, glyph) =>
            ((ToolbarItemIcon)b).IconImageSource = new FontImageSource { Glyph = (string)glyph, FontFamily = "MaterialIcons", Color = Colors.White });

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }
}
