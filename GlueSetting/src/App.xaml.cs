using System.Windows;

namespace GlueSetting
{
    /// <summary>
    /// The settings tool's start: StartupUri opens SettingWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
