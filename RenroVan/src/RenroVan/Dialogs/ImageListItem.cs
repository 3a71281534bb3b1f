/*
 * One thumbnail entry: document, image path, and scaled bitmap (null if unloaded).
 */
using System.Windows.Media.Imaging;
using AboutPlugin;

namespace RenroVan.Dialogs
{
    public class ImageListItem
    {
        public IAboutDocument Doc { get; set; }

        public string FilePath { get; set; }

        public BitmapSource Image { get; set; }
    }
}
