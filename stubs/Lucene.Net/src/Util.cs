// Stand-in for the Lucene.Net 2.x namespace Lucene.Net.Util, which 006 only names in a using line; Constants (as in
// 2.x) gives the namespace a type so that the using line resolves.
namespace Lucene.Net.Util
{
	public static class Constants
	{
		public const string LUCENE_VERSION = "2.9";
	}
}
