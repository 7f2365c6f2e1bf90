using System.Drawing;

namespace Structure.Properties
{
    /// <summary>
    /// The components' icons: blank 24x24 placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap frames => new Bitmap(24, 24);
        internal static Bitmap shells => new Bitmap(24, 24);
        internal static Bitmap frameLoads => new Bitmap(24, 24);
    }
}
