using System.Collections.Generic;

namespace AboutIndexManager
{
	/// <summary>
	/// A master table joined to the log index. TableName is the key of the joint-manager
	/// dictionary, so it must be unique across JointIndexes.
	/// </summary>
	public class JointIndexSetting:LogIndexSetting
	{
		public class JointField
		{
			public string Name;
		}
		public bool TableOnFile;			//マスタの参照がファイル上か否か。
		public List<JointField> JointFields;	//ログ側置き換え指定されているもの。Nameはログ側のフィールド名

		//SELECT M2.No as Y.Id,M1.Name FROM DC_Detail as Y,(SELECT * FROM　AAA　WHERE AAA.field1='hoge') as M1,M2 WHERE Y.field1=M1.No AND Y.No=M2.Id										（Yはログ側ではログ側のテーブル名の現れているプロパティ）
		//PrimaryKeyFieldName = "M1.No"								（マスタ側のJOIN句のon右側）
		//ForeignKeyFieldName = "Y.Detail_No"							（ログ側のWHERE句のON左側）かぶらないのであればそのテーブル名は省略可能
		public string PrimaryKeyFieldName;
		/// <summary>
		/// These key names are only carried to JointSearcher through the settings object and are
		/// not read in the code shown.
		/// </summary>
		public string ForeignKeyFieldName;
	}
}
