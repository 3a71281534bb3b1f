/*
 * Where a tag sits in search results; None is the zero default.
 */
namespace RenroVan.ViewModel
{
    public enum TreePosition
    {
        //無し、どの項目も含まれてない
        None,

        //一番左下の項目として含まれている
        LeftBottomCorner,

        //タグツリー検索結果で一つだけ存在している
        Individual
    }
}
