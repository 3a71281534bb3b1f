/*
 * Holds the values deserialized from the joint settings file: the log index, the joint indexes, a
 * base query kind and a timing-output flag.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
	public class JointIndexManagerSettings
	{
		public enum BaseQuery:int
		{
			Lucene
		}

		public LogIndexSetting LogIndex;	//ログテーブル用のIndexManager
		public List<JointIndexSetting> JointIndexes;	//ログテーブルの外部キーと組み合わせて置き換えるフィールド（CRM物件マスタなど）のIndexManager
		public BaseQuery BaseQueryType;
		public bool IsOutputStopWatch;
	}
}
