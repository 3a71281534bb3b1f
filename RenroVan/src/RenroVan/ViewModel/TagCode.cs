/*
 * Numbering starts explicitly at one, so no member has the default value zero.
 */
namespace RenroVan.ViewModel
{
    public enum TagCode
    {
        //共有タグ(１)
        ShareTag = 1,

        //自分のタグのうち、共有情報を公開可能なタグ(2)
        PublicMyTag,

        //自分のタグのうち、共有情報を公開できないタグ(3)
        PrivateMyTag,
    }
}
