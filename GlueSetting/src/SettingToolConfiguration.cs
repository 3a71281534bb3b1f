namespace GlueSetting
{
    /// <summary>
    /// about-settingtool.txt beside the tool (optional): window sizes (used when over 100), title,
    /// tab header style and whether library creation is hidden.
    /// </summary>
    public class SettingToolConfiguration
    {
        public int InitialTreeWidth;
        public int InitialWidth;
        public int InitialHeight;
        public string WindowTitle;
        public bool BlockItemHeaderOption;
        public bool HideLibraryCreation;
    }
}
