using System.Windows;
using System.Windows.Controls;

namespace RenroVan.Styles
{
    public class ImageView : ViewBase
    {
        /// <summary>	
        /// Resource key for the view.	
        /// </summary>	
        protected override object DefaultStyleKey
        {
            // A ComponentResourceKey typed on the runtime type, so a subclass looks up its own
            // "ImageView" resource.
            get { return new ComponentResourceKey(GetType(), "ImageView"); }
        }

        /// <summary>	
        /// Resource key for the view items.	
        /// </summary>	
        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(GetType(), "ImageViewItem"); }
        }
    }
}
