/*
 * A window that shows a CustomMessageBoxViewModel and records in Result which button closed it.
 * Each convenience constructor builds a view model and chains to the view-model constructor, which
 * loads the XAML and then sets the DataContext. A click stores the matching MessageBoxResult and
 * closes the window. If the window is closed any other way, Result keeps the default chosen when
 * the OK button's binding updated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AboutWpfControl.Dialogs.WPFCustomMessageBox {
    /// <summary>
    /// A custom message box.
    /// </summary>
    internal partial class CustomMessageBoxWindow : Window {

        protected CustomMessageBoxViewModel ViewModel {
            // Null if DataContext has been replaced with something that is not a view model.
            get => DataContext as CustomMessageBoxViewModel;
            set => DataContext = value;
        }

        public MessageBoxResult Result { get; set; }

        internal CustomMessageBoxWindow(string message) : this(
            new CustomMessageBoxViewModel {
                Message = message,
                Button = MessageBoxButton.OK
            }
        )
        { }

        internal CustomMessageBoxWindow(string message, string caption) : this(
            new CustomMessageBoxViewModel {
                Message = message,
                Caption = caption,
                Button = MessageBoxButton.OK
            }
        )
        { }

        internal CustomMessageBoxWindow(
            string message,
            string caption,
            MessageBoxButton button) : this(
                new CustomMessageBoxViewModel {
                    Message = message,
                    Caption = caption,
                    Button = button
                }
            )
        { }

        internal CustomMessageBoxWindow(
            string message,
            string caption,
            MessageBoxButton button,
            MessageBoxImage image) : this(
                new CustomMessageBoxViewModel {
                    Message = message,
                    Caption = caption,
                    Button = button,
                    Image = image
                }
            )
        { }

        internal CustomMessageBoxWindow(CustomMessageBoxViewModel viewModel) {
            InitializeComponent();
            // The DataContext is assigned after InitializeComponent so the loaded XAML bindings
            // pick up the view model.
            ViewModel = viewModel;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e) {
            SetResultAndClose(MessageBoxResult.OK);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) {
            SetResultAndClose(MessageBoxResult.Cancel);
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e) {
            SetResultAndClose(MessageBoxResult.Yes);
        }

        private void Button_No_Click(object sender, RoutedEventArgs e) {
            SetResultAndClose(MessageBoxResult.No);
        }

        /// <summary>
        /// Result is set before Close because the caller reads it right after ShowDialog returns.
        /// </summary>
        private void SetResultAndClose(MessageBoxResult messageBoxResult) {
            Result = messageBoxResult;
            Close();
        }

        /// <summary>
        /// Runs when a binding on the OK button updates its target. It focuses the first button of
        /// the set and presets the answer to report if the window closes without a click. Example:
        /// YesNo focuses Yes and presets No, while OKCancel and YesNoCancel preset Cancel. OK and
        /// any other value preset OK.
        /// </summary>
        private void Button_OK_TargetUpdated(object sender, DataTransferEventArgs e) {
            switch (ViewModel.Button) {
            case MessageBoxButton.OKCancel:
                Button_OK.Focus();
                Result = MessageBoxResult.Cancel;
                break;
            case MessageBoxButton.YesNo:
                Button_Yes.Focus();
                Result = MessageBoxResult.No;
                break;
            case MessageBoxButton.YesNoCancel:
                Button_Yes.Focus();
                Result = MessageBoxResult.Cancel;
                break;
            default:
                Button_OK.Focus();
                Result = MessageBoxResult.OK;
                break;
            }
        }
    }
}
