/*
 * Groups a list of manual selections under a key.
 */
using System.Collections.Generic;

namespace AboutWpfControl
{
    public class LinkedManualSelection
    {
        public string Key { get; set; }
        public List<ManualSelection> ManualSelections { get; set; }
    }
}
