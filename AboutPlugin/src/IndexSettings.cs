using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutPlugin
{
	/// <summary>
	/// How a field value is formatted: type, sub-type, the FormatInfo list and the default.
	/// </summary>
	public class FormatOption
	{
		public string Type;
		public string SubType;
		public List<FormatInfo> Formats;
		public string Default;
	}

	/// <summary>
	/// One formatting step, e.g. &lt;FormatInfo Match="always" Text=".." Old=".." New=".."/&gt;.
	/// Type names a text converter when one is loaded under that name (StringFormatter).
	/// </summary>
	public class FormatInfo
	{
		[XmlAttribute]
		public string Type;
		[XmlAttribute]
		public string Text;
		[XmlAttribute]
		public string Old;
		[XmlAttribute]
		public string New;
		[XmlAttribute]
		public string Match;
		[XmlIgnore]
		public ITextConverter Converter { get; set; }
	}

	/// <summary>
	/// A field of a document as the settings define it. The parts spell the store and index
	/// kinds several ways; each spelling is an alias of one value.
	/// </summary>
	public class DocumentField : FormatOption
	{
		public enum FieldStore
		{
			YES, NO, COMPRESS,
			Yes = YES, STORE = YES, All = YES,
			No = NO, DONT_STORE = NO, UnStored = NO,
			COMPRESSED_AND_STORE = COMPRESS,
		}

		public enum FieldIndex
		{
			NO, ANALYZED, NOT_ANALYZED, ANALYZED_NO_NORMS, NOT_ANALYZED_NO_NORMS,
			UnIndexed = NO,
			Tokenized = ANALYZED, INDEX_AND_TOKENIZED = ANALYZED, YES = ANALYZED,
			Untokenized = NOT_ANALYZED, NotAnalyzed = NOT_ANALYZED, INDEX = NOT_ANALYZED,
		}

		public string Name;
		public string Source;
		public string Value;
		public FieldStore Store = FieldStore.YES;
		public FieldIndex Index = FieldIndex.ANALYZED;
	}

	public class FieldSettings
	{
		public List<DocumentField> Fields;
		public bool AllowCreateUndefinedDocumentField;
		public bool AllowQueryUndefinedSourceField;
	}

	/// <summary>
	/// index-module.txt: the index manager module and its settings.
	/// </summary>
	public class IndexManagerSettings
	{
		public PluginModule Module;
		public string Path;
		public int Rows;
		public FieldSettings FieldSettings;
	}

	public class QueryCounter
	{
		public string Name;
		public List<QueryCounterItem> Queries;
		public List<CounterRage> Ranges;
	}

	public class QueryCounterItem
	{
		public string Query;
	}

	public class CounterRage
	{
		public string Start;
		public string End;
	}

	public class QueryCountRecord
	{
		public List<int> Columns = new List<int>();
	}

	public class QueryCountTable
	{
		public List<QueryCountRecord> Records = new List<QueryCountRecord>();
	}

	public class FrequencyData
	{
		public string Word;
		public int Count;
		public string WordClass;
	}

	public class FrequencyDataOption
	{
		public string Field;
		public string QueryText;
	}

	/// <summary>
	/// The limits of an index licence; WritingDocumentsLimit below 1 means no limit.
	/// </summary>
	public class IndexLicenseInfo : ICloneable
	{
		public long WritingDocumentsLimit;

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public enum IndexUtilType
	{
		None,
	}

	public class IndexUtilityModuleSettings
	{
		public List<PluginModule> IndexUtilityModules;
	}

	public class FileSystemIndexManagerSettings
	{
		public AnalyzerSetting Analyzer;
		public bool CloseReader;
		public int MaxBufferedDocs;
		public int MaxHitDocs;
		public int TermInfosIndexDivisor;
		public bool UseHits;
		public bool WordFreq;
	}

	public class AnalyzerSetting
	{
		public string Type;
		public string Option;
	}
}
