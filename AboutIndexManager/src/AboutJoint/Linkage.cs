namespace AboutJoint
{
    /// <summary>
    /// ログ側の外部キー ForeignKeyFieldName の値で補助テーブル AuxTable の主キー Key を引く結合。
    /// 結合先のフィールドは "LinkageName.フィールド名" で読む。
    /// </summary>
    public class Linkage
    {
        public Table AuxTable;
        public string LinkageName;
        public string ForeignKeyFieldName;
        public PrimaryKey Key;
    }
}
