using System;

namespace HotProfile.MeishiCenter.Request.Core
{
    /// <summary>
    /// Apply to an enum to make a string that can easily parse to or from an enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class StringValue : Attribute
    {
        public string Value { get; private set; }
        /// <summary>
        /// Holds the string form of an enum field; only one may be applied per field.
        /// </summary>
        public StringValue(string value)
        {
            Value = value;
        }
    }
}
