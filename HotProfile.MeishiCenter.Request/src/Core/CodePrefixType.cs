/*
 * Two code prefixes, each tagged with a one-letter StringValue string.
 */
namespace HotProfile.MeishiCenter.Request.Core
{
    public enum CodePrefixType
    {
        [StringValue("h")]
        HotProfile = 0,

        [StringValue("s")]
        ScanServer = 1
    }
}
