/*
 * Asks the user for a transfer language and a sub-column on/off option. The constructor stores the
 * starting values and shows or hides the sub-column panel; the Loaded handler checks the matching
 * radio buttons, and after the dialog closes, GetLanguageType and GetSubColumnOption read them
 * back. Japanese is the fallback both ways: a starting type not listed shows as Japanese, and if
 * no listed language button is checked, Japanese is returned.
 */
using System.Windows;
using System.Windows.Input;
using static RenroVan.BcTransferUserSettings;

namespace RenroVan.Dialogs
{
    /// <summary>
    /// BcLanguageTypeDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BcLanguageTypeDialog : Window
    {
        private readonly BcTransferLanguageType m_type;
        private readonly bool _secondLanguageFlag;
        private readonly bool _showSubColumn;

        public BcLanguageTypeDialog(BcTransferLanguageType type, bool secondLanguageFlag, bool showSubColumn)
        {
            InitializeComponent();
            m_type = type;
            _secondLanguageFlag = secondLanguageFlag;
            _showSubColumn = showSubColumn;
            // The option buttons are still set on Loaded when the panel is collapsed, so
            // GetSubColumnOption returns the starting flag unchanged.
            if (!_showSubColumn)
            {
                SubColumnOptionStackPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                SubColumnOptionStackPanel.Visibility = Visibility.Visible;
            }
        }

        public bool GetSubColumnOption()
        {
            // IsChecked is nullable, so only an explicit true counts as on.
            return radioSubColumnOption_On.IsChecked == true;
        }
        public BcTransferLanguageType GetLanguageType()
        {
            if (radioLanguageType_English.IsChecked == true)
            {
                return BcTransferLanguageType.English;
            }
            else if (radioLanguageType_Chinese.IsChecked == true)
            {
                return BcTransferLanguageType.Chinese;
            }
            else if (radioLanguageType_Auto.IsChecked == true)
            {
                return BcTransferLanguageType.Auto;
            }
            // Reached when the Japanese button is checked or when none of the other three is.
            return BcTransferLanguageType.Japanese;
        }

        private void BcLanguageTypeDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_secondLanguageFlag)
            {
                radioSubColumnOption_On.IsChecked = true;
            }
            else
            {
                radioSubColumnOption_Off.IsChecked = true;
            }
            // The buttons are set in Loaded rather than the constructor, so the stored values are
            // applied once the window is loaded.
            switch (m_type)
            {
                case BcTransferLanguageType.English:
                    radioLanguageType_English.IsChecked = true;
                    break;
                case BcTransferLanguageType.Chinese:
                    radioLanguageType_Chinese.IsChecked = true;
                    break;
                case BcTransferLanguageType.Auto:
                    radioLanguageType_Auto.IsChecked = true;
                    break;
                default:
                    radioLanguageType_Japanese.IsChecked = true;
                    break;
            }
        }

        #region イベント処理
        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void InputTitle_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts a drag; the second press of a double click skips
            // DragMove.
            if (e.ClickCount <= 1)
            {
                DragMove();
            }
        }

        #endregion
    }
}
