using System.Drawing;

namespace RemediationManagerUI.Properties
{
    /// <summary>
    /// The window's header and background images: plain placeholders in the window's colours.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap top_center { get { return Filled(400, 60, Color.SteelBlue); } }
        internal static Bitmap top_left { get { return Filled(20, 60, Color.SteelBlue); } }
        internal static Bitmap top_right { get { return Filled(20, 60, Color.SteelBlue); } }
        internal static Bitmap bg { get { return Filled(8, 8, Color.WhiteSmoke); } }

        private static Bitmap Filled(int width, int height, Color color)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.Clear(color);
            return bitmap;
        }
    }
}
