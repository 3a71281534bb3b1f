/*
 * Acts as an index manager that passes searching, reading, counting and document and field
 * creation to a root index manager, while writes go through a transfer command module. Load must
 * run before anything else, because every member reads RootIndexManager or DocumentCommand. Load
 * builds the root manager, then reads the command's settings and folder and loads the command from
 * them. Writers made here gather added documents and hand them to that command when closed.
 */
using System;
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
    public class DocumentCommandIndexManager : IAboutIndexManager
    {
        public IAboutIndexManager RootIndexManager { get; protected set; }
        public IAboutDocumentCommand DocumentCommand { get; protected set; }

        public UISettings WriterConfig { get; protected set; }
        public UISettings ReaderConfig { get; protected set; }

        public Dictionary<string, ITextConverter> Converters { get; protected set; }
        public void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
            // A null or empty module config selects the default database. Otherwise the settings
            // of another index manager are deserialized from that config.
            if (String.IsNullOrEmpty(settings.Module.Config))
            {
                // コンフィグがない場合は、元データベースとしてFileSystemIndexManagerを使う。
                RootIndexManager = new FileSystemIndexManager(System.IO.Path.Combine(path,"DocumentDatabase"), field, settings.Rows, manager);
            }
            else
            {
                IndexManagerSettings imSettings = manager.Deserialize(typeof(IndexManagerSettings), settings.Module.Config) as IndexManagerSettings;
                if (imSettings == null)
                {
                    throw new Exception("オリジナルのインデックスマネージャーの定義が読み込めません。");
                }

                RootIndexManager = manager.CreateModuleInstance(imSettings.Module) as IAboutIndexManager;
                if (RootIndexManager == null)
                {
                    throw new Exception("オリジナルのインデックスマネージャーをインスタンス化できません。");
                }

                // The nested manager gets the same path and field as this one but its own
                // settings, so its Rows come from imSettings rather than settings.Rows.
                RootIndexManager.Load(path, manager, imSettings, field);
            }

            // Documentの転送コマンド設定を読み込む
            DocumentCommandIndexManagerSettings settings2 = manager.Deserialize(typeof(DocumentCommandIndexManagerSettings), "documentcommandindexmanager-settings.txt") as DocumentCommandIndexManagerSettings;
            // The command folder is DocumentCommandPath under path. For example, path idx and
            // DocumentCommandPath cmd give idx/cmd/documentcommand-module.txt.
            string ConfigFile = System.IO.Path.Combine(System.IO.Path.Combine(path, settings2.DocumentCommandPath), "documentcommand-module.txt");
            PluginModule module = manager.Deserialize(typeof(PluginModule), ConfigFile) as PluginModule;

            // 転送処理ルーチンのインスタンスを作る
            DocumentCommand = manager.CreateModuleInstance(module) as IAboutDocumentCommand;
            // The command is loaded with its module and the same folder the module file was read
            // from, so it can find its own files there.
            DocumentCommand.Load(module, System.IO.Path.Combine(path, settings2.DocumentCommandPath));

            // A command that is itself an index manager replaces the manager built above; any
            // other command leaves it in place.
            RootIndexManager = DocumentCommand as IAboutIndexManager ?? RootIndexManager;
            // The text converters SimpleApplication loaded (textconverter-modules.txt).
            Converters = StringFormatter.Converters;

        }

        /// <summary>
        /// Sets each column format's Converter by looking up its Type in Converters. A null ui does
        /// nothing. Formats with an empty Type or a Type that is not a key keep their current
        /// Converter. Converters is assigned in Load, so Load must come first.
        /// </summary>
        protected void AttachConverter(UISettings ui)
        {
            if (ui == null)
            {
                return;
            }

            foreach (ColumnItem item in ui.Columns)
            {
                if (item.FormatOption != null && item.FormatOption.Formats != null)
                {
                    foreach (FormatInfo info in item.FormatOption.Formats)
                    {
                        if (!string.IsNullOrEmpty(info.Type) && Converters.ContainsKey(info.Type))
                        {
                            info.Converter = Converters[info.Type];
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Every member from here on forwards to RootIndexManager. After Load replaces it, these
        /// calls reach the command itself when the command is an index manager.
        /// </summary>
        public AboutPlugin.IAboutSearcher CreateSearcher()
        {
            return RootIndexManager.CreateSearcher();
        }

        public AboutPlugin.IAboutSearcher CreateSearcher(int rows)
        {
            return RootIndexManager.CreateSearcher(rows);
        }

        public AboutPlugin.IAboutDocument CreateDocument()
        {
            return RootIndexManager.CreateDocument();
        }

        /// <summary>
        /// The short parameter names keep the root manager's order: name, value, store, index and,
        /// in the next overload, a flag passed on as is.
        /// </summary>
        public AboutPlugin.IAboutField CreateField(string n, string v, AboutPlugin.DocumentField.FieldStore s, AboutPlugin.DocumentField.FieldIndex i)
        {
            return RootIndexManager.CreateField(n,v,s,i);
        }

        public AboutPlugin.IAboutField CreateField(string n, string v, AboutPlugin.DocumentField.FieldStore s, AboutPlugin.DocumentField.FieldIndex i, bool o)
        {
            return RootIndexManager.CreateField(n, v, s, i, o);
        }

        public AboutPlugin.IAboutField CreateField(string n, byte[] v, AboutPlugin.DocumentField.FieldStore s)
        {
            return RootIndexManager.CreateField(n, v, s);
        }

        public AboutPlugin.IAboutField CreateFileField(string n, string path, string filename, AboutPlugin.DocumentField.FieldStore s)
        {
            return RootIndexManager.CreateFileField(n, path, filename, s);
        }

        public AboutPlugin.IAboutField CreateFileField(string n, byte[] v, string filename, DateTime t, int size, AboutPlugin.DocumentField.FieldStore s)
        {
            return RootIndexManager.CreateFileField(n, v, filename, t, size, s);
        }

        public int NumDocs
        {
            get { return RootIndexManager.NumDocs; }
        }

        public int Rows
        {
            get { return RootIndexManager.Rows; }
        }

        public ICollection<string> GetFieldNames()
        {
            return RootIndexManager.GetFieldNames();
        }

        public AboutPlugin.IAboutReader CreateReader()
        {
            return RootIndexManager.CreateReader();
        }

        /// <summary>
        /// Both overloads still open the root writer, but wrap it so that added documents are
        /// gathered and sent to DocumentCommand on Close. The root writer opens in append mode,
        /// as no document reaches it, so closing it keeps the root index that searches go to.
        /// </summary>
        public AboutPlugin.IAboutWriter CreateWriter(bool create, string subFolder, string backupRoot)
        {
            AboutPlugin.IAboutWriter wr = RootIndexManager.CreateWriter(false, subFolder, backupRoot);
            // Only the wrapper keeps the caller's create flag and reports it as CreateMode. The
            // root writer never sees it.
            return new DocumentCommandWriter(this, wr, create);
        }

        public AboutPlugin.IAboutWriter CreateWriter(bool create)
        {
            // Same wrapping as the overload above, without a subfolder or backup root for the root
            // writer.
            AboutPlugin.IAboutWriter wr = RootIndexManager.CreateWriter(false);
            return new DocumentCommandWriter(this, wr, create);
        }
    }
}
