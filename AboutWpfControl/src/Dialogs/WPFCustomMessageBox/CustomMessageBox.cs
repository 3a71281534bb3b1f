using System;
using System.Runtime.CompilerServices;
using AboutWpfLibrary;
using static AboutWpfControl.Properties.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;

namespace AboutWpfControl.Dialogs.WPFCustomMessageBox {
    /// <summary>
    /// Provides several predefined convenient methods to show a custom MessageBox
    /// </summary>
    public static class CustomMessageBox {

        #region Show message box methods

        /// <summary>
        /// Shows a message box with given main message title.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(string messageBoxText) {
            // Blocks until the box closes. If it is closed without a button, Result holds the
            // default preset by the window (OK here).
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message and caption title.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption) {
            // No owner is set, so the box is centred on the screen and not tied to any window.
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText, caption);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message, specifies a window as owner.
        /// </summary>
        /// <param name="owner">The owner window of custom message box</param>
        /// <param name="messageBoxText">Main message</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText) {
            // The owner keeps the box in front of that window. Placement still follows the
            // CenterScreen setting in the XAML.
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText) { Owner = owner };
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message and caption title, specifies a window as owner.
        /// </summary>
        /// <param name="owner">The owner window of custom message box</param>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption) {
            // The owner is assigned in the initializer, so it is in place before ShowDialog runs.
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText, caption) {
                Owner = owner
            };
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title and buttons to use.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="button">Buttons to use</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) {
            // Only the buttons that belong to button are made visible. Their captions are the
            // localized defaults from the view model. If the box is closed without a click, the
            // result is Cancel for OKCancel and YesNoCancel, No for YesNo, and OK otherwise.
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText, caption, button);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title, buttons to use and an icon to display. 
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="button">Buttons to use</param>
        /// <param name="icon">Icon to display</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) {
            // icon selects a system icon. None, and any value without its own case, shows the
            // information icon.
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText, caption, button, icon);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title, buttons to use and an icon to display, 
        /// specifies a window as owner.
        /// </summary>
        /// <param name="owner">The owner window of custom message box</param>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="button">Buttons to use</param>
        /// <param name="icon">Icon to display</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult Show(
            Window owner,
            string messageBoxText,
            string caption,
            MessageBoxButton button,
            MessageBoxImage icon) {
            // Same as the icon overload, but modal to owner. Closing without a button gives the
            // same default results as the overload without an owner.
            var messageBoxWindow = new CustomMessageBoxWindow(messageBoxText, caption, button, icon) {
                Owner = owner
            };
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        #endregion Show message box methods

        #region Other convenient methods

        /// <summary>
        /// Shows a message box with given main message title and a custom OK button text.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="okButtonText">Text of the OK button</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowOK(
            string messageBoxText,
            string caption,
            string okButtonText) {
            // OkButtonText is stored exactly as given and gets no access-key underscore, unlike
            // the Yes, No and Cancel texts. Image stays at None, so the information icon is shown.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.OK,
                OkButtonText = okButtonText
            };
            // The view model is passed as is, so the custom text overrides the localized default
            // set in its constructor.
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title, a custom OK button text and an icon to display.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="okButtonText">Text of the OK button</param>
        /// <param name="icon">Icon to display</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowOK(
            string messageBoxText,
            string caption,
            string okButtonText,
            MessageBoxImage icon) {
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.OK,
                OkButtonText = okButtonText,
                Image = icon
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title and custom OK and Cancel button texts.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="okButtonText">Text of the OK button</param>
        /// <param name="cancelButtonText">Text of the Cancel button</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowOKCancel(
            string messageBoxText,
            string caption,
            string okButtonText,
            string cancelButtonText) {
            // cancelButtonText must not be null, because the accelerator check calls Contains on
            // it. It gains a leading underscore unless it already contains one. Closing without a
            // click returns Cancel.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.OKCancel,
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title, custom OK and Cancel button texts and an icon to display.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="okButtonText">Text of the OK button</param>
        /// <param name="cancelButtonText">Text of the Cancel button</param>
        /// <param name="icon">Icon to display</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowOKCancel(
            string messageBoxText,
            string caption,
            string okButtonText,
            string cancelButtonText,
            MessageBoxImage icon) {
            // Same as the overload without an icon. Warning, Error, Information and Question have
            // their own icons, and the rest fall back to information.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.OKCancel,
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText,
                Image = icon
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title and custom Yes and No button texts.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="yesButtonText">Text of the Yes button</param>
        /// <param name="noButtonText">Text of the No button</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowYesNo(
            string messageBoxText,
            string caption,
            string yesButtonText,
            string noButtonText) {
            // Both texts must not be null. Each gets a leading underscore unless it already
            // contains one, so "Keep" is shown with K as its access key. Closing without a click
            // returns No.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.YesNo,
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title, custom Yes and No button texts and an icon to display.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="yesButtonText">Text of the Yes button</param>
        /// <param name="noButtonText">Text of the No button</param>
        /// <param name="icon">Icon to display</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowYesNo(
            string messageBoxText,
            string caption,
            string yesButtonText,
            string noButtonText,
            MessageBoxImage icon) {
            // Same rules as the overload without an icon. Only the Yes and No buttons are visible.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.YesNo,
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                Image = icon
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title and custom Yes, No and Cancel button texts.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="yesButtonText">Text of the Yes button</param>
        /// <param name="noButtonText">Text of the No button</param>
        /// <param name="cancelButtonText">Text of the Cancel button</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowYesNoCancel(
            string messageBoxText,
            string caption,
            string yesButtonText,
            string noButtonText,
            string cancelButtonText) {
            // All three texts must not be null and get the access-key underscore. Closing without
            // a click returns Cancel, not No.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.YesNoCancel,
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// Shows a message box with given main message title, custom Yes, No and Cancel button texts and an icon to display.
        /// </summary>
        /// <param name="messageBoxText">Main message</param>
        /// <param name="caption">Caption</param>
        /// <param name="yesButtonText">Text of the Yes button</param>
        /// <param name="noButtonText">Text of the No button</param>
        /// <param name="cancelButtonText">Text of the Cancel button</param>
        /// <param name="icon">Icon to display</param>
        /// <returns>A MessageBoxResult value that gives the user's response.</returns>
        public static MessageBoxResult ShowYesNoCancel(
            string messageBoxText,
            string caption,
            string yesButtonText,
            string noButtonText,
            string cancelButtonText,
            MessageBoxImage icon) {
            // Same defaults as the overload without an icon. The Yes button receives focus when
            // the box opens.
            var viewModel = new CustomMessageBoxViewModel {
                Message = messageBoxText,
                Caption = caption,
                Button = MessageBoxButton.YesNoCancel,
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText,
                Image = icon
            };
            var messageBoxWindow = new CustomMessageBoxWindow(viewModel);
            messageBoxWindow.ShowDialog();
            return messageBoxWindow.Result;
        }

        /// <summary>
        /// メッセージボックスを表示します（非同期版）
        /// </summary>
        public static async Task<MessageBoxResult> Show(CustomMessageBoxViewModel customMessageBoxViewModel,
                                                        CancellationToken cancellationToken) {
            // The window is created on the calling thread, so this must be called from the UI
            // thread that will own it.
            var msg = new CustomMessageBoxWindow(customMessageBoxViewModel);
            // Cancelling the token closes the window through its dispatcher. Result then holds the
            // default preset by the window.
            cancellationToken.Register(() => msg.Dispatcher.Invoke(msg.Close));
            // ShowDialog runs as a queued dispatcher operation, so the returned task completes
            // only after the box has closed.
            await msg.Dispatcher.InvokeAsync(msg.ShowDialog, DispatcherPriority.Normal, cancellationToken);
            return msg.Result;
        }

        #endregion Other convenient methods
    }
}
