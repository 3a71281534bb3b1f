/*
 * Declares the shared enumerations: sort direction, group field kinds, date granularity, AND/OR
 * joining of conditions, and the narrow-down rule kinds that IndexQuerier evaluates.
 */
using System;

namespace AboutAggregator
{
    public enum AggregationSortType
    {
        Ascending,
        Descending
    };

    public enum GroupFieldType
    {
        String,
        DateTime,
        Numeric
    };

    public enum DateDescriptionType
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Normal
    };

    public enum ConditionJoinType
    {
        AND,
        OR
    };

    public enum IndexQuerierNarrowDownType
    {
        Regex,
        TimeSpanWithGlueFormat,
        NumberRange
    };

}
