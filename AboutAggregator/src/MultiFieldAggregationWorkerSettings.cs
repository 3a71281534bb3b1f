/*
 * Settings giving a worker Type and a list of ignored fields, each written as a Field element in
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using AboutPlugin;
using AboutUtil;

namespace AboutAggregator
{
	public class MultiFieldAggregationWorkerSettings
	{
		public string Type { get; set; }

		[System.Xml.Serialization.XmlArrayItem(ElementName="Field")]
		public List<string> Ignores { get; set; }
	}
}
