// Stand-in for AvalonDock's themes (Dirkster.AvalonDock and its Aero/VS2013 theme packages, not
// served here): each theme is the set of colours DockingManager paints its panels with.
using System.Windows.Media;

namespace AvalonDock.Themes
{
    /// <summary>
    /// A theme here gives only three colours, while an AvalonDock theme names a resource dictionary
    /// (GetResourceUri) that styles all of its controls.
    /// </summary>
    public abstract class Theme
    {
        internal abstract Color Background { get; }
        internal abstract Color HeaderBackground { get; }
        internal abstract Color HeaderForeground { get; }
    }

    public class GenericTheme : Theme
    {
        internal override Color Background => Colors.White;
        internal override Color HeaderBackground => Color.FromRgb(0xD6, 0xDB, 0xE9);
        internal override Color HeaderForeground => Colors.Black;
    }

    public class AeroTheme : Theme
    {
        internal override Color Background => Color.FromRgb(0xF5, 0xF8, 0xFC);
        internal override Color HeaderBackground => Color.FromRgb(0xC3, 0xD5, 0xEB);
        internal override Color HeaderForeground => Colors.Black;
    }

    public class Vs2013BlueTheme : Theme
    {
        internal override Color Background => Color.FromRgb(0xFF, 0xFF, 0xFF);
        internal override Color HeaderBackground => Color.FromRgb(0x4D, 0x60, 0x82);
        internal override Color HeaderForeground => Colors.White;
    }

    public class Vs2013DarkTheme : Theme
    {
        internal override Color Background => Color.FromRgb(0x25, 0x25, 0x26);
        internal override Color HeaderBackground => Color.FromRgb(0x3F, 0x3F, 0x46);
        internal override Color HeaderForeground => Color.FromRgb(0xF1, 0xF1, 0xF1);
    }

    public class Vs2013LightTheme : Theme
    {
        internal override Color Background => Color.FromRgb(0xF5, 0xF5, 0xF5);
        internal override Color HeaderBackground => Color.FromRgb(0xCC, 0xCE, 0xDB);
        internal override Color HeaderForeground => Colors.Black;
    }
}
