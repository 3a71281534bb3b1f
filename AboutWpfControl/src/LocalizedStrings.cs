/*
 * Exposes one shared instance whose Resources property gives XAML bindings access to the localized
 * resource strings. ChangeCulture switches the culture used for later lookups and then raises
 * PropertyChanged for "Resources", so bindings through Current.Resources re-read their text in the
 * new language.
 */
using System.ComponentModel;
using System.Globalization;
using AboutWpfControl.Properties;

namespace AboutWpfControl
{
    /// <summary>
    /// ローカライズ したWPF UIで使用する静的リソースクラス。
    /// </summary>
    public class LocalizedStrings : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once at type initialization; the constructor is private, so Current is the only
        /// way to reach it.
        /// </summary>
        private static readonly LocalizedStrings _LocalizedStrings = new LocalizedStrings();
        private static readonly Resources _Resources = new Resources();

        /// <summary>
        /// 単一インスタンスを取得。
        /// </summary>
        public static LocalizedStrings Current
        {
            get { return _LocalizedStrings; }
        }
        #region プロパティ変わったよ処理
        //INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// コンストラクタ。特にやること無し。
        /// </summary>
        private LocalizedStrings() { }

        /// <summary>
        /// リソースプロパティ。
        /// </summary>
        public Resources Resources
        {
            get { return _Resources; }
        }
        #endregion

        /// <summary>
        /// 文化的背景の変更。
        /// </summary>
        /// <param name="culture">文化的背景。</param>
        public void ChangeCulture(string culture)
        {
            // CultureInfo.GetCultureInfo throws for an unknown culture name, and then no change
            // notification is raised.
            Resources.Culture = CultureInfo.GetCultureInfo(culture);
            // The name must match the Resources property exactly, or bound UI keeps showing the
            // old strings.
            NotifyPropertyChanged("Resources");
        }

        #region プライベート メソッド
        //変わったら教えてメソッド
        protected void NotifyPropertyChanged(string name)
        {
            // With no subscribers the event is null, and invoking it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
