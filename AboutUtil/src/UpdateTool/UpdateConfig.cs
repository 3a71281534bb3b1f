/*
 * Keeps the settings from update.json in a change-notifying object and saves them back.
 * UpdateConfigManager.Read builds an UpdateConfig from the file, or from defaults when the file is
 * absent, and Create links it back to that manager. UpdateConfig.Write hands the object to the
 * manager, which overwrites the file with the ToJson output. The manager link is JSON-ignored, so
 * only objects made by Create carry it.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Windows;

namespace AboutUtil.UpdateTool
{
    /// <summary>
    /// update.jsonの設定コンテナクラス
    /// </summary>
    public class UpdateConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Metadata properties such as $type get no special handling, date-like strings stay
        /// strings, and DateTime values are written in ISO form and read as UTC when no offset is
        /// given.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };

        private bool m_autoUpdateDisabled;

        /// <summary>
        /// 自動アップデートを防止するか
        /// </summary>
        [JsonProperty("AutoUpdateDisabled")]
        public bool AutoUpdateDisabled
        {
            get { return m_autoUpdateDisabled; }
            // PropertyChanged fires on every assignment, even when the new value equals the old
            // one.
            set { SetProperyValue(ref m_autoUpdateDisabled, value); }
        }


        /// <summary>
        /// JSONから生成
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static UpdateConfig FromJson(string json)
        {
            // For {"AutoUpdateDisabled":true} this returns a config with the flag set; properties
            // absent from the JSON keep their defaults, so {} gives false.
            return JsonConvert.DeserializeObject<UpdateConfig>(json, Settings);
        }

        /// <summary>
        /// JSONへ変換
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Settings);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Valueが変更されているかを判定し、変更されていたら該当プロパティの更新通知を送信する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="storedPropery"></param>
        /// <param name="value"></param>
        /// <param name="properyName"></param>
        private void SetProperyValue<T>(ref T storedPropery, T value, [CallerMemberName] string properyName = null)
        {
            storedPropery = value;
            // CallerMemberName fills in the calling property's name, so this is null only when a
            // caller passes null explicitly, and the value is then stored with no notification.
            if (properyName == null)
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(properyName));
        }

        /// <summary>
        /// 書き込みに使うConfigManager
        /// </summary>
        [JsonIgnore]
        public UpdateConfigManager UpdateConfigManager { get; private set; }

        /// <summary>
        /// UpdateConfig作成
        /// </summary>
        /// <param name="updateConfigManager"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static UpdateConfig Create(UpdateConfigManager updateConfigManager, string json = null)
        {
            // Without JSON the defaults apply, so a missing update.json reads as
            // AutoUpdateDisabled false.
            var config = json == null ? new UpdateConfig() : FromJson(json);
            config.UpdateConfigManager = updateConfigManager;
            return config;
        }

        /// <summary>
        /// 設定情報を書き込む
        /// </summary>
        /// <returns></returns>
        public bool Write()
        {
            // UpdateConfigManager参照がなくては書き込めない
            if (this.UpdateConfigManager == null)
            {
                // Configs made with the parameterless constructor or with FromJson have no manager
                // and so cannot save.
                return false;
            }

            this.UpdateConfigManager.Write(this);
            return true;
        }

    }


    /// <summary>
    /// update.jsonの設定情報を取得・設定するマネージャーです。
    /// </summary>
    public class UpdateConfigManager
    {
        /// <summary>
        /// 設定jsonファイル名
        /// </summary>
        private const string ConfigFileName = "update.json";

        private System.IO.FileInfo ConfigFileInfo { get; }

        /// <summary>
        /// Protected so that instances come from Create, which fixes the path as update.json inside
        /// the given directory.
        /// </summary>
        protected UpdateConfigManager(System.IO.FileInfo configFileInfo)
        {
            this.ConfigFileInfo = configFileInfo;
        }

        public static UpdateConfigManager Create(System.IO.DirectoryInfo workDir)
        {
            var configFileInfo = CreateFileInfo(workDir);
            return new UpdateConfigManager(configFileInfo);
        }

        /// <summary>
        /// ファイル情報を生成する
        /// </summary>
        /// <param name="workDir">ファイルを置くディレクトリの情報</param>
        /// <returns>生成されたファイル情報</returns>
        protected static System.IO.FileInfo CreateFileInfo(System.IO.DirectoryInfo workDir)
        {
            var configFilePath = System.IO.Path.Combine(workDir.FullName, ConfigFileName);

            return new System.IO.FileInfo(configFilePath);
        }

        public virtual UpdateConfig Read()
        {
            if (this.ConfigFileInfo.Exists)
            {
                using (var sr = this.ConfigFileInfo.OpenText())
                {
                    var json = sr.ReadToEnd();
                    return UpdateConfig.Create(this, json);
                }

            }
            else
            {
                return UpdateConfig.Create(this);
            }
        }

        /// <summary>
        /// 設定情報を書き込む
        /// </summary>
        public void Write(UpdateConfig updateConfig)
        {
            // CreateText creates or truncates the file and writes UTF-8, so the whole file is
            // replaced by the serialized settings.
            using (var sw = this.ConfigFileInfo.CreateText())
            {
                var json = updateConfig.ToJson();
                sw.Write(json);
            }
        }
    }
}
