/*
 * Aggregation step that reorders rows through AggregationFunction.GetSortedData, using a sort
 * setting that InitializeAggregator reads once and that must be set before ExecuteAggregation
 * runs.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutAggregator.Sort
{
    /// <summary>
    /// Sorts the rows by the configured keys.
    /// </summary>
    public class SortAggregator : AggregatorBase
    {
        private SortAggregatorSetting m_sortSetting;

        public override List<AggregationData> ExecuteAggregation(List<AggregationData> data)
        {
            return AggregationFunction.GetSortedData(data, m_sortSetting);
        }

        public override void InitializeAggregator()
        {
            // A config object already attached to the setting wins over loading; if it is not a
            // SortAggregatorSetting, the as cast leaves m_sortSetting null.
            if (Setting.Config.ConfigObject == null)
            {
                m_sortSetting = base.LoadConfig<SortAggregatorSetting>();
            }
            else
            {
                m_sortSetting = Setting.Config.ConfigObject as SortAggregatorSetting;
            }
        }

        public override void Dispose()
        {
        }
    }
}
