/*
 * Language priority choices with explicit values 0 to 3, Auto being 3.
 */
namespace HotProfile.MeishiCenter.Request.Data
{
    public enum PriorityLanguageType
    {
        Japanese = 0,
        English = 1,
        Chinese = 2,
        Auto = 3,
    }
}
