/*
 * Values saved for the extraction rule identified by RuleKey; XmlSerializer writes each one as a
 * Value element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class HLCRegisteredExtractionValue
    {
        public string RuleKey { get; set; }
        [XmlArrayItem("Value")]
        public List<string> Values { get; set; }

        public HLCRegisteredExtractionValue()
        {
        }
    }
}
