/*
 * Declares what the merging-settings editor exposes to its host: the merging settings, application
 * path and title, the config manager, an edited flag, and the calls that pass output-file data in
 * and out and build the editor from the settings.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using AboutPlugin;

namespace GlueSetting
{
    /// <summary>
    /// The one implementation in view is MergingTabItemControl, and there GetOutPutFileInfoIfEdited
    /// returns null when nothing has changed.
    /// </summary>
    public interface IMergingValueEditor
    {
        #region プロパティ
        /// <summary>結合方式設定</summary>
        TemplateSettings MergingSetting { get; set; }
        /// <summary>ツールAPパス</summary>
        string ApplicationPath { get; set; }
        /// <summary>スキーム名称</summary>
        string ApplicationTitle { get; set; }
        /// <summary>設定ファイルが更新されたかどうか</summary>
        bool IsEdited { get; set;}
         /// <summary>config管理</summary>
        IAboutConfigManager ConfigManager { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 編集済みの場合には編集内容を返します。
        /// </summary>
        /// <returns>編集の場合に編集済みのデータ</returns>
        List<OutPutFileInfo> GetOutPutFileInfoIfEdited();
        /// <summary>
        /// 編集情報を展開する。
        /// </summary>
        /// <param name="infoList">編集情報</param>
        void SetOutPutFileInfo(List<OutPutFileInfo> infoList);
        /// <summary>
        /// 設定ファイル読込み(複数キー設定)
        /// </summary>
        void LoadSetting();
        #endregion
    }
}
