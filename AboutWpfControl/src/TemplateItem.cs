/*
 * A template entry with display text, image path, description and template path; the loaded icon
 * is excluded from XML serialization.
 */
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class TemplateItem
    {
        public string ItemText { get; set; }
        [XmlIgnore]
        public System.Windows.Media.Imaging.BitmapImage ItemIcon { get; set; }

        public string ImagePath { get; set; }
        public string ContentDescription { get; set; }
        public string TemplatePath { get; set; }
    }
}
