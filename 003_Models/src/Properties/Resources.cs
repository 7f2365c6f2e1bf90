using System.Drawing;

namespace Models.Properties
{
    /// <summary>
    /// The components' icons: blank 24x24 placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap open => new Bitmap(24, 24);
        internal static Bitmap site => new Bitmap(24, 24);
    }
}
