using Lucene.Net.Search;

namespace AboutIndexManager
{
	/// <summary>
	/// Counts the hits of a search (FileSystemSearcher.QueryCount).
	/// </summary>
	public class CountHitCollector : HitCollector
	{
		private int counter;

		public override void Collect(int doc, float score)
		{
			counter++;
		}

		public int GetCounter()
		{
			return counter;
		}
	}
}
