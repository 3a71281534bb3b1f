/*
 * Defines a single callback that is handed a location name as a string.
 */
namespace RenroVan.ViewModel
{
    /// <summary>
    /// 保存していた設置場所がなくなったことを知らせる先
    /// </summary>
    public interface IWarningObserver
    {
        void Warn(string initLocationName);
    }
}
