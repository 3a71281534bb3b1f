/*
 * A login window that collects server, code, user, password and a remember flag and passes them to
 * a caller-supplied LoginFunction, closing with DialogResult true only when it returns true. Saved
 * connection history fills the server combo, and choosing an entry fills the code and, when
 * remembered, the credentials. On load it starts the update tool, which disables the login button
 * while it runs, and subscribes to a shutdown request that closes the window. After first
 * rendering, an update result file, a remembered record and an update started at the login state
 * together trigger an automatic login.
 */
using AboutContainer;
using AboutUtil;
using AboutWpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Reactive.Linq;
using AboutUtil.UpdateTool;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// HotProfileLoginDialogMui.xaml の相互作用ロジック
    /// </summary>
    public partial class HotProfileLoginDialogMui : Window
    {
        /// <summary>
        /// Arguments are server text, code, user, password and the remember flag; false keeps the
        /// window open with no message from here.
        /// </summary>
        public Func<string,string,string,string, bool, bool> LoginFunction { get; set; }

        /// <summary>
        /// ロゴ設定
        /// </summary>
        public BitmapImage Logo
        {
            set
            {
                // Stored under the resource key "imageIcon", so markup that refers to that key
                // shows the logo.
                this.Resources["imageIcon"] = value;
            }
        }

        public HotProfileSavedConnection History
        {
            set
            {
                // A null history leaves the server list untouched.
                if (value == null) return;
                comboServer.ItemsSource = value.ConnectionRecords;
                try
                {
                    if (value.ConnectionRecords.Count > 0) 
                    {
                        // Selecting the first record runs ComboServer_OnSelectionChanged, which
                        // sets the remember box first, so the focus test below reflects that
                        // record.
                        comboServer.SelectedIndex = 0;
                        if (checkRememberPassword.IsChecked != true)
                        {
                            this.textBoxUser.Focus();
                        }
                    }
                }catch { }
            }
        }

        public HotProfileLoginDialogMui()
        {
            InitializeComponent();
            WpfConstants.SetDefault(this);
        }

        private void buttonLoginOK_Click(object sender, RoutedEventArgs e)
        {
            Runlogin();
        }

        /// <summary>
        /// ログイン処理
        /// </summary>
        private void Runlogin()
        {
            if (LoginFunction == null)
            {
                /*-- LoginFunction未指定時は処理を行わない。--*/
                return;
            }

            try
            {
                // The wait cursor is cleared in finally, so it is reset on success, false return
                // and exception alike.
                Mouse.OverrideCursor = Cursors.Wait;

                if (!LoginFunction(comboServer.Text, this.textBoxCode.Text, this.textBoxUser.Text, this.passwordBoxPassword.Password, checkRememberPassword.IsChecked == true))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // The log entry includes the server text to identify which connection failed.
                LogWriter.WriteException($"ログインに失敗しました。Server={comboServer?.Text}", ex, Helpers.GetMethodFullName(System.Reflection.MethodBase.GetCurrentMethod()));
                Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            // Reached only after LoginFunction returns true, since both failure paths return
            // earlier.
            DialogResult = true;
        }

        private void buttonLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// コンボボックスの選択が変更されたときの処理
        /// </summary>
        private void ComboServer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboServer.SelectedItem == null)
            {
                return;
            }

            var item = comboServer.SelectedItem as HotProfileConnectionRecord;
            if (item == null)
            {
                return;
            }

            // The code is always copied; credentials are cleared when the record does not remember
            // them, so values from a previous server are not left behind.
            textBoxCode.Text = item.Code;
            
            if (item.RememberMe)
            {
                textBoxUser.Text = item.User;
                passwordBoxPassword.Password = item.Password;
                checkRememberPassword.IsChecked = item.RememberMe;
            }
            else
            {
                textBoxUser.Text = string.Empty;
                passwordBoxPassword.Password = string.Empty;
                checkRememberPassword.IsChecked = false;
            }
        }
        
	    private void Window_Closed(object sender, EventArgs e)
	    {
		    // Detaches the handler added in Window_Loaded so a later shutdown request does not act
		    // on this closed window.
		    TransferToolBridgeManager.TransferToolBridge.ShutdownRequested -= TransferToolState_ShutdownRequested;
	    }
	    private void Window_Loaded(object sender, RoutedEventArgs e)
	    {
		    // Both callbacks touch the login button through the window's dispatcher, disabling it
		    // and then enabling it again.
		    UpdateToolStarter.RunFromTarget(Properties.Resources.Culture, 
			    () => Dispatcher.DispatchInvoke(() => buttonLoginOK.IsEnabled = false),
			    () => Dispatcher.DispatchInvoke(() => buttonLoginOK.IsEnabled = true));

		    TransferToolBridgeManager.TransferToolBridge.ShutdownRequested += TransferToolState_ShutdownRequested;
	    }
	    void TransferToolState_ShutdownRequested(object sender, EventArgs e)
	    {
		    var loadingProcess = new LoadingProcessInvoker();
		    loadingProcess.Stop();
		    // Closing goes through the dispatcher, after stopping the loading process.
		    Dispatcher.DispatchInvoke(() => this.Close());
	    }
        
	    /// <summary>
        /// 自動ログインのシーケンスに入る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
        	//アップデート実行されていなければ、以下の処理はスルーする
	        var updateResult = UpdateResultReader.Read(new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory()));
	        // Without an update result there is nothing to continue, so the window waits for
	        // manual login.
	        if( updateResult == null)
	        {
		        LogWriter.Write(LogLevel.DEBUG,
			        $"アップデート結果ファイルが存在しないため、自動ログインしません。", $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");
			    return;
	        }
	        
	        //アップデート結果ファイルが存在し、かつログイン画面が常設されていたとき、アップデート確定とセットでログインボタンを作動させるようにする。
	        var hotProfileConnectionRecord = comboServer.SelectedItem as HotProfileConnectionRecord;
            // With no selected record or no saved password, control passes to
            // AfterUpdateBeforeLogin instead of logging in.
            if ( hotProfileConnectionRecord == null || !hotProfileConnectionRecord.RememberMe)
            {
	            LogWriter.Write(LogLevel.DEBUG,
		            $"パスワード保存が無効のため、自動ログインしません。", $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");
	            
	            UpdateToolStarter.AfterUpdateBeforeLogin(updateResult, Properties.Resources.Culture);
            	return;
            }
            // Only an update started from the login state continues into automatic login.
            if (updateResult.UpdateTargetStatus != UpdateTargetState.Login)
            {
	            LogWriter.Write(LogLevel.DEBUG,
		            $"更新前の画面がログイン前であったため、自動ログインしません。", $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");
	            UpdateToolStarter.AfterUpdateBeforeLogin(updateResult, Properties.Resources.Culture);
            	return;
            }

            // Reached only when a result exists, the record remembers its password and the state
            // is Login; success closes the window with DialogResult true.
            Runlogin();
        }
    }
}
