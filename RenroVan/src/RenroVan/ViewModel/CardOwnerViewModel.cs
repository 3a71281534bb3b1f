/*
 * Represents a card owner for selection lists. It holds plain data properties plus IsSelected,
 * which is the only property routed through the base class's SetProperyValue.
 */
using System.Collections.Generic;
using AboutHotProfile.ApiResponse;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    /// <summary>
    /// 名刺の所有者
    /// </summary>
    public class CardOwnerViewModel : ViewModelBase
    {
        private bool m_isSelected;

        public long Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string OrganizationName { get; set; }

        public bool BusinessCardPrivateFlg { get; set; }

        public IEnumerable<HotProfileDefaultTag> DefaultTags { get; set; }

        public bool IsUnassigned { get; set; }

        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperyValue(ref m_isSelected, value);
        }
    }
}
