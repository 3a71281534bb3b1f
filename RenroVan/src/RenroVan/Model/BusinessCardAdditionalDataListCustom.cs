/*
 * Wraps one list of custom additional-data items, empty at construction; TagSelector finds or
 * appends its tag_ids entry here.
 */
using System.Collections.Generic;

namespace RenroVan.Model
{
    /// <summary>
    /// あらかじめ追加された、名刺のAdditionalData
    /// </summary>
    public class BusinessCardAdditionalDataListCustom
    {
        public List<BusinessCardAdditionalDataCustom> Data { get; } = new List<BusinessCardAdditionalDataCustom>();
    }
}
