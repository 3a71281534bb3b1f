using System;
using System.IO;
using System.Reflection;
using AboutPlugin;

namespace AboutTouchContainer
{
    /// <summary>
    /// Creates the modules that viewers2.txt names (package, login and install managers, viewers)
    /// by type, for MainWindow. It names no WPF type, so it also loads without WPF.
    /// </summary>
    public static class ContainerModules
    {
        /// <summary>
        /// IAboutViewのインスタンスを指定されたモジュールリストで読み込み、返します。
        /// </summary>
        /// <param name="module">モジュールの情報</param>
        /// <returns>IAboutViewのインスタンス</returns>
        public static IAboutView LoadIAboutViewInstance(PluginModule module)
        {
            // Relative module paths resolve against the executable's folder because OnLoaded
            // changed the current directory.
            string path = Path.GetFullPath(module.Path);

            Assembly asm = Assembly.LoadFile(path);
            Type type = asm.GetType(module.Type);

            IAboutView view = null;
            if (type != null)
            {
                // A type that does not implement IAboutView yields null here. The caller then
                // shows a message and skips the module.
                view = Activator.CreateInstance(type) as IAboutView;
            }

            return view;
        }

        /// <summary>
        /// 指定されたモジュールのオブジェクトを読み込み返します。
        /// </summary>
        /// <param name="module">モジュールの情報</param>
        /// <returns>オブジェクト</returns>
        /// <exception cref="Exception">指定されたモジュールのオブジェクトが生成できなかった</exception>
        public static object GetManager(AboutPlugin.PluginModule module)
        {
            string path = Path.GetFullPath(module.Path);
            // LoadFile needs an absolute path, so module.Path is resolved first against the
            // current directory, which OnLoaded sets to the executable's folder.
            Assembly asm = Assembly.LoadFile(path);
            Type type = asm.GetType(module.Type);
            var parameters = new object[] { module.Config };
            // A module with no Config text is created through its parameterless constructor.
            // Otherwise the Config string is passed as the single constructor argument.
            var instance = string.IsNullOrEmpty(module.Config) ? Activator.CreateInstance(type) : Activator.CreateInstance(type, parameters);
            if (instance == null)
            {
                throw new Exception(string.Format("{0}マネージャをロードすることができません。", string.IsNullOrEmpty(module.Name) ? string.Empty : module.Name));
            }

            return instance;
        }
    }
}
