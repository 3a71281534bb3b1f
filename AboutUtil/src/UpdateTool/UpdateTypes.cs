namespace AboutUtil.UpdateTool
{
    public enum BootType
    {
        None,
        Manual,
        Scheduled,
        /// <summary>The target started after an update: the updater shows the result it saved.</summary>
        AfterUpdate
    }

    /// <summary>State of the program to be updated, as the bridge reports it.</summary>
    public enum UpdateTargetState
    {
        None,
        Ready,
        Busy,
        Login
    }

    public class UserInfo
    {
        public string SID { get; set; }
    }

    public class UserInfoLoader
    {
        public virtual UserInfo GetUserInfo()
        {
            string sid;
            try
            {
                sid = System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;
            }
            catch (System.Exception)
            {
                // Mono has no Windows SID: the user name stands for it.
                sid = System.Environment.UserName;
            }
            return new UserInfo { SID = sid };
        }
    }
}
