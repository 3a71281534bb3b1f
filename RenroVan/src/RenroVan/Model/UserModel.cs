using System.Collections.ObjectModel;

namespace RenroVan.Model
{
    /// <summary>
    /// ユーザー
    /// </summary>
    public sealed class UserModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// ユーザーコード
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 有効
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 部署Id
        /// </summary>
        public ReadOnlyCollection<int> DepartmentIds { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="code">コード</param>
        /// <param name="enabled">有効</param>
        /// <param name="name">名前</param>
        /// <param name="departmentIds">部署</param>
        public UserModel(int id, string code, bool enabled, string name, int[] departmentIds)
        {
            // Unlike CardOwnerModel, the array is wrapped, not copied, so changes to the caller's
            // array stay visible through DepartmentIds; a null array throws.
            Id = id;
            Code = code;
            Enabled = enabled;
            Name = name;
            DepartmentIds = new ReadOnlyCollection<int>(departmentIds);
        }
    }
}
