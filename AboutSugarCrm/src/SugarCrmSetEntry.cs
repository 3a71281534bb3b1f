using System.Collections.Generic;
namespace AboutSugarCrm
{
	/// <summary>
	/// SugarCrmのCRUD処理のset_ メソッドで使用するデータ構造。
	/// </summary>
	public class SugarCrmSetEntry
	{
		/// <summary>
		/// SugarCRMのレコードID
		/// </summary>
		public string ID { get; set; }
		/// <summary>
		/// レコードの項目名、項目値のセット
		/// </summary>
		public Dictionary<string, object> Fields { get; set; }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SugarCrmSetEntry()
		{
			// Fields starts empty so callers can add to it without a null check.
			Fields = new Dictionary<string, object>();
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SugarCrmSetEntry(string id) : this()
		{
			ID = id;
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SugarCrmSetEntry(string id, Dictionary<string, object> fields)
		{
			ID = id;
			Fields = fields;
		}
	}
}
