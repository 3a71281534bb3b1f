/*
 * Keeps one process-wide set of tags, unique by Id, reached through Instance and filled or cleared
 * only from within the assembly. ApplyParentTagUnselectableFlg makes the Level 0 tags unselectable
 * and deselected when the current transfer settings set the flag. Otherwise it makes them
 * selectable again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    public class TemporaryTags : IEnumerable<TagViewModel>
    {
        private readonly HashSet<TagViewModel> _tags;

        private TemporaryTags()
        {
            // The Id comparer means adding a tag whose Id is already stored keeps the existing
            // object and ignores the new one.
            _tags = new HashSet<TagViewModel>(new TagViewModelComparer());
        }

        private static TemporaryTags _instance;
        private static object sync = new object();

        public static TemporaryTags Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        // Checked again inside the lock, so threads that pass the first check
                        // together create only one instance.
                        if (_instance == null)
                        {
                            _instance = new TemporaryTags();
                        }
                    }
                }

                return _instance;
            }
        }

        public System.Collections.Generic.IEnumerator<TagViewModel> GetEnumerator()
        {
            return _tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _tags.GetEnumerator();
        }

        internal void Clear()
        {
            _tags.Clear();
        }

        internal void Add(TagViewModel tag)
        {
            _tags.Add(tag);
        }

        /// <summary>
        /// Set Unselectable for toppest layer if ParentTagUnselectableFlg
        /// </summary>
        public void ApplyParentTagUnselectableFlg()
        {
            if (BusinessCardTransferSettings.Current.ParentTagUnselectableFlg)
            {
                foreach (var tag in this.Where(i => i.Level.Equals(0)))
                {
                    tag.Unselectable = true;
                    tag.IsSelected = false;
                }
                return;
            }

            // With the flag off, Unselectable is cleared but each tag's selection is left
            // unchanged.
            foreach (var tag in this.Where(i => i.Level.Equals(0)))
            {
                tag.Unselectable = false;
            }
        }
    }
}
