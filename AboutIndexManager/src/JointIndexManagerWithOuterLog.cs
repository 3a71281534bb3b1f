/*
 * Holds an outer-log search result and hands it to every JointIndexSearcherWithOuterLog it
 * creates, along with the inherited log index manager, joint managers, config manager, settings
 * and path. SetOuterResponse must therefore run before CreateSearcher, and each searcher keeps
 * whatever value was stored when it was created.
 */
using System;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// 結合用のインデックスマネージャー
    /// </summary>
    public class JointIndexManagerWithOuterLog : JointIndexManager
    {
        /// <summary>
        /// アウターログの検索結果
        /// </summary>
        private IAboutResponse m_outerResponse;

        /// <summary>
        /// アウターログの検索結果をセットする。
        /// </summary>
        /// <param name="outerResponse">アウターログの検索結果</param>
        public void SetOuterResponse(IAboutResponse outerResponse)
        {
            this.m_outerResponse = outerResponse;
        }

        #region IAboutIndexManager メンバー

        /// <summary>
        /// サーチャー生成
        /// </summary>
        /// <returns>結合用サーチャー</returns>
        public override IAboutSearcher CreateSearcher()
        {
            if (this.m_logIndexManager == null)
            {
                // Both overloads throw when no log index manager has been registered in the
                // inherited field.
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return new JointIndexSearcherWithOuterLog(this.m_logIndexManager, m_jointIndexManagers, this.m_configManager, base.m_settings, this.m_path, Rows, this.m_outerResponse);
        }

        public override IAboutSearcher CreateSearcher(int rows)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            // Passes the caller's row count instead of the inherited Rows.
            return new JointIndexSearcherWithOuterLog(this.m_logIndexManager, m_jointIndexManagers, this.m_configManager, base.m_settings, this.m_path, rows, this.m_outerResponse);
        }
        #endregion

    }
}
