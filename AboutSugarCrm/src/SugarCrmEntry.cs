/*
 * Wraps one record from a SugarCRM response: the record dictionary holds id, module_name and a
 * name_value_list of fields, and each field is itself a dictionary whose "value" entry holds the
 * actual value. Get(string) finds the field in Fields and unwraps it through Get(object).
 * RelationshipFields instead reads relationship_list from the shared response and takes the
 * element at m_index. An entry therefore needs both the list response and its position in
 * entry_list to see its related records.
 */
using System.Collections.Generic;
using System.Linq;

namespace AboutSugarCrm
{
	/// <summary>
	/// SugarCRMのCRUD処理の一件情報を表すクラス。
	/// </summary>
	public class SugarCrmEntry : SugarCrmBaseResponse
	{
		/// <summary>
		/// 応答内での位置
		/// </summary>
		private int m_index;
		/// <summary>
		/// Record dictionary. Id and Module index it directly, so a null dictionary or a missing
		/// key throws instead of returning null.
		/// </summary>
		private Dictionary<string, object> m_entry;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public SugarCrmEntry(SugarCrmBaseResponse response) : base(response)
		{
		}
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public SugarCrmEntry(Dictionary<string, object> entry)
		{
			m_entry = entry;
		}
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public SugarCrmEntry(SugarCrmBaseResponse response, Dictionary<string, object> entry) : this(response, entry, 0)
		{
		}
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public SugarCrmEntry(SugarCrmBaseResponse response, Dictionary<string, object> entry, int index) : base(response)
		{
			m_entry = entry;
			// Position of this record in the response's entry_list; the three-argument constructor
			// passes 0.
			m_index = index;
		}
		/// <summary>
		/// レコードのID情報
		/// </summary>
		public string Id { get { return m_entry["id"].ToString(); } }
		/// <summary>
		/// モジュール名
		/// </summary>
		public string Module { get { return m_entry["module_name"].ToString(); } }
		/// <summary>
		/// フィールド
		/// </summary>
		public Dictionary<string, object> Fields
		{
			get
			{
				// Also gives null when name_value_list exists but is not a dictionary, because of
				// the as cast below.
				if (m_entry == null || !m_entry.ContainsKey("name_value_list"))
				{
					return null;
				}
				return m_entry["name_value_list"]  as Dictionary<string, object>;
			}
		}
		/// <summary>
		/// 関連情報
		/// </summary>
		public Dictionary<string, object> RelationshipFields
		{
			get
			{
				if (m_response == null || !m_response.ContainsKey("relationship_list"))
				{
					return null;
				}
				object target = m_response["relationship_list"];
				if (target == null)
				{
					return null;
				}
				object[] array = target as object[];
				// 登録順番号から関連情報に取得キーの配列を抽出する。
				if (array.Count() <= m_index)
				{
					// Example: with three relationship sets and m_index 3, no set exists for this
					// record, so null is returned.
					return null;
				}
				// Each set is expected to be an array of dictionaries, each carrying a "name" and
				// its "records".
				object[] targetArray = array[m_index] as object[];
				// 関連情報の配列から項目名を抽出する。
				if (targetArray.Count() < 1)
				{
					return null;
				}
				var result = new Dictionary<string, object>();
				foreach (var obj in targetArray)
				{
					// Elements that are not dictionaries are skipped silently.
					Dictionary<string, object> dic = obj as Dictionary<string, object>;
					if (dic != null)
					{
						// Keyed by relationship name; a repeated name makes Add throw
						// ArgumentException.
						result.Add(System.Convert.ToString(dic["name"]), dic["records"]);
					}
				}
				return result;
			}
		}
		/// <summary>
		/// 値オブジェクト内の値を取得する。
		/// </summary>
		public object Get(string key)
		{
			object valueObj = null;
			if (Fields != null && Fields.TryGetValue(key, out valueObj))
			{
				// Unwraps the field dictionary to its inner "value".
				return Get(valueObj);
			}
			return null;
		}
		/// <summary>
		/// 値オブジェクト内の値を取得する。
		/// </summary>
		public object Get(object value)
		{
			// Returns null when the value is not a dictionary or has no "value" key, and also when
			// the stored value is itself null.
			if (value is Dictionary<string, object> dic)
			{
				object valueObj = null;
				if (dic.TryGetValue("value", out valueObj))
				{
					return valueObj;
				}
			}
			return null;
		}
		/// <summary>
		/// KeyValuePairのKeyを取得する。
		/// </summary>
		public static string GetKey(KeyValuePair<string, object> kv)
		{
			return kv.Key;
		}
		/// <summary>
		/// KeyValuePairのValueを取得する。
		/// </summary>
		public static string GetValue(KeyValuePair<string, object> kv)
		{
			// Same unwrapping as Get(object), applied to a pair taken while enumerating Fields,
			// but the result is returned as text.
			var dic = kv.Value as Dictionary<string, object>;
			if (dic == null)
			{
				return null;
			}
			object obj = null;
			if (dic.TryGetValue("value", out obj))
			{
				return obj.ToString();
			}
			return null;
		}
	}
}
