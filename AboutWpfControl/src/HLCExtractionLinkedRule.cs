/*
 * Extraction rule with its own name and a parent name, holding manual selection lists grouped
 * under keys.
 */
using System.Collections.Generic;

namespace AboutWpfControl
{
    public class HLCExtractionLinkedRule : HLCExtractionRule
    {
        public string Name { get; set; }
        public string ParentName { get; set; }
        public List<LinkedManualSelection> LinkedManualSelections { get; set; }
    }
}
