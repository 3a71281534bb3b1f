/*
 * Settings for narrowing down index query results: a list of conditions, each with a type, a
 * target field and two values, plus how the conditions are joined.
 */
using System.Collections.Generic;


namespace AboutAggregator
{
	public class IndexQuerierSetting
	{
		/// <summary>
		/// 絞込み設定
		/// </summary>
		public List<IndexQuerierNarrowDownSetting> NarrowDownSettings { get; set; }
		/// <summary>
		/// 絞込み条件同士の結合方法
		/// </summary>
		public ConditionJoinType JoinType { get; set; }
	}

	public class IndexQuerierNarrowDownSetting
	{
		public IndexQuerierNarrowDownType NarrowDownType { get; set; }
		public string TargetField { get; set; }
		public string Value1 { get; set; }
		public string Value2 { get; set; }
	}
}
