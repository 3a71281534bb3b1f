using System;
using System.IO;

using AboutPlugin;
using AboutIndexManager;
using AboutUtil;

namespace AboutBlaynMail
{
	public class BlaynMailIndexManager : SimpleIndexManager
	{
		/// <summary>
		/// ブレインメールのセッション
		/// </summary>
		public BlaynMailSession BlaynMailSession {
			get;
			protected set;
		}
		/// <summary>
		/// アプリケーション設定
		/// </summary>
		public BlaynMailIndexManagerSettings Settings {
			get;
			protected set;
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~BlaynMailIndexManager() {
			// The session is disposed in the finalizer, so its release depends on garbage
			// collection.
			if (this.BlaynMailSession != null) {
				this.BlaynMailSession.Dispose();
			}
		}

		public override void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field) {
			base.Load(path, manager, settings,field);

			// （機能）BlaynMailの設定を読み込む
			Settings = (BlaynMailIndexManagerSettings)ConfigManager.Deserialize(typeof(BlaynMailIndexManagerSettings), "blaynmailindexmanager-settings.txt");

			// A session is made on load; each searcher or writer logs it in again before use.
			this.BlaynMailSession = new BlaynMailSession(Settings.AppKey);
		}

		/// <summary>
		/// IndexSearcherを作成して返す
		/// </summary>
		/// <returns>BlaynMailSearcher クラスのインスタンス</returns>
		public override IAboutSearcher CreateSearcher() {
			// Logs in on every call, so each searcher uses a fresh token.
			this.BlaynMailSession.Login(m_inexManagerSettings.Path, this.Settings.User, this.Settings.Password);
			return new BlaynMailSearcher(this);
		}

		/// <summary>
		/// IndexSearcherを作成して返す
		/// </summary>
		/// <returns>BlaynMailSearcher クラスのインスタンス</returns>
		public override IAboutSearcher CreateSearcher(int rows) {
			// Rows sets the page size every later export from this manager uses.
			this.Rows = rows;
			this.BlaynMailSession.Login(m_inexManagerSettings.Path, this.Settings.User, this.Settings.Password);
			return new BlaynMailSearcher(this);
		}

		/// <summary>
		/// IndexWriterを作成して返す
		/// </summary>
		/// <param name="create">新規作成するか否か</param>
		/// <returns>BlaynMailWriter クラスのインスタンス</returns>
		public override IAboutWriter CreateWriter(Boolean create) {
			this.BlaynMailSession.Login(m_inexManagerSettings.Path, this.Settings.User, this.Settings.Password);
			return new BlaynMailWriter(this, create);
		}

		/// <summary>
		/// ドキュメントを作成して返す
		/// </summary>
		/// <returns>BlaynMailDocument クラスのインスタンス</returns>
		public override IAboutDocument CreateDocument() {
			return new BlaynMailDocument(this);
		}

		/// <summary>
		/// テキストフィールドを作成して返す
		/// </summary>
		/// <param name="n">フィールド名</param>
		/// <param name="v">値</param>
		/// <param name="s">格納（Yes/No）</param>
		/// <param name="i">インデックス化（Tokenized/UnTokenized/No）</param>
		/// <returns></returns>
		public override IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i) {
			return new FileSystemField(n, v, s, i);
		}

		/// <summary>
		/// テキストフィールドを作成して返す
		/// </summary>
		/// <param name="n">フィールド名</param>
		/// <param name="v">値</param>
		/// <param name="s">格納（Yes/No）</param>
		/// <param name="i">インデックス化（Tokenized/UnTokenized/No）</param>
		/// <param name="o">省略（Yes/No）</param>
		/// <returns></returns>
		public override IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i, Boolean o) {
			return new FileSystemField(n, v, s, i, o);
		}
		/// <summary>
		/// テキストフィールドを作成して返す
		/// </summary>
		/// <param name="n">フィールド名</param>
		/// <param name="v">値(バイト配列）</param>
		/// <param name="s">格納（Yes/No）</param>
		/// <returns></returns>
		public override IAboutField CreateField(string n, byte[] v, DocumentField.FieldStore s) {
			// Binary fields get the current time and the array length; v must not be null.
			return new FileSystemFieldBinary(n, v, null, DateTime.Now, v.Length, s);
		}
		/// <summary>
		/// フィールドを作成して返す
		/// </summary>
		/// <param name="n">フィールド名</param>
		/// <param name="v">値(バイト配列）</param>
		/// <param name="filename">ファイル名</param>
		/// <param name="t"></param>
		/// <param name="size"></param>
		/// <param name="s"></param>
		/// <returns></returns>
		public override IAboutField CreateFileField(string n, byte[] v, string filename, DateTime t, int size, DocumentField.FieldStore s) {
			return new FileSystemFieldBinary(n, v, filename, t, size, s);
		}
		/// <summary>
		/// ファイルフィールドを作成して返す
		/// </summary>
		/// <param name="n">フィールド名</param>
		/// <param name="path">ファイルパス</param>
		/// <param name="filename">ファイル名</param>
		/// <param name="s">格納（Yes/No）</param>
		/// <returns></returns>
		public override IAboutField CreateFileField(string n, string path, string filename, DocumentField.FieldStore s) {
			return new FileSystemFieldBinary(n, path, filename, s);
		}

	}
}
