/*
 * Clears selection on the given tags only, not on their children, by setting IsSelected to false
 * on each one that is selected.
 */
using System.Collections.Generic;
using System.Linq;

namespace Hammock.TransferTool.ViewModel
{
    public class ClearSelectionAction
    {
        public void ClearSelection(
            IEnumerable<TagViewModel> tags)
        {
            foreach (var tag in tags.Where(
                t => t.IsSelected))
            {
                tag.IsSelected = false;
            }
        }
    }
}
