using System.Collections.Generic;
using AboutPlugin;

namespace AboutAggregator
{
    /// <summary>
    /// The aggregated rows as a response: one document per row, one field per key.
    /// </summary>
    public class AggregationAboutResponse : CommonInternalResponse
    {
        public AggregationAboutResponse(List<AggregationData> dataList)
            : base(dataList == null ? null : dataList.ConvertAll<IAboutDocument>(data =>
            {
                CommonInternalDocument doc = new CommonInternalDocument();
                foreach (KeyValuePair<string, object> kvp in data.GetDictionary())
                    doc.Add(new CommonInternalField(kvp.Key, kvp.Value == null ? null : kvp.Value.ToString()));
                return doc;
            }))
        {
        }
    }
}
