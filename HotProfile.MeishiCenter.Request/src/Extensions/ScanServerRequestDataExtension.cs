/*
 * Makes an independent copy of scan server request data by round-tripping it through JSON with the
 * shared serializer settings.
 */
using HotProfile.MeishiCenter.Request.Data;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class ScanServerRequestDataExtension
    {
        public static ScanServerRequestData Copy(this ScanServerRequestData source)
        {
            return DeserializeExtension.FromJson<ScanServerRequestData>(source.ToJson());
        }
    }
}
