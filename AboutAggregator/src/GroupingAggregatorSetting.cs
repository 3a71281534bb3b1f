/*
 * Holds grouping settings: the key fields to group by and the aggregations to compute.
 * GroupFieldInfo also turns date strings into group keys through three chained GetFormattedValue
 * overloads. The first uses the field's DateType. The second picks an output format from
 * DateFormats or from a built-in default for that level. The third parses the value with
 * ParseExpressions and writes it in that format, returning the input unchanged whenever any step
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace AboutAggregator
{
	public class GroupingAggregatorSetting
	{
		/// <summary>
		/// 集約に使用するフィールド情報
		/// </summary>
		public List<GroupFieldInfo> GroupFields { get; set; }
		/// <summary>
		/// 集計対象のフィールド情報
		/// </summary>
		public List<AggregationInfo> Aggregations { get; set; }
	}


	public class DateFormatInfo
	{
		public DateDescriptionType DescriptionType { get; set; }
		public string StringFormat { get; set; }
	}


	public class AggregatorFieldInfo
	{
		public string Field { get; set; }
		public GroupFieldType FieldType { get; set; }
		public string FieldName { get; set; }
	}

	public class GroupFieldInfo : AggregatorFieldInfo
	{
		/// <summary>
		/// 集約キーの値の解析に使用する書式
		/// </summary>
		public List<string> ParseExpressions { get; set; }
		public List<DateFormatInfo> DateFormats { get; set; }
		/// <summary>
		/// フィールドが日付型の場合に、集約キーとして使用する
		/// 書式の単位
		/// </summary>
		public DateDescriptionType DateType { get; set; }

		public GroupFieldInfo()
		{
			// Both lists start empty rather than null; with no parse expressions, values pass
			// through unformatted.
			ParseExpressions = new List<string>();
			DateFormats = new List<DateFormatInfo>();
		}

		/// <summary>
		/// 指定した値をフィールドの書式に従って変換する
		/// </summary>
		/// <param name="baseDateString"></param>
		/// <returns></returns>
		public string GetFormattedValue(string baseDateString)
		{
			return GetFormattedValue(baseDateString, DateType);
		}
		/// <summary>
		/// 指定した値を指定されている識別子に従って変換
		/// </summary>
		/// <param name="baseDateString"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public string GetFormattedValue(string baseDateString, DateDescriptionType type)
		{
			string strFormat = string.Empty;
			DateFormatInfo info = null;
			bool existsFormat = false;
			if (DateFormats != null && DateFormats.Count > 0)
			{
				// A DateFormats entry for the requested level overrides the built-in default, and
				// the first matching entry wins.
				info = DateFormats.Find(s => s.DescriptionType == type);
				if (info != null)
				{
					existsFormat = true;
				}
			}

			if (existsFormat)
			{
				strFormat = info.StringFormat;
			}
			else
			{
				// Each level keeps the parts down to its unit: Month writes year and month only,
				// Hour keeps up to the hour, and Normal keeps seconds.
				switch (type)
				{
					case DateDescriptionType.Year:
						strFormat = "yyyy";
						break;
					case DateDescriptionType.Month:
						strFormat = "yyyy/MM";
						break;
					case DateDescriptionType.Day:
						strFormat = "yyyy/MM/dd";
						break;
					case DateDescriptionType.Hour:
						strFormat = "yyyy/MM/dd HH";
						break;
					case DateDescriptionType.Minute:
						strFormat = "yyyy/MM/dd HH:mm";
						break;
					case DateDescriptionType.Normal:
						strFormat = "yyyy/MM/dd HH:mm:ss";
						break;
					default:
						// An unknown level gives an empty format, which makes the next overload
						// return the input unchanged.
						strFormat = string.Empty;
						break;
				}
			}

			return GetFormattedValue(baseDateString, strFormat);
		}
		/// <summary>
		/// 指定した値を指定した書式に変換する
		/// </summary>
		/// <param name="baseDateString"></param>
		/// <param name="format"></param>
		/// <returns></returns>
		public string GetFormattedValue(string baseDateString, string format)
		{
			try
			{
				// 整形書式登録がない場合解析実施しない
				if (ParseExpressions == null || ParseExpressions.Count <= 0)
				{
					return baseDateString;
				}
				if (string.IsNullOrEmpty(baseDateString))
				{
					return baseDateString;
				}
				if (string.IsNullOrEmpty(format))
				{
					return baseDateString;
				}

				DateTime tmpObj;
				// The null provider means the current culture; the value must match one of
				// ParseExpressions exactly, with the patterns tried in list order.
				if (!DateTime.TryParseExact(baseDateString, ParseExpressions.ToArray(), null, System.Globalization.DateTimeStyles.None, out tmpObj))
				{
					return baseDateString;
				}

				return tmpObj.ToString(format);
			}
			catch
			{
				// Errors such as an invalid custom format string also give back the raw input, so
				// a bad value still groups under its own text.
				return baseDateString;
			}
		}
	}

	public class AggregationInfo
	{
		/// <summary>
		/// 集約対象のフィールド (ex. Appendix ~.AboutContents)
		/// </summary>
		public string Field { get; set; }
		/// <summary>
		/// 集約処理フィールド（最大値とか最小値とか）
		/// </summary>
		public List<AggregationField> AggregationFields { get; set; }
	}

	public class AggregationField
	{
		public enum SummaryType
		{
			Min,
			Max,
			Average,
			Sum,
			Count
		}

		public string Name { get; set; }
		public SummaryType Type { get; set; }
	}

}
