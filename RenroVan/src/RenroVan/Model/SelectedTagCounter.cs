/*
 * Counts selected tags by splitting the tag_ids value on commas; a missing or empty value counts
 * as 0.
 */
using System.Linq;
using System.Collections.Generic;
using HotProfile.MeishiCenter.Request.Data;

namespace RenroVan.Model
{
    public class SelectedTagCounter
    {
        public int Count(IEnumerable<BusinessCardAdditionalData> additionalDatas)
        {
            var tagData = additionalDatas.FirstOrDefault(data => data.Name == "tag_ids");
            if (tagData == null)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(tagData.Value))
            {
                return 0;
            }

            // "3,7,9" gives 3, and empty pieces still count, so "3,,9" also gives 3.
            return tagData.Value.Split(',').Length;
        }
    }
}
