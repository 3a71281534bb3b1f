/*
 * Logs in to the remote service with stored credentials and publishes the server, company code,
 * user code, and the session's user ID and token as environment variables of the current process,
 * which processes it starts later inherit.
 */
using System;
using AboutHotProfile.Util;

namespace AboutHotProfile
{
    /// <summary>
    /// HOT Profile にログインし、その結果をこのプロセスの環境変数 HOTPROFILE_SERVER, HOTPROFILE_COMPANY_CODE,
    /// HOTPROFILE_USER_CODE, HOTPROFILE_USER_ID, HOTPROFILE_USER_TOKEN に置く
    /// </summary>
    public class HotProfileLogin
    {
        private readonly string m_server;
        private readonly string m_companyCode;
        private readonly string m_user;
        private readonly string m_password;

        public HotProfileLogin(string server, string companyCode, string user, string password)
        {
            m_server = server;
            m_companyCode = companyCode;
            m_user = user;
            m_password = password;
        }

        /// <summary>
        /// ログインして環境変数を設定する。ログインできなければ例外
        /// </summary>
        public void LoginAndSetVariables()
        {
            using (HotProfileSession session = new HotProfileSession())
            {
                // Login runs first, so if it throws no variable is set and values from an earlier
                // call stay as they were.
                session.Login(m_server, m_companyCode, m_user, m_password);
                Environment.SetEnvironmentVariable("HOTPROFILE_SERVER", m_server);
                Environment.SetEnvironmentVariable("HOTPROFILE_COMPANY_CODE", m_companyCode);
                Environment.SetEnvironmentVariable("HOTPROFILE_USER_CODE", m_user);
                Environment.SetEnvironmentVariable("HOTPROFILE_USER_ID", session.UserId);
                // The variables outlive the session, which is disposed when the using block ends.
                Environment.SetEnvironmentVariable("HOTPROFILE_USER_TOKEN", session.UserToken);
            }
        }
    }
}
