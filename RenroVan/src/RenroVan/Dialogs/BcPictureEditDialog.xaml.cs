/*
 * Shows document images as paged thumbnails in a WPF dialog and lets the user remove selected ones
 * from the document set. On load, InitializePager gathers the seven page-number buttons and their
 * styles, then calls MoveToPage(1). Each MoveToPage asks ThumbnailPager for paging values based on
 * the count of RemainingDocuments, updates the pager controls, drops the previous thumbnails and
 * loads one page of images, each scaled to at most 1000 px on its long side. A deletion adds the
 * selected documents to DeletedDocuments, rebuilds RemainingDocuments from the full list and
 * reloads the page. The Cancel button closes the dialog with a result telling whether anything was
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenroVan.UserControls;
using RenroVan.Dialogs;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AboutPlugin;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using RenroVan.Dialogs.Pager;
using System.Windows.Threading;
using AboutUtil;
using AboutWpfControl;
using RenroVan.Extensions;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using AboutWpfControl.Properties;

namespace RenroVan.Dialogs
{
    /// <summary>
    /// BcPictureEditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BcPictureEditDialog : Window
    {
        /// <summary>
        /// Frees a GDI bitmap handle; CreateImage calls it for every handle returned by GetHbitmap,
        /// which would otherwise stay allocated.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// 残ドキュメント情報 - 全ドキュメント情報から削除ドキュメント情報を抜いたもの
        /// </summary>
        public List<IAboutDocument> RemainingDocuments { get; set; }

        /// <summary>
        /// 全ドキュメント情報
        /// </summary>
        private List<IAboutDocument> m_baseDocs;

        /// <summary>
        /// 削除ドキュメント情報
        /// </summary>
        public List<IAboutDocument> DeletedDocuments { get; set; }

        /// <summary>
        /// 項目名
        /// </summary>
        private string m_imageFieldName;

        /// <summary>
        /// ドキュメントを削除したかどうか
        /// </summary>
        private bool m_deleted;

        /// <summary>
        /// ページ数ボタン
        /// </summary>
        private Button[] pagerNumberButtons;

        /// <summary>
        /// 直近のページ番号
        /// </summary>
        private int currentPage = 0;

        /// <summary>
        /// ページ数ボタンの選択状態
        /// </summary>
        private Style selectedPageStyle;

        /// <summary>
        /// ページ数ボタン
        /// </summary>
        private Style pagerButtonStyle;

        /// <summary>
        /// 画像のサムネイル表示のページに関する情報を保持するオブジェクト
        /// </summary>
        public ThumbnailPager ThumbnailPager { get; set; }

        /// <summary>
        /// RemainingDocuments starts as the same list instance as the caller's docs, not a copy,
        /// until the first deletion assigns a new list.
        /// </summary>
        public BcPictureEditDialog(List<IAboutDocument> docs, string imageFieldName)
        {
            InitializeComponent();

            this.m_baseDocs = docs;
            this.m_imageFieldName = imageFieldName;

            this.RemainingDocuments = this.m_baseDocs;
            this.DeletedDocuments = new List<IAboutDocument>();
            this.ThumbnailPager = new ThumbnailPager();
        }

        /// <summary>
        /// The handler runs on a left-button press, which DragMove requires, so the title area
        /// moves the borderless window.
        /// </summary>
        private void InputTitle_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region ボタンイベント
        /// <summary>
        /// OKボタン
        /// </summary>
        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, only an information message is shown and no confirmation
                // is asked.
                if (this.listImages.SelectedItems == null || this.listImages.SelectedItems.Count <= 0)
                {
                    CustomMessageBox.Show(AboutWpfControl.Properties.Resources.PictureEditDialog_Message_Delete_NoFile,
                        CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The box offers only Yes and No, so anything other than No continues with the
                // deletion.
                var ret = CustomMessageBox.Show(AboutWpfControl.Properties.Resources.PictureEditDialog_Message_Delete_Confirm,
                                                CommonVariables.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (ret == MessageBoxResult.No)
                {
                    return;
                }

                LogWriter.Write(LogLevel.INFO, $"{this.listImages.SelectedItems.Count}枚の画像を依頼対象から削除開始",
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

                // DeletedDocuments accumulates over every deletion in this dialog session, so the
                // remainder below is always recomputed from the full base list rather than from
                // the previous remainder.
                this.DeletedDocuments.AddRange(this.listImages.SelectedItems.Cast<ImageListItem>().Select((selectedItem) => { return selectedItem.Doc; }).ToList());
                // Contains uses default equality, so each of N base documents is compared against
                // M deleted ones.
                this.RemainingDocuments = this.m_baseDocs.Where((doc) => { return !this.DeletedDocuments.Contains(doc); }).ToList();

                m_deleted = true;
                // Resetting the slider to 0 returns thumbnails to 200 px; ValueChanged fires only
                // if the value was not already 0.
                this.sliderChangeDisplaySize.Value = 0;

                /// 表示サイズをリセットした時点で依頼対象が変わる可能性もあるのでページ数を再取得し、
                /// 現在表示しているページが突っ込まれている依頼対象よりも大きいページ数を表示しようとしてたら全体からページ数-1した値を最終ページにする
                var total = this.ThumbnailPager.GetTotalPageCount(this.RemainingDocuments.Count);
                // Example with 50 per page: 101 documents on page 3, delete one, 100 remain, total
                // is 2, and currentPage 3 steps back to 2. On page 1 with a smaller total, it
                // would drop to 0, so it is held at 1.
                if (currentPage > total)
                {
                    currentPage--;
                    if(currentPage <= 0)
                    {
                        currentPage = 1;
                    }
                }

                // The page is reloaded even when its number is unchanged, so the deleted
                // thumbnails disappear and later ones move up.
                this.MoveToPage(this.currentPage);
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown; documents already added to DeletedDocuments
                // before the failure stay there.
                LogWriter.WriteException("選択画像の削除に失敗しました。", ex,
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                CustomMessageBox.Show(AboutWpfControl.Properties.Resources.PictureEditDialog_Message_Delete_Failed + "\r\n" + ex.Message,
                       CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on the modal window closes it, returning true only if at least
            // one deletion was made.
            DialogResult = m_deleted;
        }
        #endregion

        #region 表示
        /// <summary>
        /// ロードイベント
        /// </summary>
        private void BcPictureEditDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first page is loaded here rather than in the constructor because the named
                // controls and resources are used.
                this.InitializePager();

                // つまみのサイズを設定する
                Thumb childThumb = (Thumb)sliderChangeDisplaySize.Template.FindName("Thumb", sliderChangeDisplaySize);
                // The slider template is applied by Loaded time; if it has no part named "Thumb",
                // FindName gives null, this line throws, and the catch below reports it.
                childThumb.Width = 30;
                childThumb.Height = 46;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("画像の一覧表示に失敗しました。", ex,
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                CustomMessageBox.Show(AboutWpfControl.Properties.Resources.PictureEditDialog_Message_OnLoaded_Failed + "\r\n" + ex.Message,
                    CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region ページング
        /// <summary>
        /// ページングの初期化
        /// 0ページ → 1ページの遷移になる流れ
        /// </summary>
        private void InitializePager()
        {
            // The order must match the order of NumberButtons in the paging values, because
            // ApplyPaging pairs the two by position.
            pagerNumberButtons = new Button[]
            {
                firstButton, p2Button, p1Button, centerButton, n1Button, n2Button, lastButton
            };

            selectedPageStyle = (Style)FindResource("selectedPage");
            pagerButtonStyle = (Style)FindResource("pagerButton");
            // currentPage is 0 until this call moves it to the first page.
            MoveToPage(1);
        }

        /// <summary>
        /// 画像を取得し、表示リストに登録する処理
        /// 
        /// メモ
        /// この処理だと表示件数が多くなるとメモリ不足になりそう。
        /// 
        /// </summary>
        private void LoadDocumentImages()
        {
            //現在表示しているページ（currentPage）から最大件数（50件）分のドキュメント情報をRemainingDocumentsから抜き出す
            int skipStart = ((currentPage - 1) * ThumbnailPager.PageSize);
            // The page size is ThumbnailPager's, 50. Example:
            // page 3 skips 100 and takes documents 101 to 150. This query is lazy and is
            // enumerated again by the extension check below.
            var takeDocs = RemainingDocuments.Skip(skipStart).Take(ThumbnailPager.PageSize);
            List<ImageListItem> images = new List<ImageListItem>();
            // Every document gets an item, even with no usable file, so list positions follow
            // RemainingDocuments; such items keep Image null.
            foreach (var doc in takeDocs)
            {
                ImageListItem imageListItem = new ImageListItem();
                imageListItem.Doc = doc;

                // The file path is read from the document field named by the constructor's
                // imageFieldName.
                imageListItem.FilePath = doc.Get(this.m_imageFieldName);
                if (!string.IsNullOrEmpty(imageListItem.FilePath) && File.Exists(imageListItem.FilePath))
                {
                    // CreateImage returns null when the file cannot be decoded, so those items
                    // also show no picture.
                    imageListItem.Image = CreateImage(imageListItem);
                }

                images.Add(imageListItem);
            }
            // Assigning a new ItemsSource regenerates the list containers, which the slider
            // handler later searches for Viewboxes.
            this.listImages.ItemsSource = images;

            //拡張子エラーの確認を行う
            if (AboutDocumentExtension.CheckFileExtensionForFiles(takeDocs, out var notSupportedFIles))
            {
                //エラー時はログファイルに書き込みを行う
                LogWriter.Write(LogLevel.ERROR, "画像の読み込みに失敗しました。対応していない画像の拡張子を確認しました。" + Environment.NewLine + string.Join(Environment.NewLine, notSupportedFIles), Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                // Only files that exist are reported, each extension once, e.g. two .xyz files
                // yield "xyz" a single time.
                var extensions = notSupportedFIles.Where(i => i.Exists).Select(i => i.Extension).Distinct();
                // The box is queued rather than shown here because this runs inside
                // Dispatcher.DisableProcessing in MoveToPage, where WPF refuses to pump messages
                // for a modal window.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    CustomMessageBox.Show(string.Format(AboutWpfControl.Properties.Resources.Missing_Open_FIle, string.Join(",", extensions)), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }));
            }

            //遅延実行中に描画されるかもしれないのでスライダーを表示しているアイテム（依頼対象）が0件のときは無効化する
            this.sliderChangeDisplaySize.IsEnabled = !(images.Count == 0);

            //実行遅延させて画像のサイズ変更を行う方法だと変更が間に合わず大きいままの画像が登録されてしまうのでサイズ変更をなくしていきなり小さいものを作る方式にした
        }

        /// <summary>
        /// 画像一覧画面に表示させる画像情報の生成
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static BitmapSource CreateImage(ImageListItem item)
        {
            // Declared outside the first try so the second block can convert and then free the
            // same handle.
            IntPtr handle;

            /// 1MB超十数MB規模の画像ファイルはメモリ使用量が大きいので先にサイズを小さくしておいて、表示用のドキュメント情報の作成時にはサイズ小さくできたドキュメントを渡す形にした
            try
            {
                // A System.Drawing.Bitmap keeps its source file open until disposed; the using
                // blocks release it once the scaled copy exists.
                using (var original = new System.Drawing.Bitmap(item.FilePath))
                {
                    // Returns the target size, already capped at 1000 px on the long side.
                    var sizes = ReduceImageSize(original);
                    var newWidth = sizes.Item1;
                    var newHeight = sizes.Item2;

                    /// 取り出した画像は一回しか使わないので、画像書き換えの方式を寄せる作法によって若干効率化
                    using (var scaled = new System.Drawing.Bitmap(newWidth, newHeight))
                    {
                        using (var graphics = System.Drawing.Graphics.FromImage(scaled))
                        {
                            // Drawing into the smaller bitmap keeps only the reduced pixels in
                            // memory for display.
                            graphics.DrawImage(original, 0, 0, newWidth, newHeight);
                            // GetHbitmap makes a separate GDI bitmap owned by this method, so it
                            // stays valid after scaled is disposed and must be freed with
                            // DeleteObject.
                            handle = scaled.GetHbitmap();
                        }
                    }
                }
            }
            catch
            {
                // Any load or scaling failure, such as an unsupported format, makes the item show
                // no image instead of stopping the page load.
                return null;
            }

            try
            {
                // The finally block deletes the handle only after the WPF bitmap has been created
                // from it, whether or not creation succeeds.
                BitmapSource destImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                           handle,
                                           IntPtr.Zero,
                                           System.Windows.Int32Rect.Empty,
                                           BitmapSizeOptions.FromEmptyOptions());
                return destImage;
            }
            finally
            {
                DeleteObject(handle);
            }
        }
        /// <summary>
        /// 画像を縮小する
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        private static Tuple<int, int> ReduceImageSize(System.Drawing.Bitmap bmp)
        {
            // Example: 4000×3000 gives maxLen 4000, and the result is 1000×750; 1200×3600 gives
            // 333×1000.
            int width = bmp.Width;
            int height = bmp.Height;
            int maxLen = Math.Max(width, height);

            // Images under 1000 px on both sides keep their size, e.g. 999×500; exactly 1000 goes
            // through the formula and stays 1000.
            if (maxLen < Convert.ToInt32(1000))
            {
                return new Tuple<int, int>(width, height);
            }

            // Both sides are scaled by the same factor 1000/maxLen, so the aspect ratio is kept up
            // to rounding.
            width = (int)Math.Round((Double)1000 * width / maxLen);
            height = (int)Math.Round((Double)1000 * height / maxLen);

            return new Tuple<int, int>(width, height);

        }

        /// <summary>
        /// 画像の拡大表示
        /// </summary>
        private void sliderChangeDisplaySize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                var value = e.NewValue;

                // スライドバーの位置で画像の表示大きさのサイズが変わる
                int width = (int)(200 + (200 * value));
                // Thumbnails stay square: slider value 0 gives 200×200, and 1.5 gives 500×500.
                int height = (int)(200 + (200 * value));

                foreach (var item in listImages.Items)
                {
                    // The generator maps each data item to its ListBoxItem, whose template holds
                    // the Viewbox.
                    ListBoxItem myListBoxItem = (ListBoxItem)(listImages.ItemContainerGenerator.ContainerFromItem(item));
                    // The first ContentPresenter found depth-first inside the item is the one
                    // whose ContentTemplate holds the named Viewbox.
                    ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);

                    // Get the Viewbox directly.
                    Viewbox myViewbox = (Viewbox)myContentPresenter.ContentTemplate.FindName("viewboxListItem", myContentPresenter);

                    // Only the Viewbox changes size; the bitmap itself is not reloaded, so large
                    // settings scale up the 1000 px copy.
                    myViewbox.Width = width;
                    myViewbox.Height = height;
                }

                // スライドバーで画像表示を拡大するとList表示の始めの部分になるので、選択しているページにスクロールするための処理
                this.listImages.ScrollIntoView(
                    this.listImages.SelectedItem != null
                    ? this.listImages.SelectedItem
                    : this.listImages.Items[0]);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("画像の拡大表示に失敗しました。", ex,
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                CustomMessageBox.Show(AboutWpfControl.Properties.Resources.PictureEditDialog_Message_PictureExtend_Failed + "\r\n" + ex.Message,
                    CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// ビジュアルツリーから指定した型の子要素を取得する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Searches depth-first: each child's subtree is searched fully before its next
            // sibling, and null is returned when nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        #endregion

        #region Dispose処理

        /// <summary>
        /// Releases the thumbnails when the window closes, so their bitmaps are not held by the
        /// list.
        /// </summary>
        private void WindowClosing(object sender, EventArgs e)
        {
            ClearImages();
        }

        /// <summary>
        /// プレビュー中の画像をすべてクリア
        /// </summary>
        private void ClearImages()
        {
            if (this.listImages.ItemsSource != null)
            {
                // Drops the bitmap reference held by each item of the current page.
                foreach (var item in this.listImages.ItemsSource.OfType<ImageListItem>())
                {
                    item.Image = null;
                }
            }

            // Bindings are cleared before Source is nulled so the Image elements cannot pick the
            // bitmaps up again from their items.
            foreach (var img in UIChildFinder.FindDescendants(this.listImages, new TypeMatchUIElementRule(typeof(Image))).OfType<System.Windows.Controls.Image>())
            {
                System.Windows.Data.BindingOperations.ClearAllBindings(img);
                img.Source = null;
            }

            // リストボックスのList<ImageListItem>にジェネリックでキャストできるかチェック
            if (this.listImages.ItemsSource as System.Collections.Generic.List<ImageListItem> is var dispose_list && dispose_list != null)
            {
                // Empties the list that LoadDocumentImages built, so it no longer holds the page's
                // items.
                dispose_list.Clear();
            }

            // null参照クリア
            this.listImages.ItemsSource = null;

            /// 画像情報を開放しても最悪落ちるのでガベージ回収を強制で実施する。
            GC.Collect();
        }

        #endregion

        #region ページング処理

        /// <summary>
        /// 表示ページの番号が押された時
        /// </summary>
        private void PagingButton_Click(object sender, RoutedEventArgs e)
        {
            // Content is the text ApplyPaging copied from the paging values, parsed here as the
            // target page number.
            ContentControl button = (ContentControl)sender;
            //遷移先のページ番号の数値化
            MoveToPage(int.Parse(button.Content.ToString()));
        }

        /// <summary>
        /// 指定したページに遷移する
        /// </summary>
        /// <param name="pageNum"></param>
        private void MoveToPage(int pageNum)
        {
            // Must be set first, because LoadDocumentImages reads currentPage to choose which
            // documents to skip.
            currentPage = pageNum;

            int totalItemCount = this.RemainingDocuments.Count;
            // The paging values depend on both the page number and the current remaining count, so
            // they are recomputed after each deletion.
            PagingValues paging = ThumbnailPager.MoveToPage(currentPage, totalItemCount);

            //描画処理
            using (Dispatcher.DisableProcessing())
            {
                // Apply, clear and load run with dispatcher processing disabled, so no rendering
                // or input happens between removing the old page and showing the new one.
                ApplyPaging(paging);
                ClearImages();
                LoadDocumentImages();
            }
        }

        /// <summary>
        /// Viewに対して表示設定を通知する。
        /// </summary>
        /// <param name="paging">表示設定</param>
        private void ApplyPaging(PagingValues paging)
        {
            // Ellipses are collapsed, not hidden, so they take no space when not needed.
            afterEllipsis.Visibility = BooleanToVisibility(paging.IsAfterEllipsisVisible);
            beforeEllipsis.Visibility = BooleanToVisibility(paging.IsBeforeEllipsisVisible);

            // The arrow buttons follow the pager's flags; their click handlers also check the page
            // range themselves.
            moveToNextButton.IsEnabled = paging.IsEnableNextButton;
            moveToPreviousButton.IsEnabled = paging.IsEnablePreviousButton;
            //ページボタンの見た目や挙動を制御する
            var e1 = paging.NumberButtons.GetEnumerator();
            // Pairs paging entries with the seven buttons by position; the loop stops at the
            // shorter sequence, leaving any extra buttons unchanged.
            var e2 = pagerNumberButtons.OfType<Button>().GetEnumerator();
            while (e1.MoveNext() && e2.MoveNext())
            {
                var button = e2.Current;
                var numberButton = e1.Current;

                if (numberButton.IsSelected)
                {
                    // The current page's button is disabled, so clicking it cannot reload the same
                    // page.
                    button.Style = selectedPageStyle;
                    button.IsEnabled = false;
                }
                else
                {
                    button.Style = pagerButtonStyle;
                    button.IsEnabled = true;
                }
                button.Content = numberButton.Text;

                // Unused slots are collapsed, e.g. when there are fewer pages than buttons.
                button.Visibility = BooleanToVisibility(numberButton.IsVisible);
            }

            // RangeText is shown as computed by the pager.
            pagingSummaryText.Text = paging.RangeText;
        }

        private Visibility BooleanToVisibility(bool isVisible)
        {
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 戻る矢印
        /// </summary>
        private void moveToPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 this does nothing, since page 0 does not exist.
            int pageNum = currentPage - 1;
            if (pageNum > 0)
            {
                MoveToPage(pageNum);
            }
        }

        /// <summary>
        /// 進む矢印
        /// </summary>
        private void moveToNextButton_Click(object sender, RoutedEventArgs e)
        {

            // The total is recomputed from the current remaining count, so after deletions the
            // Next arrow stops at the new last page.
            int totalPageCount = this.ThumbnailPager.GetTotalPageCount(this.RemainingDocuments.Count);
            int pageNum = currentPage + 1;
            if (pageNum <= totalPageCount)
            {
                MoveToPage(pageNum);
            }
        }
        #endregion
    }
}
