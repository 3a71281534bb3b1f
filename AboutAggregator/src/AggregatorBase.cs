/*
 * Supplies the shared plumbing for aggregators, and subclasses supply InitializeAggregator,
 * ExecuteAggregation and Dispose. Initialize stores the config manager and setting and only then
 * calls InitializeAggregator, so the subclass hook can already use LoadConfig. ExecuteAggregations
 * records the caller's option in DynamicOption before delegating to ExecuteAggregation, so the
 * subclass reads the option through that property during the call. LoadConfig reads the file named
 * in Setting.Config.ConfigFile through the config manager and deserializes it into the requested
 * type.
 */
using System;
using System.Collections.Generic;

namespace AboutAggregator
{
    public abstract class AggregatorBase : AboutPlugin.IAboutAggregator, IDisposable
    {
        /// <summary>
        /// 集計用アグリゲート設定クラス
        /// </summary>
        private AboutPlugin.AggregatorSetting m_aggregatorSetting;

        /// <summary>
        /// 集計用アグリゲート設定を取得する
        /// </summary>
        public AboutPlugin.AggregatorSetting Setting
        {
            get { return m_aggregatorSetting; }
        }

        /// <summary>
        /// 設定管理機能
        /// </summary>
        public AboutPlugin.IAboutConfigManager ConfigManager
        {
            get;
            private set;
        }

        /// <summary>
        /// 動的オプション
        /// </summary>
        public string DynamicOption
        {
            get;
            private set;
        }

        /// <summary>
        /// 初期化処理を実行します。 
        /// </summary>
        /// <param name="configManager">設定管理機能のインスタンス</param>
        /// <param name="aggregatorSetting">集計機能用設定クラス</param>
        public void Initialize(AboutPlugin.IAboutConfigManager configManager, AboutPlugin.AggregatorSetting aggregatorSetting)
        {
            ConfigManager = configManager;
            m_aggregatorSetting = aggregatorSetting;
            // Called last so the subclass sees both ConfigManager and Setting already set.
            InitializeAggregator();
        }

        /// <summary>
        /// アグリゲート設定を初期化する。
        /// </summary>
        public abstract void InitializeAggregator();

        /// <summary>
        /// 文書集計機能を実行します。
        /// </summary>
        /// <param name="aggregationData">集計対象データ</param>
        /// <param name="option">動的オプション</param>
        /// <returns>文書集計機能処理結果</returns>
        public List<AboutPlugin.AggregationData> ExecuteAggregations(List<AboutPlugin.AggregationData> aggregationData, string option)
        {
            // The option stays in DynamicOption after the call returns and is overwritten on the
            // next execution.
            DynamicOption = option;
            return ExecuteAggregation(aggregationData);
        }

        /// <summary>
        /// 集計機能の設定を文書集計機能のクラスに読み込む
        /// </summary>
        /// <returns>集計機能の設定クラス</returns>
        protected T LoadConfig<T>()
        {
            // Calling this before Initialize triggers the exception, because ConfigManager is
            // still null.
            if (ConfigManager == null)
            {
                throw new Exception("ConfigManagerが無効です。");
            }

            if (!ConfigManager.Exists(Setting.Config.ConfigFile))
            {
                throw new Exception(string.Format("計算機能の設定ファイル[{0}]が見つかりません。", Setting.Config.ConfigFile));
            }

            // The cast throws InvalidCastException when the deserialized object is not a T.
            return (T)ConfigManager.Deserialize(typeof(T), Setting.Config.ConfigFile);
        }

        /// <summary>
        /// 文書集計機能を実行する
        /// </summary>
        /// <param name="data">集計に使う文書のリスト</param>
        /// <returns>集計機能で加工された結果</returns>
        public abstract List<AboutPlugin.AggregationData> ExecuteAggregation(List<AboutPlugin.AggregationData> data);

        /// <summary>
        /// リソースを開放する。
        /// </summary>
        public abstract void Dispose();
    }
}
