/*
 * Builds the plugin's command list from a settings file. Open deserializes the command settings,
 * using the file named by config or the default file when config is empty. It then creates and
 * loads one SugarCrmPluginCommand per entry, in order. GetCommand returns the first command whose
 * Name matches, or null.
 */
using System.Collections.Generic;

using AboutUtil;
using AboutPlugin;

namespace AboutSugarCrm
{
    public class SugarCrmPluginCommandsSettings
    {
        public List<SugarCrmPluginCommandSettings> Commands;
    }
    public class SugarCrmPluginCommandSettings
    {
        public string Name;
        public string Text;
        public string Comment;
        public string Image;
        public string DefaultField;
        public IndexManagerSettings IndexManagerSettings;
        public SugarCrmIndexManagerSettings SugarCrmIndexManagerSettings;
    }
    public class SugarCrmPluginCommandFolder : IAboutPluginCommandFolder
    {
        /// <summary>
        /// Null until Open runs, so GetCommand called before Open throws.
        /// </summary>
        public List<IAboutPluginCommand> Commands { get; protected set; }

        public void Open(IAboutPlugin app, string config)
        {
            SugarCrmPluginCommandsSettings settings = (SugarCrmPluginCommandsSettings)app.ConfigManager.Deserialize(typeof(SugarCrmPluginCommandsSettings), string.IsNullOrEmpty(config) ? "sugarcrmplugincommands-settings.txt" : config);
            Commands = new List<IAboutPluginCommand>();
            // A null Commands list in the settings makes this loop throw. An exception during one
            // command's Load leaves the commands already added in place.
            foreach (SugarCrmPluginCommandSettings commandSettings in settings.Commands)
            {
                IAboutPluginCommand command = new SugarCrmPluginCommand(commandSettings, app.AppPath, app.ConfigManager);
                ((SugarCrmPluginCommand)command).Load(app.AppPath, app.ConfigManager);
                Commands.Add(command);
            }
        }

        public void Close() { }

        public IAboutPluginCommand GetCommand(string name)
        {
            return Commands.Find(delegate(IAboutPluginCommand T) { return T.Name == name; });
        }
    }
}
