/*
 * Sort settings as an ordered list of field and direction pairs; TopNAggregatorSetting adds a Top
 * count to the same list.
 */
using System.Collections.Generic;

namespace AboutAggregator
{
	public class SortAggregatorSetting
	{
		public List<AggregationSortInfo> SortSettings { get; set; }
	}
	public class TopNAggregatorSetting : SortAggregatorSetting
	{
		public int Top {  get; set; }
	}


	public class AggregationSortInfo
	{
		public string Field { get; set; }
		public AggregationSortType Direction { get; set; }
	}
}
