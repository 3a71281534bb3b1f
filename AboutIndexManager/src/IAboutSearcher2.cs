using Lucene.Net.Documents;
using Lucene.Net.Search;

namespace AboutIndexManager
{
	/// <summary>
	/// A searcher that hands out Lucene results (kept out of AboutPlugin, which has no Lucene type).
	/// </summary>
	public interface IAboutSearcher2
	{
		TopDocs Search(Query query, Filter filter, int n, Sort sort);
		TopDocs Search(Query query, Filter filter, int n);
		Document Doc(int number);
		void Close();
	}
}
