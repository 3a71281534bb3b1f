/*
 * Exposes whether settings are enabled. Setting ReadingBusinessCardCount enables them only for a
 * count of zero or less, so 0 enables them and 3 disables them.
 */
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    public class SettingMenuDialogViewModel : ViewModelBase
    {
        private bool m_enabledSettings;
        public bool EnabledSettings
        {
            get => m_enabledSettings;
            set => SetProperyValue(ref m_enabledSettings, value, "EnabledSettings");
        }

        public int ReadingBusinessCardCount
        {
            set { EnabledSettings = 0 >= value; }
        }
    }
}
