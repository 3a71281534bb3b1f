/*
 * Presents an hour combo box and a minute combo box as integer properties by going through their
 * text. The setters write two-digit text, and the getters parse it back, falling back to 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// TimeComboControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeComboControl : UserControl
    {

        public int SelectedHour
        {
            get { return GetValue(comboHour); }
            set { SetValue(value, comboHour); }
        }

        public int SelectedMinute
        {
            get { return GetValue(comboMinute); }
            set { SetValue(value, comboMinute); }
        }

        private int GetValue (ComboBox combo)
        {
            // Text is read only when an item is selected. No selection, or text that will not
            // parse, both give 0, the same result as "00".
            string text = combo.SelectedValue == null ? string.Empty : combo.Text.ToString();
            int n = 0;
            if (int.TryParse(text, out n))
                return n;

            return 0;
        }

        private void SetValue (int n, ComboBox combo)
        {
            try
            {
                // The format "00" pads to two digits, so 7 becomes "07" and 45 stays "45". If the
                // assignment throws, the first item is selected instead.
                combo.Text = n.ToString("00");
            }
            catch
            {
                combo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TimeComboControl()
        {
            InitializeComponent();
        }
    }
}
