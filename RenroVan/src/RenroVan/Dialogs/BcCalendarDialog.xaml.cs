/*
 * Lets the user pick a date on a calendar that cannot display days after the moment the window
 * loads, and shows the choice as a formatted label. SelectedDate reads and writes
 * calendar.SelectedDate and falls back to the current time when nothing is selected. Each
 * selection change rewrites the label and replays a short grey-to-black colour fade on its brush.
 * OK and Cancel set DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RenroVan.Dialogs
{
    /// <summary>
    /// BcCalendarDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BcCalendarDialog : Window
    {
        public BcCalendarDialog()
        {
            InitializeComponent();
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

        /// <summary>
        /// 画面結果
        /// </summary>
        public DateTime SelectedDate
        {
            get { return GetCalenderDate(); }
            set { this.SetCalenderDate(value); }
        }

        /// <summary>
        /// 画面カレンダーの日付を取得します。
        /// </summary>
        /// <returns></returns>
        private DateTime GetCalenderDate()
        {
            if (calendar.SelectedDate != null)
            {
                return calendar.SelectedDate.Value;
            }
            // Falling back to now means the property never yields null, even with no selection.
            return DateTime.Now;
        }

        /// <summary>
        /// カレンダー選択日付変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Calendar_OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateAcceptedDay(this.calendar.SelectedDate);
        }

        /// <summary>
        /// カレンダーでのキー解放イベント処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // カレンダーのキーが押されていた場合は解放
            if (Mouse.Captured is Calendar || 
                Mouse.Captured is CalendarItem)
            {
                // The calendar can keep mouse capture after a click; releasing it lets the next
                // click reach other controls such as the OK button.
                Mouse.Capture(null);
            }
        }
        #endregion

        /// <summary>
        /// 名刺交換日ラベルに値をセットする
        /// </summary>
        /// <param name="dt"></param>
        private void UpdateAcceptedDay(DateTime? dt)
        {
            UpdateAcceptedDay(dt, true);
        }

        /// <summary>
        /// 名刺交換日ラベルに値をセットする
        /// </summary>
        /// <param name="dt"></param>
        private void UpdateAcceptedDay(DateTime? dt, bool withAnimate)
        {
            // Without a date, Tag is cleared and the label shows the fixed no-date text.
            if (dt == null)
            {
				this.textValueAcceptedDay.Tag = null;
				this.textValueAcceptedDay.Text = "名刺交換日なし";
            }
            else
            {
				this.textValueAcceptedDay.Tag = dt.Value;
				// Tag holds the DateTime itself, while the text uses year, month, day and a short
				// weekday name taken from the current culture.
				this.textValueAcceptedDay.Text = dt.Value.ToString("yyyy年MM月dd日(ddd)");
            }
            if (withAnimate)
            {
                this.StartAcceptedDayAnimation();
            }
        }

        private void StartAcceptedDayAnimation()
        {
            var colorAnimation = new ColorAnimation
            {
                From = Colors.Gray,
                To = Colors.Black,
                Duration = new Duration(TimeSpan.FromMilliseconds(200)),
                AutoReverse = false,
            };
            // A single 200 ms run; with AutoReverse off, the brush ends on black.
            colorAnimation.RepeatBehavior = new RepeatBehavior(1);
            acceptedDayBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
        }

        private void SetCalenderDate(DateTime dateTime)
        {
            // Setting the date raises SelectedDatesChanged, so the label and its animation update
            // as well.
            this.calendar.SelectedDate = dateTime;
        }

        /// <summary>
        /// 画面ロード時の初期設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BcCalendarDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Set on Loaded, so the limit is the moment the window loads, not the moment it was
            // created.
            calendar.DisplayDateEnd = DateTime.Now;
        }

    }
}
