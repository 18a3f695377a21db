using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace tortario.controls
{
    /// <summary>
    /// Draws each item's SVG markup once and shares the bitmap between all items with the same
    /// markup. Every GetImage is matched by a RemoveImage; the image leaves the pool when its
    /// last user returns it.
    /// </summary>
    public class SvgImagePool
    {
        private Dictionary<string, PoolImage> images;
        private Dictionary<string, int> useCounts;

        public SvgImagePool()
        {
            images = new Dictionary<string, PoolImage>();
            useCounts = new Dictionary<string, int>();
        }

        public PoolImage GetImage(string svgXml)
        {
            PoolImage poolImage;
            if (images.TryGetValue(svgXml, out poolImage))
            {
                useCounts[svgXml]++;
            }
            else
            {
                poolImage = new PoolImage();
                poolImage.Key = svgXml;
                poolImage.Image = DrawSvg(svgXml);
                images.Add(svgXml, poolImage);
                useCounts.Add(svgXml, 1);
            }
            return poolImage;
        }

        public void RemoveImage(string key)
        {
            if (useCounts.ContainsKey(key))
            {
                useCounts[key]--;
                if (useCounts[key] <= 0)
                {
                    useCounts.Remove(key);
                    images.Remove(key);
                }
            }
        }

        /// <summary>
        /// The SVG is drawn to a bitmap, encoded as PNG in memory and loaded into a frozen
        /// BitmapImage, so it can be shared.
        /// </summary>
        private BitmapImage DrawSvg(string svgXml)
        {
            Svg.SvgDocument doc = Svg.SvgDocument.FromSvg<Svg.SvgDocument>(svgXml);
            using (Bitmap bitmap = doc.Draw())
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
    }
}
