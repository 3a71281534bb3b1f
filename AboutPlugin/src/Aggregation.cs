/*
 * Declares the plug-in contracts and settings for aggregation. A worker is initialised from its
 * settings, takes documents from searchers, from a list or from an option string, and returns an
 * AggregationResult of AggregationData rows. Aggregators take a list of such rows and return
 * another. The setting classes are plain public fields, and XmlIgnore keeps ConfigObject out of
 * XML serialisation.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutPlugin
{
	public interface IAboutAggregator
	{
		void Initialize(IAboutConfigManager configManager, AggregatorSetting aggregatorSetting);
		List<AggregationData> ExecuteAggregations(List<AggregationData> aggregationData, string option);
	}

	public interface IAboutAggregationWorker
	{
		string Name { get; }
		void Initialize(IAboutConfigManager configManager, AggregationWorkerSetting setting);
		AggregationResult StartAggregation(IAboutSearcher searcher, bool withBaseLog);
		AggregationResult StartAggregation(List<IAboutSearcher> searchers, bool withBaseLog);
		AggregationResult StartAggregation(List<IAboutDocument> docs);
		AggregationResult StartAggregation(string option);
		void Dispose();
	}

	public interface IAboutAggregationSearcher
	{
		void Initialize(IAboutConfigManager configManager, AggregationSearcherSetting searchSetting);
		void StockResult(IAboutSearcher searcher);
		List<IAboutDocument> GetNextDocuments();
	}

	public interface IAggregationWorkerContainer { }

	/// <summary>
	/// One row of an aggregation: key to value, in the order added.
	/// </summary>
	public class AggregationData
	{
		/// <summary>
		/// Keys are unique: Add throws on a duplicate key, while AddOrUpdate replaces the value.
		/// </summary>
		private Dictionary<string, object> m_values = new Dictionary<string, object>();

		public void Add(string key, object value)
		{
			m_values.Add(key, value);
		}

		public void AddOrUpdate(string key, object value)
		{
			m_values[key] = value;
		}

		public Dictionary<string, object> GetDictionary()
		{
			// Returns the live dictionary, so changes made through it change this row.
			return m_values;
		}

		public object this[string key]
		{
			get
			{
				object value;
				// A missing key reads as null, the same as a key stored with a null value.
				return m_values.TryGetValue(key, out value) ? value : null;
			}
		}
	}

	public class AggregationResult
	{
		public List<AggregationData> DataList;
		public List<AggregationData> BaseDataList;
	}

	public class AggregatorsConfig
	{
		public string ConfigFile;
		/// <summary>
		/// Excluded from XML serialisation, so a deserialised config always has this field set to
		/// null.
		/// </summary>
		[XmlIgnore]
		public object ConfigObject;
	}

	public class AggregatorSetting
	{
		public string Name;
		public AggregationType Type;
		public AggregatorsConfig Config;
	}

	public class SearchCondition
	{
		public QuerySpan Span;
		public string Query;
		public string Sort;
		public bool Reverse;
		public int Rows;
	}

	public class AggregationSearcherSetting
	{
		public AggregatorsConfig Config;
		public SearchCondition SearchCondition;
	}

	public class AggregationWorkerSetting
	{
		public string Name;
		public PluginModule Module;
		public AggregationSearcherSetting SearcherSetting;
		public List<AggregatorSetting> AggregationSettings;
	}

	/// <summary>
	/// aggregation-module-settings.txt.
	/// </summary>
	public class AggregationModuleSettings
	{
		public List<AggregationWorkerSetting> WorkerSettings;
	}

	public enum AggregationType
	{
		Grouping,
		Join,
		NarrowDown,
		Sort,
		Custom,
		Statistics,
	}

	/// <summary>
	/// A date span relative to now (From/To offsets in Unit).
	/// </summary>
	public class QuerySpan
	{
		public string Field;
		public int From;
		public int To;
		public string Unit;
		public string FormatFrom;
		public string FormatTo;
	}
}
