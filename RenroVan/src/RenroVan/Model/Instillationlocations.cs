/*
 * Reply wrapper whose transfer_tools array holds the targets that InstillationlocationLoader
 * returns.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    /// <summary>
    /// 流し込み先 定義群
    /// </summary>
    public class Instillationlocations
    {
        [JsonProperty("transfer_tools")]
        public Instillationlocation[] Locations { get; set; }
    }
}
