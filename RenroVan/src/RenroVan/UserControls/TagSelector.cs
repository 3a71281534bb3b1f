/*
 * Stores the selected tags' ids on a business card's additional data as one comma-separated
 * tag_ids entry. It updates the first existing entry with that name or adds a new one.
 */
using RenroVan.Model;
using Hammock.TransferTool.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenroVan.UserControls
{
    public class TagSelector : ITagSelector
    {
        public void Select(BusinessCardAdditionalDataListCustom businessCardAdditionalDataList, IEnumerable<TagViewModel> selectedTags)
        {
            if (selectedTags == null)
            {
                throw new ArgumentNullException("selectedTags");
            }

            // Ids 3 and 7 give "3,7"; no selected tags give an empty string, which still
            // overwrites the entry.
            var tagIds = string.Join(",", selectedTags.Select(tag => tag.Id));
            var tagData = businessCardAdditionalDataList.Data.FirstOrDefault(d => d.Name == "tag_ids");
            if (tagData == null)
            {
                // Text and Value receive the same string.
                businessCardAdditionalDataList.Data.Add( new BusinessCardAdditionalDataCustom() { Name = "tag_ids", Text = tagIds, Value = tagIds } );
            }
            else
            {
                tagData.Text = tagIds;
                tagData.Value = tagIds;
            }
        }
    }
}
