/*
 * Names the field whose values Table indexes rows by, and which Table.Find uses for its lookups.
 */
namespace AboutJoint
{
    /// <summary>
    /// 結合テーブルの主キー（マスタ側のフィールド名）
    /// </summary>
    public class PrimaryKey
    {
        public string FieldName;

        public PrimaryKey(string fieldName)
        {
            this.FieldName = fieldName;
        }
    }
}
