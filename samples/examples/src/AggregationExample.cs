using System;
using System.Linq;
using AboutAggregator;
using AboutPlugin;

namespace AboutExamples
{
	/// <summary>
	/// The caller of 001's AggregationController, which the code does not hold: over a plug-in folder that holds
	/// aggregation-module-settings.txt, it runs a worker on a searcher of the plug-in's own index.
	/// </summary>
	static class AggregationExample
	{
		public static void Run(string folder, string workerName)
		{
			var configManager = new SimpleConfigManager(folder);
			// The plug-in is created by type from module.txt and loaded with its folder, as the console loads it.
			var info = (PluginInfo)configManager.Deserialize(typeof(PluginInfo), "module.txt");
			var application = (IAboutPlugin)configManager.CreateModuleInstance(info.Module);
			application.Load(folder);

			using (var controller = new AggregationController(configManager))
			{
				controller.InitializeController();
				// The searcher reads a page of the worker's Rows at a time (its index manager's rows without them).
				var settings = (AggregationModuleSettings)configManager.Deserialize(typeof(AggregationModuleSettings), "aggregation-module-settings.txt");
				var worker = settings.WorkerSettings.Find(w => w.Name.Equals(workerName, StringComparison.CurrentCultureIgnoreCase));
				int rows = worker?.SearcherSetting?.SearchCondition?.Rows ?? 0;
				IAboutSearcher searcher = rows > 0 ? application.IndexManager.CreateSearcher(rows) : application.IndexManager.CreateSearcher();

				AggregationResult result = controller.Aggregate(workerName, searcher, false);
				foreach (AggregationData data in result.DataList)
				{
					Console.WriteLine(string.Join("  ", data.GetDictionary().Select(kv => kv.Key + "=" + kv.Value)));
				}
			}
		}
	}
}
