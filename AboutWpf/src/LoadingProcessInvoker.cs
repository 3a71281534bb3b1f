namespace AboutWpf
{
    /// <summary>
    /// Ends the loading screen of a program before it shuts down on request (017
    /// HotProfileLoginDialogMui). No part of this code base starts a loading screen, so there is
    /// nothing to end and Stop returns at once.
    /// </summary>
    public class LoadingProcessInvoker
    {
        public void Stop()
        {
        }
    }
}
