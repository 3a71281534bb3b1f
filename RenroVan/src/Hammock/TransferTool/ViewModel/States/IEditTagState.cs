namespace Hammock.TransferTool.ViewModel.States
{
    /// <summary>
    /// タグ編集ウィンドウの状態 (読み込み中、失敗、成功)
    /// </summary>
    public interface IEditTagState
    {
    }
}
