namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// One row of ScannedProfile.csv (columns set by ScannedProfileMapper).
    /// </summary>
    public class ScannedProfile
    {
        public string OwnerUserId { get; set; }
        public string FrontImageName { get; set; }
        public string BackImageName { get; set; }
        public bool DevideOption { get; set; }
    }
}
