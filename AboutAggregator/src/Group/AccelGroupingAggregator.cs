using AboutAccel;
using AboutPlugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace AboutAggregator.Group
{
    /// <summary>
    /// Aggregator to select data to accelerated database index
    /// </summary>
	public class AccelGroupingAggregator :AggregatorBase
	{
		AccelSetting m_accelSetting = null;

        /// <summary>
        /// Execute to select data to accelerated database index
        /// </summary>
        /// <param name="data">aggregation data</param>
		public override List<AggregationData> ExecuteAggregation(List<AggregationData> data)
		{
			List<AggregationData> result = new List<AggregationData>();
			string option = DynamicOption ?? string.Empty;

            // HomePath and BaseFolder are joined, then made absolute so the index path does not
            // depend on the working directory.
            string basePath = Path.Combine(ConfigManager.HomePath, m_accelSetting.BaseFolder);
            basePath = Path.GetFullPath(basePath);

            // Each comma-separated part of the option fills one format placeholder in IndexFolder,
            // so option "a,b" fills {0} and {1}. An empty option gives one empty argument.
            string indexPath = Path.Combine(basePath, 
                string.Format(m_accelSetting.IndexFolder, option.Split(',')));

            object[,] rsBook = AggregationAccelerator.Select(m_accelSetting.Query, indexPath);
            List<string> fieldName = GetFieldNames(m_accelSetting.Query);
            
            int rsCnt = rsBook.GetLength(0);
            int fieldCnt = rsBook.GetLength(1);
            for (int i = 0; i < rsCnt; i++)
            {
                AggregationData tempAggrData = new AggregationData();
                for(int j=0;j<fieldName.Count && j<fieldCnt;j++)
                {
                    // Column j of the row is stored under configured field j, and the number of
                    // columns read is the count parsed from the query, capped at the result width,
                    // so Fields must hold at least that many names.
                    tempAggrData.Add(m_accelSetting.Fields[j], rsBook[i, j]);
                }
                result.Add(tempAggrData);
            }
            
			return result;
		}

        /// <summary>
        /// Intialize aggregator
        /// </summary>
		public override void InitializeAggregator()
		{
			if (Setting.Config.ConfigObject == null)
			{
                m_accelSetting = LoadConfig<AccelSetting>();
			}
			else
			{
				m_accelSetting = Setting.Config.ConfigObject as AccelSetting;
			}
		}

        /// <summary>
        /// Getting field name from query
        /// </summary>
        /// <param name="query">query</param>
        /// <returns>field names</returns>
		private List<string> GetFieldNames(string query)
		{
			List<string> result = new List<string>();
			// The greedy match takes everything up to the last " from", so "a, b from t" gives the
			// fields "a" and "b".
			Regex regex = new Regex("(?<SelectPhrase>.*) from",RegexOptions.IgnoreCase);
			Match match = regex.Match(query);
			if (match.Success)
			{
				string fieldorrigin = match.Groups["SelectPhrase"].Value;
				string[] fieldSplit = fieldorrigin.Split(',');
				foreach (string item in fieldSplit)
				{
					result.Add(item.Trim());
				}
			}
			// With no " from" in the query, the list is empty and every record has no fields.
			return result;
		}

        /// <summary>
        /// Release all Resources
        /// </summary>
		public override void Dispose()
		{
			
		}
	}
}
