/*
 * Rewrites field names in the query text before the base searcher runs it. Users can then search
 * the logical names from ModifyReadFields while the index holds those fields under their Key.
 */
using Lucene.Net.Documents;
using System;
using System.Text.RegularExpressions;

namespace AboutIndexManager
{
    class CryptoSearcher : FileSystemSearcher
    {

        public CryptoSearcher(AboutPlugin.IAboutIndexManager im, string path, string field, int rows, string name)
            : base(im, path, field, rows, name)
        {
        }

        public CryptoSearcher(AboutPlugin.IAboutIndexManager im, string path, string field, int rows)
            : base(im, path, field, rows)
        {
        }

        public CryptoSearcher(AboutPlugin.IAboutIndexManager im, string field, int rows)
            : base(im, field, rows)
        {
        }

        /// <summary>
        /// A name is replaced only at the start of the text or after '(' or whitespace, and only
        /// when ':' follows. With {Name="title", Key="t1"}, "(title:a OR subtitle:b)" becomes
        /// "(t1:a OR subtitle:b)". Entries are applied in list order. Crypto fields need no
        /// rewrite, because Add indexes their plain copy under the logical Name.
        /// </summary>
        public override AboutPlugin.IAboutResponse Query(string text, string sortText, bool reverse)
        {

            var im = this.IndexManager as CryptoIndexManager;
            if(im.CryptoIndexManagerSettings.ModifyReadFields != null)
            {

                foreach(var ifd in im.CryptoIndexManagerSettings.ModifyReadFields)
                {
                    text = Regex.Replace(text, @"(?<token>(\(|\s|^)\s*)" + ifd.Name + @":", "${token}" + ifd.Key + ":");

                }

            }

            return base.Query(text, sortText, reverse);
        }
    }


}
