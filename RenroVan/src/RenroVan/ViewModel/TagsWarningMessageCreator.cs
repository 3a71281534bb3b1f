/*
 * Builds one warning text for deleted tags and changed tags. Each non-empty group is formatted
 * into its resource message as a comma-separated list of at most 20 names, and the two parts are
 * then joined. Empty groups add nothing, so with no tags at all the result is an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    internal class TagsWarningMessageCreator
    {
        private const int maxTagCount = 20;

        internal string Create(IEnumerable<TagViewModel> deletedTags, IEnumerable<TagViewModel> changedTags)
        {
            var deletedMessage = GetWarningMessage(deletedTags, AboutWpfControl.Properties.Resources.SelectedTagsAreDeleted);
            var changedMessage = GetWarningMessage(changedTags, AboutWpfControl.Properties.Resources.SelectedTagsAreChanged);

            return MergeMessage(deletedMessage, changedMessage);
        }

        /// <summary>
        /// Four newlines leave three blank lines between the two parts. When only one part is
        /// present, it is returned alone.
        /// </summary>
        private static string MergeMessage(string deletedMessage, string changedMessage)
        {
            StringBuilder builder = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(deletedMessage))
            {
                builder.Append(deletedMessage);
            }

            if (!string.IsNullOrWhiteSpace(changedMessage))
            {
                if (0 < builder.Length)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                }

                builder.Append(changedMessage);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Names beyond the first 20 are dropped without any marker; for example, 25 deleted tags
        /// list only 20 names. The joined names are the only format argument.
        /// </summary>
        private static string GetWarningMessage(IEnumerable<TagViewModel> selectedTags, string format)
        {
            if (selectedTags.Any())
            {
                return string.Format(format,
                    string.Join(", ",
                        selectedTags
                            .Select(t => t.Name)
                            .Take(maxTagCount)));
            }

            return string.Empty;
        }
    }
}
