/*
 * Single-method contract that applies a sequence of tag view models to a custom list of business
 * card additional data.
 */
using RenroVan.Model;
using System.Collections.Generic;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.UserControls
{
    public interface ITagSelector
    {
        void Select(BusinessCardAdditionalDataListCustom businessCardAdditionalDataList, IEnumerable<TagViewModel> enumerable);
    }

}
