using HotProfile.MeishiCenter.Request.Core;
using System;
using System.Reflection;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class EnumExtension
    {
        /// <summary>
        /// The StringValue attribute's text of the member, or null when it has none.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<StringValue>()?.Value;
        }
    }
}
