/*
 * A user control that hosts the date-range extraction view model. The constructor binds a
 * HLCExtractionModelDateRange built from the rule to stackRoot, and the interface members pass
 * straight through to it. Two DatePicker handlers remember each picker's last valid date in
 * m_prevDates. When a picker loses focus with a cleared or changed value, they put the remembered
 * date back or record the new one.
 */
using AboutWpf;
using AboutWpfLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    public partial class HLCExtractionDateRange : UserControl, IHLCExtractionControl
    {
        private HLCExtractionModelDateRange m_vm;

        /// <summary>
        /// Last valid date of the picker being handled; each picker's date is kept in m_prevDates.
        /// </summary>
        private DateTime? PrevDate;

        /// <summary>
        /// Keyed by picker so that each picker in the control keeps its own last valid date; an
        /// entry appears once a picker first has a date.
        /// </summary>
        private readonly Dictionary<DatePicker, DateTime?> m_prevDates = new Dictionary<DatePicker, DateTime?>();

        public HLCExtractionDateRange(HLCExtractionRule rule)
        {
            InitializeComponent();

            m_vm = new HLCExtractionModelDateRange(rule);
            stackRoot.DataContext = m_vm;
        }

        public string Title
        {
            get { return m_vm.Title; }
            set { m_vm.Title = value; }
        }

        public HLCExtractionRuleResult GetResult()
        {
            return m_vm.GetResult();
        }

        public event EventHandler RuleChanged
        {
            add { m_vm.RuleChanged += value; }
            remove { m_vm.RuleChanged -= value; }
        }

        public HLCExtractionRule Rule
        {
            get { return m_vm.Rule; }
        }

        public void SetValue(List<String> values)
        {
            m_vm.SetValue(values);
        }

        public void Clear()
        {
            m_vm.Clear();
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var datepicker = sender as DatePicker;

            if (null == datepicker) return;

            // A cleared or unparsable entry leaves the picker's stored date as it was, so LostFocus
            // can restore it.
            if (datepicker.SelectedDate.HasValue == true)
            {
                // 正常な日付が選択されているばあ
                m_prevDates[datepicker] = datepicker.SelectedDate;
            }

            datepicker.UpdateLayout();
        }

        /// <summary>
        /// 日付が正常な形式でない場合、直前の値に戻す
        /// （共通部品であーるため、ヌル許容型を使用）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePicker_LostFocus(object sender, RoutedEventArgs e)
        {
            var datepicker = sender as DatePicker;

            if (null == datepicker) return;

            DateTime? stored;
            // TryGetValue leaves stored null for a picker not seen yet.
            m_prevDates.TryGetValue(datepicker, out stored);
            PrevDate = stored;

            // 初回の日付のみ更新
            if (PrevDate == null)
            {
                if (datepicker.SelectedDate.HasValue)
                {
                    // 正常な日付が選択されているばあ
                    PrevDate = datepicker.SelectedDate;
                }
            }

            var selectdDate = datepicker.SelectedDate;
            var prevDate = PrevDate;

            // Example: the stored date is 2024/01/10 and the text is cleared, so SelectedDate is
            // null; this branch picks 2024/01/10 and writes it back.
            if (prevDate != selectdDate)
            {
                if (!selectdDate.HasValue)
                {
                    selectdDate = PrevDate;
                }

                // Going through null makes the next assignment a real change, so
                // SelectedDateChanged runs again and stores the date.
                datepicker.SelectedDate = null;
                datepicker.SelectedDate = selectdDate;

                PrevDate = selectdDate;
            }

            // The outcome is saved for this picker so the next LostFocus compares against it.
            m_prevDates[datepicker] = PrevDate;
        }
    }
}
