// Moved from AboutWpfControl/src/WizardSetting.cs (a WPF project) so that 012's MeishiAdditionalDataConverter loads
// it under Mono; the namespace stays for the converter's `using AboutWpfControl;`.
namespace AboutWpfControl
{
    /// <summary>
    /// 明細書取得依頼の追加データ取得機能の設定
    /// </summary>
    public class MeishiAdditionalDataSetting
    {
        /// <summary>
        /// 追加データ取得先として設定するフィールド
        /// </summary>
        public string TargetField { get; set; }

        /// <summary>
        /// 追加データの一時ファイル保存先
        /// </summary>
        public string TempPath { get; set; }

        /// <summary>
        /// FileBaseからファイルをコピーするオプション
        /// </summary>
        public bool FromFileOption { get; set; }

        /// <summary>
        /// FileBaseのフォルダパス
        /// </summary>
        public string FileBaseFolder { get; set; }

        /// <summary>
        /// 依頼IDが入ったフィールド
        /// </summary>
        public string RequestIdField { get; set; }

        /// <summary>
        /// Serializers that run the constructor keep "RequestId" when the element is absent from
        /// the file.
        /// </summary>
        public MeishiAdditionalDataSetting()
        {
            this.RequestIdField = "RequestId";
        }
    }
}
