/*
 * Holds the text, button set and icon that the custom message box window binds to, and raises
 * PropertyChanged on every assignment. The constructor fills all four button captions from
 * resources, so callers override only the ones they change. Cancel, Yes and No captions get an
 * underscore access key unless they already contain one. CopyCommand puts Message on the
 * clipboard.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Input;
using AboutWpfLibrary;
using static AboutWpfControl.Properties.Resources;
using System.Windows;

namespace AboutWpfControl.Dialogs.WPFCustomMessageBox {
    public class CustomMessageBoxViewModel : INotifyPropertyChanged {
        public CustomMessageBoxViewModel() {
            CancelButtonText = MessageBox_Cancel;
            NoButtonText = MessageBox_No;
            YesButtonText = MessageBox_Yes;
            OkButtonText = MessageBox_Ok;
            CopyCommand = new DelegateCommand(Copy);
        }

        private string m_caption;
        public string Caption {
            get => m_caption;
            set => SetProperyValue(ref m_caption, value);
        }

        private string m_message;
        public string Message {
            get => m_message;
            set => SetProperyValue(ref m_message, value);
        }

        private string m_subMessage;
        public string SubMessage {
            get => m_subMessage;
            set => SetProperyValue(ref m_subMessage, value);
        }

        private string m_okButtontext;
        public string OkButtonText {
            get => m_okButtontext;
            // Unlike Cancel, Yes and No, the OK text is stored exactly as given, with no access
            // key added.
            set => SetProperyValue(ref m_okButtontext, value);
        }

        private string m_cancelButtonText;
        public string CancelButtonText {
            get => m_cancelButtonText;
            // Example: "Cancel" is stored as "_Cancel", while "_Abbrechen" or "No_w" stay
            // unchanged. A null caption throws, because the helper calls Contains on it.
            set => SetProperyValue(
                ref m_cancelButtonText,
                Util.TryAddKeyboardAccellerator(value));
        }

        private string m_yesButtonText;
        public string YesButtonText {
            get => m_yesButtonText;
            set => SetProperyValue(
                ref m_yesButtonText,
                Util.TryAddKeyboardAccellerator(value));
        }

        private string m_noButtonText;
        public string NoButtonText {
            get => m_noButtonText;
            set => SetProperyValue(
                ref m_noButtonText,
                Util.TryAddKeyboardAccellerator(value));
        }

        private MessageBoxButton m_button;
        public MessageBoxButton Button {
            get => m_button;
            set => SetProperyValue(ref m_button, value);
        }

        private MessageBoxImage m_image;
        public MessageBoxImage Image {
            get => m_image;
            set => SetProperyValue(ref m_image, value);
        }

        public ICommand CopyCommand { get; }

        private void Copy() => Clipboard.SetText(Message);

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stores the value and raises PropertyChanged even when the value has not changed.
        /// CallerMemberName supplies each setter's own property name, and it is never null when the
        /// method is called from a property.
        /// </summary>
        private void SetProperyValue<T>(ref T storedPropery, T value, [CallerMemberName]string properyName = null) {
            storedPropery = value;
            if (properyName == null) return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(properyName));
        }
    }
}
