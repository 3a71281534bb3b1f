using System.Collections.Generic;

namespace AboutIndexManager
{
    /// <summary>
    /// Each item is matched to a document source by Name.
    /// </summary>
    public class TransporterSettings
    {
        public List<TranspoterItem> Items;
    }

    public class TranspoterItem
    {
        public string Name;
        /// <summary>
        /// Folder of the index the query runs on; empty means the application's own index.
        /// </summary>
        public string Path;
        public string Query;
        public string Sort;
        public bool Reverse;
        /// <summary>
        /// Page size passed to the searcher; zero is not replaced here.
        /// </summary>
        public int Rows;
    }
}
