/*
 * Declares three contracts: logging in with connection settings to get tokens, sending a user's
 * temporary tags through SendAndModifyIds, and deserializing text to a requested type.
 */
using RenroVan.ViewModel;

namespace RenroVan.Model
{
    public interface ILoginTokenGetter
    {
        LoggedInTokens DoLogin(BcOutsideConfig connectionSettings);
    }

    public interface ITemporaryTagSender
    {
        void SendAndModifyIds(long userId, TemporaryTags temporaryTags, BusinessCardAdditionalDataListCustom businessCardAdditionalDataList);
    }

    public interface ISerializer
    {
        T DeserializeObject<T>(string text);
    }
}
