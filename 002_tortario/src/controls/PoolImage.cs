using System.Windows.Media.Imaging;

namespace tortario.controls
{
    /// <summary>
    /// An image handed out by SvgImagePool. Key is the SVG markup the image was drawn from; Image
    /// is null until the pool fills it.
    /// </summary>
    public class PoolImage
    {
        public string Key { get; internal set; }
        public BitmapImage Image { get; internal set; }
    }
}
