namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// One card: its front image and, when scanned, its back image.
    /// </summary>
    public class MeishiImageData
    {
        public FileData Front { get; set; }
        public FileData Back { get; set; }
        public bool DevideOption { get; set; }
    }
}
