/*
 * Status codes the upload endpoint reports; only Success (200) is treated as no error.
 */
namespace HotProfile.MeishiCenter.Request.Core.HotProfile
{
    public enum MCenterApiStatusCode
    {
        Success = 200,
        NotFoundRequestFileMd5Hash = 403,
        InvalidRequestFileMd5Hash = 501,
        NotFoundRequestFile = 401,
        SizeOverRequestFile = 413,
        InternalServerError = 500,
    }
}
