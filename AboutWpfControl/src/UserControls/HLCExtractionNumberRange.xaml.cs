/*
 * Lets the user pick one numeric range for a rule from a stack of radio buttons, with a title
 * check that turns the rule on or off. The NumberRanges setter builds one radio button per range,
 * with the range in its Tag and a text from GetRangeDescription. GetResult returns the first
 * checked radio's range. SetValue finds the matching radio again by rebuilding that text from two
 * saved numbers. Clicks raise RuleChanged through OnRuleChanged, which the m_ignoreChanging flag
 * silences while SetValue and Clear change the state.
 */
using AboutUtil;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionNumberRange.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionNumberRange : UserControl, IHLCExtractionControl
    {
        /// <summary>
        /// Set by SetValue and Clear around their changes so those changes do not raise
        /// RuleChanged.
        /// </summary>
        private bool m_ignoreChanging = false;
        private HLCExtractionRule m_rule = null;

        #region "イベント"

        /// <summary>
        /// ルール変更時
        /// </summary>
        public event global::System.EventHandler RuleChanged;

        /// <summary>
        /// ルール変更時
        /// </summary>
        private void OnRuleChanged()
        {
            if (m_ignoreChanging)
            {
                return;
            }
            if (null != RuleChanged)
            {
                RuleChanged(this, System.EventArgs.Empty);
            }
        }

        #endregion

        #region "プロパティ"

        /// <summary>
        /// 対象ルール
        /// </summary>
        public HLCExtractionRule Rule
        {
            get { return m_rule; }
        }

        #endregion

        #region "コンストラクタ"

        public HLCExtractionNumberRange(HLCExtractionRule rule)
        {
            // 初期化
            InitializeComponent();

            // The rule is not null-checked here. A null rule fails on this line.
            checkTitle.Content = rule.Title;
            m_rule = rule;
        }

        #endregion

        #region "VIEW用プロパティ"

        /// <summary>
        /// 抽出項目名
        /// </summary>
        public string Title
        {
            get
            {
                return checkTitle.Content as string;
            }
            set
            {
                checkTitle.Content = value;
            }
        }

        /// <summary>
        /// ラジオボタン生成情報
        /// </summary>
        public List<HLCNumberRange> NumberRanges
        {
            set
            {
                SetNumberRangeControl(value);
            }
        }

        /// <summary>
        /// ラジオボタンの生成
        /// </summary>
        /// <param name="ranges"></param>
        private void SetNumberRangeControl(List<HLCNumberRange> ranges)
        {
            // A null list leaves the existing radio buttons in place. A non-null list, even an
            // empty one, replaces them all.
            if (ranges == null)
            {
                return;
            }
            stackRange.Children.Clear();

            bool isTop = true;
            foreach (var range in ranges)
            {
                RadioButton rdo = new RadioButton();
                rdo.Margin = new Thickness(4);
                // Only the first range starts checked, so a freshly built control always has a
                // selection when the list is not empty.
                rdo.IsChecked = isTop;
                rdo.Content = GetRangeDescription(range);
                rdo.Click += radio_Click;
                rdo.Tag = range;
                stackRange.Children.Add(rdo);

                isTop = false; // 一番上のコントロールのみにデフォルトチェック状態を入れる
            }
        }

        /// <summary>
        /// レンジ表示
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private string GetRangeDescription(HLCNumberRange range)
        {
            // int.MaxValue marks an open upper end and int.MinValue an open lower end. The checks
            // run in order, so int.MinValue to int.MaxValue shows as "-2,147,483,648～". With N0
            // and a comma group separator, 1000 to 4999 shows as "1,000～4,999", and 5 to 5 shows
            // as "5".
            if (range.EndValue == int.MaxValue)
            {
                return string.Format("{0}～", range.StartValue.ToString("N0"));
            }
            else if (range.StartValue == int.MinValue)
            {
                return string.Format("～{0}", range.EndValue.ToString("N0"));
            }
            else if (range.StartValue == range.EndValue)
            {
                return string.Format("{0}", range.StartValue.ToString("N0"));
            }
            else
            {
                return string.Format("{0}～{1}", range.StartValue.ToString("N0"), range.EndValue.ToString("N0"));
            }
        }

        /// <summary>
        /// 抽出情報取得
        /// </summary>
        /// <returns></returns>
        public HLCExtractionRuleResult GetResult()
        {
            // An unchecked title means the rule is off, so the result is null.
            if (checkTitle.IsChecked == false)
            {
                return null;
            }
            var result = new HLCExtractionRuleResult();

            // Null when no radio is checked, which is the state right after Clear.
            result.NumberRange = GetNumberRange();
            result.Rule = this.Rule;

            return result;
        }

        /// <summary>
        /// チェックが入ったレンジ値の取得
        /// </summary>
        /// <returns></returns>
        private HLCNumberRange GetNumberRange()
        {
            // Returns the first checked radio whose Tag holds a range, or null when none does.
            foreach (UIElement element in stackRange.Children)
            {
                if (element is RadioButton)
                {
                    RadioButton rdo = element as RadioButton;
                    if (rdo.IsChecked == true)
                    {
                        HLCNumberRange range = rdo.Tag as HLCNumberRange;
                        if (range != null)
                        {
                            return range;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region "コントロールイベント"

        /// <summary>
        /// 抽出コントローラーのチェックが押下された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking clears the radios. Both checking and unchecking raise RuleChanged,
                // even when no range is selected.
                if (checkTitle.IsChecked == false)
                {
                    Clear();
                }
                OnRuleChanged();
            }
            catch
            {
            }
        }

        /// <summary>
        /// ラジオボタンの押下された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radio_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                OnRuleChanged();
            }
            catch
            {
            }
        }

        #endregion

        #region "パブリックメソッド"

        /// <summary>
        /// 抽出値の登録
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(List<string> values)
        {
            try
            {
                // Needs at least a start and an end value. Anything after the first two is
                // ignored.
                if (values == null || values.Count <= 1)
                {
                    return;
                }
                string startValueString = values[0];
                string endValueString = values[1];

                m_ignoreChanging = true;

                HLCNumberRange range = new HLCNumberRange();
                // int.Parse throws on text that is not a number. The catch below logs it, leaving
                // earlier state unchanged.
                range.StartValue = int.Parse(startValueString);
                range.EndValue = int.Parse(endValueString);

                string rangeString = GetRangeDescription(range);

                foreach (UIElement element in stackRange.Children)
                {
                    if (element is RadioButton)
                    {
                        RadioButton rdo = element as RadioButton;
                        // Matches by display text, so it only works while GetRangeDescription
                        // formats the same way it did when the radios were built. For example, "0"
                        // and "999" match the radio showing "0～999".
                        if (rdo.Content.ToString() == rangeString)
                        {
                            rdo.IsChecked = true;
                            break;
                        }
                    }
                }
                // The title is checked even when no radio matched, in which case the radio checked
                // before stays selected.
                checkTitle.IsChecked = true;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, this.Rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }

        /// <summary>
        /// 値のクリア
        /// </summary>
        public void Clear()
        {
            try
            {
                m_ignoreChanging = true;
                checkTitle.IsChecked = false;
                // Every radio is unchecked, so GetResult yields a null range until the user clicks
                // one or SetValue selects one.
                foreach (UIElement element in stackRange.Children)
                {
                    if (element is RadioButton)
                    {
                        RadioButton rdo = element as RadioButton;
                        rdo.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, this.Rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }

        #endregion

    }
}
