/*
 * Walks a tag tree depth-first and sets IsSelected to false on every tag and its descendants.
 */
namespace Hammock.TransferTool.ViewModel
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// 選択状態を解除する
	/// </summary>
	public class ClearSelectionAction
    {
		/// <summary>
		/// 再帰的に選択を解除する
		/// </summary>
		/// <param name="tags"></param>
		public void ClearSelection(IEnumerable<TagViewModel> tags)
        {
			// Siblings are visited last to first.
			foreach (var child in tags.Reverse())
			{
				child.IsSelected = false;
				ClearSelection(child.Children);
			}
        }
    }
}
