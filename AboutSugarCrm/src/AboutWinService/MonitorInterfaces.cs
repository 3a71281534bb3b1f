using System;
using System.Collections.Generic;
using AboutPlugin;

namespace AboutWinService
{
    /// <summary>
    /// The Windows service that loads and runs alert commands (not in the code): it hands itself to Load.
    /// </summary>
    public interface IAboutWinServiceMain
    {
    }

    /// <summary>
    /// A monitored item: its name and its filters, each with the alerts it raised.
    /// </summary>
    public interface IAboutMonitorItem
    {
        string Name { get; }
        List<IAboutMonitorLeafNode> Filters { get; }
    }

    public interface IAboutMonitorNode
    {
    }

    public interface IAboutMonitorLeafNode : IAboutMonitorNode
    {
        /// <summary>The name of the value the alert keys stand for (for example the user field).</summary>
        string TargetName { get; }
        List<IAboutMonitorAlertLog> Alerts { get; }
    }

    public interface IAboutMonitorBranchNode : IAboutMonitorNode
    {
        List<IAboutMonitorAlertLog> Alerts { get; }
    }

    /// <summary>
    /// One raised alert: its keys (for example user names), the documents of a key, and the period it covers.
    /// </summary>
    public interface IAboutMonitorAlertLog
    {
        string Name { get; }
        DateTime From { get; }
        DateTime To { get; }
        List<string> Keys { get; }
        List<IAboutDocument> GetDocuments(string key);
    }

    /// <summary>
    /// A named value handed to an alert command (From, To, CC, Bcc, AttachAlertList, Key ...).
    /// </summary>
    public class MonitorAlertParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
