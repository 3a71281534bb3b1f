using System.Windows;
using System.Windows.Media.Imaging;

namespace AboutContainer.Dialog
{
    /// <summary>
    /// A login manager that shows its own login dialog (the container shows WpfLoginDialog for
    /// the others). True when the user logged in.
    /// </summary>
    public interface IAboutLoginDialog
    {
        bool ShowLoginDialog(Window owner, BitmapImage background);
    }
}
