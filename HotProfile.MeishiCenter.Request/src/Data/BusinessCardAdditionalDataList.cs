/*
 * Shape of the additional data list: a Version that starts at 1 and name/value pairs in a list
 * that starts empty, so Data is not null unless it is set to null.
 */
using System.Collections.Generic;

namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// AdditionalData.xml (root BusinessCardAdditionalDataList). 012 reads only files of Version 1.
    /// </summary>
    public class BusinessCardAdditionalDataList
    {
        public int Version { get; set; } = 1;
        public List<BusinessCardAdditionalData> Data { get; set; } = new List<BusinessCardAdditionalData>();
    }

    public class BusinessCardAdditionalData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
