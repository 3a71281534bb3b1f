/*
 * Code-behind for a modal dialog that lists template items, shows the description of the selected
 * one and exposes its path. The constructor fills the list from the given items, resolves each
 * icon through the plugin's ConfigManager and preselects the first entry. Callers set the heading
 * texts through write-only properties, call ShowDialog, and then read InputString and
 * SelectedTemplatePath. Exceptions in the handlers are caught and ignored; drag failures are the
 * exception and are logged.
 */
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// TemplateSelectionDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class TemplateSelectionDialog : Window
    {
        public string WindowTitle
        {
            set { this.textAppName.Text = value; }
        }

        public string InputTitle
        {
            set { this.textInputTitle.Text = value; }
        }

        public string Description
        {
            set { this.textDescription.Text = value; }
        }

        public string InputString
        {
            get { return this.textBoxInput.Text; }
            set { this.textBoxInput.Text = value; }
        }

        /// <summary>
        /// Gives null when nothing is selected or when the selection is not a TemplateItem.
        /// </summary>
        public string SelectedTemplatePath
        {
            get
            {
                TemplateItem item = this.GetActiveTemplateItem();
                if (item == null)
                {
                    return null;
                }
                else
                {
                    return item.TemplatePath;
                }
            }
        }

        private TemplateItem GetActiveTemplateItem()
        {
            // Any exception while reading the selection is treated as no selection.
            try
            {
                if (this.listTemplate.SelectedItem == null)
                {
                    return null;
                }

                object item = this.listTemplate.SelectedItem;
                if (item == null)
                {
                    return null;
                }
                else if (item is TemplateItem)
                {
                    return item as TemplateItem;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// InitializeComponent must run first so that listTemplate exists before it is filled.
        /// </summary>
        public TemplateSelectionDialog(IAboutPlugin app, List<TemplateItem> items)
        {
            InitializeComponent();
            this.SetTemplateItems(app, items);
        }

        private void SetTemplateItems(IAboutPlugin app, List<TemplateItem> items)
        {
            try
            {
                // Without a plugin, a ConfigManager or an item list, the list is left empty.
                if (app == null || app.ConfigManager == null || items == null)
                {
                    this.listTemplate.ItemsSource = null;
                    return;
                }

                // Only the list is copied; the TemplateItem objects are shared, so the caller sees
                // the ItemIcon values set below.
                List<TemplateItem> workItems = new List<TemplateItem>(items);
                foreach (TemplateItem item in workItems)
                {
                    // An item with an empty or missing ImagePath gets the built-in pack image. If
                    // GetImage returns null, the item keeps its existing ItemIcon.
                    if (string.IsNullOrEmpty(item.ImagePath) || !app.ConfigManager.Exists(item.ImagePath))
                    {
                        item.ItemIcon = new BitmapImage(new Uri("pack://application:,,,/AboutWpf;component/Images/辞書設定.png"));
                    }
                    else
                    {
                        System.Drawing.Image image = app.ConfigManager.GetImage(item.ImagePath);
                        if (image != null)
                        {
                            item.ItemIcon = GlueUtility.ConvertImageToWpfBitmap(image);
                        }
                    }
                }

                this.listTemplate.ItemsSource = workItems;

                // Selecting index 0 raises SelectionChanged, which shows the first item's
                // description.
                try
                {
                    if (workItems.Count > 0)
                    {
                        this.listTemplate.SelectedIndex = 0;
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the method's full name and then shown as a warning.
                LogWriter.WriteException("テンプレート情報の初期化に失敗しました。", ex, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("テンプレート情報の初期化に失敗しました。\r\n" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On a window shown with ShowDialog, this closes it and makes ShowDialog return
                // true. On a window that is not modal, the setter throws and the exception is
                // ignored.
                this.DialogResult = true;
            }
            catch
            {
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch
            {
            }
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed; that error is logged.
                DragMove();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("HeaderBorder_MouseLeftButtonDown", ex, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch
            {
            }
        }

        private void listTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // When the selection is cleared, the previous description stays in place.
                TemplateItem item = this.GetActiveTemplateItem();
                if (item != null)
                {
                    this.textContent.Text = item.ContentDescription;
                }
            }
            catch
            {
            }
        }
    }
}
