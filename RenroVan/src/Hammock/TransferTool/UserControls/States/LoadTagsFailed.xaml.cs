/*
 * View shown when loading tags fails; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace Hammock.TransferTool.UserControls.States
{
    public partial class LoadTagsFailed : UserControl
    {
        public LoadTagsFailed()
        {
            InitializeComponent();
        }
    }
}
