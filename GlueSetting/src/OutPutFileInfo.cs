/*
 * Holds a DataTable together with a file path, title, one-character delimiter and encoding name as
 * text.
 */
using System.Text;
using System.Windows;
using System.Data;


namespace GlueSetting
{
    public class OutPutFileInfo
    {
        public string FilePath { get; set; }
        public string Title { get; set; }
        public char Delimiter { get; set; }
        public string Encoding { get; set; }
        public DataTable Table { get; set; }
    }

}
