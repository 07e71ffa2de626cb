// Stands in for the menu items of MahApps.Metro's HamburgerMenu (MahApps.Metro package, which cannot be had here):
// only the members the code and its XAML use.
using System.Collections.ObjectModel;

namespace MahApps.Metro.Controls;

/// <summary>
/// An entry of a <see cref="HamburgerMenu"/>: its text and a value for the menu's owner (e.g. the page to open).
/// </summary>
public class HamburgerMenuItem
{
    public object? Label { get; set; }

    public object? Tag { get; set; }

    public override string ToString() => Label?.ToString() ?? string.Empty;
}

/// <summary>
/// A menu entry with an icon character beside its text.
/// </summary>
public class HamburgerMenuGlyphItem : HamburgerMenuItem
{
    public string? Glyph { get; set; }

    public override string ToString() => $"{Glyph} {Label}".Trim();
}

/// <summary>
/// The entries of a menu, written in XAML as the menu's ItemsSource.
/// </summary>
public class HamburgerMenuItemCollection : Collection<HamburgerMenuItem>
{
}
