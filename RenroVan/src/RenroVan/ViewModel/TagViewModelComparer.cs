/*
 * Treats two tags as equal when their Ids match. Two nulls are equal, and null never equals a tag.
 * Hashing uses the Id, with null hashing to 0, so hash sets and Union collapse tags that share an
 * Id.
 */
using System.Collections.Generic;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    public class TagViewModelComparer : IEqualityComparer<TagViewModel>
    {
        public bool Equals(TagViewModel x, TagViewModel y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (null == x || null == y)
            {
                return false;
            }

            return x.Id == y.Id;
        }

        public int GetHashCode(TagViewModel obj)
        {
            if (null == obj)
            {
                return 0;
            }

            return obj.Id.GetHashCode();
        }
    }
}
