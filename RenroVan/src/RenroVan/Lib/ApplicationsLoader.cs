/*
 * Loads application definitions and shared settings from SugarCRM through one session and keeps
 * one ApplicationLoader per ViewModule. GetApplications runs a paged query on APP_Applications and
 * maps each record to a ViewModule. It then calls GetVariables, which fetches the APP_Variables
 * rows named in VariableKeys on first use, decrypts the flagged ones and caches them. Those cached
 * values fill the OcrServerConfig. Every request runs on a task but is awaited synchronously, and
 * a task fault or a positive API error number is rethrown to the caller.
 */
using AboutWpfControl.Converters;
using AboutWpfControl.Workers;
using AboutWpfControl.Workers.Module;
using AboutSugarCrm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RenroVan.Lib
{
    /// <summary>
    /// アプリケーションローダー
    /// </summary>
    public class ApplicationsLoader
    {
        /// <summary>
        /// 共通の連携情報のキーワード
        /// </summary>
        public readonly List<string> VariableKeys = new List<string>(){
            "OcrServer_8.1.0",
            "OcrUserName_8.1.0",
            "OcrPassword_8.1.0",
            "ContractId",
            "OcrImageFileFormat",
            "OcrImagesLimit"
        };

        /// <summary>
        /// Shared with every ApplicationLoader created in LoadApplication.
        /// </summary>
        private readonly SugarCrmSession m_session;
        /// <summary>
        /// アプリケーションローダー
        /// </summary>
        public readonly Dictionary<ViewModule, ApplicationLoader> ApplicationLoaders;

        /// <summary>
        /// 共通の連携情報
        /// </summary>
        private Dictionary<string, string> m_variables;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ApplicationsLoader(SugarCrmSession session)
        {
            m_session = session;
            // Filled only by LoadApplication.
            ApplicationLoaders = new Dictionary<ViewModule, ApplicationLoader>();
        }
        /// <summary>
        /// 共通の連携情報を取得する。
        /// </summary>
        private void GetVariables()
        {
            // Cached once filled. A failed fetch throws before m_variables is set, so the next
            // call tries again.
            if (m_variables != null)
            {
                return;
            }
            // 処理速度考慮のため、非同期で実施する。
            Task<SugarCrmGetEntryListResponse> requestTask = Task.Factory.StartNew(() =>
            {
                // Up to 100 rows from offset 0, sorted by name, with only the four listed fields.
                return m_session.GetEntryList("APP_Variables", CreateVariablesQuery(), "name", 0, 100, new string[]
                {
                "name",
                "variable_key",
                "value",
                "encrypt"
                }, null, false);
            });
            // Wait blocks the caller; its AggregateException is caught, so a failed request is
            // rethrown below as its own exception.
            try
            {
                requestTask.Wait();
            }
            catch (AggregateException)
            {
            }
            if (requestTask.Exception != null)
            {
                // Rethrows the task's first inner exception rather than the AggregateException.
                ThrowException(requestTask);
            }
            SugarCrmGetEntryListResponse result = requestTask.Result;
            // Here the API error check runs on the calling thread, after the task finishes.
            ThrowSugarCrmApiException(result);
            Dictionary<string, string> variables = new Dictionary<string, string>();
            foreach (SugarCrmEntry entry in result.Entries)
            {
                // A row missing variable_key or value makes ToString throw NullReferenceException.
                string variableKey = entry.Get("variable_key").ToString();
                string rawValue = entry.Get("value").ToString();
                // Convert.ToInt32(null) is 0, so a row without an encrypt field is kept as plain
                // text; "1" or 1 triggers decryption.
                if (Convert.ToInt32(entry.Get("encrypt")) == 1)
                {
                    rawValue = AboutUtil.TextEncrypter.DecryptString(rawValue);
                }
                // The indexer overwrites, so with duplicate keys the later row in name order wins.
                variables[variableKey] = rawValue;
            }
            // Assigned only after every row is processed, so a failure part way caches nothing.
            m_variables = variables;
        }
        private string CreateVariablesQuery()
        {
            System.Text.StringBuilder inListBuilder = new System.Text.StringBuilder();
            foreach (var key in VariableKeys)
            {
                if (inListBuilder.Length > 0)
                    inListBuilder.Append(',');
                inListBuilder.AppendFormat("'{0}'", key);
            }
            // Example: with the listed keys this gives variable_key
            // in('OcrServer_8.1.0','OcrUserName_8.1.0',...,'OcrImagesLimit'), with the keys joined
            // by commas.
            return string.Format("variable_key in({0})", inListBuilder);
        }
        /// <summary>
        /// 共通の連携情報を取得する。
        /// </summary>
        public string GetVariable(string key)
        {
            // Needs GetVariables to have run, which GetApplications does. Before that m_variables
            // is null, and an unknown key throws KeyNotFoundException.
            return m_variables[key];
        }
        /// <summary>
        /// アプリケーションローダーが作成済みかどうか確認する。
        /// </summary>
        public bool IsLoaded(ViewModule viewModule)
        {
            return ApplicationLoaders.ContainsKey(viewModule);
        }
        /// <summary>
        /// アプリケーション情報を取得する。
        /// </summary>
		public ViewModuleSettings GetApplications(int offset)
        {
            return GetApplications(offset, "application like '%^bcuploader^%'");
        }
        /// <summary>
        /// ユーザー情報を取得する。
        /// </summary>
        public ViewModuleSettings GetUserSettings(int offset)
        {
            return GetApplications(offset, "target_module = 'Users'");
        }
        /// <summary>
        /// アプリケーション情報を取得する。
        /// </summary>
		public ViewModuleSettings GetApplications(int offset, string query)
        {
            // OCR関係設定を作成する。
            ViewModuleSettings applications = new ViewModuleSettings
            {
                ViewModules = new List<ViewModule>()
            };

            // アプリケーション一覧を作成する。
            Task<SugarCrmGetEntryListResponse> requestTask = Task.Factory.StartNew(() =>
            {
                // Pages of 20 records from the caller's offset. NextOffset is not read here, so
                // paging is left to the caller.
                var result = m_session.GetEntryList("APP_Applications", query, "name", offset, 20, new string[]
                {
                    "name",
                    "description",
                    "target_module",
                    "icon"
                }, null, false);
                // Thrown inside the task, so it surfaces as the task's exception and is unwrapped
                // below.
                ThrowSugarCrmApiException(result);
                return result;
            });
            try
            {
                requestTask.Wait();
            }
            catch (AggregateException)
            {
            }
            // 例外ハンドルを行う。
            if (requestTask.Exception != null)
            {
                // Surfaces the original API or network exception to the caller instead of the
                // AggregateException.
                throw requestTask.Exception.InnerException;
            }
            foreach (var map in requestTask.Result.Entries)
            {
                // The regex strips a leading run of non-space characters and the whitespace after
                // it. For example "01 Contacts" becomes "Contacts", while "Contacts" with no space
                // stays unchanged.
                ViewModule view = new ViewModule
                {
                    Id = map.Id,
                    Label = Regex.Replace(map.Get("name").ToString(), @"^\S+\s+", ""),
                    Name = map.Get("target_module").ToString(),
                    Image = map.Get("icon").ToString()
                };
                applications.ViewModules.Add(view);
            }
            // OCRサーバー情報を作成する。
            GetVariables();
            // VariableKeys is read by position: 0 to 5 map to URL, user name, password, contract
            // id, image format and limit. Reordering or inserting keys in that list therefore
            // moves values into the wrong settings. A missing key gives null, or 0 for the limit,
            // and a non-numeric limit makes Convert.ToInt32 throw.
            applications.OcrServer = new OcrServerConfig()
            {
                Url = m_variables.ContainsKey(VariableKeys[0]) ? m_variables[VariableKeys[0]] : null,
                UserName = m_variables.ContainsKey(VariableKeys[1]) ? m_variables[VariableKeys[1]] : null,
                Password = m_variables.ContainsKey(VariableKeys[2]) ? m_variables[VariableKeys[2]] : null,
                ContractId = m_variables.ContainsKey(VariableKeys[3]) ? m_variables[VariableKeys[3]] : null,
                OcrImageFileFormat = m_variables.ContainsKey(VariableKeys[4]) ? m_variables[VariableKeys[4]] : null,
                ContactsLimit = m_variables.ContainsKey(VariableKeys[5]) ? Convert.ToInt32(m_variables[VariableKeys[5]]) : 0
            };

            return applications;
        }
        /// <summary>
        /// アプリケーションローダーを作成する。
        /// </summary>
        /// <param name="appConfig">アプリケーションの情報</param>
        /// <returns>アプリケーションセレクターで使用するアプリケーションの情報</returns>
        public ViewModule LoadApplication(ViewModule appConfig)
        {
            // An already registered module returns the passed config, not the result of a new
            // load.
            if (IsLoaded(appConfig))
            {
                return appConfig;
            }
            var loader = new ApplicationLoader(m_session, this);
            var ret = loader.LoadApplication(appConfig);
            // Registered only after loading returns, so a throwing load leaves nothing registered.
            ApplicationLoaders[appConfig] = loader;
            return ret;
        }
        /// <summary>
        /// アプリケーションの情報を取得する。
        /// </summary>
        public ViewModule GetViewModule(string id)
        {
            if (ApplicationLoaders == null)
            {
                return null;
            }
            // With no match FirstOrDefault yields a default pair whose Key is null, so null is
            // returned.
            return ApplicationLoaders.FirstOrDefault(item => item.Key.Id == id).Key;
        }
        /// <summary>
        /// アプリケーションローダーを取得する。
        /// </summary>
        public ApplicationLoader GetApplicationLoader(string id)
        {
            if (ApplicationLoaders == null)
            {
                return null;
            }
            // The default pair from FirstOrDefault has a null Value, so an unknown id returns
            // null.
            return ApplicationLoaders.FirstOrDefault(item => item.Key.Id == id).Value;
        }
        /// <summary>
        /// SugarCRM APIの応答から例外を作成する。
        /// </summary>
        public static void ThrowSugarCrmApiException(SugarCrmBaseResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response", "応答が得られませんでした。");
            }
            // Error number 11 gets SugarCrmInvalidException with the response attached. Any other
            // positive number gets a plain Exception, and zero or negative passes.
            if (response.ErrorNumber == 11)
            {
                throw new SugarCrmInvalidException(response, response.ErrorDescription);
            }
            if (response.ErrorNumber > 0)
            {
                throw new Exception(response.ErrorDescription);
            }
        }
        /// <summary>
        /// Does nothing for a task without a fault; otherwise only the first inner exception is
        /// thrown.
        /// </summary>
        public static void ThrowException(Task task)
        {
            if (task.Exception != null)
            {
                throw task.Exception.InnerException;
            }
        }
        /// <summary>
        /// 取得結果SugarCrmEntryから文字列データを取得する。
        /// 取得に失敗した場合は例外を投げる。
        /// </summary>
        public static string GetValue(SugarCrmEntry data, string field)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            var value = data.Get(field);
            if (value == null)
            {
                // Also thrown when the field exists but its value is null, with the field name in
                // the message.
                throw new NullReferenceException(string.Format("{0}の取得に失敗しました。", field));
            }
            return value.ToString();
        }
        /// <summary>
        /// 値変換器を作成する。
        /// </summary>
        public FieldValueConverter CreateFieldValueConverter(ViewModule viewModule)
        {
            // Passes this loader so the converter can reach the loaded modules and variables.
            return new FieldValueConverter(this, viewModule);
        }
    }
}
