/*
 * Event arguments carrying a single flag that is set at construction and read-only afterwards.
 */
using System;

namespace RenroVan.UserControls
{
    public class AlreadyCheckedEventArgs : EventArgs
    {
        public bool AlreadyChecked { get; private set; }

        public AlreadyCheckedEventArgs(bool alreadyChecked)
        {
            AlreadyChecked = alreadyChecked;
        }
    }
}
