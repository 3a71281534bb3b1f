/*
 * Lists the client kinds that WorkingFolder and MCenterApi branch on.
 */
namespace HotProfile.MeishiCenter.Request
{
    public enum ApplicationType
    {
        MeishiTransferTool,
        SmartPhoneApp,
        MFP,
        OnlineMeishiExchange,
    }
}
