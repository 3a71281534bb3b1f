/*
 * Presents an inner response whose documents are wrapped in ExtendedDocument, so linked table
 * values can be read from them. Counts and paging pass straight through to the inner response.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutJoint
{
    /// <summary>
    /// 内側のレスポンスの各ドキュメントに結合先の行を加えたレスポンス。ページ送りは内側のレスポンスに任せる。
    /// </summary>
    public class ExtendedResponse : IAboutResponse
    {
        public IAboutResponse InnerResponse { get; set; }
        public Linkage[] Linkages { get; set; }

        public List<IAboutDocument> Documents
        {
            get
            {
                // Each read wraps the inner response's current page anew, so a read after
                // StartIndex changes shows the new page.
                List<IAboutDocument> docs = new List<IAboutDocument>();
                foreach (IAboutDocument doc in InnerResponse.Documents)
                {
                    docs.Add(new ExtendedDocument(doc, Linkages));
                }
                return docs;
            }
        }

        public int NumFound { get { return InnerResponse.NumFound; } }
        /// <summary>
        /// Setting this moves the inner response's page, which is how LuceneSource.ReadAll pages
        /// through this wrapper.
        /// </summary>
        public int StartIndex { get { return InnerResponse.StartIndex; } set { InnerResponse.StartIndex = value; } }
        public int Status { get { return InnerResponse.Status; } }
        public int QTime { get { return InnerResponse.QTime; } }
        public string QueryString { get { return InnerResponse.QueryString; } }
    }
}
