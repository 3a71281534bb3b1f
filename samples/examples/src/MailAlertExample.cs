using System;
using System.Collections.Generic;
using System.Linq;
using AboutPlugin;
using AboutWinService;

namespace AboutExamples
{
	/// <summary>
	/// The Windows service's part for one alert, which the code does not hold: the alert command named by the folder's
	/// module.txt, loaded with the folder, is handed one monitor item whose alert log holds the keys.
	/// </summary>
	static class MailAlertExample
	{
		public static void Run(string folder, List<string> keys)
		{
			var configManager = new SimpleConfigManager(folder);
			var info = (PluginInfo)configManager.Deserialize(typeof(PluginInfo), "module.txt");
			var command = (MailAlertCommand)configManager.CreateModuleInstance(info.Module);
			command.Load(null, folder);

			var alert = new AlertLog { Name = "期限切れ", Keys = keys };
			var item = new MonitorItem { Name = "example", Filters = new List<IAboutMonitorLeafNode> { new Filter { Alerts = new List<IAboutMonitorAlertLog> { alert } } } };
			command.AlertMonitor(item, new List<MonitorAlertParam> {
				new MonitorAlertParam { Name = "From", Value = "alert@example.com" },
				// Empty: the command adds the address of each key's user.
				new MonitorAlertParam { Name = "To", Value = "" },
				new MonitorAlertParam { Name = "Subject", Value = "期限切れの通知" },
			});
			// The command asks the alert log for a key's documents as it renders that key's mail.
			Console.WriteLine("mailed: " + string.Join(", ", alert.Rendered.Distinct()));
			Console.WriteLine("not mailed: " + string.Join(", ", keys.Except(alert.Rendered)));
		}

		class MonitorItem : IAboutMonitorItem
		{
			public string Name { get; set; }
			public List<IAboutMonitorLeafNode> Filters { get; set; }
		}

		class Filter : IAboutMonitorLeafNode
		{
			public string TargetName => "assigned_user_name";
			public List<IAboutMonitorAlertLog> Alerts { get; set; }
		}

		class AlertLog : IAboutMonitorAlertLog
		{
			public List<string> Rendered = new List<string>();
			public string Name { get; set; }
			public DateTime From => DateTime.Today.AddDays(-7);
			public DateTime To => DateTime.Today;
			public List<string> Keys { get; set; }

			public List<IAboutDocument> GetDocuments(string key)
			{
				Rendered.Add(key);
				return new List<IAboutDocument>();
			}
		}
	}
}
