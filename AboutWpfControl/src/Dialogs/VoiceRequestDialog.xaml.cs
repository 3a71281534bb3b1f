/*
 * Runs a WPF dialog that registers a voice delivery job for a chosen audio file, sending it either
 * to one test number or to phone numbers read from the supplied documents. On load, settings are
 * deserialized through the config manager, a SOAP voice request is built from them once, and the
 * form gets its default schedule and labels. Sending validates the schedule, applies any blackout
 * window, and splits the destinations into timed batches. After a confirmation prompt, the batches
 * are submitted on the progress dialog's worker. That worker reports through the m_jobSubmitted
 * and m_requestException fields, which the UI side reads afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AboutOpenTextDelivery;

namespace AboutWpfControl.Dialogs
{
    public partial class VoiceRequestDialog : Window
    {
        /// <summary>
        /// The file name that SetSettings checks with the config manager and then deserializes.
        /// </summary>
        private const string SETTING_FILE_NAME = "voicerequest-settings.txt";

        /// <summary>
        /// Set through the write-only Documents property; when it is still null,
        /// buttonExecute_Click refuses to send.
        /// </summary>
        private List<AboutPlugin.IAboutDocument> m_documents = null;
        /// <summary>
        /// Must be assigned before the window loads, because SetSettings reads it from
        /// Window_Loaded.
        /// </summary>
        private AboutPlugin.IAboutConfigManager m_configManager = null;

        private VoiceRequestSettings m_settings = null;
        /// <summary>
        /// Built once in Window_Loaded and reused for every submission. Its schedule and blackout
        /// members are overwritten before each batch is sent.
        /// </summary>
        private AboutOpenTextDelivery.VoiceJobSubmitSoapRequest m_voiceRequest = null;

        private ProgressDialog m_progress = null;
        /// <summary>
        /// Written by RequestVoice on the progress worker and read by ShowProgressOfVoice after
        /// RunSyn returns.
        /// </summary>
        private bool m_jobSubmitted = false;
        /// <summary>
        /// Holds the exception caught in RequestVoice so that ShowProgressOfVoice can rethrow it
        /// with a readable message.
        /// </summary>
        private Exception m_requestException = null;

        public List<AboutPlugin.IAboutDocument> Documents { set { m_documents = value; } }
        public AboutPlugin.IAboutConfigManager ConfigManager { set { m_configManager = value; } }

        public VoiceRequestDialog()
        {
            InitializeComponent();
        }

        private void buttonFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the Windows Forms file dialog; the chosen path is only stored in textFile,
                // and that text is what gets submitted later.
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();

                fileDialog.FilterIndex = 2;
                fileDialog.Title = "音声送信するファイルを選択してください。";
                fileDialog.Filter = "WAVファイル(*.wav)|*.*";
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                fileDialog.RestoreDirectory = true;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textFile.Text = fileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("ファイル選択に失敗しました。"), ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                WPFCustomMessageBox.CustomMessageBox.Show(this, string.Format("ファイル選択に失敗しました。\n\n{0}", ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Settings must be loaded first because the session, the request and the binding
                // below all read m_settings.
                SetSettings();

                AboutOpenTextDelivery.OpenTextSession session = new AboutOpenTextDelivery.OpenTextSession(m_settings.Url, m_settings.UserName, m_settings.Password);
                session.LogPath = m_settings.SaveFolder;
                m_voiceRequest = session.CreateVoiceJobSubmitSoapRequest();
                m_voiceRequest.BillingCode = m_settings.BillingCode;
                m_voiceRequest.CustomerReference = m_settings.CustomerReference;
                m_voiceRequest.ForcePlayMilliseconds = m_settings.ForcePlayMilliseconds;
                // Maps the configured delivery type by a case-insensitive comparison. Any other
                // value, including null, falls through to Answer.
                if (string.Compare(m_settings.VoiceDeliveryType, "Silence", true) == 0)
                {
                    m_voiceRequest.VoiceDeliveryType = VoiceDeliveryMethodType.Silence;
                }
                else if (string.Compare(m_settings.VoiceDeliveryType, "LiveOnly", true) == 0)
                {
                    m_voiceRequest.VoiceDeliveryType = VoiceDeliveryMethodType.LiveOnly;
                }
                else if (string.Compare(m_settings.VoiceDeliveryType, "VoiceMailOnly", true) == 0)
                {
                    m_voiceRequest.VoiceDeliveryType = VoiceDeliveryMethodType.VoiceMailOnly;
                }
                else if (string.Compare(m_settings.VoiceDeliveryType, "ForcePlay", true) == 0)
                {
                    m_voiceRequest.VoiceDeliveryType = VoiceDeliveryMethodType.ForcePlay;
                }
                else
                {
                    m_voiceRequest.VoiceDeliveryType = VoiceDeliveryMethodType.Answer;
                }

                // The two-way binding pushes edits in textTestNumber back into DestinationForTest.
                // VoiceRequestSettings raises PropertyChanged for that property, so source changes
                // also reach the box.
                this.DataContext = m_settings;
                System.Windows.Data.Binding bind = new System.Windows.Data.Binding();
                bind.Mode = System.Windows.Data.BindingMode.TwoWay;
                bind.Path = new PropertyPath("DestinationForTest");
                System.Windows.Data.BindingOperations.SetBinding(this.textTestNumber, TextBox.TextProperty, bind);

                // Runs last, so the default dates, times and labels are applied only after the
                // request has been built.
                LoadSettings();
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("初期化に失敗しました。"), ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                WPFCustomMessageBox.CustomMessageBox.Show(this, string.Format("初期化に失敗しました。\n\n{0}", ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                // Closes the dialog when initialization fails, so no send can run against a
                // half-built request.
                this.Close();
            }
        }

        private void LoadSettings()
        {
            // 送信予約の初期値を設定する

            // 現在日時の次の10分刻みの値が初期値
            DateTime now = DateTime.Now;
            // Rounds up to the next 10-minute slot. At 14:37, 37/10 = 3.7 is ceiled to 4, giving
            // 14:40. At 23:55 the minute becomes 60, which rolls over to 00:00 on the next day. A
            // minute already on a multiple of 10 is kept as is.
            datePickerSendingReserve.SelectedDate = now;
            int hour = now.Hour;
            int min = (int)(Math.Ceiling((double)now.Minute / 10d) * 10);
            if (min >= 60)
            {
                hour = hour + 1;
                min = 0;
                if (hour >= 24)
                {
                    hour = 0;
                    datePickerSendingReserve.SelectedDate = now.Date.AddDays(1);
                }
            }

            timeComboSendingReserve.SelectedHour = hour;
            timeComboSendingReserve.SelectedMinute = min;

            // 配信停止時間帯の初期値を設定する
            timeComboStopStart.SelectedHour = 21;
            timeComboStopStart.SelectedMinute = 0;

            timeComboStopEnd.SelectedHour = 8;
            timeComboStopEnd.SelectedMinute = 0;
            

            // チェックボックスの初期値を設定
            checkSendingReserve.IsChecked = true;

            // With blackout enabled, the stop-time controls are shown and the window grows, and
            // the checkbox starts checked. Otherwise the controls are collapsed.
            if (m_settings.EnabledBlackOut)
            {
                // ブラックアウトさせる場合にオン
                ChangeVisibilityBlackOutUI(true);
                checkStopTimezone.IsChecked = true;
            }
            else
            {
                ChangeVisibilityBlackOutUI(false);
            }


            // UIのテキストの設定
            if (!string.IsNullOrEmpty(m_settings.AppNameText))
            {
                // Each label text from settings replaces the XAML default only when it is
                // non-empty.
                textAppName.Text = m_settings.AppNameText;
            }

            if (!string.IsNullOrEmpty(m_settings.FileNameText))
            {
                textFileName.Text = m_settings.FileNameText;
            }

            if (!string.IsNullOrEmpty(m_settings.SendingReserveText))
            {
                checkSendingReserve.Content = m_settings.SendingReserveText;
            }

            if (!string.IsNullOrEmpty(m_settings.StopTimezoneText))
            {
                checkStopTimezone.Content = m_settings.StopTimezoneText;
            }

            if (!string.IsNullOrEmpty(m_settings.SubmitButtonText))
            {
                buttonExecute.Content = m_settings.SubmitButtonText;
            }
        }

        private void buttonTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps only what GetOnlyNumbers returns from the typed text; an empty result
                // stops the test send before anything is built.
                string dest = AboutOpenTextDelivery.OpenTextSession.GetOnlyNumbers(this.textTestNumber.Text);
                if (string.IsNullOrEmpty(dest))
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(this, "テスト用の電話番号が指定されていません。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                List<VoiceType> dests = new List<VoiceType>();
                // CreateVoiceType throws when the number does not start with 0. That exception
                // reaches the catch below as a failed test send.
                dests.Add(CreateVoiceType(dest));

                // A test send goes through the same schedule, blackout and confirmation path as a
                // normal send, with a single destination.
                bool result = ShowProgressOfVoice(dests);

                if (result)
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(this, string.Format("音声送信の登録が完了しました。\r\n送信ファイル:{0}", this.textFile.Text), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("テスト送信に失敗しました。"), ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                WPFCustomMessageBox.CustomMessageBox.Show(this, string.Format("テスト送信に失敗しました。\n\n{0}", ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool result = false;
                int errorCount = 0;
                int duplicativeCount = 0;

                List<VoiceType> targets = null;
                if (m_documents != null)
                {
                    // 通常の送信
                    targets = CreateVoiceTypeList(m_documents, out errorCount, out duplicativeCount);
                    result = ShowProgressOfVoice(targets);
                }
                else
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(this, "電話番号が指定されていません。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (result)
                {
                    // Skipped is the sum of duplicates and invalid numbers. For 10 selected
                    // documents with 2 duplicates and 1 bad number, it shows 7 sent and 3 skipped
                    // (duplicates 2, invalid 1).
                    WPFCustomMessageBox.CustomMessageBox.Show(
                        this, 
                        string.Format(
                            "音声送信の登録が完了しました。\r\n" +
                            "送信ファイル：{0}\r\n\r\n" +
                            "選択した件数：{1}件\r\n" +
                            "送信した件数：{2}件\r\n" +
                            "スキップ数：{3}件 (重複：{4}, 送信先不正：{5})", 
                            this.textFile.Text, m_documents.Count, targets.Count, errorCount + duplicativeCount, duplicativeCount, errorCount),
                        AboutUtil.CommonVariables.MessageTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);

                    // Setting DialogResult closes a window opened with ShowDialog.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("送信に失敗しました。"), ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                WPFCustomMessageBox.CustomMessageBox.Show(this, string.Format("送信に失敗しました。\n\n{0}", ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not down at the moment it runs; the
                // empty catch ignores that.
                this.DragMove();
            }
            catch
            {
            }
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty catch swallows the exception WPF throws when DialogResult is set on a
                // window not shown with ShowDialog.
                this.DialogResult = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true only when every batch was submitted without an exception. A cancelled
        /// prompt or a failed validation returns false after a message box. A submission failure is
        /// rethrown as an exception for the calling click handler to report.
        /// </summary>
        private bool ShowProgressOfVoice(List<VoiceType> destinations)
        {
            // 音声送信のジョブ依頼
            if (string.IsNullOrEmpty(this.textFile.Text))
            {
                WPFCustomMessageBox.CustomMessageBox.Show(this, "送信ファイルが選択されていません。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Both the test path and the document path arrive here, so an empty list is caught
            // once for both.
            if (destinations == null || destinations.Count < 1)
            {
                WPFCustomMessageBox.CustomMessageBox.Show(this, "送信先の電話番号が指定されていません。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // 送信予約日時が送信予約チェックボックスにチェックが無い場合 => DateTime.MinValue
            DateTime sendDate = DateTime.MinValue;
            if (checkSendingReserve.IsChecked.HasValue)
            {
                if (checkSendingReserve.IsChecked.Value)
                {
                    if (datePickerSendingReserve.SelectedDate.HasValue)
                    {
                        // Combines the date picker's day with the hour and minute from the time
                        // combo, with seconds at zero, and keeps the picker's DateTimeKind.
                        sendDate = new DateTime(
                            datePickerSendingReserve.SelectedDate.Value.Year, datePickerSendingReserve.SelectedDate.Value.Month, datePickerSendingReserve.SelectedDate.Value.Day, 
                            timeComboSendingReserve.SelectedHour, timeComboSendingReserve.SelectedMinute, 0,
                            datePickerSendingReserve.SelectedDate.Value.Kind);

                        // A reserved time that is already past is rejected; seconds count, so a
                        // slot equal to the current minute fails once any seconds have passed.
                        if (sendDate < DateTime.Now)
                        {
                            WPFCustomMessageBox.CustomMessageBox.Show(this, "送信予約日時には、現在よりも後の日時を入力してください。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
            }

            // 配信停止時間帯をセット
            SetBlackOutSchedule();
            // 受取人リストを確認して送信スケジュールを作成
            Dictionary<DateTime, List<VoiceType>> splitDests = SplitDestinations(destinations, sendDate);

            // 送信のスケジュールを作成
            DateTime minSetting = splitDests.Keys.Min();
            // The keys are batch start times. With an immediate start and three batches five
            // minutes apart, the keys are MinValue, now+5 and now+10, so the text reads "現在 ～"
            // followed by the last time.
            DateTime maxSetting = splitDests.Keys.Max();

            string dateFormat = "MM/dd HH:mm";
            string scheduleDate = string.Empty;
            string blackoutMsg = string.Empty;

            if (minSetting == maxSetting)
            {
                if (minSetting == DateTime.MinValue)
                {
                    scheduleDate = "現在";
                }
                else
                {
                    scheduleDate = minSetting.ToString(dateFormat);
                }
            }
            else
            {
                if (minSetting == DateTime.MinValue)
                {
                    scheduleDate = string.Format("現在 ～ {0}", maxSetting.ToString(dateFormat));
                }
                else
                {
                    scheduleDate = string.Format("{0} ～ {1}", minSetting.ToString(dateFormat), maxSetting.ToString(dateFormat));
                }
            }
            
            // Only the enabled flag is tested here, so the note appears even when the stop-time
            // checkbox is unchecked.
            if (m_settings.EnabledBlackOut)
            {
                // 配信時間を加味して送信される可能性もあるので、それを注意をする
                blackoutMsg = "\n※配信停止時間帯の送信は、停止時間帯を過ぎてから送信されます。";
            }

            // 送信直前の確認ダイアログ
            MessageBoxResult selected = WPFCustomMessageBox.CustomMessageBox.Show(
                this,
                string.Format("送信件数\t\t: {0}件\n" +
                              "送信スケジュール\t: {1}\n\n" +
                              "※{2}件ずつ、{3}分間隔で送信されます。{4}\n\n" +
                              "以上のスケジュールで音声送信のジョブを登録します。\n" +
                              "よろしいですか？",
                        destinations.Count, scheduleDate, m_settings.SplitDestinations.DestinationRange, m_settings.SplitDestinations.MinuteInterval, blackoutMsg),
                AboutUtil.CommonVariables.MessageTitle,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);

            // Nothing has been sent yet at this point, so cancelling leaves the server untouched.
            if (selected == MessageBoxResult.Cancel)
            {
                return false;
            }

            // 送信処理
            m_progress = new ProgressDialog();
            // The maximum is the destination count, matching the per-batch counts that
            // RequestSplitDestinations reports.
            m_progress.Maximum = destinations.Count;
            m_progress.Owner = this;

            // RequestVoice receives the batches and the file path packed in an object array, in
            // that order.
            m_progress.RunSyn(new System.Threading.ParameterizedThreadStart(RequestVoice), new object[] {
                splitDests, this.textFile.Text
            });

            if (!m_jobSubmitted)
            {
                if (m_requestException != null)
                {
                    // For SOAP faults, the fault detail text is appended to the message so the
                    // error box shows what the server returned.
                    System.Web.Services.Protocols.SoapException soapEx = m_requestException as System.Web.Services.Protocols.SoapException;
                    if (soapEx != null)
                    {
                        if (soapEx.Detail != null)
                        {
                            throw new Exception(soapEx.Message + "\r\n" + soapEx.Detail.InnerText);
                        }
                        else
                        {
                            throw new Exception(soapEx.Message);
                        }
                    }
                    else
                    {
                        throw new Exception(m_requestException.Message);
                    }
                }
            }

            // False with no stored exception means the worker did not mark the job as submitted.
            return m_jobSubmitted;
        }

        /// <summary>
        /// Runs as the progress dialog's thread start. It catches every exception, so a failure
        /// comes back only through the two fields and never escapes the worker.
        /// </summary>
        private void RequestVoice(object param)
        {
            // The array order must match the one built in ShowProgressOfVoice: the dictionary
            // first, then the file path.
            object[] args = param as object[];
            Dictionary<DateTime, List<VoiceType>> splitDests = args[0] as Dictionary<DateTime, List<VoiceType>>;
            string filePath = args[1] as string;

            bool isSubmitted = false;

            if (m_progress != null)
            {
                m_progress.UpdateProgress(0, "音声送信ジョブを登録中です...");
            }

            try
            {
                RequestSplitDestinations(splitDests, filePath);
                // Set only after every batch has been submitted; an exception partway leaves
                // earlier batches already registered.
                isSubmitted = true;
            }
            catch (Exception ex)
            {
                m_requestException = ex;
                AboutUtil.LogWriter.WriteException("音声配信ジョブの登録に失敗しました。", ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }

            m_jobSubmitted = isSubmitted;

            if (m_progress != null)
            {
                // Complete is called on both success and failure, so the progress dialog can
                // finish either way.
                m_progress.Complete();
            }
        }

        /// <summary>
        /// Cuts the list into chunks of DestinationRange, keyed by start time, each MinuteInterval
        /// minutes after the previous one. With 250 destinations, a range of 100, an interval of 5
        /// and a start of 10:00, this gives 10:00→100, 10:05→100 and 10:10→50.
        /// </summary>
        private Dictionary<DateTime, List<VoiceType>> SplitDestinations(List<VoiceType> destinations, DateTime startDate)
        {
            Dictionary<DateTime, List<VoiceType>> results = new Dictionary<DateTime, List<VoiceType>>();

            // Both values come from unsigned settings, so a zero value is the case the checks
            // below reject.
            int destinationRange = (int)m_settings.SplitDestinations.DestinationRange;
            double minuteInterval = m_settings.SplitDestinations.MinuteInterval;
            if (destinationRange < 1)
			{
                throw new Exception(string.Format("DestinationRangeの値が不正です。 DestinationRange:{0}", destinationRange));
			}
			else if (minuteInterval < 1)
			{
                throw new Exception(string.Format("MinuteIntervalの値が不正です。 MinuteInterval:{0}", minuteInterval));
			}

            DateTime setting = startDate;
            // Stepping i by the range is what makes each loop pass one batch; a range below 1
            // would never advance, hence the check above.
            for (int i = 0; i < destinations.Count; i += destinationRange)
            {
                if (i > 0)
                {
                    setting = setting.AddMinutes(minuteInterval);
                }

                List<VoiceType> splitDests = null;
                // The last chunk takes whatever remains, so GetRange never reads past the end of
                // the list.
                if ((i + destinationRange) < destinations.Count)
                {
                    splitDests = destinations.GetRange(i, destinationRange);
                }
                else
                {
                    splitDests = destinations.GetRange(i, destinations.Count - i);
                }
                
                // Keys must be unique; successive keys differ by at least one minute, so Add does
                // not collide.
                results.Add(setting, splitDests);

                if (i < 1)
                {
                    // 送信予約日時が設定されていない場合は、2番目からの送信タイミングを現在時刻から
                    // 数えるようにする
                    if (startDate == DateTime.MinValue)
                    {
                        // For an immediate first batch the key stays MinValue, and later batches
                        // count from the current time. In the example above the keys become
                        // MinValue, now+5 and now+10.
                        setting = DateTime.Now;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Submits each batch through the shared request, in the dictionary's enumeration order,
        /// and returns the number of destinations sent.
        /// </summary>
        private int RequestSplitDestinations(Dictionary<DateTime, List<VoiceType>> splitDests, string filePath)
        {
            int result = 0;

            // A configured value of 0 falls back to 1000 ms between requests.
            int interval = (int)m_settings.MsecIntervalForRequest;
            if (interval < 1)
            {
                interval = 1000;
            }

            foreach (var kp in splitDests)
            {
                // The MinValue key marks the immediate batch; every other key becomes a fixed
                // start time.
                if (kp.Key == DateTime.MinValue)
                {
                    m_voiceRequest.ScheduleDeliveryType.Schedule = ScheduleType.Immediate;
                    m_voiceRequest.ScheduleDeliveryType.ScheduleSpecified = true;
                }
                else
                {
                    SetScheduleDelivery(kp.Key);
                }

                // A failure here propagates to RequestVoice and stops the remaining batches.
                m_voiceRequest.SubmitVoiceJob(kp.Value, filePath, null);
                result += kp.Value.Count;

                if (m_progress != null)
                {
                    m_progress.UpdateProgress(kp.Value.Count, "音声送信ジョブを登録中です...");
                }

                // The pause follows every batch, including the last.
                System.Threading.Thread.Sleep(interval);
            }

            return result;
        }

        /// <summary>
        /// Either clears the blackout or sets a single daily interval. It must run before
        /// submission because m_voiceRequest keeps the last value it was given.
        /// </summary>
        private void SetBlackOutSchedule()
        {
            // 配信をストップする時間帯(ブラックアウト)をセット

            // ブラックアウト機能が有効で、チェックボックスにチェックが入っているとき
            if (!m_settings.EnabledBlackOut || (!this.checkStopTimezone.IsChecked.HasValue || !this.checkStopTimezone.IsChecked.Value))
            {
                // Clearing to null matters because the request is reused; otherwise a blackout
                // from an earlier send could carry over.
                m_voiceRequest.BlackoutScheduleType = null;
                return;
            }

            WeekDayIntervalType weekDaySetting = new WeekDayIntervalType();
            // Formats the times as zero-padded HH:mm; the defaults from LoadSettings give 21:00 to
            // 08:00.
            weekDaySetting.IntervalBegin = string.Format("{0}:{1}", this.timeComboStopStart.SelectedHour.ToString("00"), this.timeComboStopStart.SelectedMinute.ToString("00"));
            weekDaySetting.IntervalEnd = string.Format("{0}:{1}", this.timeComboStopEnd.SelectedHour.ToString("00"), this.timeComboStopEnd.SelectedMinute.ToString("00"));
            // The weekDay member is marked not specified, following the Specified-flag pattern
            // used by XML-serialized proxy types.
            weekDaySetting.weekDaySpecified = false;

            BlackoutScheduleType scheduleType = new BlackoutScheduleType();
            scheduleType.WeekDayInterval = new WeekDayIntervalType[] {
                weekDaySetting
            };

            m_voiceRequest.BlackoutScheduleType = new BlackoutScheduleType[] {
                scheduleType
            };
        }

        /// <summary>
        /// Puts a fixed start time on the shared request; the Specified flags make the serializer
        /// include Schedule and StartTime.
        /// </summary>
        private void SetScheduleDelivery(DateTime start)
        {
            // 送信予約 (即時 => Schedule:Immediate でないときは Scheduleの値を指定日時の設定で固定)
            m_voiceRequest.ScheduleDeliveryType.Schedule = ScheduleType.At;    // 送信予約の時間をT:StartTimeにセットしている
            m_voiceRequest.ScheduleDeliveryType.ScheduleSpecified = true;

            m_voiceRequest.ScheduleDeliveryType.StartTime = start;
            m_voiceRequest.ScheduleDeliveryType.StartTimeSpecified = true;
        }

        /// <summary>
        /// Fills m_settings and the test-number box; Window_Loaded depends on m_settings being set
        /// afterwards.
        /// </summary>
        private void SetSettings()
        {
            if (m_configManager == null)
            {
                return;
			}

			// 設定ファイル名は固定
            if (!m_configManager.Exists(SETTING_FILE_NAME))
            {
                // A missing settings file becomes an exception that Window_Loaded reports before
                // closing the window.
                throw new Exception(string.Format("設定ファイルが見つかりませんでした。場所:{0} ファイル名：{1}", m_configManager.HomePath, SETTING_FILE_NAME));
            }

            m_settings = m_configManager.Deserialize(typeof(VoiceRequestSettings), SETTING_FILE_NAME) as VoiceRequestSettings;

            // The test number is set directly here; the binding added later in Window_Loaded keeps
            // it in sync with m_settings.
            this.textTestNumber.Text = m_settings.DestinationForTest;
        }

        /// <summary>
        /// Builds one VoiceType per distinct usable number, taken from the field named in
        /// DestinationFieldName. Empty numbers and those CreateVoiceType rejects count as errors,
        /// and repeats count as duplicates. For three documents where two give the same number and
        /// one gives nothing, the result holds 1 entry, with duplicative 1 and error 1.
        /// </summary>
        private List<VoiceType> CreateVoiceTypeList(List<AboutPlugin.IAboutDocument> documents, out int error, out int duplicative)
        {
            error = 0;
            duplicative = 0;

            List<VoiceType> results = new List<VoiceType>();

            foreach (AboutPlugin.IAboutDocument document in documents)
            {
                string number = AboutOpenTextDelivery.OpenTextSession.GetOnlyNumbers(document.Get(m_settings.DestinationFieldName));
                if (string.IsNullOrEmpty(number))
                {
                    // 電話番号が指定されてない
                    error += 1;
                }
				else if (results.Exists(delegate(VoiceType item) { return item.Phone == number; }))
				{
                    // 重複
                    duplicative += 1;
				}
				else
                {
                    // A rejected number is counted and logged instead of stopping the whole list.
                    try
                    {
                        VoiceType voiceType = CreateVoiceType(number);
                        results.Add(voiceType);
                    }
                    catch (Exception ex)
                    {
                        error += 1;
                        AboutUtil.LogWriter.WriteException(string.Format("VoiceTypeの作成に失敗しました。"), ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                    }
                }
            }

            // Logs the final counts so they can be checked against the summary shown to the user.
            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Information, 
				string.Format("宛先リストの作成が終了しました。 宛先数:{0} エラー数:{1} 重複除去：{2}", results.Count, error, duplicative), 
				string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            return results;
        }

        /// <summary>
        /// Accepts only numbers whose first character is 0 and throws ArgumentException otherwise.
        /// Both callers depend on that exception: one counts it, the other reports it.
        /// </summary>
        private VoiceType CreateVoiceType(string number)
        {
            bool enabled = new Regex("^0").IsMatch(number);
            if (!enabled)
            {
                throw new ArgumentException("無効な電話番号です。(先頭に0がない)");
            }

            VoiceType v = new VoiceType();
            v.Phone = number;

            return v;
        }

        private void ChangeVisibilityBlackOutUI(bool show)
        {
            // Showing the controls adds 40 to both the height and the minimum height. Hiding them
            // only collapses the panel and does not shrink the window.
            int addHeight = 40;
            if (show)
            {
                this.MinHeight += addHeight;
                this.Height += addHeight;
            }

            this.dockStopTimezone.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Filled by the config manager's Deserialize from the settings file. Most members are plain
    /// fields, while DestinationForTest is a property that raises PropertyChanged for its two-way
    /// binding.
    /// </summary>
    public class VoiceRequestSettings : System.ComponentModel.INotifyPropertyChanged
    {
        public string Url;
        public string UserName;
        public string Password;

        public string BillingCode;
        public string CustomerReference;
        /// <summary>
        /// Matched case-insensitively in Window_Loaded; anything other than Silence, LiveOnly,
        /// VoiceMailOnly or ForcePlay means Answer.
        /// </summary>
        public string VoiceDeliveryType;
        public int ForcePlayMilliseconds;

        /// <summary>
        /// The backing field for the bound test number; always write through the property so the UI
        /// is notified.
        /// </summary>
        private string m_destinationForTest;
        public string DestinationForTest
        {
            get
            {
                return m_destinationForTest;
            }
            set
            {
                m_destinationForTest = value;
                OnPropertyChanged("DestinationForTest");
            }
        }

        // 送信先の電話番号を保持しているドキュメントのフィールド名
        public string DestinationFieldName;

        // 送信の設定
        public SplitDestinationsSettings SplitDestinations;

        // リクエストの処理の間隔(ミリ秒)
        public uint MsecIntervalForRequest;

        // SoapExceptionのログを保存するフォルダ
        public string SaveFolder;

        /// <summary>
        /// Controls both the visibility of the stop-time controls and the note added to the
        /// confirmation prompt.
        /// </summary>
        public bool EnabledBlackOut;

        public string AppNameText;
        public string FileNameText;
        public string SendingReserveText;
        public string StopTimezoneText;
        public string SubmitButtonText;

        /// <summary>
        /// Defaults used when the file omits a value: the "Tel" field, batches of 100 every 5
        /// minutes, and 1000 ms between requests.
        /// </summary>
        public VoiceRequestSettings()
        {
            DestinationFieldName = "Tel";

            SplitDestinations = new SplitDestinationsSettings();

            MsecIntervalForRequest = 1000;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            // Copying the handler to a local before the null check avoids a race if a subscriber
            // detaches between the check and the call.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }

    public class SplitDestinationsSettings
    {
        // 送信先を分割する件数と送信間隔(分)
        public uint DestinationRange;
        public uint MinuteInterval;

        /// <summary>
        /// These defaults pass the checks in SplitDestinations; a file that sets either value to 0
        /// makes sending throw.
        /// </summary>
        public SplitDestinationsSettings()
        {
            DestinationRange = 100;
            MinuteInterval = 5;
        }
    }
}
