/*
 * Groups rows by delegating to AggregationFunction.GetGroupingData with settings that
 * InitializeAggregator must load first, taken from the supplied config object or else read from
 * the config file.
 */
using AboutPlugin;
using System.Collections.Generic;

namespace AboutAggregator.Group
{
    /// <summary>
    /// グループ集計器
    /// </summary>
    public class GroupingAggregator : AggregatorBase
    {
        /// <summary>
        /// Null when the config object is not a GroupingAggregatorSetting, because the as cast
        /// yields null.
        /// </summary>
        GroupingAggregatorSetting m_groupingSetting;

        /// <summary>
        /// 集計を実装する
        /// </summary>
        /// <param name="data">集計対象となるデータ</param>
        /// <returns>集計したデータ</returns>
        public override List<AggregationData> ExecuteAggregation(List<AggregationData> data)
        {
            List<AggregationData> result = new List<AggregationData>();

            if (data == null)
            {
                return result;
            }

            // 設定がnullなら処理しない
            if (m_groupingSetting == null || m_groupingSetting.Aggregations == null || m_groupingSetting.GroupFields == null)
            {
                return result;
            }

            return AggregationFunction.GetGroupingData(data, m_groupingSetting);
        }


        /// <summary>
        /// このクラスが持っているものを開放する
        /// </summary>
        public override void Dispose()
        {
            // 何もしない
        }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public override void InitializeAggregator()
        {
            // A supplied config object takes precedence over the config file.
            if (Setting.Config.ConfigObject == null)
            {
                // 引数としてオブジェクトが渡されていなかった場合はファイルから読み込む
                m_groupingSetting = base.LoadConfig<GroupingAggregatorSetting>();
            }
            else
            {
                // オブジェクトがしていされている場合はキャストして保持する
                m_groupingSetting = Setting.Config.ConfigObject as GroupingAggregatorSetting;
            }
        }
    }
}
