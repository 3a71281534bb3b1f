namespace AboutWpf
{
    /// <summary>
    /// What the dialogs report back.
    /// </summary>
    public static class AboutWindow
    {
        public enum Result
        {
            None,
            OK,
            Cancel,
        }
    }
}
