/*
 * Describes one table's index: its name, its index manager settings, a default field that
 * JointIndexManager.Load fills when empty, and its searched fields.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
	public class LogIndexSetting
	{
		public class SearchedField
		{
			public string Name;
		}
		public string TableName;
		public IndexManagerSettings IndexSettings;	//各テーブル用のインデックスマネージャ設定
		public string DefaultField;		//AboutQuery側で指定された既定のフィールド名。JointIndex側のIndexManagerでこのプロパティが設定されていたら、そちらが優先される
		public List<SearchedField> SearchedFields;
	}
}
