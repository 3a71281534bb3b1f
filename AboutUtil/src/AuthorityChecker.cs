/*
 * Reports whether the current process's Windows identity belongs to the built-in Administrators
 * role. Under UAC, a non-elevated process run by an administrator account gets false.
 */
using System.Security.Principal;

namespace AboutUtil
{
	// 管理者権限かどうかのチェック
	public class AuthorityChecker
	{
		// 管理者権限でこのプログラムが起動されているか
        public bool IsAdministrator()
        {
            using( var identity = WindowsIdentity.GetCurrent() )
            {
                var principal = new WindowsPrincipal( identity );
                if( principal.IsInRole( WindowsBuiltInRole.Administrator ) == true )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
	}

}
