/*
 * Maps each ApplicationType value to the lowercase device identifier sent to the scan server as
 * the request device; a value with no case in the switch throws NotSupportedException instead of
 * producing a name.
 */
using System;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    public static class ApplicationTypeExtension
    {
        public static string GetName(this ApplicationType source)
        {
            switch (source)
            {
                case ApplicationType.MeishiTransferTool:
                    return "meishi_data_transfer_tool";
                case ApplicationType.SmartPhoneApp:
                    return "smart_app";
                case ApplicationType.MFP:
                    return "mfp";
                case ApplicationType.OnlineMeishiExchange:
                    return "online_meishi_exchange";
                default:
                    throw new NotSupportedException($"{source} is not supported.");
            }
        }
    }
}
