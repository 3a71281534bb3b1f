using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.Common
{
    /// <summary>
    /// 設置場所の読み込み状態 (読み込み中、失敗、成功) の基底
    /// </summary>
    public abstract class LocationViewModelStateBase : ViewModelBase
    {
    }
}
