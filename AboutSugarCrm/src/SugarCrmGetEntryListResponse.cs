/*
 * Wraps a list response. Count and NextOffset parse result_count and next_offset, and each is 0
 * when absent. Entries turns every element of entry_list into a SugarCrmEntry that carries this
 * response and its index, so RelationshipFields lines up with it. GetEntry builds a single entry
 * from the record alone.
 */
using System.Collections.Generic;

namespace AboutSugarCrm
{
    public class SugarCrmGetEntryListResponse : SugarCrmBaseResponse
    {
        /// <summary>
        /// Cache filled on the first read of Entries; later reads return the same list object.
        /// </summary>
        protected List<SugarCrmEntry> m_entries;

        public SugarCrmGetEntryListResponse(SugarCrmBaseResponse response) : base(response)
        {
        }
		/// <summary>
		/// 結果件数を取得する。
		/// </summary>
		public int Count
		{
			get
			{
				object count = Get("result_count");
				// Example: result_count "20" gives 20; text that is not an integer makes int.Parse
				// throw FormatException.
				return count == null ? 0 : int.Parse(count.ToString());
			}
		}
		/// <summary>
		/// 次ページ開始位置を取得する。
		/// </summary>
		public int NextOffset
		{
			get
			{
				object offset = Get("next_offset");
				// Parsed the same way as Count, so a missing next_offset reads as 0.
				return offset == null ? 0 : int.Parse(offset.ToString());
			}
		}
		/// <summary>
		/// 一件取得する。
		/// </summary>
		public SugarCrmEntry GetEntry(int index)
        {
            var entries = Get("entry_list");
            if (entries == null)
            {
                return null;
            }
            // An index outside the array throws. The entry is built from the record alone, without
            // this response or its position, and it is not cached.
            var entry = (entries as object[])[index] as Dictionary<string, object>;
            return new SugarCrmEntry(entry);
        }
        /// <summary>
        /// エントリ情報リスト
        /// </summary>
        public List<SugarCrmEntry> Entries
        {
            get
            {
                // Returns null only when there is no response; a missing or non-array entry_list
                // yields an empty list instead.
                if (m_response == null)
                {
                    return null;
                }
                if (m_entries != null)
                {
                    return m_entries;
                }
                m_entries = new List<SugarCrmEntry>();
                object obj = null;
                if (m_response.TryGetValue("entry_list", out obj))
                {
                    if (obj is object[] array)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            // Passing this and i lets each entry find its relationship set by the
                            // same position.
                            SugarCrmEntry item = new SugarCrmEntry(this, array[i] as Dictionary<string, object>, i);
                            m_entries.Add(item);
                        }
                    }
                }
                return m_entries;
            }
        }
    }
}
