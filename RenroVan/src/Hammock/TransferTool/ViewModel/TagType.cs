/*
 * Three tag categories, with SharedTag taking the default value zero.
 */
namespace Hammock.TransferTool.ViewModel
{
    public enum TagType
    {
        //共有タグ
        SharedTag,

        //他のユーザー
        OtherUsers,

        //個人のタグツリー
        MyTag
    }
}
