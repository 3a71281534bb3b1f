/*
 * Settings types for the index manager, read by deserialization, plus the mapping from received
 * CSV header text to field names; Hint is not configured but is filled with the column position at
 * run time.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using AboutUtil;
using AboutPlugin;

namespace AboutBlaynMail
{
	public class BlaynMailIndexManagerSettings
	{
		public string AppKey { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		public string QueryUri { get; set; }
		public string WriterUri { get; set; }
		public BlaynMailIndexWriterSettings Writer { get; set; }
		public List<BlaynMailFieldMappingItem> MappingItems;
	}

	public class BlaynMailFieldMappingItem
	{
		public string Name;		// cedar field name
		public string Text;		// receive field name
		public int Hint;		// field position
	}

	public class BlaynMailIndexWriterSettings
	{
		public string Type { get; set; }
		public int LimitPool { get; set; }
		public string Delete { get; set; }
	}

}
