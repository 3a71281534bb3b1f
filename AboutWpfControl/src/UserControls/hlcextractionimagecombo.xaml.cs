/*
 * Lets the user switch one extraction rule on with a title check box and pick a single
 * image-labelled string key from a combo box, returning that key as the rule's value. Empty keys
 * are shown under BLANK_MARK: LoadItem substitutes it, SetValue maps an empty or null value to it,
 * and GetResult maps it back to an empty string. The title and combo handlers raise RuleChanged,
 * while SetValue and Clear hold m_ignoreChanging so their own changes stay silent.
 */
using AboutUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionImageCombo.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionImageCombo : UserControl, IHLCExtractionControl
    {
        public event EventHandler RuleChanged;
        private bool m_ignoreChanging;
        private const string BLANK_MARK = "空白";
        public bool ShowDescription
        {
            set
            {
                SetComboBoxTemplate(value);
            }
        }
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
        /// ComboBoxのDataTemplateを変更する
        /// </summary>
        /// <param name="showDescription"></param>
        private void SetComboBoxTemplate(bool showDescription)
        {
            // Both templates are looked up in the control's own resources, and a missing key
            // leaves ItemTemplate null through the as cast.
            DataTemplate resource = null;
            if (showDescription)
            {
                resource = this.Resources["DisplayImageTemplateWithDescription"] as DataTemplate;
            }
            else
            {
                resource = this.Resources["DisplayImageTemplate"] as DataTemplate;
            }
            comboValue.ItemTemplate = resource;
        }
        private void OnRuleChanged()
        {
            if (m_ignoreChanging)
            {
                return;
            }
            if (this.RuleChanged != null)
            {
                this.RuleChanged(this, new EventArgs());
            }
        }
        public Dictionary<string, BitmapImage> SelectionDictionary
        {
            set
            {
                try
                {
                    LoadItem(value);
                }
                catch
                {
                }
            }
        }
        private HLCExtractionRule m_rule;
        public HLCExtractionRule Rule
        {
            get
            {
                return m_rule;
            }
        }

        /// <summary>
        /// The rule must not be null, because its Title is read first. This constructor attaches no
        /// handlers; LoadItem wires the title and combo handlers.
        /// </summary>
        public HLCExtractionImageCombo(HLCExtractionRule rule)
        {
            InitializeComponent();
            checkTitle.Content = rule.Title;
            m_rule = rule;
        }
        /// <summary>
        /// Handlers are detached while ItemsSource is replaced, so the load raises no RuleChanged.
        /// A null dictionary leaves the combo without items. When two source keys end up as the
        /// same display key, for example an empty key and a key already equal to BLANK_MARK, only
        /// the first one enumerated is kept along with its image.
        /// </summary>
        private void LoadItem(Dictionary<string, BitmapImage> dic)
        {
            checkTitle.Click -= checkTitle_Click;
            comboValue.SelectionChanged -= comboValue_SelectionChanged;
            Dictionary<string, BitmapImage> datas = null;
            if (dic != null)
            {
                datas = new Dictionary<string, BitmapImage>();
                foreach (var item in dic)
                {
                    string key = item.Key;
                    if (string.IsNullOrEmpty(key))
                    {
                        key = BLANK_MARK;
                    }
                    if (!datas.ContainsKey(key))
                    {
                        datas.Add(key, item.Value);
                    }
                }
            }
            comboValue.ItemsSource = datas;
            comboValue.SelectionChanged += comboValue_SelectionChanged;
            checkTitle.Click += checkTitle_Click;
        }
        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkTitle.IsChecked == false)
                {
                    Clear();
                }
                else
                {
                    // Checking the title with no item picked raises nothing. Unchecking clears the
                    // control and then raises RuleChanged, since Clear resets the flag in its
                    // finally block.
                    if (comboValue.SelectedItem == null)
                    {
                        return;
                    }
                }
                OnRuleChanged();
            }
            catch
            {
            }
        }
        private void comboValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                OnRuleChanged();
            }
            catch
            {
            }
        }
        public HLCExtractionRuleResult GetResult()
        {
            if (checkTitle.IsChecked == false)
            {
                return null;
            }
            // A checked title with no selection also yields null, the same result as an unchecked
            // rule.
            if (comboValue.SelectedItem == null)
            {
                return null;
            }
            HLCExtractionRuleResult result = new HLCExtractionRuleResult();
            var val = comboValue.SelectedValue.ToString();
            result.Value = val == BLANK_MARK ? string.Empty : val;
            result.Rule = this.Rule;
            return result;
        }
        public void SetValue(List<string> values)
        {
            try
            {
                if (values == null || values.Count <= 0)
                {
                    return;
                }
                m_ignoreChanging = true;
                string val = values[0] as string;
                if (comboValue.ItemsSource != null)
                {
                    // Only the first value is used, and an empty or null value selects the
                    // BLANK_MARK item. When items are loaded, the title is checked even if the
                    // value matches none of them.
                    comboValue.SelectedValue = string.IsNullOrEmpty(val) ? BLANK_MARK : val;
                    checkTitle.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, Rule.TargetField), ex,
                     string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
        public void Clear()
        {
            try
            {
                m_ignoreChanging = true;
                checkTitle.IsChecked = false;
                // Both the index and the item are cleared so that nothing remains selected. The
                // flag keeps the resulting SelectionChanged from raising RuleChanged.
                comboValue.SelectedIndex = -1;
                comboValue.SelectedItem = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, Rule.TargetField), ex,
                      string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
    }
}
