/*
 * Sorts rows with the configured sort settings through AggregationFunction.GetSortedData and keeps
 * the first Top of them. InitializeAggregator must run first to load the settings from the config
 * object or the file.
 */
using System.Collections.Generic;
using System.Linq;

using AboutPlugin;

namespace AboutAggregator.NarrowDown
{
    public class TopNAggregator : AggregatorBase
    {
        /// <summary>
        /// Null when no settings load or the cast fails. The input then passes through unchanged.
        /// </summary>
        private TopNAggregatorSetting m_topnSetting;

        public override List<AboutPlugin.AggregationData> ExecuteAggregation(List<AboutPlugin.AggregationData> data)
        {
            // 読み込んだ設定がnullだったらそのまま何もせずリターンする
            if (m_topnSetting == null)
            {
                return data;
            }

            // データをソートしてから上からN件を取得する
            SortAggregatorSetting sortSetting = new SortAggregatorSetting();
            sortSetting.SortSettings = m_topnSetting.SortSettings;
            List<AggregationData> result = AggregationFunction.GetSortedData(data, sortSetting);

            // 指定数でTOP抽出
            return result.Take(m_topnSetting.Top).ToList();
        }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public override void InitializeAggregator()
        {
            if (Setting.Config.ConfigObject == null)
            {
                // 引数としてオブジェクトが渡されていなかった場合はファイルから読み込む
                m_topnSetting = base.LoadConfig<TopNAggregatorSetting>();
            }
            else
            {
                // オブジェクトがしていされている場合はキャストして保持する
                m_topnSetting = Setting.Config.ConfigObject as TopNAggregatorSetting;
            }
        }

        /// <summary>
        /// このクラスが持っているものを開放する
        /// </summary>
        public override void Dispose()
        {
            // 何もしない
        }
    }
}
