using System;

namespace AboutAggregator
{
	/// <summary>
	/// Adds row and column keys and sums to the grouping settings, so GroupFields and Aggregations
	/// still apply.
	/// </summary>
	public class CrossTabulationAggregatorSettings : GroupingAggregatorSetting
	{
		public CrossFormatInfo CrossFormat { get; set; }
		public CrossAggregationInfo RowSum { get; set; }
		public CrossAggregationInfo ColumnSum { get; set; }
	}

	/// <summary>
	/// クロス集計の定義書式
	/// </summary>
	public class CrossFormatInfo
	{
		/// <summary>
		/// 行の集計キーとして使用するフィールド
		/// </summary>
		public string Row { get; set; }
		/// <summary>
		/// 列の集計キーとして使用するフィールド
		/// </summary>
		public string Column { get; set; }
		/// <summary>
		/// クロス集計表の値
		/// </summary>
		public string Value { get; set; }
		/// <summary>
		/// 集計対象が存在しない場合の既定値
		/// </summary>
		public string DefaultValue { get; set; }
	}
	/// <summary>
	/// クロス集計の設定
	/// </summary>
	public class CrossAggregationInfo
	{
		/// <summary>
		/// ソートの方向
		/// </summary>
		public AggregationSortType Direction { get; set; }
		/// <summary>
		/// 絞込み条件
		/// </summary>
		public CrossNarrowDownInfo NarrowDown { get; set; }
	}
	/// <summary>
	/// クロス集計の絞込み条件設定
	/// </summary>
	public class CrossNarrowDownInfo
	{ 
		/// <summary>
		/// Type is a free string whose accepted values are not checked here; ConditionValue is the
		/// number it is compared against.
		/// </summary>
		public string Type { get; set; }
		public double ConditionValue { get; set; }
	}
}
