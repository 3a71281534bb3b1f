/*
 * Names two theme colors; Gray is 0, so an unset value means Gray.
 */
namespace AboutWpfControl
{
    public enum MeishiRequestThemeColors
    {
        Gray,
        Red,
    }
}
