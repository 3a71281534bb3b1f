/*
 * Shows a set of choices as styled radio buttons in wrapItems, built either from plain strings or
 * from IAboutDocument records, and reports picks through ItemSelectionChanged. Each SetItems
 * overload clears the panel, sorts the entries, creates one button per entry through
 * CreateButtonControl and checks either the first button or the one matching a default value. Each
 * button holds its text in a TextBlock and, for documents, the record in Tag, so SelectedItemText
 * reads the label while SelectedItem reads the Tag and is null for string lists. The document
 * overload keeps the last list in m_loadedItems to skip rebuilding the same documents, and the
 * string overload and Clear reset it.
 */
namespace RenroVan.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using AboutPlugin;

    /// <summary>
    /// InputItemSelectionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class InputItemSelectionControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// 読み込んだアイテム
        /// </summary>
        private List<IAboutDocument> m_loadedItems;

        /// <summary>
        /// テーマ
        /// </summary>
        private BcTransferTheme m_theme;

        /// <summary>
        /// 選択中のリストアイテム変更イベント
        /// </summary>
        public event EventHandler ItemSelectionChanged;

        /// <summary>
        /// 選択アイテム
        /// </summary>
        public object SelectedItem
        {
            get { return this.GetSelectedItem(); }
            // Matching is by label text: the value's ToString() is compared with each button's
            // text, not with its Tag, so passing a document selects the button whose label equals
            // that document's ToString() result.
            set { this.SetSelectItem(value); }
        }

        /// <summary>
        /// 選択アイテムテキスト
        /// </summary>
        public string SelectedItemText
        {
            get { return this.GetSelectedItemText(); }
        }

        /// <summary>
        /// 選択アイテム設定
        /// </summary>
        /// <param name="obj">設定オブジェクト</param>
        private void SetSelectItem(object obj)
        {
            // Any exception here is caught and discarded, so a failed selection leaves the control
            // as it was at that point.
            try
            {
                // A null value leaves the current selection unchanged and raises no event.
                if (obj == null)
                {
                    return;
                }

                string text = obj.ToString();
                // Stops at the first button whose label matches exactly; if none match, nothing is
                // checked and no event is raised.
                foreach (RadioButton button in this.wrapItems.Children)
                {
                    // テキスト項目
                    TextBlock textBlock = button.Content as TextBlock;
                    if (textBlock != null)
                    {
                        if (textBlock.Text == text)
                        {
                            // 選択
                            button.IsChecked = true;
                            // Removing before adding keeps button_Loaded attached at most once,
                            // however often the same button is selected.
                            button.Loaded -= this.button_Loaded;
                            button.Loaded += this.button_Loaded;
                            this.OnItemSelectionChanged();
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 選択アイテムテキスト取得
        /// </summary>
        /// <returns>選択アイテムテキスト</returns>
        private string GetSelectedItemText()
        {
            // Takes the content of the first checked button; no checked button, or content that is
            // not a TextBlock, yields null.
            object obj = this.wrapItems.Children.OfType<RadioButton>()
                .Where(button => button.IsChecked == true)
                .Select(button => button.Content)
                .FirstOrDefault();

            if (obj == null)
            {
                return null;
            }

            // テキスト項目
            TextBlock textBlock = obj as TextBlock;
            if (textBlock == null)
            {
                return null;
            }

            return textBlock.Text;
        }

        /// <summary>
        /// 選択アイテム取得
        /// </summary>
        /// <returns>選択アイテム</returns>
        private object GetSelectedItem()
        {
            return this.wrapItems.Children.OfType<RadioButton>()
                .Where(button => button.IsChecked == true)
                .Select(button => button.Tag)
                .FirstOrDefault();
        }

        /// <summary>
        /// 選択中のリストアイテム変更イベント
        /// </summary>
        private void OnItemSelectionChanged()
        {
            // With no subscriber the call does nothing.
            if (this.ItemSelectionChanged != null)
            {
                this.ItemSelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public InputItemSelectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 指定したIAboutDocumentのlistがm_itemsに格納済みのlistと同じならtrueを返却します。
        /// </summary>
        /// <param name="docs">指定したIAboutDocumentのlist</param>
        /// <returns>格納されているかどうか</returns>
        private bool IsItemsLoadedBefore(ICollection<IAboutDocument> docs)
        {
            // After Clear or the string overload this is null, so the next document call always
            // rebuilds.
            if (this.m_loadedItems == null)
            {
                return false;
            }

            if (docs == null)
            {
                return false;
            }

            if (this.m_loadedItems.Count != docs.Count)
            {
                return false;
            }

            // True only when both lists have the same count and the same object at every index, by
            // reference: with [a, b] loaded, passing [a, b] returns true, while [b, a] or a list
            // holding a separate but equal copy of a returns false.
            if (docs.Where((t, i) => !ReferenceEquals(this.m_loadedItems[i], t)).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// リストを設定
        /// </summary>
        /// <param name="list">リスト</param>
        public void SetItems(List<string> list)
        {
            this.SetItems(list, null);
        }

        /// <summary>
        /// リストを設定
        /// </summary>
        /// <param name="list">リスト</param>
        /// <param name="defaultValue">デフォルト値</param>
        public void SetItems(List<string> list, string defaultValue)
        {
            this.wrapItems.Children.Clear();
            this.m_loadedItems = null;
            bool select = true;
            if (list == null)
            {
                // A null list leaves the panel empty and raises no event.
                return;
            }

            // Sorts the caller's list in place with the default string comparer, so the caller
            // sees the new order too: ["b","a","c"] becomes ["a","b","c"].
            list.Sort();
            foreach (RadioButton button in list.Select(s => this.CreateButtonControl(s, null)))
            {
                this.wrapItems.Children.Add(button);
                TextBlock textBlock = button.Content as TextBlock;
                // With no default, only the first sorted button is checked, because select is true
                // on the first pass alone; with default "b" in ["a","b","c"], the button labelled
                // "b" is checked instead. Each check raises ItemSelectionChanged while the list is
                // still being built.
                if ((select && string.IsNullOrEmpty(defaultValue))
                    || (textBlock != null && textBlock.Text == defaultValue))
                {
                    button.IsChecked = true;
                    button.Loaded -= this.button_Loaded;
                    button.Loaded += this.button_Loaded;
                    this.OnItemSelectionChanged();
                }

                select = false;
            }
        }

        /// <summary>
        /// ボタン読み込みイベント
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントオブジェクト</param>
        private void button_Loaded(object sender, RoutedEventArgs e)
        {
            // Layout or translation failures are caught and ignored, leaving the scroll position
            // unchanged.
            try
            {
                var button = sender as RadioButton;
                if (button == null)
                {
                    return;
                }

                // The button's top-left corner is translated into wrapItems coordinates and its Y
                // value becomes scrollViewer's vertical offset, moving the view to the checked
                // button's row.
                var point = button.TranslatePoint(new Point(0, 0), this.wrapItems);
                this.scrollViewer.ScrollToVerticalOffset(point.Y);
            }
            catch
            {
            }
        }

        /// <summary>
        /// テーマ設定
        /// </summary>
        /// <value>テーマ</value>
        public BcTransferTheme Theme
        {
            set
            {
                // The theme is read only in CreateButtonControl, so it affects buttons built after
                // it is set; existing buttons keep their style.
                this.m_theme = value;
            }
        }

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            // Resetting m_loadedItems makes the next document SetItems rebuild even for the same
            // documents.
            this.wrapItems.Children.Clear();
            this.m_loadedItems = null;
        }

        /// <summary>
        /// アイテムを設定します。
        /// </summary>
        /// <param name="docs">設定するアイテム</param>
        /// <param name="targetField">表示項目</param>
        public void SetItems(List<IAboutDocument> docs, string targetField)
        {
            this.SetItems(docs, targetField, null, null);
        }

        /// <summary>
        /// アイテムを設定します。
        /// </summary>
        /// <param name="docs">設定するアイテム</param>
        /// <param name="targetField">表示項目</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <param name="ownerUniqueField">選択アイテムを表示する際にユニーク判定の項目</param>
        public void SetItems(List<IAboutDocument> docs, string targetField, string defaultValue, string ownerUniqueField)
        {
            // 既に同じListのアイテムが設定されていれば
            if (this.IsItemsLoadedBefore(docs))
            {
                // 何もしない
                return;
            }

            // アイテムを削除します。
            this.wrapItems.Children.Clear();

            bool select = true;

            // Documents are ordered by their targetField value, and each button shows that value
            // while carrying its document in Tag.
            foreach (RadioButton button in docs.OrderBy(s => s.Get(targetField)).Select(doc => this.CreateButtonControl(doc.Get(targetField), doc)))
            {
                this.wrapItems.Children.Add(button);
                // With no default, the first button is checked; otherwise each button whose
                // document's ownerUniqueField value equals defaultValue is checked, and if
                // ownerUniqueField is null or empty nothing is checked. This overload attaches no
                // button_Loaded, so no scrolling follows the selection.
                if ((select && string.IsNullOrEmpty(defaultValue))
                    || (!string.IsNullOrEmpty(ownerUniqueField)
                    && (((IAboutDocument)button.Tag).Get(ownerUniqueField) == defaultValue)))
                {
                    // 選択
                    button.IsChecked = true;
                    this.OnItemSelectionChanged();
                }

                select = false;
            }

            // A copy is remembered only after a full build, so the next call with the same
            // documents is skipped, while a list changed since then is built again.
            this.m_loadedItems = new List<IAboutDocument>(docs);
        }

        /// <summary>
        /// ボタンコントロール生成
        /// </summary>
        /// <param name="value">表示する文字</param>
        /// <returns>ボタンコントロール</returns>
        private RadioButton CreateButtonControl(string value, IAboutDocument document)
        {
            Style style;
            // hotprofile and jalvalor each get their own style; any other theme, including the
            // field's default value, uses the base style.
            if (this.m_theme == BcTransferTheme.hotprofile)
            {
                style = this.FindResource("HotProfileToggleButtonStyleRed") as Style;
            }
            else if (this.m_theme == BcTransferTheme.jalvalor)
            {
                style = this.FindResource("HotProfileToggleButtonStyleDarkOrange") as Style;
            }
            else
            {
                style = this.FindResource("HotProfileToggleButtonStyle") as Style;
            }

            // WrapWithOverflow lets long labels wrap across lines inside the 160 by 60 button, and
            // buttonText_Loaded then decides whether a tooltip is needed.
            TextBlock textBlock = new TextBlock
            {
                TextWrapping = TextWrapping.WrapWithOverflow,
                Text = value,
            };

            RadioButton button = new RadioButton
            {
                Width = 160,
                Height = 60,
                Margin = new Thickness(8, 4, 8, 4),
                Content = textBlock,
                Tag = document,
                Style = style,
            };
            textBlock.Loaded += this.buttonText_Loaded;
            button.Click += this.button_Click;
            return button;
        }

        private void buttonText_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var textBlock = sender as TextBlock;
                if (textBlock != null)
                {
                    // Measuring with unlimited space gives the width the text wants on one line;
                    // if the laid-out width is smaller, the label was wrapped or cut, so the full
                    // text goes into a tooltip. Example: text wanting 220 in a TextBlock laid out
                    // at 140 gets a tooltip, text wanting 100 gets none.
                    textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    double width = textBlock.DesiredSize.Width;
                    // The parent is the radio button that took this TextBlock as Content in
                    // CreateButtonControl.
                    var rad = textBlock.Parent as RadioButton;
                    if (rad != null)
                    {
                        rad.ToolTip = textBlock.ActualWidth < width
                            ? new ToolTip { Content = textBlock.Text }
                            : null;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ボタンClickイベント処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントオブジェクト</param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            if (button != null)
            {
                var toolTip = button.ToolTip as ToolTip;
                // A tooltip exists only for labels that buttonText_Loaded found too wide, so short
                // labels open nothing and go straight to the event.
                if (toolTip != null && toolTip.Content != null && toolTip.Content.ToString().Length > 0)
                {
                    toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                    toolTip.PlacementTarget = button;
                    toolTip.IsOpen = true;

                    Action action = () =>
                    {
                        try
                        {
                            toolTip.IsOpen = false;
                        }
                        catch
                        {
                        }
                    };

                    // System.Timers.Timer raises Elapsed on a worker thread, so closing the
                    // tooltip is passed to the UI thread through the application's dispatcher
                    // about 1000 ms later, and the timer is stopped after that first tick so it
                    // closes once.
                    var timer = new System.Timers.Timer(1000);
                    timer.Elapsed += (o, args) =>
                    {
                        var dispatcher = Application.Current.Dispatcher;
                        dispatcher.Invoke(action);
                        timer.Stop();
                    };
                    timer.Start();
                } 
            }

            // Raised on every click, including a click on the button that is already checked.
            this.OnItemSelectionChanged();
        }
    }
}
