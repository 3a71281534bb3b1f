/*
 * Rule update modes; ExceptBringField is an alias for WithoutBringField, value 0.
 */
namespace AboutWpfControl
{
    public enum HLCUpdateExtractionRuleType
    {
        WithoutBringField = 0,
        OnlyBringField = 1,
        Both = 2,
        ExceptBringField = WithoutBringField,
    }
}
