/*
 * Converts the custom additional-data list into the request type by copying each Name and Value
 * pair, and reads the note entry from it as a memo.
 */
using HotProfile.MeishiCenter.Request.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenroVan.Model.Extension
{
    public static class BusinessCardAdditionalDataListCustomExtension
    {
        /// <summary>
        /// BusinessCardAdditionalDataListCustomから
        /// HotProfile.MeishiCenter.Request.DataのBusinessCardAdditionalDataListへ変換する。
        /// </summary>
        public static BusinessCardAdditionalDataList CreateBusinessCardAdditionalDataList(this BusinessCardAdditionalDataListCustom source)
        {
            var businessCardAdditionalDataList = new BusinessCardAdditionalDataList();
            // One request entry is made per source entry, in order; a null source.Data throws.
            businessCardAdditionalDataList.Data.AddRange(source.Data.Select(i =>
                new BusinessCardAdditionalData
                {
                    Name = i.Name,
                    Value = i.Value
                }));
            return businessCardAdditionalDataList;
        }

        /// <summary>
        /// 指定のBusinessCardAdditionalDataListからメモを取得する。
        /// </summary>
        public static string GetMemoString(this BusinessCardAdditionalDataListCustom source)
        {
            if (source.Data != null && 0 < source.Data.Count)
            {
                // Takes the first entry named note. A null or empty Data list, or no such entry,
                // gives an empty string, while a note whose Value is null returns null.
                BusinessCardAdditionalDataCustom wk = source.Data.Find(s => s.Name == "note");
                if(wk != null)
                {
                    return wk.Value;
                }
            }
            return string.Empty;

        }
    }
}
