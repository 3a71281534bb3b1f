/*
 * Declares the contracts for status reporting: a source exposes a settable monitor, and a monitor
 * is opened with configuration and settings, receives single or batch document updates, then is
 * closed.
 */
using System;
using System.Collections.Generic;
using AboutPlugin;


namespace AboutIndexManager
{
    public interface IAboutStatusSource
    {
        IAboutStatusMonitor StatusMonitor { get; set; }
    }

    public interface IAboutStatusMonitor
    {
        void OpenMonitor(IAboutConfigManager cm, StatusMonitorSettings settings);

        void CloseMonitor();

        void UpdateStatus(IAboutDocument doc, string process, string result, int status, Exception ex);

        void UpdateStatus(List<IAboutDocument> docs);

        void UpdateStartStatus(List<IAboutDocument> docs);

        bool SilentMode { get; set; }
    }
}
